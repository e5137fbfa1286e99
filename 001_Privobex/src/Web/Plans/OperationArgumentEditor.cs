/*
 * A base editor that turns one reflected operation argument into a labelled form field.
 * GetFormField takes its label from GeneratedName, its help text from DescriptionAttribute and its
 * control from BuildEditorHtml, which subclasses override. The default control follows the
 * property's FieldEditModeAttribute and binds to the argument by property name.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Web.Controls;

namespace Privobex.Web.Plans
{
    [Obsolete("OperationArgumentEditor are not used by Otter 3.0 or BuildMaster 6.3")]
    public partial class OperationArgumentEditor
    {
        internal OperationArgumentEditor(in ArgumentInfo argInfo)
        {
            this.ArgInfo = argInfo;
            // Null when the property has no FieldEditModeAttribute, which selects the plain text
            // input below.
            this.EditMode = this.Property?.GetCustomAttribute<FieldEditModeAttribute>()?.EditMode;
        }
        protected internal IOperationEditorContext EditorContext { get; internal set; }
        protected FieldEditMode? EditMode { get; }
        protected PropertyInfo Property => this.ArgInfo.Property;
        /// <summary>
        /// Example: property Timeout with DisplayName "Wait time" yields "Wait time:"; without the
        /// attribute it yields "Timeout:".
        /// </summary>
        protected virtual string GeneratedName => (this.Property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Property.Name) + ":";
        private ArgumentInfo ArgInfo { get; }
        protected virtual ISimpleControl BuildEditorHtml()
        {
            Element editor;
            switch (this.EditMode)
            {
                case FieldEditMode.Multiline:
                    // Multiline renders a three-row textarea and Password a masked input. Every
                    // other mode, or no mode, gets a text input.
                    editor = new Element("textarea") { Attributes = { ["rows"] = "3" } };
                    break;
                case FieldEditMode.Password:
                    editor = new Element("input") { Attributes = { ["type"] = "password" } };
                    break;
                default:
                    editor = new Element("input") { Attributes = { ["type"] = "text" } };
                    break;
            }
            var info = ArgumentInfo.Get(this.Property);
            object placeholder = info.PlaceholderText;
            if (placeholder == null && this.Property.PropertyType == typeof(bool))
                placeholder = "false";
            if (placeholder != null)
                editor.Attributes["placeholder"] = placeholder.ToString();
            // The planargvalue binding ties the control to the argument named by the property, so
            // renaming the property changes the binding.
            editor.Attributes["data-bind"] = "planargvalue: " + this.Property.Name;
            return editor;
        }
        public SlimFormField GetFormField()
        {
            string name = this.GeneratedName;
            string description = this.Property.GetCustomAttribute<DescriptionAttribute>()?.Description;
            // A missing description is passed through as null help text.
            var field = new SlimFormField(name, this.BuildEditorHtml())
            {
                HelpText = new LiteralHtml(description)
            };
            return field;
        }
    }
}
