namespace Privobex.Web.Controls.SimpleHtml;

/// <summary>
/// A div element.
/// </summary>
public sealed class Div(params ISimpleControl[] controls) : Element("div", controls);

/// <summary>
/// A pre element, usually holding <see cref="Element.InnerText"/>.
/// </summary>
public sealed class Pre(params ISimpleControl[] controls) : Element("pre", controls);

/// <summary>
/// An i element holding text.
/// </summary>
public sealed class I : Element
{
    public I(string text) : base("i") => this.InnerText = text;
}
