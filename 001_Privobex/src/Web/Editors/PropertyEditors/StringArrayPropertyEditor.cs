using System.Reflection;
using Privobex.ExecutionEngine.Variables;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors;

/// <summary>
/// Edits a list of strings in a multi-line text area, one item per line; blank lines are dropped.
/// </summary>
public class StringArrayPropertyEditor(PropertyInfo property) : PropertyEditor(property)
{
    protected override ISimplePostControl CreateEditorControl() => new AhTextArea { Multiline = true };

    private AhTextArea TextArea => (AhTextArea)this.EditorControl;

    private string[] Items => (this.TextArea.Value ?? string.Empty).Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    protected internal override void BindToControl(object instance) => this.TextArea.Value = string.Join("\n", (string[]?)this.Property.GetValue(instance) ?? []);
    protected internal override void WriteToInstance(object instance) => this.Property.SetValue(instance, this.Items.Length > 0 ? this.Items : null);
    /// <summary>
    /// The items as a list expression, @(a, b).
    /// </summary>
    protected internal override string? GetRawValue() => new ArrayTextValue(this.Items.Select(i => new LiteralTextValue(i))).ToString();
}
