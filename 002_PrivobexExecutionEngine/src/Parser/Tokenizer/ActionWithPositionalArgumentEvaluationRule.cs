/*
 * Reads a word of token characters as an action name and enters the ActionDefaultArgumentValue
 * state. Listed keywords, matched case-insensitively, are pushed back whole and refused, so "If"
 * is refused just like "if".
 */
using System.Collections.Immutable;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class ActionWithPositionalArgumentEvaluationRule : TokenEvaluationRule
{
    private static readonly HashSet<string> restrictedKeywords = new(
        ["template", "module", "call", "set", "for", "if", "with", "else", "catch", "throw", "warn", "error", "fail", "force", "foreach", "try", "await", "global"],
        StringComparer.OrdinalIgnoreCase
    );

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var location = reader.Location;
        var c = reader.Read();
        if (c < 0)
            return null;

        var symbol = new StackBuffer(stackalloc char[64]);
        while (c >= 0 && Token.IsValidTokenCharacter((char)c))
        {
            symbol.Append((char)c);
            c = reader.Read();
        }

        // The character that ended the word goes back, leaving the reader just after the name.
        if (c >= 0)
            reader.Unread((char)c);

        // Empty when the first character is not a token character; that character was already
        // pushed back, so nothing is consumed.
        if (symbol.Length == 0)
            return null;

        var symbolText = symbol.ToString();
        if (restrictedKeywords.Contains(symbolText))
        {
            reader.Unread(symbolText);
            return null;
        }

        return new TokenResultSet(
            [new Token(symbolText, TokenType.ActionName, location with { Length = symbolText.Length }, 0)],
            TokenizerState.ActionDefaultArgumentValue
        );
    }
}
