namespace Privobex.Web.Controls;

public enum InfoBoxType
{
    Information,
    Warning,
    Error,
    Success
}

/// <summary>
/// A box that sets its content apart as information, a warning, an error or a success.
/// </summary>
public sealed class InfoBox : SimpleControl
{
    public InfoBox(InfoBoxType type, params ISimpleControl[] controls)
    {
        this.Type = type;
        this.Controls.AddRange(controls);
    }

    public InfoBoxType Type { get; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<div");
        writer.WriteAttribute("class", "info-box " + this.Type.ToString().ToLowerInvariant());
        writer.Write('>');
        this.WriteChildren(writer);
        writer.Write("</div>");
    }
}
