/*
 * Base for one tokenizer rule: it returns a result set on a match, otherwise null.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal abstract class TokenEvaluationRule
{
    public abstract TokenResultSet? EvaluateRule(RewindableReader reader);
}
