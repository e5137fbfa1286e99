/*
 * Renders a piece of text that may contain variable expressions. It tries ProcessedString.Parse on
 * each write and renders the resulting fragments, giving variables, map keys, function calls and
 * arrays their own spans in HTML. When parsing throws, the raw text is written instead,
 * HTML-encoded for HTML output. Public writers call the protected inner writers, so subclasses
 * such as Hilite can add markup around the same content.
 */
using System.Net;
using Privobex.ExecutionEngine.Variables;

namespace Privobex.Documentation;

public class StandardText(string text) : IRichDescriptionNode
{
    /// <summary>
    /// A null text is stored as empty, so Text is never null.
    /// </summary>
    public string Text { get; } = text ?? string.Empty;

    public virtual void WritePlainText(TextWriter writer)
        => this.WriteInnerPlainText(writer);

    public virtual void WriteHtml(TextWriter writer)
        => this.WriteInnerHtml(writer);

    protected virtual void WriteInnerPlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        // The text is parsed again on every call; nothing is cached between writes.
        var processedString = this.TryParseText();
        if (processedString != null)
        {
            foreach (var item in processedString.Values)
            {
                WritePlainText(item, writer);
            }
        }
        else
        {
            writer.Write(this.Text);
        }
    }
    protected virtual void WriteInnerHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        var processedString = this.TryParseText();
        if (processedString != null)
        {
            foreach (var item in processedString.Values)
            {
                WriteHtml(item, writer);
            }
        }
        else
        {
            WebUtility.HtmlEncode(this.Text, writer);
        }
    }
    /// <summary>
    /// Any exception from parsing is swallowed and reported as null, which makes the callers fall
    /// back to the literal text.
    /// </summary>
    private ProcessedString? TryParseText()
    {
        try
        {
            return ProcessedString.Parse(this.Text);
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// Rebuilds the expression text from the fragment tree, rendering each part recursively. An
    /// indexed value becomes value[index], a map key map.key, a function name(arg1, arg2) and an
    /// array @(item1, item2). Literal text is written as is, and a fragment of any other type
    /// writes nothing.
    /// </summary>
    private static void WritePlainText(TextValueFragment value, TextWriter writer)
    {
        if (value is LiteralTextValue l)
        {
            writer.Write(l.Text);
        }
        else if (value is VariableTextValue v)
        {
            writer.Write(v.VariableName.ToString());
        }
        else if (value is IndexedTextValue i)
        {
            WritePlainText(i.Value, writer);
            writer.Write('[');
            WritePlainText(i.Index, writer);
            writer.Write(']');
        }
        else if (value is MapKeyTextValue m)
        {
            WritePlainText(m.Map, writer);
            writer.Write('.');
            writer.Write(m.Key);
        }
        else if (value is FunctionTextValue f)
        {
            writer.Write(f.FunctionName.ToString());
            writer.Write('(');

            bool first = true;
            foreach (var arg in f.Arguments)
            {
                if (!first)
                {
                    writer.Write(", ");
                }
                else
                {
                    first = false;
                }

                WritePlainText(arg, writer);
            }

            writer.Write(')');
        }
        else if (value is ArrayTextValue a)
        {
            writer.Write("@(");

            bool first = true;
            foreach (var item in a.Items)
            {
                if (!first)
                {
                    writer.Write(", ");
                }
                else
                {
                    first = false;
                }

                WritePlainText(item, writer);
            }

            writer.Write(')');
        }
    }
    /// <summary>
    /// Same structure as the plain-text writer, but literals and names are HTML-encoded and
    /// expression parts are wrapped in variable spans. A map key reference is one span holding both
    /// map and key. For a function, the name with its opening parenthesis and the closing
    /// parenthesis each get a span, while arguments stay outside so their own fragments are marked
    /// separately. Indexed values add no span of their own.
    /// </summary>
    private static void WriteHtml(TextValueFragment value, TextWriter writer)
    {
        if (value is LiteralTextValue l)
        {
            writer.Write(WebUtility.HtmlEncode(l.Text));
        }
        else if (value is IndexedTextValue i)
        {
            WriteHtml(i.Value, writer);
            writer.Write('[');
            WriteHtml(i.Index, writer);
            writer.Write(']');
        }
        else if (value is MapKeyTextValue m)
        {
            writer.Write("<span class=\"variable\">");
            WriteHtml(m.Map, writer);
            writer.Write('.');
            WebUtility.HtmlEncode(m.Key, writer);
            writer.Write("</span>");
        }
        else if (value is VariableTextValue v)
        {
            writer.Write("<span class=\"variable\">");
            writer.Write(WebUtility.HtmlEncode(v.VariableName.ToString()));
            writer.Write("</span>");
        }
        else if (value is FunctionTextValue f)
        {
            writer.Write("<span class=\"variable\">");
            writer.Write(WebUtility.HtmlEncode(f.FunctionName.ToString()));
            writer.Write('(');
            writer.Write("</span>");

            bool first = true;
            foreach (var arg in f.Arguments)
            {
                if (!first)
                {
                    writer.Write(", ");
                }
                else
                {
                    first = false;
                }

                WriteHtml(arg, writer);
            }

            writer.Write("<span class=\"variable\">");
            writer.Write(')');
            writer.Write("</span>");
        }
        else if (value is ArrayTextValue a)
        {
            // As with functions, only the @( and ) delimiters are marked, leaving items to mark
            // themselves.
            writer.Write("<span class=\"variable\">");
            writer.Write("@(");
            writer.Write("</span>");

            bool first = true;
            foreach (var item in a.Items)
            {
                if (!first)
                {
                    writer.Write(", ");
                }
                else
                {
                    first = false;
                }

                WriteHtml(item, writer);
            }

            writer.Write("<span class=\"variable\">");
            writer.Write(')');
            writer.Write("</span>");
        }
    }
}
