namespace Privobex.Web.Controls;

/// <summary>
/// A container that writes its child controls one after another.
/// </summary>
public class SimplePageControl : SimpleControl
{
    public SimplePageControl()
    {
    }
    public SimplePageControl(params ISimpleControl[] controls) => this.Controls.AddRange(controls);

    protected override void WriteHtml(SlimHtmlTextWriter writer) => this.WriteChildren(writer);
}
