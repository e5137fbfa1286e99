using System.Text;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Reads value expressions from a reader, one fragment at a time, up to a delimiter that is not
/// inside a list, a map, a grouping or an indexer. A ` escapes the character after it.
/// </summary>
internal sealed class TextProcessor
{
    private readonly RewindableReader reader;
    private readonly bool preserveOperators;
    private readonly char[] delimiters;
    private readonly StringBuilder original = new();

    /// <param name="reader">Source of the text.</param>
    /// <param name="preserveOperators">True to keep escape characters in the literal text read.</param>
    /// <param name="delimiters">Characters that end the expression at its top level; the delimiter is left unread.</param>
    public TextProcessor(RewindableReader reader, bool preserveOperators, params char[] delimiters)
    {
        this.reader = reader;
        this.preserveOperators = preserveOperators;
        this.delimiters = delimiters;
    }

    public static bool IsSigil(char c) => c is '$' or '@' or '%';
    /// <summary>
    /// Whether a character after a sigil makes it start a variable, a list, a map or a grouping.
    /// </summary>
    public static bool StartsExpression(char c) => RuntimeVariableName.IsLegalBasicVariableCharacter(c) || c is '(' or '{';

    /// <summary>
    /// Gets the text read so far, as written.
    /// </summary>
    public string GetOriginalString() => this.original.ToString();

    /// <summary>
    /// Returns the next fragment, or null at the end of the input or at a delimiter.
    /// </summary>
    /// <exception cref="FormatException">The text is not a valid expression.</exception>
    public TextValueFragment? ReadNext() => this.ReadFragment(this.delimiters);

    /// <summary>
    /// Joins fragments into one: empty text, the single fragment, or a compound of them.
    /// </summary>
    public static TextValueFragment Combine(List<TextValueFragment> fragments)
    {
        if (fragments.Count == 0)
            return new LiteralTextValue(string.Empty);
        if (fragments.Count == 1)
            return fragments[0];

        try
        {
            return new CompoundTextValue(fragments);
        }
        catch (ArgumentException ex)
        {
            throw new FormatException(ex.Message, ex);
        }
    }

    private int Read()
    {
        var c = this.reader.Read();
        if (c >= 0)
            this.original.Append((char)c);
        return c;
    }
    private void Unread(char c)
    {
        this.reader.Unread(c);
        this.original.Length--;
    }
    private int Peek()
    {
        var c = this.Read();
        if (c >= 0)
            this.Unread((char)c);
        return c;
    }
    private void SkipWhiteSpace()
    {
        while (this.Peek() is int c && c >= 0 && char.IsWhiteSpace((char)c))
            this.Read();
    }
    private void Expect(char expected)
    {
        if (this.Read() != expected)
            throw new FormatException($"Expected {expected}.");
    }

    private TextValueFragment? ReadFragment(char[] stops)
    {
        var c = this.Peek();
        if (c < 0 || stops.Contains((char)c))
            return null;

        if (IsSigil((char)c))
        {
            this.Read();
            var next = this.Peek();
            this.Unread((char)c);
            if (next >= 0 && StartsExpression((char)next))
                return this.ReadExpression();
        }

        return this.ReadLiteral(stops);
    }

    private LiteralTextValue ReadLiteral(char[] stops)
    {
        var text = new StringBuilder();
        while (true)
        {
            var c = this.Read();
            if (c < 0)
                break;

            if (stops.Contains((char)c))
            {
                this.Unread((char)c);
                break;
            }

            if (c == '`')
            {
                var escaped = this.Read();
                if (escaped < 0)
                    throw new FormatException("Expected a character after the escape character `.");
                if (this.preserveOperators)
                    text.Append('`');
                text.Append((char)escaped);
                continue;
            }

            if (IsSigil((char)c) && text.Length > 0)
            {
                var next = this.Peek();
                if (next >= 0 && StartsExpression((char)next))
                {
                    this.Unread((char)c);
                    break;
                }
            }

            text.Append((char)c);
        }

        return new LiteralTextValue(text.ToString());
    }

    private TextValueFragment ReadExpression()
    {
        var sigil = (char)this.Read();
        var type = sigil switch
        {
            '@' => RuntimeValueType.Vector,
            '%' => RuntimeValueType.Map,
            _ => RuntimeValueType.Scalar
        };

        TextValueFragment result;
        var c = this.Read();
        if (c == '{')
        {
            var name = new StringBuilder();
            while ((c = this.Read()) != '}')
            {
                if (c < 0)
                    throw new FormatException("Expected }.");
                name.Append((char)c);
            }

            if (name.Length == 0)
                throw new FormatException("Expected a variable name.");
            result = new VariableTextValue(new RuntimeVariableName(name.ToString(), type));
        }
        else if (c == '(')
        {
            if (type == RuntimeValueType.Vector)
                result = new ArrayTextValue(this.ReadList());
            else if (type == RuntimeValueType.Map)
                result = new MapTextValue(this.ReadMap());
            else
                result = (TextValueFragment?)this.TryReadBoundedVariable() ?? this.ReadGrouping();
        }
        else
        {
            var name = this.ReadName((char)c);
            if (this.Peek() == '(')
            {
                this.Read();
                result = new FunctionTextValue(new RuntimeVariableName(name, type), this.ReadList());
            }
            else
            {
                result = new VariableTextValue(new RuntimeVariableName(name, type));
            }
        }

        return this.ReadMembers(result);
    }

