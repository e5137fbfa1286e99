using System.Collections.Specialized;

namespace Privobex.Web.Controls;

/// <summary>
/// A text box of tags chosen from a list; the tags are posted comma-separated.
/// </summary>
public sealed class TagTextBox(IEnumerable<string> availableTags) : AhInput
{
    public IReadOnlyList<string> AvailableTags { get; } = [.. availableTags];
    public List<string> SelectedTags { get; } = [];
    /// <summary>
    /// Gets the selected tags as posted: comma-separated.
    /// </summary>
    public string Value => string.Join(",", this.SelectedTags);

    public override void ReadPostedValue(NameValueCollection form)
    {
        if (form[this.ID] is not { } value)
            return;

        this.SelectedTags.Clear();
        this.SelectedTags.AddRange(value.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        this.WriteInput(writer, "text", this.Value);
        writer.Write("<datalist");
        writer.WriteAttribute("id", this.ID + "-tags");
        writer.Write('>');
        foreach (var tag in this.AvailableTags)
            new Option(tag, tag).Render(writer);
        writer.Write("</datalist>");
    }
}
