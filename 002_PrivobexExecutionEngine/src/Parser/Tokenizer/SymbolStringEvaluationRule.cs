/*
 * Reads a run of letters and digits as a String token and reports the state change it was built
 * with. This lets one class serve tables that push a state, pop one, or do both.
 */
using System;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class SymbolStringEvaluationRule(TokenizerState? targetState = null, bool exitCurrentState = false) : TokenEvaluationRule
{
    public TokenizerState? TargetState { get; } = targetState;
    public bool ExitCurrentState { get; } = exitCurrentState;

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var startLocation = reader.Location;

        // get first symbol
        var c = reader.Read();
        if (c < 0)
            return null;

        var builder = new StackBuffer(stackalloc char[64]);
        while (c >= 0 && char.IsLetterOrDigit((char)c))
        {
            builder.Append((char)c);
            c = reader.Read();
        }

        if (c >= 0)
            reader.Unread((char)c);

        // When the first character is neither a letter nor a digit it has already been put back,
        // so returning null leaves the reader where it began.
        if (builder.Length == 0)
            return null;

        return new([new Token(builder.ToString(), TokenType.String, startLocation with { Length = builder.Length }, 0)], this.TargetState, this.ExitCurrentState);
    }
}
