namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Base class for the parts of a processed string that can be evaluated and written out.
/// </summary>
public abstract class TextValueFragment
{
    /// <summary>
    /// The constructor is internal, so only this assembly can derive new text value kinds.
    /// </summary>
    internal TextValueFragment()
    {
    }

    /// <summary>
    /// Writes the fragment inside a delimited list such as @( ), where ',' and ')' end a value.
    /// Unless overridden, inner writing is the same as outer writing.
    /// </summary>
    internal virtual void WriteInner(TextWriter writer) => this.WriteOuter(writer);

    internal abstract ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context);
    internal abstract void WriteOuter(TextWriter writer);

    public override string ToString()
    {
        using var writer = new StringWriter();
        this.WriteOuter(writer);
        return writer.ToString();
    }
}
