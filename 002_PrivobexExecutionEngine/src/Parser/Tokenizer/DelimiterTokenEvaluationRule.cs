namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class DelimiterTokenEvaluationRule(params DelimiterRule[] rules) : TokenEvaluationRule
{
    public DelimiterRule[] Rules { get; } = rules;

    /// <summary>
    /// Max throws on an empty sequence, so at least one rule must be given.
    /// </summary>
    private readonly int maxDelimiterLength = rules.Max(r => r.Delimiter.Length);

    /// <summary>
    /// Reports whether c can appear at position index in some rule's delimiter. Position 0 checks
    /// both the char and string forms.
    /// </summary>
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
    /// <summary>
    /// Matches only when the presence of symbol text agrees with SymbolToken and the delimiter text
    /// is exactly equal.
    /// </summary>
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
