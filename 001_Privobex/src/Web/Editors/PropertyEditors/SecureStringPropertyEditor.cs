using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors;

/// <summary>
/// Edits a secure string in a password input. The stored value is never written to the page, and
/// an empty post leaves it unchanged.
/// </summary>
public class SecureStringPropertyEditor(PropertyInfo property) : PropertyEditor(property)
{
    protected override ISimplePostControl CreateEditorControl() => new AhPasswordInput { Placeholder = "(unchanged)" };

    private AhPasswordInput Input => (AhPasswordInput)this.EditorControl;

    protected internal override void BindToControl(object instance) => this.Input.PasswordValue = null;
    protected internal override void WriteToInstance(object instance)
    {
        if (!string.IsNullOrEmpty(this.Input.PasswordValue))
            this.Property.SetValue(instance, AH.CreateSecureString(this.Input.PasswordValue));
    }
    protected internal override string? GetRawValue() => this.Input.PasswordValue;
}
