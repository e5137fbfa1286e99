/*
 * Writes a labelled form row: the escaped label, the one control passed in, kept as a child so
 * post and validation walks reach it, then optional help text in its own div.
 */
namespace Privobex.Web.Controls;

/// <summary>
/// A labelled field of a form: its label, its control and optional help text.
/// </summary>
public sealed class SlimFormField : SimpleControl
{
    public SlimFormField(string label, ISimpleControl control)
    {
        this.Label = label;
        // A null control throws here, not at render time; the text constructor wraps its string as
        // escaped LiteralHtml.
        this.Controls.Add(control ?? throw new ArgumentNullException(nameof(control)));
    }
    public SlimFormField(string label, string text) : this(label, new LiteralHtml(text, true))
    {
    }

    public string Label { get; }
    public ISimpleControl? HelpText { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<div class=\"slim-form-field\"><label>");
        writer.WriteEncodedText(this.Label);
        writer.Write("</label><div class=\"field\">");
        this.WriteChildren(writer);
        if (this.HelpText != null)
        {
            writer.Write("<div class=\"help-text\">");
            this.HelpText.Render(writer);
            writer.Write("</div>");
        }
        writer.Write("</div></div>");
    }
}
