/*
 * Writes script syntax to a TextWriter, keeping a nesting level and flags for whether output sits
 * at a fresh line or just after a blank line. A statement is written by BeginStatement, then
 * pieces through Write or WriteLiteral, then EndStatement. Blocks and call lists wrap their
 * contents in Enter and Exit pairs that raise and lower the nesting level. Line breaks and
 * indentation depend on Indent, and comments always end their line. WriteLiteral picks between
 * bare text, single or double quotes, and ">>" or ">n>" delimiters by what the value contains.
 */
using Privobex.ExecutionEngine.Variables;

namespace Privobex.ExecutionEngine;

public sealed class ScriptWriter(TextWriter writer)
{
    /// <summary>
    /// Nesting depth raised by EnterBlock and EnterCallList. Indentation is currentLevel times
    /// TabSize spaces.
    /// </summary>
    private int currentLevel;
    /// <summary>
    /// True right after EnsureNewLine, so a second call does not start another line. Every write
    /// clears it.
    /// </summary>
    private bool newLine;
    /// <summary>
    /// Lets EnsureBlankLine skip a second blank line in a row. It is set just after "{" or "(" so
    /// no blank line follows an opening bracket.
    /// </summary>
    private bool hasBlankLine;

    public int TabSize { get; set; }
    public bool Indent { get; set; }

    /// <summary>
    /// The delimiters are the characters that end a value where it is written. A bare value must
    /// not contain any of them in its literal text.
    /// </summary>
    public void WriteLiteral(string literal, params char[] delimiters)
    {
        ArgumentNullException.ThrowIfNull(literal);
        ArgumentNullException.ThrowIfNull(delimiters);

        this.newLine = false;

        // empty string
        if (literal == string.Empty)
        {
            writer.Write("\"\"");
            return;
        }

        bool multiLine = literal.Contains('\n');
        bool containsComments = literal.Contains('#') || literal.Contains("/*");
        bool containsQuote = literal.Contains('\'');
        bool containsDoubleQuote = literal.Contains('"');
        // A value with leading or trailing whitespace, or one starting with a quote character, is
        // never written bare.
        bool mightBeImplicit = !char.IsWhiteSpace(literal[0]) && !char.IsWhiteSpace(literal[^1]) && literal[0] != '"' && literal[0] != '\'';

        // try to see if the literal parses as a simple string (no variable expansions, etc.)
        if (mightBeImplicit)
        {
            try
            {
                // Only the literal text parts from ProcessedString.Parse are checked. With
                // delimiters ',' and ')', "a,b" fails here and goes on to double quotes, and a
                // parse error also rules out the bare form.
                mightBeImplicit = ProcessedString.Parse(literal).Values.OfType<LiteralTextValue>().All(v => IsProperImplicitValue(v.Text, delimiters));
            }
            catch
            {
                mightBeImplicit = false;
            }
        }

        // if it might be an implicit literal *and* doesn't contain any comments, just write it out without quotes
        if (mightBeImplicit)
        {
            // it can contain quotes in the middle of the string, you can do this: echo() - I can't believe "it works"; some things never change.
            writer.Write(literal);
            return;
        }

        // straightforward to output as either single or double quoted
        if (!multiLine && !containsDoubleQuote)
        {
            writer.Write('"');
            writer.Write(literal);
            writer.Write('"');
            return;
        }
        // A single-line value holding a double quote but no single quote goes in single quotes:
        // say "hi" becomes 'say "hi"'.
        if (!multiLine && !containsQuote)
        {
            writer.Write('\'');
            writer.Write(literal);
            writer.Write('\'');
            return;
        }

        // really straightforward implementation with no funny characters
        if (!literal.Contains(">>") && !literal.EndsWith('>'))
        {
            writer.Write(">>");
            writer.Write(literal);
            writer.Write(">>");
            return;
        }

        // Tries ">0>", ">1>" and so on up to ">1000>" until a sentinel is found that is not in the
        // text, and throws after that. A text containing ">0>" is written between ">1>" markers.
        int sentinelSeed = 0;
        string sentinel = ">" + sentinelSeed + ">";
        while (literal.Contains(sentinel))
        {
            sentinelSeed++;
            if (sentinelSeed > 1000)
                throw new ArgumentException("Cannot generate unique sentinel.");

            sentinel = ">" + sentinelSeed + ">";
        }

        writer.Write(sentinel);
        // Line breaks are changed to Environment.NewLine only in this sentinel form.
        writer.Write(literal.Replace("\n", Environment.NewLine));
        writer.Write(sentinel);
        this.hasBlankLine = false;
    }

    public void WriteComment(string comment)
    {
        ArgumentNullException.ThrowIfNull(comment);

        // Each line of the comment gets its own "# " prefix. Any '\r' is removed so CRLF input
        // leaves no carriage returns in the output.
        var lines = comment.Split('\n');

        foreach (string commentLine in lines)
        {
            this.EnsureNewLine(true);
            writer.Write('#');
            writer.Write(' ');
            writer.Write(commentLine.Replace("\r", string.Empty));
            this.newLine = false;
            // A comment runs to the end of its line, so it is ended even when nothing is indented.
            if (!this.Indent)
                writer.WriteLine();
        }
        // Ends the last comment line when indenting, without indenting the line that follows.
        this.EnsureNewLine(false);
        this.hasBlankLine = false;
    }

