/*
 * Emits one Comment token and never changes tokenizer state; when the input does not open a
 * comment, every character read is pushed back and null is returned.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

/// <summary>
/// Reads a comment: # or // to the end of the line, or /* to the next */. The token text keeps
/// the opening marker and drops the closing */.
/// </summary>
internal sealed class CommentEvaluationRule : TokenEvaluationRule
{
    public CommentEvaluationRule() { }

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var location = reader.Location;
        var c = reader.Read();
        if (c < 0)
            return null;

        var text = new System.Text.StringBuilder().Append((char)c);
        var block = false;
        if (c == '/')
        {
            var next = reader.Read();
            // A lone '/' is not a comment; the later character is pushed back first so both come
            // out again in their original order.
            if (next != '/' && next != '*')
            {
                if (next >= 0)
                    reader.Unread((char)next);
                reader.Unread((char)c);
                return null;
            }

            text.Append((char)next);
            block = next == '*';
        }
        else if (c != '#')
        {
            reader.Unread((char)c);
            return null;
        }

        while ((c = reader.Read()) >= 0)
        {
            if (!block && c == '\n')
            {
                reader.Unread('\n');
                break;
            }

            text.Append((char)c);
            if (block && text.Length >= 4 && text[^1] == '/' && text[^2] == '*')
            {
                text.Length -= 2;
                break;
            }
        }

        // Removes a trailing carriage return left by CRLF line ends; an unclosed block comment
        // runs to end of stream.
        var value = text.ToString().TrimEnd('\r');
        return new TokenResultSet(new Token(value, TokenType.Comment, location with { Length = value.Length }));
    }
}
