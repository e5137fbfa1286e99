/*
 * Reads a sentinel string: an opening marker of '>', then non-space characters, then '>', followed
 * by raw text that runs across lines until the same marker appears again. For input >EOF>hi>EOF>
 * the token text is "hi", its length is 7 and its head and tail length is 5.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed partial class SentinelValueEvaluationRule : TokenEvaluationRule
{
    private const int MaxSentinelLength = 5;

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var startLocation = reader.Location;

        var c = reader.Read();
        if (c < 0)
            return null;
        reader.Unread((char)c);

        if (c != '>')
            return null;

        // At most eight characters are taken. A marker whose closing '>' is not among them fails
        // the match, and everything read is handed back.
        var possibleSentinel = reader.ReadStringWithMaximumLength(MaxSentinelLength + 3) ?? string.Empty;

        var match = SentinelRegex().Match(possibleSentinel);
        if (!match.Success)
        {
            reader.Unread(possibleSentinel);
            return null;
        }

        var sentinel = match.Value;
        // Characters read past the marker's closing '>' go back to the reader, so the body starts
        // right after the marker.
        for (var i = possibleSentinel.Length - 1; i >= sentinel.Length; i--)
            reader.Unread(possibleSentinel[i]);

        var builder = new StringBuilder();
        c = reader.Read();
        // If input ends before the marker repeats, the rest of the input becomes the body and no
        // error is added.
        while (c >= 0)
        {
            builder.Append((char)c);

            if (EndsWith(builder, sentinel))
            {
                builder.Length -= sentinel.Length;
                break;
            }

            c = reader.Read();
        }

        var value = builder.ToString().TrimEnd('\r');

        return new([new Token(value, TokenType.String, startLocation with { Length = value.Length + sentinel.Length }, sentinel.Length)], null, false);
    }

    private static bool EndsWith(StringBuilder buffer, string value)
    {
        if (buffer.Length < value.Length)
            return false;

        for (int i = 0; i < value.Length; i++)
        {
            if (buffer[buffer.Length - i - 1] != value[value.Length - i - 1])
                return false;
        }

        return true;
    }


    [GeneratedRegex(@"^>[^\s>]*>")]
    private static partial Regex SentinelRegex();
}