    public void EnterBlock()
    {
        this.EnsureNewLine(true);
        writer.Write('{');
        this.newLine = false;
        // The level goes up after the brace is written, so the brace keeps the outer indent and
        // the contents are one step deeper.
        this.currentLevel++;
        this.EnsureNewLine(false);
        this.hasBlankLine = true;
    }
    public void ExitBlock()
    {
        // The level goes down before the brace is written, so "}" lines up with its "{". Calls
        // must pair with EnterBlock, and a negative level gives no indentation.
        this.currentLevel--;
        this.EnsureNewLine(true);
        writer.Write('}');
        this.newLine = false;
        this.EnsureNewLine(false);
        this.hasBlankLine = false;
    }

    public void EnterCallList()
    {
        this.EnsureNewLine(true);
        writer.Write('(');
        this.newLine = false;
        this.currentLevel++;
        this.EnsureNewLine(false);
        this.hasBlankLine = true;
    }

    /// <summary>
    /// Unlike ExitBlock, no new line follows ")", so EndStatement can put ';' right after it.
    /// </summary>
    public void ExitCallList()
    {
        this.currentLevel--;
        this.EnsureNewLine(true);
        writer.Write(')');
        this.newLine = false;
        this.hasBlankLine = false;
    }

    public void BeginStatement()
    {
        this.EnsureNewLine(true);
        this.hasBlankLine = false;
    }

    public void EndStatement()
    {
        writer.Write(';');
        this.newLine = false;
        this.EnsureNewLine(false);
        this.hasBlankLine = false;
    }

    /// <summary>
    /// Writes at most one blank line between other writes, and writes it even when Indent is off.
    /// </summary>
    public void EnsureBlankLine()
    {
        if (!this.hasBlankLine)
        {
            this.EnsureNewLine(false);
            writer.WriteLine();
            this.hasBlankLine = true;
        }
    }

    public void Write(string s)
    {
        writer.Write(s);
        this.newLine = false;
        this.hasBlankLine = false;
    }
    public void Write(char c)
    {
        writer.Write(c);
        this.newLine = false;
        this.hasBlankLine = false;
    }

    public void WriteAssignment(RuntimeVariableName variableName, string variableValue)
    {
        writer.Write(variableName.ToString());
        writer.Write(" = ");
        // The value is written with ';' as its delimiter, so a value containing ';' is quoted.
        this.WriteLiteral(variableValue, ';');
    }
    public void WriteAssignment(string targetExpression, string variableValue)
    {
        this.WriteLiteral(targetExpression, '=');
        writer.Write(" = ");
        this.WriteLiteral(variableValue, ';');
    }

    /// <summary>
    /// Each argument starts on its own indented line as "name: value", with ',' and ')' as the
    /// value's delimiters.
    /// </summary>
    public void WriteCallArgument(string argumentName, string argumentValue)
    {
        this.EnsureNewLine(true);
        writer.Write(argumentName);
        writer.Write(':');
        writer.Write(' ');
        this.WriteLiteral(argumentValue, ',', ')');
        this.newLine = false;
        this.hasBlankLine = false;
    }

    /// <summary>
    /// Written as "name =&gt; value", which marks an out argument in the call list.
    /// </summary>
    public void WriteOutArgument(string argumentName, string argumentValue)
    {
        this.EnsureNewLine(true);
        writer.Write(argumentName);
        writer.Write(" => ");
        this.WriteLiteral(argumentValue, ',', ')');
        this.newLine = false;
        this.hasBlankLine = false;
    }

    /// <summary>
    /// Writes a parenthesised argument list: the named arguments, then the out arguments, comma
    /// separated.
    /// </summary>
    internal void WriteCallArguments(IReadOnlyDictionary<string, string> arguments, IReadOnlyDictionary<string, RuntimeVariableName> outArguments)
    {
        // One first flag spans both loops, so a comma always sits between the last named argument
        // and the first out argument. For a:1 and out r:$x the list reads "(", "a: 1", ",", "r =>
        // $x", ")".
        bool first = true;
        this.EnterCallList();
        foreach (var arg in arguments)
        {
            if (!first)
                this.Write(',');
            else
                first = false;

            this.WriteCallArgument(arg.Key, arg.Value);
        }
        foreach (var arg in outArguments)
        {
            if (!first)
                this.Write(',');
            else
                first = false;

            this.WriteOutArgument(arg.Key, arg.Value.ToString());
        }
        this.ExitCallList();
    }

    /// <summary>
    /// Starts a new line only when Indent is on and output is not already at one, then pads when
    /// asked. At level 2 with TabSize 4 that is 8 spaces. With Indent off nothing is written, but
    /// newLine is still set.
    /// </summary>
    private void EnsureNewLine(bool indent)
    {
        if (this.Indent && !this.newLine)
            writer.WriteLine();

        this.newLine = true;

        if (this.Indent && indent)
        {
            for (int i = 0; i < (this.currentLevel * this.TabSize); i++)
            {
                writer.Write(' ');
            }
        }
    }

    private static bool IsProperImplicitValue(string value, char[] delimiters)
    {
        if (value.IndexOfAny(delimiters) >= 0)
            return false;

        if (value.Contains('\n'))
            return false;

        if (value.Contains('#') || value.Contains("/*"))
            return false;

        return true;
    }
}
