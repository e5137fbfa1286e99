using System;
using System.Linq.Expressions;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// An <see cref="ExtensionEditor"/> for <see cref="RaftRepository2"/>s.
    /// </summary>
    public class RaftRepository2Editor : ExtensionEditor
    {
        /// <summary>
        /// Gets the expected base type for the extension.
        /// </summary>
        internal override Type ExpectedExtensionType
        {
            // Restricts this editor to RaftRepository2 subclasses; other types throw during
            // Initialize.
            get { return typeof(RaftRepository2); }
        }

        /// <summary>
        /// Gets or sets the environment the Raft repository is for, if applicable.
        /// </summary>
        public int? EnvironmentId { get; private set; }

        /// <summary>
        /// Gets an <see cref="RaftRepository2Editor"/> for the specified <see cref="Type"/>.
        /// </summary>
        /// <param name="type">Type to get editor for.</param>
        /// <returns>Instance of the editor for this type.</returns>
        public static ExtensionEditor GetEditor(Type type, int? environmentId)
        {
            // GetEditorInternal either returns an editor or throws, so the null check never skips
            // the assignment.
            var editor = GetEditorInternal<RaftRepository2Editor>(type);
            if (editor != null)
            {
                // A null environment id is stored as it is.
                editor.EnvironmentId = environmentId;
            }

            return editor;
        }
    }
}
