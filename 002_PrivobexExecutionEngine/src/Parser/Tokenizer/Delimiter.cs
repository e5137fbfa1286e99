/*
 * Holds a delimiter as one char, or as a string when it is longer than one character; the string
 * constructor turns a one-character string into the char form, so a char and the same
 * one-character string compare equal. Whitespace chars and null or empty strings all become '\0'
 * with Length 1.
 */
namespace Privobex.ExecutionEngine.Parser.Tokenizer;

internal readonly struct Delimiter : IEquatable<Delimiter>
{
    private readonly char value;
    private readonly string? stringValue;

    public Delimiter(char c)
    {
        if (!char.IsWhiteSpace(c))
            this.value = c;

        this.stringValue = null;
    }
    public Delimiter(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            this.value = '\0';
            this.stringValue = null;
        }
        else if (s.Length == 1)
        {
            this.value = s[0];
            this.stringValue = null;
        }
        else
        {
            this.value = '\0';
            this.stringValue = s;
        }
    }

    public static bool operator ==(Delimiter a, Delimiter b) => Equals(a, b);
    public static bool operator !=(Delimiter a, Delimiter b) => !Equals(a, b);
    public static implicit operator Delimiter(char c) => new(c);
    public static implicit operator Delimiter(string s) => new(s);

    public char Value => this.value;
    public string StringValue => this.stringValue ?? this.value.ToString();

    public int Length => this.stringValue?.Length ?? 1;

    public static bool Equals(Delimiter a, Delimiter b) => a.value == b.value && a.stringValue == b.stringValue;

    public bool Equals(Delimiter other) => Equals(this, other);
    public override bool Equals(object? obj) => obj is Delimiter d && this.Equals(d);
    /// <summary>
    /// Hashes only the char, so every multi-character delimiter shares one hash; equal delimiters
    /// still hash alike because they share the char.
    /// </summary>
    public override int GetHashCode() => this.value.GetHashCode();
    public override string ToString() => this.StringValue;
    /// <summary>
    /// Compares with buffered text without building a string; a one-character delimiter needs a
    /// buffer of exactly one character.
    /// </summary>
    internal bool Equals(in StackBuffer b)
    {
        if (this.stringValue == null)
        {
            return b.Length == 1 && b[0] == this.value;
        }
        else
        {
            return b.Equals(this.stringValue, StringComparison.Ordinal);
        }
    }
}
