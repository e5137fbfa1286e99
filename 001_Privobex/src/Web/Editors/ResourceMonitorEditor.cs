/*
 * Builds editors for resource monitor types and lets a monitor choose its own editor subclass
 * through CustomEditorAttribute. GetEditor checks its arguments, creates the editor, and then
 * initializes it with both the monitor type and the resource type.
 */
using System;
using System.Reflection;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;

namespace Privobex.Web.Editors
{
    public class ResourceMonitorEditor : ExtensionEditor
    {
        protected ResourceMonitorEditor()
        {
            this.HideNoPropertiesMessage = true;
        }

        protected Type ResourceType { get; private set; }

        public static ResourceMonitorEditor GetEditor(Type monitorType, Type resourceType)
        {
            ArgumentNullException.ThrowIfNull(monitorType, nameof(monitorType));
            if (resourceType?.IsAbstract == true)
                throw new ArgumentException("Resource type cannot be abstract", nameof(resourceType));

            var editorType = monitorType.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;
            // A custom editor type must derive from ResourceMonitorEditor and have a public
            // parameterless constructor, or CreateInstance or the cast throws.
            var editor = editorType == null ? new ResourceMonitorEditor() : (ResourceMonitorEditor)Activator.CreateInstance(editorType);
            // This call reaches the sealed no-op override, and the real setup, including base
            // initialization, happens in the two-argument overload.
            editor.Initialize(monitorType);
            editor.Initialize(monitorType, resourceType);
            return editor;
        }

        protected sealed override void Initialize(Type extensionType)
        {
        }
        protected virtual void Initialize(Type monitorType, Type resourceType)
        {
            this.ResourceType = resourceType;
            base.Initialize(monitorType);
        }
    }
}
