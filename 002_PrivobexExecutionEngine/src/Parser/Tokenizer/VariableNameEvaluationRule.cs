/*
 * Reads a variable name token: a $, % or @ sigil followed either by a braced form or by a run of
 * letters, digits and underscores. Any other first character is pushed back and null returned,
 * leaving the reader unchanged. The token text includes the sigil, and its length equals the text
 * length.
 */
using System.Buffers;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class VariableNameEvaluationRule : TokenEvaluationRule
{
    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        // Location is captured before the first read, so it points at the sigil.
        var location = reader.Location;
        var c = reader.Read();
        if (c < 0)
            return null;

        if (c != '$' && c != '%' && c != '@')
        {
            reader.Unread((char)c);
            return null;
        }

        using var result = new StackBuffer(stackalloc char[64]);

        result.Append((char)c);
        c = reader.Read();

        // Reads through the closing brace; if input ends first the token keeps all that was read,
        // so "${ab" at end gives "${ab".
        if (c == '{')
        {
            result.Append('{');
            while (c >= 0)
            {
                c = reader.Read();
                if (c >= 0)
                    result.Append((char)c);
                if (c == '}')
                    break;
            }
        }
        else
        {
            // A sigil followed by no name character yields just the sigil, e.g. "$ " gives "$"
            // with length 1.
            while (c >= 0 && (char.IsLetterOrDigit((char)c) || c == '_'))
            {
                result.Append((char)c);
                c = reader.Read();
            }
            // The first character outside the name is returned to the reader for the next token.
            if (c >= 0)
                reader.Unread((char)c);
        }

        return new TokenResultSet(
            new Token(result.ToString(), TokenType.VariableName, location with { Length = result.Length })
        );
    }
}
