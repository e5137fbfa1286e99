/*
 * Reads a run of letters, digits and '!' as a String token, pushing back the character that ends
 * the run.
 */
using System.Buffers;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class WithValueEvaluationRule : TokenEvaluationRule
{
    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var location = reader.Location;
        var c = reader.Read();
        if (c < 0)
            return null;

        using var result = new StackBuffer(stackalloc char[64]);

        while (c >= 0 && (char.IsLetterOrDigit((char)c) || c == '!'))
        {
            result.Append((char)c);
            c = reader.Read();
        }
        if (c >= 0)
            reader.Unread((char)c);

        // An empty run means the first character was already pushed back, so no input is consumed.
        if (result.Length == 0)
            return null;

        return new TokenResultSet(
            new Token(result.ToString(), TokenType.String, location with { Length = result.Length })
        );
    }
}
