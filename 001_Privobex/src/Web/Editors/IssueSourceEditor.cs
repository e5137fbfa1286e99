using System;
using System.Reflection;
using Privobex.Extensibility.IssueSources;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// An <see cref="ExtensionEditor"/> for <see cref="IssueSource"/>s.
    /// </summary>
    public class IssueSourceEditor : ExtensionEditor
    {
        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType
        {
            // Restricts this editor to IssueSource subclasses; other types throw during
            // Initialize.
            get { return typeof(IssueSource); }
        }

        /// <summary>
        /// Gets an <see cref="IssueSourceEditor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <param name="getResourceName">Func to get the resource name.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type, Func<object> getResourceName)
        {
            var editor = GetEditorInternal<IssueSourceEditor>(type);

            // ResourceName is filled from the factory; a type without a public instance
            // ResourceName makes GetProperty return null, and this call then throws.
            editor.RegisterAdditionalProperty(
                type.GetProperty(nameof(IssueSource.ResourceName), BindingFlags.Instance | BindingFlags.Public),
                getResourceName
            );

            return editor;
        }
    }
}
