namespace Privobex.ExecutionEngine.Parser.Tokenizer;

/// <summary>
/// Pairs a delimiter with the token it produces and a tokenizer state change. It is created only
/// through the factory methods below.
/// </summary>
internal sealed class DelimiterRule
{
    private DelimiterRule() { }

    /// <summary>
    /// Moves into targetState. When exitCurrentState is true, the current state is also left, with
    /// both TargetState and ExitState set.
    /// </summary>
    public static DelimiterRule Enter(Delimiter delimiter, TokenType delimiterToken, TokenizerState targetState, TokenType? symbolToken = null, bool exitCurrentState = false)
    {
        return new()
        {
            Delimiter = delimiter,
            DelimiterToken = delimiterToken,
            TargetState = targetState,
            SymbolToken = symbolToken,
            ExitState = exitCurrentState
        };
    }
    /// <summary>
    /// Leaves the current state without entering another one.
    /// </summary>
    public static DelimiterRule Exit(Delimiter delimiter, TokenType delimiterToken, TokenType? symbolToken = null)
    {
        return new()
        {
            Delimiter = delimiter,
            DelimiterToken = delimiterToken,
            SymbolToken = symbolToken,
            ExitState = true
        };
    }
    /// <summary>
    /// Produces the delimiter token with no change of state.
    /// </summary>
    public static DelimiterRule NoChange(Delimiter delimiter, TokenType delimiterToken, TokenType? symbolToken = null)
    {
        return new()
        {
            Delimiter = delimiter,
            SymbolToken = symbolToken,
            DelimiterToken = delimiterToken
        };
    }
    
    public Delimiter Delimiter { get; private init; }
    /// <summary>
    /// When set, a match needs text before the delimiter. When null, a match needs there to be
    /// none.
    /// </summary>
    public TokenType? SymbolToken { get; private init; }
    public TokenType DelimiterToken { get; private init; }
    public TokenizerState? TargetState { get; private init; }
    public bool ExitState { get; private init; }
}
