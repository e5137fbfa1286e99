namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Plain text with no variables.
/// </summary>
public sealed class LiteralTextValue : TextValueFragment
{
    public LiteralTextValue(string text) => this.Text = text ?? throw new ArgumentNullException(nameof(text));

    public string Text { get; }

    internal override ValueTask<RuntimeValue> EvaluateAsync(IVariableEvaluationContext context) => ValueTask.FromResult<RuntimeValue>(this.Text);

    internal override void WriteOuter(TextWriter writer) => this.Write(writer, false);
    internal override void WriteInner(TextWriter writer) => this.Write(writer, true);

    /// <summary>
    /// Escapes with ` the characters that would otherwise be read as part of an expression: the
    /// escape character itself, a sigil that would start a variable and, inside a list, the
    /// characters that end a list item.
    /// </summary>
    private void Write(TextWriter writer, bool inner)
    {
        var text = this.Text;
        for (int i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '`'
                || (TextProcessor.IsSigil(c) && i + 1 < text.Length && TextProcessor.StartsExpression(text[i + 1]))
                || (inner && c is ',' or ')' or ']'))
            {
                writer.Write('`');
            }

            writer.Write(c);
        }
    }
}
