using System;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Web.Controls;

namespace Privobex.Web.Editors.PropertyEditors
{
    /// <summary>
    /// <see cref="ExtensionEditor"/> for <see cref="PropertyInfo"/>s that are int values.
    /// </summary>
    public class IntPropertyEditor : StringPropertyEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntPropertyEditor"/> class.
        /// </summary>
        public IntPropertyEditor(PropertyInfo property)
            : base(property)
        {
        }


        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <returns></returns>
        protected override ISimplePostControl CreateEditorControl()
        {
            var val = base.CreateEditorControl();
            // The Integer validation applies only when the base editor produced a text area.
            if (val is AhTextArea txt)
                txt.Type = ValidationType.Integer;

            return val;
        }

        /// <summary>
        /// Reads a value ofrom an editor (as <see cref="ISimpleControl"/>) and sets the value in a <see cref="ExtensibleBase"/> instance.
        /// </summary>
        /// <param name="instance">Instance to write the value to.</param>
        protected internal override void WriteToInstance(object instance)
        {
            // Empty or non-numeric input stores 0.
            this.Property.SetValue(instance, AH.ParseInt(this.EditorControlValue) ?? default(int), null);
        }

        protected internal override string GetRawValue()
        {
            // Non-numeric input gives null, so other editors see a missing value.
            return AH.ParseInt(this.EditorControlValue)?.ToString();
        }
    }
}
