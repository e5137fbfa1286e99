/*
 * Writes its text exactly as given, without the expression parsing StandardText performs. HTML
 * output is only encoded, and a null text becomes empty.
 */
using System.Net;

namespace Privobex.Documentation;

public sealed class UnprocessedText : IRichDescriptionNode
{
    private readonly string text;

    public UnprocessedText(string text)
    {
        this.text = text ?? string.Empty;
    }

    public void WritePlainText(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        writer.Write(this.text);
    }

    public void WriteHtml(TextWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer, nameof(writer));

        WebUtility.HtmlEncode(this.text, writer);
    }
}
