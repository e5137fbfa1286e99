/*
 * Edits a string property: its edit-mode attribute picks a password input or a one- or five-row
 * text area, and EditorControlValue hides which control was built, so binding, writing back and
 * the raw value all go through one path. Empty posted text is stored as null.
 */
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors;

/// <summary>
/// Edits a text property in a text area, multi-line when the property's edit mode says so, or in
/// a password input.
/// </summary>
public class StringPropertyEditor(PropertyInfo property) : PropertyEditor(property)
{
    protected override ISimplePostControl CreateEditorControl()
    {
        // With no edit-mode attribute the text area is single-line; only Multiline gives it five
        // rows.
        var mode = this.Property.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode ?? FieldEditMode.Singleline;
        var placeholder = this.Property.GetCustomAttribute<PlaceholderTextAttribute>()?.Text;
        if (mode == FieldEditMode.Password)
            return new AhPasswordInput { Placeholder = placeholder, Required = this.Property.IsDefined(typeof(RequiredAttribute)) };

        return new AhTextArea
        {
            Multiline = mode == FieldEditMode.Multiline,
            Placeholder = placeholder,
            Required = this.Property.IsDefined(typeof(RequiredAttribute))
        };
    }

    /// <summary>
    /// Gets or sets the text in the control.
    /// </summary>
    protected string? EditorControlValue
    {
        get => this.EditorControl switch
        {
            AhTextArea t => t.Value,
            AhPasswordInput p => p.PasswordValue,
            _ => null
        };
        set
        {
            switch (this.EditorControl)
            {
                case AhTextArea t: t.Value = value; break;
                case AhPasswordInput p: p.PasswordValue = value; break;
            }
        }
    }

    /// <summary>
    /// ToString turns a non-string value into text; a null value leaves the control empty.
    /// </summary>
    protected internal override void BindToControl(object instance) => this.EditorControlValue = this.Property.GetValue(instance)?.ToString();
    /// <summary>
    /// Both empty and null text store null, so clearing the field clears the property rather than
    /// storing an empty string.
    /// </summary>
    protected internal override void WriteToInstance(object instance) => this.Property.SetValue(instance, string.IsNullOrEmpty(this.EditorControlValue) ? null : this.EditorControlValue);
    protected internal override string? GetRawValue() => this.EditorControlValue;
}
