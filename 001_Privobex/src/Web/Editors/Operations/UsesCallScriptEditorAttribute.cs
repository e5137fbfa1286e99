using System;

namespace Privobex.Web.Editors.Operations
{
    /// <summary>
    /// Indicates the <see cref="ExtensionEditor"/> will use a <see cref="CallScriptProxyEditor"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class UsesCallScriptEditorAttribute : Attribute
    {
        /// <summary>
        /// The type is stored unchecked; several may be applied to one class.
        /// </summary>
        public UsesCallScriptEditorAttribute(Type callScriptInfoProvider)

        {
            // Null is accepted and stored.
            this.CallScriptInfoProvider = callScriptInfoProvider;
        }

        public Type CallScriptInfoProvider { get; }
    }
}
