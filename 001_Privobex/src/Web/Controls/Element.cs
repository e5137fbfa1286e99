/*
 * Renders an HTML element: the start tag with class, style and each entry of Attributes, then,
 * unless the tag is a void element, the escaped InnerText, the child controls and the end tag.
 */
namespace Privobex.Web.Controls;

/// <summary>
/// An HTML element with attributes and child controls.
/// </summary>
public class Element : SimpleControl
{
    /// <summary>
    /// These tags have no content or end tag, so InnerText and children are not written for them.
    /// </summary>
    private static readonly HashSet<string> voidElements = new(StringComparer.OrdinalIgnoreCase) { "input", "br", "hr", "img", "meta", "link" };

    public Element(string tagName, params ISimpleControl[] controls)
    {
        ArgumentException.ThrowIfNullOrEmpty(tagName);
        this.TagName = tagName;
        this.Controls.AddRange(controls);
    }

    public string TagName { get; }
    public string? Class { get; set; }
    public string? Style { get; set; }
    /// <summary>
    /// Keys match case-insensitively, so "ID" and "id" refer to the same attribute.
    /// </summary>
    public Dictionary<string, string?> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Gets or sets text written, escaped, before the child controls.
    /// </summary>
    public string? InnerText { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write('<');
        writer.Write(this.TagName);
        writer.WriteAttribute("class", this.Class);
        writer.WriteAttribute("style", this.Style);
        foreach (var attribute in this.Attributes)
            writer.WriteAttribute(attribute.Key, attribute.Value);
        writer.Write('>');

        // For a void tag, any InnerText or child controls are silently dropped.
        if (voidElements.Contains(this.TagName))
            return;

        writer.WriteEncodedText(this.InnerText);
        this.WriteChildren(writer);
        writer.Write("</");
        writer.Write(this.TagName);
        writer.Write('>');
    }
}
