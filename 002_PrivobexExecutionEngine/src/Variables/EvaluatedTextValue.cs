namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Represents a grouping of variable evaluation, e.g. $(@foo,$bar).
/// </summary>
public sealed class EvaluatedTextValue : TextValueFragment, IEvaluatedValue
{
    public EvaluatedTextValue(TextValueFragment expression)
    {
        ArgumentNullException.ThrowIfNull(expression);
        this.Expression = expression;
    }

    public TextValueFragment Expression { get; }
    /// <summary>
    /// Always reported as scalar, whatever the inner expression yields.
    /// </summary>
    RuntimeValueType IEvaluatedValue.Type => RuntimeValueType.Scalar;

    public override string ToString() => "$(" + this.Expression.ToString() + ")";

    /// <summary>
    /// The result of the inner expression is returned unchanged; no scalar check is made at run
    /// time.
    /// </summary>
    internal override ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context) => this.Expression.EvaluateAsync(context);

    internal override void WriteOuter(TextWriter writer)
    {
        // when engine writes, always use parentheses because it doesn't know what whitespace exists arround it
        writer.Write("$(");
        this.Expression.WriteInner(writer);
        writer.Write(')');
    }
}
