using System.ComponentModel;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors;

/// <summary>
/// Edits one property of an extension: a labelled field whose control is bound to the property's
/// value and whose posted value is written back to it.
/// </summary>
public abstract class PropertyEditor
{
    private ISimplePostControl? editorControl;

    protected PropertyEditor(PropertyInfo property) => this.Property = property ?? throw new ArgumentNullException(nameof(property));

    public PropertyInfo Property { get; }

    /// <summary>
    /// Gets the editor's control, created on first use.
    /// </summary>
    protected ISimplePostControl EditorControl => this.editorControl ??= this.CreateEditorControl();

    protected abstract ISimplePostControl CreateEditorControl();
    protected internal abstract void BindToControl(object instance);
    protected internal abstract void WriteToInstance(object instance);
    /// <summary>
    /// Gets the posted value as text, as the other editors see it.
    /// </summary>
    protected internal abstract string? GetRawValue();
    /// <summary>
    /// Called after a post with the raw values of every property of the extension.
    /// </summary>
    protected internal virtual void ProcessAllValues(IComponentConfiguration configuration)
    {
    }

    /// <summary>
    /// Gets the labelled field: the property's display name, its control and its description.
    /// </summary>
    public ISimpleControl GetFormField()
    {
        var label = this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name;
        return new SlimFormField(label + ":", this.EditorControl)
        {
            HelpText = (LiteralHtml?)this.Property.GetCustomAttribute<DescriptionAttribute>()?.Description
        };
    }
}
