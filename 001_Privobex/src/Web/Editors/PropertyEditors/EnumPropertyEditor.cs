using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Editors.PropertyEditors
{
    /// <summary>
    /// <see cref="ExtensionEditor"/> for <see cref="PropertyInfo"/>s that are enums.
    /// </summary>
    public class EnumPropertyEditor : PropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumPropertyEditor"/> class.
        /// </summary>
        /// <param name="property">Property to edit.</param>
        public EnumPropertyEditor(PropertyInfo property)
            : base(property)
        {
        }

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <returns></returns>
        protected override ISimplePostControl CreateEditorControl()
        {
            return new Select(
                from f in Property.PropertyType.GetFields(BindingFlags.Public | BindingFlags.Static)
                select new { f.Name, TextAttribute = f.GetCustomAttribute<DescriptionAttribute>(), Value = (int)f.GetValue(null) } into f
                select new { Name = f.TextAttribute != null ? f.TextAttribute.Description : f.Name, f.Value } into f
                select new Option(f.Name, f.Value.ToString())
            );
        }

        protected Select EditorControl => (Select)base.EditorControl;

        /// <summary>
        /// Reads a value from a <see cref="ExtensibleBase"/> instance and sets the value in an editor (as <see cref="ISimpleControl"/>).
        /// </summary>
        /// <param name="instance">Instance to read value from.</param>
        protected internal override void BindToControl(object instance)
        {
            // The stored enum is matched to an option by its integer value, so members sharing a
            // value show up as one choice.
            this.EditorControl.SelectedValue = Convert.ToInt32(Property.GetValue(instance, null)).ToString();
        }
        /// <summary>
        /// Reads a value ofrom an editor (as <see cref="ISimpleControl"/>) and sets the value in a <see cref="ExtensibleBase"/> instance.
        /// </summary>
        /// <param name="instance">Instance to write the value to.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // No selection leaves the property unchanged instead of resetting it.
            if (!string.IsNullOrEmpty(this.EditorControl.SelectedValue))
                Property.SetValue(instance, int.Parse(this.EditorControl.SelectedValue), null);
        }

        protected internal override string GetRawValue()
        {
            // A value that does not parse becomes null instead of throwing.
            return AH.ParseInt(this.EditorControl.SelectedValue)?.ToString();
        }
    }
}
