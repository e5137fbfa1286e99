/*
 * Matches a fixed keyword case-insensitively, only when a word boundary follows, then applies the
 * configured state change. Any mismatch restores the reader: ReadStringWithExactLength pushes back
 * a short read itself, and a full read is pushed back here.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal sealed class KeywordEvaluationRule : TokenEvaluationRule
{
    public KeywordEvaluationRule(string keyword, TokenizerState? targetState = null, bool exitState = false)
    {
        this.Keyword = keyword;
        this.TargetState = targetState;
        this.ExitCurrentState = exitState;
    }

    public string Keyword { get; }
    public TokenizerState? TargetState { get; }
    public bool ExitCurrentState { get; }

    public override TokenResultSet? EvaluateRule(RewindableReader reader)
    {
        var location = reader.Location;

        Span<char> buf = stackalloc char[this.Keyword.Length];
        if (!reader.ReadStringWithExactLength(buf))
            return null;

        if (this.Keyword.AsSpan().Equals(buf, StringComparison.OrdinalIgnoreCase))
        {
            int c = reader.Read();
            if (c < 0)
                return this.Result(location);

            reader.Unread((char)c);
            // Letters, digits, '_' and '-' continue a word, so "if" matches neither "iffy" nor
            // "if-x"; end of stream counts as a boundary.
            if (!char.IsLetterOrDigit((char)c) && c != '_' && c != '-')
                return this.Result(location);
        }

        reader.Unread(buf);
        return null;
    }

    private TokenResultSet Result(ScriptLocation location)
    {
        // The token keeps the configured spelling, so source "IF" gives "if" when the keyword is
        // "if".
        return new TokenResultSet(
            [new Token(this.Keyword, TokenType.Keyword, location with { Length = this.Keyword.Length })],
            this.TargetState,
            this.ExitCurrentState
        );
    }
}
