using System.ComponentModel;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Web.Controls;
using Privobex.Web.Editors;

namespace Privobex.Web.Editors.PropertyEditors
{
    /// <summary>
    /// <see cref="ExtensionEditor"/> for <see cref="PropertyInfo"/>s that are bool values.
    /// </summary>
    public class BoolPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoolPropertyEditor"/> class.
        /// </summary>
        /// <param name="property">Property to edit.</param>
        public BoolPropertyEditor(PropertyInfo property)
            : base(property)
        {
        }

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <returns></returns>
        protected override ISimplePostControl CreateEditorControl()
        {
            // The checkbox label uses the DisplayName attribute when present, otherwise the
            // property name.
            var display = this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name;
            return new AhCheckboxInput(display);
        }

        protected AhCheckboxInput EditorControl => (AhCheckboxInput)base.EditorControl;

        /// <summary>
        /// Reads a value from a <see cref="ExtensibleBase"/> instance and sets the value in an editor (as <see cref="ISimpleControl"/>).
        /// </summary>
        /// <param name="instance">Instance to read value from.</param>
        protected internal override void BindToControl(object instance)
        {
            // Unboxing assumes a bool property; GetEditorInternal only chooses this editor for
            // that type.
            this.EditorControl.Checked = (bool)this.Property.GetValue(instance, null);
        }
        /// <summary>
        /// Reads a value ofrom an editor (as <see cref="ISimpleControl"/>) and sets the value in a <see cref="ExtensibleBase"/> instance.
        /// </summary>
        /// <param name="instance">Instance to write the value to.</param>
        protected internal override void WriteToInstance(object instance)
        {
            this.Property.SetValue(instance, this.EditorControl.Checked, null);
        }

        protected internal override string GetRawValue()
        {
            // Produces "True" or "False" with a capital letter, unlike the lowercase form used by
            // variable templates.
            return this.EditorControl.Checked.ToString();
        }
    }
}