    private string ReadName(char first)
    {
        var name = new StringBuilder().Append(first);
        while (this.Peek() is int c && c >= 0 && RuntimeVariableName.IsLegalBasicVariableCharacter((char)c))
            name.Append((char)this.Read());
        return name.ToString();
    }

    /// <summary>
    /// Reads the rest of $(name); when the parentheses hold anything else, nothing is consumed.
    /// </summary>
    private VariableTextValue? TryReadBoundedVariable()
    {
        var name = new StringBuilder();
        int c;
        while ((c = this.Read()) >= 0 && RuntimeVariableName.IsLegalBasicVariableCharacter((char)c))
            name.Append((char)c);

        if (c == ')' && name.Length > 0)
            return new VariableTextValue(new RuntimeVariableName(name.ToString(), RuntimeValueType.Scalar));

        if (c >= 0)
            this.Unread((char)c);
        for (int i = name.Length - 1; i >= 0; i--)
            this.Unread(name[i]);
        return null;
    }

    private EvaluatedTextValue ReadGrouping()
    {
        this.SkipWhiteSpace();
        var expression = this.ReadDelimited([')']);
        this.Expect(')');
        return new EvaluatedTextValue(expression);
    }

    /// <summary>
    /// Reads comma-separated values up to and including the closing parenthesis.
    /// </summary>
    private List<TextValueFragment> ReadList()
    {
        var items = new List<TextValueFragment>();
        this.SkipWhiteSpace();
        if (this.Peek() == ')')
        {
            this.Read();
            return items;
        }

        while (true)
        {
            this.SkipWhiteSpace();
            items.Add(this.ReadDelimited([',', ')']));
            var c = this.Read();
            if (c == ')')
                return items;
            if (c != ',')
                throw new FormatException("Expected , or ).");
        }
    }

    /// <summary>
    /// Reads key: value pairs up to and including the closing parenthesis.
    /// </summary>
    private Dictionary<string, TextValueFragment> ReadMap()
    {
        var map = new Dictionary<string, TextValueFragment>(StringComparer.OrdinalIgnoreCase);
        this.SkipWhiteSpace();
        if (this.Peek() == ')')
        {
            this.Read();
            return map;
        }

        while (true)
        {
            this.SkipWhiteSpace();
            var key = new StringBuilder();
            int c;
            while ((c = this.Read()) != ':')
            {
                if (c < 0 || c == ',' || c == ')')
                    throw new FormatException("Expected : after a map key.");
                key.Append((char)c);
            }

            var keyText = key.ToString().Trim();
            if (keyText.Length == 0)
                throw new FormatException("Expected a map key.");

            this.SkipWhiteSpace();
            map[keyText] = this.ReadDelimited([',', ')']);
            c = this.Read();
            if (c == ')')
                return map;
            if (c != ',')
                throw new FormatException("Expected , or ).");
        }
    }

    /// <summary>
    /// Reads an expression up to one of the stop characters, which is left unread, trimming
    /// trailing white space.
    /// </summary>
    private TextValueFragment ReadDelimited(char[] stops)
    {
        var fragments = new List<TextValueFragment>();
        while (this.ReadFragment(stops) is { } fragment)
            fragments.Add(fragment);

        if (this.Peek() < 0)
            throw new FormatException($"Expected {stops[^1]}.");

        if (fragments.Count > 0 && fragments[^1] is LiteralTextValue last)
        {
            var trimmed = last.Text.TrimEnd();
            if (trimmed.Length == 0)
                fragments.RemoveAt(fragments.Count - 1);
            else
                fragments[^1] = new LiteralTextValue(trimmed);
        }

        return Combine(fragments);
    }

    /// <summary>
    /// Reads indexers [i] after a list or map, and keys .key after a map.
    /// </summary>
    private TextValueFragment ReadMembers(TextValueFragment value)
    {
        while (true)
        {
            var c = this.Peek();
            var type = (value as IEvaluatedValue)?.Type;
            if (c == '[' && type != RuntimeValueType.Scalar)
            {
                this.Read();
                var index = this.ReadDelimited([']']);
                this.Expect(']');
                value = new IndexedTextValue(value, index);
            }
            else if (c == '.' && (type == RuntimeValueType.Map || value is IndexedTextValue or MapKeyTextValue))
            {
                this.Read();
                var next = this.Peek();
                if (next < 0 || !RuntimeVariableName.IsLegalBasicVariableCharacter((char)next))
                {
                    this.Unread('.');
                    return value;
                }

                value = new MapKeyTextValue(value, this.ReadName((char)this.Read()));
            }
            else
            {
                return value;
            }
        }
    }
}
