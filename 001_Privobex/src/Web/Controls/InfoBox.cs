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
public sealed class InfoBox(InfoBoxType type, params ISimpleControl[] controls) : SimpleControl
{
    public InfoBoxType Type { get; } = type;

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<div");
        writer.WriteAttribute("class", "info-box " + this.Type.ToString().ToLowerInvariant());
        writer.Write('>');
        foreach (var control in controls)
            control.Render(writer);
        writer.Write("</div>");
    }
}
