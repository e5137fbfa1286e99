/*
 * Result of one successful rule: the tokens to hand out, an optional state to push, and whether to
 * pop the current state first.
 */
using System.Collections.Generic;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class TokenResultSet
{
    public TokenResultSet(Token token) : this([token])
    {
    }
    public TokenResultSet(IEnumerable<Token> tokens, TokenizerState? targetState = null, bool exitState = false)
    {
        this.Tokens = tokens;
        this.TargetState = targetState;
        this.ExitState = exitState;
    }

    public IEnumerable<Token> Tokens { get; }
    public TokenizerState? TargetState { get; }

    public bool ExitState { get; }
}
