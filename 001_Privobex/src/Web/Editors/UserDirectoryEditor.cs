using System;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// An <see cref="ExtensionEditor"/> for <see cref="UserDirectory"/>.
    /// </summary>
    public class UserDirectoryEditor : ExtensionEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserDirectoryEditor"/> class.
        /// </summary>
        public UserDirectoryEditor()
        {
            // Set in the constructor so it is already in effect when Initialize builds the
            // control; a type with no options shows an empty form.
            this.HideNoPropertiesMessage = true;
        }

        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(UserDirectory);

        /// <summary>
        /// Gets an <see cref="UserDirectoryEditor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            // Uses a CustomEditor attribute on the type if one is present.
            return GetEditorInternal<UserDirectoryEditor>(type);
        }
    }
}
