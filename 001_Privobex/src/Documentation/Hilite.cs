/*
 * Marks a piece of text as highlighted. It renders through StandardText's parsing, wrapped in a
 * hilite span in HTML and with no marker in plain text.
 */
namespace Privobex.Documentation;

/// <summary>
/// A highlighted string.
/// </summary>
public sealed class Hilite : StandardText
{
    public Hilite(string text)
        : base(text)
    {
    }

    public override void WriteHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        writer.Write("<span class=\"hilite\">");
        this.WriteInnerHtml(writer);
        writer.Write("</span>");
    }

    public override void WritePlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        this.WriteInnerPlainText(writer);
    }
}
