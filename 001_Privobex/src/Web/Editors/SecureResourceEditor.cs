using System;
using System.Reflection;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// An <see cref="ExtensionEditor"/> for <see cref="SecureResource"/>s.
    /// </summary>
    public class SecureResourceEditor : ExtensionEditor
    {
        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType
        {
            // Restricts this editor to SecureResource subclasses; other types throw during
            // Initialize.
            get { return typeof(SecureResource); }
        }

        /// <summary>
        /// Gets an <see cref="SecureResourceEditor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <param name="getCredentialName">Gets the credential name.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type, Func<string> getCredentialName)
        {
            var editor = GetEditorInternal<SecureResourceEditor>(type);

            // CredentialName is filled from the factory on write and post, so it has no form
            // input. A null PropertyInfo from GetProperty makes this call throw.
            editor.RegisterAdditionalProperty(
                type.GetProperty(nameof(SecureResource.CredentialName), BindingFlags.Instance | BindingFlags.Public),
                getCredentialName
            );

            return editor;
        }
    }
}
