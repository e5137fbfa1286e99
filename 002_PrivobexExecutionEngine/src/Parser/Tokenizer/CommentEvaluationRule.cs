namespace Privobex.ExecutionEngine.Parser.Tokenizer;

/// <summary>
/// Declares nothing beyond a public parameterless constructor.
/// </summary>
internal sealed class CommentEvaluationRule : TokenEvaluationRule
{
    public CommentEvaluationRule() { }
}
