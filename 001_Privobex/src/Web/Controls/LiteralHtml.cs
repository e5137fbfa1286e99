namespace Privobex.Web.Controls;

/// <summary>
/// Text written as is, or escaped when it is plain text.
/// </summary>
public sealed class LiteralHtml(string? text, bool encode) : SimpleControl
{
    public string? Text { get; } = text;
    public bool Encode { get; } = encode;

    /// <summary>
    /// Plain text becomes escaped literal HTML.
    /// </summary>
    public static implicit operator LiteralHtml?(string? text) => text == null ? null : new LiteralHtml(text, true);

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (this.Encode)
            writer.WriteEncodedText(this.Text);
        else
            writer.Write(this.Text);
    }
}
