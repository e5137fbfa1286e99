using System.Collections.Specialized;
using System.Globalization;

namespace Privobex.Web.Controls;

/// <summary>
/// Kinds of value a text field accepts.
/// </summary>
public enum ValidationType
{
    Text,
    Integer
}

/// <summary>
/// Base of the form inputs: an input named by its ID whose value is read back from the post.
/// </summary>
public abstract class AhInput : SimpleControl, ISimplePostControl
{
    public bool Required { get; set; }
    public string? Placeholder { get; set; }

    public abstract void ReadPostedValue(NameValueCollection form);

    protected void WriteInput(SlimHtmlTextWriter writer, string type, string? value)
    {
        writer.Write("<input");
        writer.WriteAttribute("type", type);
        writer.WriteAttribute("id", this.ID);
        writer.WriteAttribute("name", this.ID);
        writer.WriteAttribute("value", value);
        writer.WriteAttribute("placeholder", this.Placeholder);
        if (this.Required)
            writer.Write(" required");
        writer.Write('>');
    }
}

/// <summary>
/// A single-line text input.
/// </summary>
public class AhTextInput : AhInput
{
    public string? Value { get; set; }

    public override void ReadPostedValue(NameValueCollection form)
    {
        if (form[this.ID] is { } value)
            this.Value = value;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer) => this.WriteInput(writer, "text", this.Value);
}

/// <summary>
/// A hidden input.
/// </summary>
public sealed class AhHiddenInput : AhTextInput
{
    protected override void WriteHtml(SlimHtmlTextWriter writer) => this.WriteInput(writer, "hidden", this.Value);
}

/// <summary>
/// A password input; the password is never written back to the page.
/// </summary>
public sealed class AhPasswordInput : AhInput
{
    public string? PasswordValue { get; set; }

    public override void ReadPostedValue(NameValueCollection form)
    {
        if (form[this.ID] is { } value)
            this.PasswordValue = value;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer) => this.WriteInput(writer, "password", null);
}

/// <summary>
/// A text area, single-line unless <see cref="Multiline"/>; with <see cref="ValidationType.Integer"/>
/// it accepts only an integer, or nothing.
/// </summary>
public sealed class AhTextArea : AhInput, IValidatingControl
{
    public string? Value { get; set; }
    public ValidationType Type { get; set; }
    public bool Multiline { get; set; }
    public string? ValidationError { get; private set; }

    public override void ReadPostedValue(NameValueCollection form)
    {
        if (form[this.ID] is not { } value)
            return;

        this.Value = value;
        this.ValidationError = this.Type == ValidationType.Integer && value.Length > 0 && !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)
            ? $"\"{value}\" is not an integer."
            : null;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<textarea");
        writer.WriteAttribute("id", this.ID);
        writer.WriteAttribute("name", this.ID);
        writer.WriteAttribute("rows", this.Multiline ? "5" : "1");
        writer.WriteAttribute("placeholder", this.Placeholder);
        if (this.Type == ValidationType.Integer)
            writer.WriteAttribute("data-validate", "integer");
        if (this.Required)
            writer.Write(" required");
        writer.Write('>');
        writer.WriteEncodedText(this.Value);
        writer.Write("</textarea>");
    }
}

/// <summary>
/// A checkbox with its label; an unchecked box is absent from the post.
/// </summary>
public sealed class AhCheckboxInput(string? label) : AhInput
{
    public string? Label { get; } = label;
    public bool Checked { get; set; }

    public override void ReadPostedValue(NameValueCollection form) => this.Checked = form[this.ID] is "on" or "true" or "True";

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<label><input type=\"checkbox\"");
        writer.WriteAttribute("id", this.ID);
        writer.WriteAttribute("name", this.ID);
        if (this.Checked)
            writer.Write(" checked");
        writer.Write('>');
        writer.WriteEncodedText(this.Label);
        writer.Write("</label>");
    }
}

/// <summary>
/// An option of a select list.
/// </summary>
public sealed class Option(string text, string value) : SimpleControl
{
    public string Text { get; } = text;
    public string Value { get; } = value;
    public bool Selected { get; set; }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<option");
        writer.WriteAttribute("value", this.Value);
        if (this.Selected)
            writer.Write(" selected");
        writer.Write('>');
        writer.WriteEncodedText(this.Text);
        writer.Write("</option>");
    }
}

/// <summary>
/// A drop-down list of options.
/// </summary>
public class Select : AhInput
{
    public Select()
    {
    }
    public Select(IEnumerable<Option> options) => this.Controls.AddRange(options);

    public string? SelectedValue { get; set; }

    public override void ReadPostedValue(NameValueCollection form)
    {
        if (form[this.ID] is { } value)
            this.SelectedValue = value;
    }

    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        writer.Write("<select");
        writer.WriteAttribute("id", this.ID);
        writer.WriteAttribute("name", this.ID);
        this.WriteSelectAttributes(writer);
        writer.Write('>');
        foreach (var option in this.Controls.OfType<Option>())
        {
            option.Selected = this.IsSelected(option.Value);
            option.Render(writer);
        }
        writer.Write("</select>");
    }

    protected virtual void WriteSelectAttributes(SlimHtmlTextWriter writer)
    {
    }
    protected virtual bool IsSelected(string value) => value == this.SelectedValue;
}

/// <summary>
/// A searchable list that may allow several choices and new entries, and may load its options
/// on demand.
/// </summary>
public sealed class Select2 : Select
{
    public bool AllowMultiple { get; set; }
    public bool AllowOptionCreation { get; set; }
    public string[]? SelectedValues { get; set; }
    /// <summary>
    /// Gets or sets the source of the options loaded on demand, given the typed text and a context.
    /// </summary>
    public Func<string?, object?, IAsyncEnumerable<Option>>? GetOptionsAsync { get; set; }

    public override void ReadPostedValue(NameValueCollection form)
    {
        var values = form.GetValues(this.ID);
        if (values == null)
            return;

        this.SelectedValues = values;
        this.SelectedValue = values.FirstOrDefault();
    }

    /// <summary>
    /// A selected value that is not among the options is written as an option too, so the form
    /// posts back the value it was given.
    /// </summary>
    protected override void WriteHtml(SlimHtmlTextWriter writer)
    {
        var values = this.AllowMultiple ? this.SelectedValues ?? [] : new[] { this.SelectedValue };
        var options = this.Controls.OfType<Option>().Select(o => o.Value).ToHashSet();
        this.Controls.AddRange(values.Where(v => !string.IsNullOrEmpty(v) && !options.Contains(v)).Select(v => new Option(v!, v!)));
        base.WriteHtml(writer);
    }

    protected override void WriteSelectAttributes(SlimHtmlTextWriter writer)
    {
        if (this.AllowMultiple)
            writer.Write(" multiple");
        if (this.AllowOptionCreation)
            writer.WriteAttribute("data-tags", "true");
    }
    protected override bool IsSelected(string value) => this.AllowMultiple ? this.SelectedValues?.Contains(value) == true : base.IsSelected(value);
}
