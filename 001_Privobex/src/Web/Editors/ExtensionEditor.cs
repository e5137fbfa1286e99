using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Editors.PropertyEditors;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// Provides a way to generate editors for any <see cref="ExtensibleBase"/> type.
    /// </summary>
    public abstract class ExtensionEditor
    {
        /// <summary>
        /// Set once by Initialize; a second call throws, so each editor instance serves exactly one
        /// extension type.
        /// </summary>
        private bool initialized;
        private readonly List<PropertyEditor> propertyEditors = new List<PropertyEditor>();
        /// <summary>
        /// Properties whose values come from a caller-supplied factory rather than from a form
        /// input; the dictionary key means a property can be registered only once.
        /// </summary>
        private readonly Dictionary<PropertyInfo, Func<object>> externalPropertyEditors = new Dictionary<PropertyInfo, Func<object>>();
        private readonly SlimFormField noPropertiesMessage = new SlimFormField("Options:", "There are no editable options.");

        /// <summary>
        /// Gets or sets a value that hides the "There are no editable properties" message that is displayed
        /// when no property editors are generated.
        /// </summary>
        public bool HideNoPropertiesMessage
        {
            // Inverted view of the message field's visibility, so hiding the message and showing
            // it are the same flag.
            get { return !noPropertiesMessage.Visible; }
            set { noPropertiesMessage.Visible = !value; }
        }
        /// <summary>
        /// Gets the editor control that is rendered to the user when the component needs to be configured.
        /// </summary>
        public ISimpleControl EditorControl { get; private set; }

        /// <summary>
        /// Gets or sets the editor context to pass to <see cref="IComponentConfiguration"/>
        /// </summary>
        public object EditorContext { get; set; }

        /// <summary>
        /// Gets the <see cref="ExtensibleBase"/> type for which the editor was created.
        /// </summary>
        protected Type ExtensionType { get; private set; }

        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        /// <remarks>
        /// This is used to catch errors that might occur when trying to force the editor of an extension initialized with the wrong editor.
        /// Subclasses should override this with a non-null value.
        /// </remarks>
        internal virtual Type ExpectedExtensionType
        {
            get { return null; }
        }

        /// <summary>
        /// Binds the editor to an instance of an ExtensionBase object.
        /// </summary>
        /// <param name="instance">Extension instance to bind to.</param>
        public virtual void BindToInstance(object instance)
        {
            // Only reflected property editors are bound; externally registered properties have no
            // control to bind to.
            foreach (var editor in this.propertyEditors)
            {
                editor.BindToControl(instance);
            }
        }
        /// <summary>
        /// Writes the values that the user has entered into the editor to properties of an extension.
        /// </summary>
        /// <param name="instance">Extension instance to write to.</param>
        public virtual void WriteToInstance(object instance)
        {
            foreach (var editor in this.propertyEditors)
            {
                editor.WriteToInstance(instance);
            }
            // Runs after the property editors, so a factory value wins over any editor that wrote
            // the same property.
            foreach (var editor in this.externalPropertyEditors)
            {
                editor.Key.SetValue(instance, editor.Value());
            }
        }
        /// <summary>
        /// Reigsters a property editor described by <see cref="PropertyInfo"/> and a factory used to
        /// set its value after configuration is complete.
        /// </summary>
        /// <param name="property">Property details to register</param>
        /// <param name="valueFactory">Function to produce its value.</param>
        public void RegisterAdditionalProperty(PropertyInfo property, Func<object> valueFactory)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (valueFactory == null)
                throw new ArgumentNullException(nameof(valueFactory));

            // Dictionary.Add throws if the same property is registered twice.
            this.externalPropertyEditors.Add(property, valueFactory);
        }
        /// <summary>
        /// Initializes the editor for the specified <see cref="Type" />.
        /// </summary>
        /// <param name="extensionType">Extension type to initialize the editor with.</param>
        protected virtual void Initialize(Type extensionType)
        {
            // Initialize may run only once per editor.
            if(this.initialized)
                throw new InvalidOperationException("Already initialized.");
            if (extensionType == null)
                throw new ArgumentNullException(nameof(extensionType));

            // The type must derive strictly from the expected base; the base type itself fails
            // IsSubclassOf.
            if ((this.ExpectedExtensionType != null) && (!extensionType.IsSubclassOf(this.ExpectedExtensionType)))
            {
                //sanity check
                throw new ArgumentException($"{extensionType} is not a {this.ExpectedExtensionType}.", nameof(extensionType));
            }

            // Set before the editor control is built, so an exception from CreateEditorControl
            // still leaves the editor marked as initialized.
            this.initialized = true;

            this.ExtensionType = extensionType;
            
            // Must follow the ExtensionType assignment, because building the control reflects over
            // ExtensionType.
            this.EditorControl = this.CreateEditorControl();
        }
        /// <summary>
        /// Gets the editor control instance to use for the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="propertyInfo">Property for which to get an editor.</param>
        /// <returns><see cref="PropertyEditor"/> for use to edit the property.</returns>
        /// <remarks>
        /// This method may return null; if so, there is no editor, and no properties are
        /// generated.
        /// </remarks>
        protected virtual PropertyEditor GetPropertyEditor(PropertyInfo propertyInfo)
        {
            // An explicit CustomEditor attribute takes precedence over every type-based choice
            // below; its editor type needs a constructor taking a PropertyInfo.
            var customAttribute = propertyInfo.GetCustomAttribute<CustomEditorAttribute>();
            if (customAttribute?.EditorType != null)
            {
                return (PropertyEditor)Activator.CreateInstance(customAttribute.EditorType, propertyInfo);
            }

            // A suggestable property gets the suggestion editor whatever its declared type, so
            // this check stays ahead of the type checks.
            if (propertyInfo.GetCustomAttribute<SuggestableValueAttribute>() != null)
                return new SuggestablePropertyEditor(propertyInfo);
            if (propertyInfo.PropertyType == typeof(bool))
                return new BoolPropertyEditor(propertyInfo);
            if (propertyInfo.PropertyType == typeof(string))
                return new StringPropertyEditor(propertyInfo);
            if (propertyInfo.PropertyType == typeof(System.Security.SecureString))
                return new SecureStringPropertyEditor(propertyInfo);
            if (propertyInfo.PropertyType == typeof(string[]))
                return new StringArrayPropertyEditor(propertyInfo);
            if (propertyInfo.PropertyType == typeof(int))
                return new IntPropertyEditor(propertyInfo);
            // Checked last, so any enum property not already matched falls through to the enum
            // editor.
            if (propertyInfo.PropertyType.IsEnum)
                return new EnumPropertyEditor(propertyInfo);

            // Any other property type is silently left without an editor and does not appear on
            // the form.
            return null;
        }

        /// <summary>
        /// Creates the edit control for this object.
        /// </summary>
        /// <returns>Control to use for editing.</returns>
        protected virtual ISimpleControl CreateEditorControl()
        {
            return new ExtensionEditorControl(this, this.IsPropertyDisplayed);
        }
        /// <summary>
        /// Returns a value indicating whether the specified <see cref="PropertyInfo" /> should be displayed when editing.
        /// </summary>
        protected virtual bool IsPropertyDisplayed(PropertyInfo propertyInfo)
        {
            return true;
        }

        /// <summary>
        /// Gets an editor
        /// </summary>
        protected static TDefaultEditorType GetEditorInternal<TDefaultEditorType>(Type type)
            where TDefaultEditorType : ExtensionEditor, new()
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            var customAttribute = type.GetCustomAttribute<CustomEditorAttribute>();
            // A CustomEditor attribute on the extension type replaces the default editor; that
            // editor type needs a public parameterless constructor and must be assignable to
            // TDefaultEditorType, or the cast throws.
            var editor = customAttribute?.EditorType == null ? new TDefaultEditorType() : (TDefaultEditorType)Activator.CreateInstance(customAttribute.EditorType);
            editor.Initialize(type);
            return editor;
        }

        /// <summary>
        /// Builds the property editors while it is being constructed, so the editor's list is
        /// filled only once CreateEditorControl has run.
        /// </summary>
        private class ExtensionEditorControl : SimplePageControl, ISimplePostProcessor
        {
            private readonly ExtensionEditor extensionEditor;
            public ExtensionEditorControl(ExtensionEditor extensionEditor, Func<PropertyInfo, bool> propertyFilter)
            {
                this.extensionEditor = extensionEditor;

                foreach (var p in Privobex.Serialization.Persistence.GetPersistentProperties(this.extensionEditor.ExtensionType, false))
                {
                    // A property is shown only if it can be read and written, is not Undisclosed,
                    // not Browsable(false), passes EditorBrowsable, and passes the subclass
                    // filter.
                    if (p.CanRead && p.CanWrite && p.GetCustomAttribute<UndisclosedAttribute>() == null)
                    {
                        var browsable = p.GetCustomAttribute<BrowsableAttribute>();
                        if (browsable == null || browsable.Browsable)
                        {
                            var editorBrowsable = p.GetCustomAttribute<EditorBrowsableAttribute>();
                            if (editorBrowsable == null || editorBrowsable.State != EditorBrowsableState.Never)
                            {
                                if (propertyFilter(p))
                                {
                                    var propertyEditor = this.extensionEditor.GetPropertyEditor(p);
                                    if (propertyEditor != null)
                                        this.extensionEditor.propertyEditors.Add(propertyEditor);
                                }
                            }
                        }
                    }
                }

                // Category info boxes appear only when at least one property editor exists;
                // otherwise the form holds just the optional no-options message.
                if (this.extensionEditor.propertyEditors.Count > 0)
                {
                    foreach (var p in extensionEditor.ExtensionType.GetCustomAttributes<CategoryDescriptionAttribute>())
                        this.Controls.Add(new SimpleHtml.Div(new InfoBox(p.InfoBoxType, new LiteralHtml(p.HtmlDescription, false))) { Class = "slim-form-field", Attributes = { ["data-category"] = p.CategoryName },  Style = "border:0; padding:0" });
                    this.Controls.Add(this.extensionEditor.propertyEditors.Select(e => e.GetFormField()));
                }
                else
                {
                    if (!extensionEditor.HideNoPropertiesMessage)
                    {
                        this.Controls.Add(this.extensionEditor.noPropertiesMessage);
                    }
                }
            }

            void ISimplePostProcessor.ProcessPost(NameValueCollection form)
            {
                // Gathers every raw value, both from editors and from factories, before any editor
                // processes them, so each editor can see the values of all the others.
                var childConfig = new NameValueCollection(this.extensionEditor.propertyEditors.Count);

                foreach (var editor in this.extensionEditor.propertyEditors)
                    childConfig.Add(editor.Property.Name, editor.GetRawValue());

                foreach (var editor in this.extensionEditor.externalPropertyEditors)
                    childConfig.Add(editor.Key.Name, editor.Value()?.ToString());

                var componentConfig = new ExtensionEditorComponentConfig(childConfig, this.extensionEditor.EditorContext);

                // Every editor receives the same snapshot, so the order of processing does not
                // change what the editors read.
                foreach (var editor in this.extensionEditor.propertyEditors)
                    editor.ProcessAllValues(componentConfig);
            }
        }

        private class ExtensionEditorComponentConfig : IComponentConfiguration
        {
            private readonly NameValueCollection values;
            private readonly object context;

            public ExtensionEditorComponentConfig(NameValueCollection values, object context)
            {
                this.values = values;
                this.context = context;
            }

            /// <summary>
            /// An unknown name gives a value wrapping null rather than throwing.
            /// </summary>
            ComponentConfigurationValue IComponentConfiguration.this[string propertyName] => new ComponentConfigurationValue(this.values[propertyName]);
            object IComponentConfiguration.EditorContext => this.context;
        }
    }
}
