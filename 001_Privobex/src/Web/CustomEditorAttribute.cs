/*
 * Marks a class or property with an editor type; ResourceMonitorEditor.GetEditor reads EditorType
 * and creates that editor instead of its default one.
 */
using System;
using Privobex.Extensibility;

namespace Privobex.Web
{
    [AttributeUsage(validOn: AttributeTargets.Class | AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class CustomEditorAttribute : Attribute
    {
        public CustomEditorAttribute(Type editorType)
        {
            this.EditorType = editorType;
        }

        public Type EditorType { get; }
    }
}
