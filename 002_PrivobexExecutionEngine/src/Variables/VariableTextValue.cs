namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// A reference to a variable, such as $name, @list or %map.
/// </summary>
public sealed class VariableTextValue : TextValueFragment, IEvaluatedValue
{
    public VariableTextValue(RuntimeVariableName variableName) => this.VariableName = variableName ?? throw new ArgumentNullException(nameof(variableName));

    public RuntimeVariableName VariableName { get; }
    RuntimeValueType IEvaluatedValue.Type => this.VariableName.Type;

    internal override async ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context)
    {
        if (context != null)
        {
            var value = await context.TryGetVariableValueAsync(this.VariableName).ConfigureAwait(false);
            if (value.HasValue)
                return value.Value;
        }

        throw new VariableEvaluationException($"Could not resolve variable {this.VariableName}.");
    }

    internal override void WriteOuter(TextWriter writer) => this.Write(writer, enableBoundedForm: false);

    /// <summary>
    /// The bounded form $(name) keeps a scalar's name apart from name characters written right
    /// after it.
    /// </summary>
    internal void Write(TextWriter writer, bool enableBoundedForm)
    {
        var text = this.VariableName.ToString();
        if (enableBoundedForm && this.VariableName.Type == RuntimeValueType.Scalar && text[1] != '{')
            writer.Write("$(" + this.VariableName.Name + ")");
        else
            writer.Write(text);
    }
}
