/*
 * Renders a text input for a path argument, bound both to the argument value and to a file
 * browser. The browser's files option comes from FilePathEditorAttribute on the property and is
 * read once, in the constructor.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans.ArgumentEditors
{
    [Obsolete("Use FieldEditMode; OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class FilePathArgumentEditor : OperationArgumentEditor
    {
        private readonly bool incluseFiles;
        public FilePathArgumentEditor(PropertyInfo prop)
            : base(prop)
        {
            // A missing attribute leaves the flag false.
            this.incluseFiles = prop.GetCustomAttribute<FilePathEditorAttribute>()?.IncludeFiles ?? false;
        }
        protected override ISimpleControl BuildEditorHtml()
        {
            var info = ArgumentInfo.Get(this.Property);
            object placeholder = info.PlaceholderText;
            // PlaceholderTextAttribute wins, then DefaultValueAttribute. A boolean with neither
            // gets "false".
            if (placeholder == null && this.Property.PropertyType == typeof(bool))
                placeholder = "false";
            var control = new Element("input");
            control.Attributes["type"] = "text";
            // For property Target with IncludeFiles set, this yields "planargvalue: Target,
            // filebrowser: { files: true }".
            control.Attributes["data-bind"] = "planargvalue: " + this.Property.Name + ", filebrowser: { files: " + (this.incluseFiles ? "true" : "false") + " }";
            if (placeholder != null)
                control.Attributes.Add("placeholder", placeholder.ToString());
            return control;
        }
    }
}
