using System;
using Privobex.Extensibility.FileSystems;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// An <see cref="ExtensionEditor"/> for <see cref="FileSystem"/>s.
    /// </summary>
    public class FileSystemEditor : ExtensionEditor
    {
        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType
        {
            // Restricts this editor to FileSystem subclasses; other types throw during Initialize.
            get { return typeof(FileSystem); }
        }

        /// <summary>
        /// Gets an <see cref="FileSystemEditor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            // Uses a CustomEditor attribute on the type if one is present.
            return GetEditorInternal<FileSystemEditor>(type);
        }
    }
}
