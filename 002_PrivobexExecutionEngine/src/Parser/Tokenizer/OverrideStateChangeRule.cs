/*
 * Wraps another rule, keeps its tokens and replaces whatever state change it reported with this
 * rule's TargetState and ExitCurrentState; a null result from the wrapped rule passes through,
 * with the reader left as that rule left it.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class OverrideStateChangeRule(TokenEvaluationRule rule, TokenizerState? targetState = null, bool overrideableState = false) : TokenEvaluationRule
{
    public TokenEvaluationRule Rule { get; } = rule;
    public TokenizerState? TargetState { get; } = targetState;
    public bool ExitCurrentState { get; } = overrideableState;

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var results = this.Rule.EvaluateRule(reader);
        if (results == null)
            return null;

        return new TokenResultSet(
            results.Tokens,
            this.TargetState,
            this.ExitCurrentState
        );
    }
}
