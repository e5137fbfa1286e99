using System.Text;

namespace Privobex.ExecutionEngine.Parser;

/// <summary>
/// A <see cref="TextReader"/> that enables rewinding.
/// </summary>
public sealed class RewindableReader
{
    private readonly TextReader source;
    /// <summary>
    /// Counts from zero. The obsolete LineNumber adds one.
    /// </summary>
    private int lineNumber;
    private int readOffset;
    private bool endOfStream;
    /// <summary>
    /// Characters pushed back are returned before any further read from the source, last pushed
    /// first.
    /// </summary>
    private readonly Stack<char> unread = [];
    /// <summary>
    /// Holds the offset where each line read so far begins. The top entry gives the column, and an
    /// unread newline pops its entry.
    /// </summary>
    private readonly Stack<int> lineStarts = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="RewindableReader"/> class.
    /// </summary>
    /// <param name="source">Source <see cref="TextReader"/> to use.</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
    public RewindableReader(TextReader source)
    {
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        // The first line starts at offset 0, so Location has a column before any newline is read.
        this.lineStarts.Push(0);
    }

    /// <summary>
    /// Gets a value indicating whether the end of the stream has been reached.
    /// </summary>
    public bool EndOfStream => this.endOfStream && this.unread.Count == 0;
    /// <summary>
    /// Gets the current line number.
    /// </summary>
    [Obsolete("Use .Location.Line instead.")]
    public int LineNumber => this.Location.Line + 1;
    /// <summary>
    /// Gets the current location.
    /// </summary>
    public ScriptLocation Location => new(this.readOffset, this.lineNumber, this.readOffset - this.lineStarts.Peek());
    /// <summary>
    /// Reads the next character and advances the character position.
    /// </summary>
    /// <returns>The next character in the stream, or -1 if no more characters are available.</returns>
    public int Read()
    {
        if (this.unread.Count > 0)
        {
            var c = this.unread.Pop();
            // A replayed character advances the position again, just as a fresh read does.
            this.UpdateCounts(c);
            return c;
        }

        var i = this.source.Read();
        if (i >= 0)
            this.UpdateCounts(i);
        else
            this.endOfStream = true;

        return i;
    }
    /// <summary>
    /// Attempts to read a string with the exact length specified from the current position.
    /// </summary>
    /// <param name="buffer">Buffer to fill; its length is the number of characters to read.</param>
    /// <returns>True if the string could be read, otherwise false.</returns>
    public bool ReadStringWithExactLength(Span<char> buffer)
    {
        ArgumentOutOfRangeException.ThrowIfZero(buffer.Length, nameof(buffer));
        
        int i = 0, c;
        do
        {
            c = this.Read();
            if (c >= 0)
                buffer[i++] = (char)c;
        }
        while (i < buffer.Length && c >= 0);

        // On a short read, the characters taken are pushed back, leaving the position unchanged.
        // For example, with a buffer of 5 and 3 characters left, those 3 are unread and the method
        // returns false.
        if (i < buffer.Length)
        {
            this.Unread(buffer[..i]);
            return false;
        }
        else
        {
            return true;
        }
    }
    /// <summary>
    /// Attempts to read a string up to a maximum length from the current position.
    /// </summary>
    /// <param name="maximumLength">Maximum string length.</param>
    /// <returns>The string that was read or null if end of stream.</returns>
    public string? ReadStringWithMaximumLength(int maximumLength)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(maximumLength, 1);
        
        int i = 0, c;
        var sb = new StringBuilder(maximumLength);
        do
        {
            c = this.Read();
            if (c >= 0)
            {
                i++;
                sb.Append((char)c);
            }
        }
        while (i < maximumLength && c >= 0);

        // Returns null only when nothing was read. At end of stream a shorter string is returned
        // as is.
        if (sb.Length == 0)
            return null;

        return sb.ToString();
    }
    /// <summary>
    /// Unreads the specified character and sets the current character position back by one character.
    /// </summary>
    /// <param name="c">The character to unread.</param>
    public void Unread(char c)
    {
        this.unread.Push(c);
        // After reading "a\nb", unreading 'b' and then '\n' takes the offset from 3 to 1 and the
        // line from 1 to 0. The pop leaves line start 0, so the column is 1.
        this.readOffset--;
        if (c == '\n')
        {
            this.lineNumber--;
            this.lineStarts.Pop();
        }
    }
    /// <summary>
    /// Unreads the specified string and sets the current character position back by the length of the string.
    /// </summary>
    /// <param name="s">The string to unread.</param>
    public void Unread(ReadOnlySpan<char> s)
    {
        // Goes in reverse so the first character is the first to be read again.
        for (int i = s.Length - 1; i >= 0; i--)
            this.Unread(s[i]);
    }
    /// <summary>
    /// Unreads the specified string and sets the current character position back by the length of the string.
    /// </summary>
    /// <param name="s">The string to unread.</param>
    public void Unread(string s)
    {
        for (int i = s.Length - 1; i >= 0; i--)
            this.Unread(s[i]);
    }
    /// <summary>
    /// Unreads the string in the specified <see cref="StringBuilder"/>.
    /// </summary>
    /// <param name="s"><see cref="StringBuilder"/> whose contents will be unread.</param>
    public void Unread(StringBuilder s)
    {
        for (int i = s.Length - 1; i >= 0; i--)
            this.Unread(s[i]);
    }
    /// <summary>
    /// Moves to the next non-whitespace character.
    /// </summary>
    public void SkipWhiteSpace()
    {
        int c = this.Read();
        while (c > 0 && char.IsWhiteSpace((char)c))
            c = this.Read();

        // The first non-whitespace character, NUL included, is pushed back so the next Read
        // returns it.
        if (c >= 0)
            this.Unread((char)c);
    }
    /// <summary>
    /// Unreads the string in the specified <see cref="StackBuffer"/>.
    /// </summary>
    /// <param name="s"><see cref="StackBuffer"/> whose contents will be unread.</param>
    internal void Unread(scoped in StackBuffer s)
    {
        for (int i = s.Length - 1; i >= 0; i--)
            this.Unread(s[i]);
    }

    private void UpdateCounts(int c)
    {
        // A newline starts a new line whose start is the offset just past that newline.
        this.readOffset++;
        if (c == '\n')
        {
            this.lineNumber++;
            this.lineStarts.Push(this.readOffset);
        }
    }
}
