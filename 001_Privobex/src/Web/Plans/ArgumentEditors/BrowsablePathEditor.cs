/*
 * Renders a text input whose data-bind text wires two things: the argument value binding, and a
 * browser configured from the BrowsablePathAttribute on the property. The constructor reads the
 * browser type once. BuildEditorHtml then embeds that type's full name, its assembly name and the
 * editor context's project id in the binding.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans.ArgumentEditors
{
    [Obsolete("Use FieldEditMode; OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class BrowsablePathEditor : OperationArgumentEditor
    {
        Type pathBrowserType;
        public BrowsablePathEditor(PropertyInfo property)
            : base(property)
        {
            // Null when the property lacks BrowsablePathAttribute. BuildEditorHtml reads members
            // of this type, so the attribute is expected to be present.
            this.pathBrowserType = property.GetCustomAttribute<BrowsablePathAttribute>()?.PathBrowserType;
        }
        protected override ISimpleControl BuildEditorHtml()
        {
            static string getTextBoxOptionsJson(BrowsablePathEditor browserTextBox)
            {
                // Example: a property Path, browser type A.B in assembly A and no project id give
                // "planargvalue: Path, scmbrowser: { type: "A.B,A", component:
                // DpContext.FromModel($data).GetData(), applicationId: null }".
                return "planargvalue: " + browserTextBox.Property.Name
                    + ", scmbrowser: { type: \"" + browserTextBox.pathBrowserType.FullName + "," + browserTextBox.pathBrowserType.Assembly.GetName().Name + "\", component: DpContext.FromModel($data).GetData(), applicationId: " + AH.CoalesceString(browserTextBox.EditorContext?.ProjectId, "null") + " }";
            }
            var info = ArgumentInfo.Get(this.Property);
            object placeholder = info.PlaceholderText;
            // A boolean argument with neither placeholder text nor a default value shows "false"
            // as its hint.
            if (placeholder == null && this.Property.PropertyType == typeof(bool))
                placeholder = "false";
            var control = new Element("input") { Attributes = { ["type"] = "text", ["data-bind"] = getTextBoxOptionsJson(this) } };
            if (placeholder != null)
                control.Attributes.Add("placeholder", placeholder.ToString());
            return control;
        }
    }
}
