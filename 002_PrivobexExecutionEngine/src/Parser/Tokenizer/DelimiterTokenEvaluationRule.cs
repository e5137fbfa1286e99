/*
 * Turns an optional symbol and the delimiter after it into tokens, with the matched DelimiterRule
 * choosing the token types and the state change. Reading runs ahead greedily, and each exit pushes
 * back whatever was not used.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class DelimiterTokenEvaluationRule(params DelimiterRule[] rules) : TokenEvaluationRule
{
    public DelimiterRule[] Rules { get; } = rules;

    /// <summary>
    /// At least one rule is needed, as Max throws on an empty array; this value bounds how far the
    /// delimiter read runs ahead.
    /// </summary>
    private readonly int maxDelimiterLength = rules.Max(r => r.Delimiter.Length);

    /// <summary>
    /// Reads optional symbol text, such as an argument name, then the longest delimiter that a rule
    /// matches. Symbol text becomes a token of the rule's SymbolToken type, before the delimiter's
    /// token. When no rule matches, everything read is pushed back.
    /// </summary>
    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var symbolLocation = reader.Location;
        var symbol = new StackBuffer(stackalloc char[64]);
        var c = reader.Read();
        // The symbol stops at any character that could begin a delimiter, so "a=b" with an "="
        // rule gives the symbol "a".
        while (c >= 0 && Token.IsValidTokenCharacter((char)c) && !this.IsDelimiterCharacter(0, (char)c))
        {
            symbol.Append((char)c);
            c = reader.Read();
        }

        // White space may stand between the symbol and its delimiter.
        var space = new StackBuffer(stackalloc char[16]);
        // Only skipped after a symbol; with no symbol, a leading space ends the scan and no rule
        // matches.
        while (c >= 0 && !symbol.IsEmpty && char.IsWhiteSpace((char)c))
        {
            space.Append((char)c);
            c = reader.Read();
        }

        var delimiterLocation = reader.Location;
        var delimiterText = new System.Text.StringBuilder();
        // Each position is checked against every rule, so text that no single rule contains, such
        // as "<>" with rules "<=" and "=>", can be collected and is then rejected below.
        while (c >= 0 && delimiterText.Length < this.maxDelimiterLength && this.IsDelimiterCharacter(delimiterText.Length, (char)c))
        {
            delimiterText.Append((char)c);
            c = reader.Read();
        }
        if (c >= 0)
            reader.Unread((char)c);

        // The longest delimiter that a rule matches wins; the characters after it are given back.
        Span<char> candidateBuffer = stackalloc char[8];
        // Example: with rules "=" and "==>" and input "==x", "==" is collected and fails as a
        // whole, then "=" matches and the second '=' is pushed back.
        for (var length = delimiterText.Length; length > 0; length--)
        {
            var delimiter = new StackBuffer(candidateBuffer);
            for (int i = 0; i < length; i++)
                delimiter.Append(delimiterText[i]);

            foreach (var rule in this.Rules)
            {
                if (IsMatch(rule, symbol, delimiter))
                {
                    // The character after the scan was pushed back first, so this tail is read
                    // before it, keeping source order.
                    reader.Unread(delimiterText.ToString(length, delimiterText.Length - length));
                    var delimiterToken = new Token(delimiter.ToString(), rule.DelimiterToken, delimiterLocation with { Length = length });
                    // SymbolToken is set here, since IsMatch rejects rules without one whenever a
                    // symbol was read.
                    Token[] tokens = symbol.IsEmpty
                        ? [delimiterToken]
                        : [new Token(symbol.ToString(), rule.SymbolToken!.Value, symbolLocation with { Length = symbol.Length }), delimiterToken];

                    return new TokenResultSet(tokens, rule.TargetState, rule.ExitState);
                }
            }
        }

        // Reverse order of reading, since the last character pushed back is the first read again.
        reader.Unread(delimiterText);
        reader.Unread(space);
        reader.Unread(symbol);
        return null;
    }

    private bool IsDelimiterCharacter(int index, char c)
    {
        if (index == 0)
        {
            foreach (var rule in this.Rules)
            {
                var d = rule.Delimiter;                
                if (d.Length == 1 && d.Value == c)
                    return true;

                if (d.Length > 1 && d.StringValue[0] == c)
                    return true;
            }
        }
        else
        {
            foreach (var rule in this.Rules)
            {
                var d = rule.Delimiter;
                if (d.Length > index && d.StringValue[index] == c)
                    return true;
            }
        }

        return false;
    }
    private static bool IsMatch(DelimiterRule rule, scoped in StackBuffer symbol, scoped in StackBuffer delimiter)
    {
        if (rule.SymbolToken != null && symbol.IsEmpty)
            return false;

        if (rule.SymbolToken == null && !symbol.IsEmpty)
            return false;

        if (!rule.Delimiter.Equals(delimiter))
            return false;

        return true;
    }
}
