/*
 * Renders a text input for a source control path argument. Unlike the other path editors, it reads
 * no attribute of its own, and its binding always passes ProviderName, a name resolved in the
 * client-side binding context.
 */
using System;
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans.ArgumentEditors
{
    [Obsolete("Use FieldEditMode; OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    public sealed class SourceControlPathEditor : OperationArgumentEditor
    {
        public SourceControlPathEditor(PropertyInfo property)
            : base(property)
        {
        }
        protected override ISimpleControl BuildEditorHtml()
        {
            var info = ArgumentInfo.Get(this.Property);
            object placeholder = info.PlaceholderText;
            // The same placeholder rule as the other editors applies: attribute text first, then
            // the default value, then "false" for booleans.
            if (placeholder == null && this.Property.PropertyType == typeof(bool))
                placeholder = "false";
            var control = new Element("input") { Attributes = { ["type"] = "text", ["data-bind"] = "planargvalue: " + this.Property.Name + ", scmbrowser: ProviderName" } };
            if (placeholder != null)
                control.Attributes.Add("placeholder", placeholder.ToString());
            return control;
        }
    }
}
