using System.Reflection;
using Privobex.Extensibility;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors;

/// <summary>
/// Edits a text property in a list that offers the values of its [SuggestableValue]: static values,
/// or those of a suggestion provider, which sees the other values of the form; any other text may
/// be entered too.
/// </summary>
public class SuggestablePropertyEditor(PropertyInfo property) : PropertyEditor(property)
{
    private IComponentConfiguration? configuration;

    protected override ISimplePostControl CreateEditorControl()
    {
        var attribute = this.Property.GetCustomAttribute<SuggestableValueAttribute>()!;
        var select = new Select2 { AllowOptionCreation = true };
        select.Controls.AddRange((attribute.StaticValues ?? []).Select(v => new Option(v, v)));
        if (attribute.SuggestionProvider != null)
        {
            var provider = (ISuggestionProvider)Activator.CreateInstance(attribute.SuggestionProvider)!;
            select.GetOptionsAsync = (text, _) => provider.GetSuggestionsAsync(text ?? string.Empty, this.configuration!, CancellationToken.None).Select(v => new Option(v, v));
        }

        return select;
    }

    private Select2 Select => (Select2)this.EditorControl;

    protected internal override void BindToControl(object instance) => this.Select.SelectedValue = this.Property.GetValue(instance)?.ToString();
    protected internal override void WriteToInstance(object instance) => this.Property.SetValue(instance, string.IsNullOrEmpty(this.Select.SelectedValue) ? null : this.Select.SelectedValue);
    protected internal override string? GetRawValue() => this.Select.SelectedValue;
    protected internal override void ProcessAllValues(IComponentConfiguration configuration) => this.configuration = configuration;
}
