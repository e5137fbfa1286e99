/*
 * Reads one string literal opened by the chosen quote character. The token's text is what lies
 * between the quotes, and its head and tail length is 1. Any other first character is put back and
 * null is returned, so the next rule can try.
 */
using System;

namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class QuotedValueEvaluationRule : TokenEvaluationRule
{
    public QuotedValueEvaluationRule(char quote) => this.Quote = quote;

    public char Quote { get; }

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var startLocation = reader.Location;

        var c = reader.Read();
        if (c < 0)
            return null;

        if (c != this.Quote)
        {
            reader.Unread((char)c);
            return null;
        }

        Token token;
        var builder = new StackBuffer(stackalloc char[64]);
        c = reader.Read();
        // The scan stops at the closing quote, a newline or the end of input. In the last two
        // cases the token is still returned but carries an error, and a newline that stopped it
        // stays consumed.
        while (c > 0 && c != this.Quote && c != '\n' && c != '\r')
        {
            builder.Append((char)c);
            c = reader.Read();
        }

        token = new(builder.ToString(), TokenType.String, startLocation with { Length = builder.Length + 1 }, 1);

        if (c < 0)
            token.AddError(new(ScriptErrorLevel.Error, "Unterminated string.", startLocation with { Length = builder.Length + 1 }));
        else if (c == '\n' || c == '\r')
            token.AddError(new(ScriptErrorLevel.Error, "Newline in string.", startLocation with { Length = builder.Length + 1 }));

        return new([token], null, false);
    }
}
