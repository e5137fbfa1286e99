using System.Net;
using System.Text;

namespace Privobex.Web.Controls;

/// <summary>
/// Writes a page's HTML to an underlying writer.
/// </summary>
public sealed class SlimHtmlTextWriter(TextWriter writer) : TextWriter
{
    public override Encoding Encoding => writer.Encoding;

    public override void Write(char value) => writer.Write(value);
    public override void Write(string? value) => writer.Write(value);

    /// <summary>
    /// Writes text with the characters that mean something in HTML escaped.
    /// </summary>
    public void WriteEncodedText(string? text) => writer.Write(WebUtility.HtmlEncode(text));
    /// <summary>
    /// Writes name="value" with a leading space and the value escaped; a null value writes nothing.
    /// </summary>
    public void WriteAttribute(string name, string? value)
    {
        if (value == null)
            return;

        writer.Write(' ');
        writer.Write(name);
        writer.Write("=\"");
        writer.Write(WebUtility.HtmlEncode(value));
        writer.Write('"');
    }
}
