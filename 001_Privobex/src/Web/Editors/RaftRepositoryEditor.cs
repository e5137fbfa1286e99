using System;
using System.ComponentModel;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.Web.Editors
{
    /// <summary>
    /// Default configuration editor for <see cref="RaftRepository"/> configurations.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Obsolete("Use RaftRepositor2Editor instead.", true)]
    public class RaftRepositoryEditor : ExtensionEditor
    {
        public RaftRepositoryEditor()
        {
        }

        /// <summary>
        /// Gets the environment identifier to which the Raft is being assigned.
        /// </summary>
        public int? EnvironmentId { get; private set; }

        /// <summary>
        /// Returns an instance of <see cref="RaftRepositoryEditor"/>.
        /// </summary>
        /// <param name="type"><see cref="RaftRepository"/>-derived type to get editor instance for.</param>
        /// <param name="environmentId">Environment identifier to which the Raft is being assigned.</param>
        /// <returns>Editor for the specified type.</returns>
        public static ExtensionEditor GetEditor(Type type, int? environmentId)
        {
            // The returned editor may be a custom subclass or other editor, so the environment id
            // is set only when it is a RaftRepositoryEditor.
            var editor = GetEditorInternal<RaftRepositoryEditor>(type);

            if (editor is RaftRepositoryEditor rre)
                rre.EnvironmentId = environmentId;

            return editor;
        }

        /// <summary>
        /// Types passed to GetEditor are checked against RaftRepository.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(RaftRepository);
    }
}
