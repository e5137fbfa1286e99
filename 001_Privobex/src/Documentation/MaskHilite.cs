/*
 * Describes an include/exclude mask in English, such as "a, b, or c except d". Each mask string
 * becomes a StandardText, so it gets that class's parsing and encoding. Both output forms share
 * one Write routine that receives the per-item write action, and HTML output wraps the whole
 * phrase in a single hilite span.
 */
namespace Privobex.Documentation;

public sealed class MaskHilite : IRichDescriptionNode
{
    private readonly StandardText[] includes;
    private readonly StandardText[] excludes;

    public MaskHilite(IEnumerable<string>? includes, IEnumerable<string>? excludes)
    {
        // Null lists become empty arrays; an empty include list later reads as top-level items.
        this.includes = (includes ?? []).Select(s => new StandardText(s)).ToArray();
        this.excludes = (excludes ?? []).Select(s => new StandardText(s)).ToArray();
    }

    /// <summary>
    /// The casts pick the IEnumerable constructor rather than calling this one again.
    /// </summary>
    public MaskHilite(string[] includes, string[] excludes)
        : this((IEnumerable<string>)includes, (IEnumerable<string>)excludes)
    {
    }

    public void WritePlainText(TextWriter writer) => Write(writer, t => t.WritePlainText(writer));
    public void WriteHtml(TextWriter writer)
    {
        writer.Write("<span class=\"hilite\">");
        Write(writer, t => t.WriteHtml(writer));
        writer.Write("</span>");
    }

    /// <summary>
    /// Lists of one, two and more items read as "a", "a or b" and "a, b, or c". For example,
    /// includes *.txt and *.log with exclude temp produce "*.txt or *.log except temp". The except
    /// clause is added only when there is at least one exclude.
    /// </summary>
    private void Write(TextWriter writer, Action<StandardText> writeMethod)
    {
        if (includes.Length == 0)
        {
            writer.Write("top-level items");
        }
        else if (includes.Length == 1)
        {
            writeMethod(includes[0]);
        }
        else if (includes.Length == 2)
        {
            writeMethod(includes[0]);
            writer.Write(" or ");
            writeMethod(includes[1]);
        }
        else
        {
            for (int i = 0; i < includes.Length - 1; i++)
            {
                writeMethod(includes[i]);
                writer.Write(", ");
            }

            writer.Write("or ");
            writeMethod(includes[includes.Length - 1]);
        }

        if (excludes.Length > 0)
        {
            writer.Write(" except ");

            if (excludes.Length == 1)
            {
                writeMethod(excludes[0]);
            }
            else if (excludes.Length == 2)
            {
                writeMethod(excludes[0]);
                writer.Write(" or ");
                writeMethod(excludes[1]);
            }
            else
            {
                for (int i = 0; i < excludes.Length - 1; i++)
                {
                    writeMethod(excludes[i]);
                    writer.Write(", ");
                }

                writer.Write("or ");
                writeMethod(excludes[excludes.Length - 1]);
            }
        }
    }
}
