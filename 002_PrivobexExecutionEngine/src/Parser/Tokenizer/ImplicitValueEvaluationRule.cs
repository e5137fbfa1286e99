/*
 * Reads a loose value up to one of the given delimiters or a line break and returns it, trimmed,
 * as a single String token with no state change. The text comes from a TextProcessor run over the
 * reader; when that throws FormatException, what it consumed is pushed back and the raw characters
 * are read instead.
 */
using System.Text;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class ImplicitValueEvaluationRule(params char[] delimiters) : TokenEvaluationRule
{
    public char[] Delimiters { get; } = delimiters;

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var location = reader.Location;

        string s;
        var processor = new TextProcessor(reader, preserveOperators: true, [..Delimiters, '\n']);
        try
        {
            while (processor.ReadNext() != null) { }
            s = processor.GetOriginalString();
        }
        catch (FormatException)
        {
            reader.Unread(processor.GetOriginalString());

            var sb = new StringBuilder();
            var c = reader.Read();
            while (c >= 0 && c != '\n' && c != '\r' && !this.Delimiters.Contains((char)c))
            {
                sb.Append((char)c);
                c = reader.Read();
            }
            // The stopping character stays in the reader for the next rule.
            if (c >= 0)
                reader.Unread((char)c);

            s = sb.ToString();
        }

        s = s.Trim();

        return new TokenResultSet(
            [new Token(s, TokenType.String, location with { Length = s.Length })]
        );
    }
}
