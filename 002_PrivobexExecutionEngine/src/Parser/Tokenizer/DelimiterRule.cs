/*
 * Describes one delimiter that DelimiterTokenEvaluationRule can match: its text, the token type
 * for it, an optional token type for symbol text before it, and the state change. The private
 * constructor and init-only properties mean instances come only from the three factories.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class DelimiterRule
{
    private DelimiterRule() { }

    /// <summary>
    /// Moves into targetState. When overrideableState is true, the current state is also left, with
    /// both TargetState and ExitState set.
    /// </summary>
    public static DelimiterRule Enter(Delimiter delimiter, TokenType delimiterToken, TokenizerState targetState, TokenType? returnType = null, bool overrideableState = false)
    {
        return new()
        {
            Delimiter = delimiter,
            DelimiterToken = delimiterToken,
            TargetState = targetState,
            SymbolToken = returnType,
            ExitState = overrideableState
        };
    }
    /// <summary>
    /// Leaves the current state without entering another, so TargetState stays null.
    /// </summary>
    public static DelimiterRule Exit(Delimiter delimiter, TokenType delimiterToken, TokenType? returnType = null)
    {
        return new()
        {
            Delimiter = delimiter,
            DelimiterToken = delimiterToken,
            SymbolToken = returnType,
            ExitState = true
        };
    }
    public static DelimiterRule NoChange(Delimiter delimiter, TokenType delimiterToken, TokenType? returnType = null)
    {
        return new()
        {
            Delimiter = delimiter,
            SymbolToken = returnType,
            DelimiterToken = delimiterToken
        };
    }
    
    public Delimiter Delimiter { get; private init; }
    /// <summary>
    /// When set, the rule matches only if symbol text precedes the delimiter; when null, only if
    /// none does.
    /// </summary>
    public TokenType? SymbolToken { get; private init; }
    public TokenType DelimiterToken { get; private init; }
    public TokenizerState? TargetState { get; private init; }
    public bool ExitState { get; private init; }
}
