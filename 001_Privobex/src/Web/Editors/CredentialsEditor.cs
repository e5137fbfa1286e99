/*
 * Editor for extensions expected to be SecureCredentials; GetEditor hands the requested type to
 * the base class's generic GetEditorInternal factory, typed to this editor.
 */
using System;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;

namespace Privobex.Web.Editors
{
    public class CredentialsEditor : ExtensionEditor
    {
        public CredentialsEditor()
        {
        }

        internal override Type ExpectedExtensionType => typeof(SecureCredentials);

        public static ExtensionEditor GetEditor(Type type) => GetEditorInternal<CredentialsEditor>(type);
    }
}
