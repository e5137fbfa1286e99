using System;
using System.Collections.Generic;
using System.ComponentModel;
using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.RepositoryMonitors
{
    /// <summary>
    /// Contains information about a repository commit.
    /// </summary>
    /// <remarks>
    /// If your extension supports commit notifications, subclass this class to include the data that is required
    /// to identify the commit. This class must be serializable, as it may be transmitted to BuildMaster instances
    /// configured to react to commit notifications and BuildMaster's cache needs to know whether it is a commit
    /// that it has already seen.
    /// </remarks>
    [Obsolete("Replaced with ResourceMonitorState", true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class RepositoryCommit : IEquatable<RepositoryCommit>
    {
        /// <summary>
        /// Subclasses must handle a null argument in Equals(RepositoryCommit): the sealed
        /// Equals(object) casts with as, so any non-commit object arrives there as null.
        /// GetHashCode must give equal codes for commits that compare equal, since both are
        /// abstract and paired. The base GetRuntimeVariables returns null, not an empty map.
        /// </summary>
        protected RepositoryCommit() { }
        /// <summary>
        /// Determines whether or not the target commit matches this one.
        /// </summary>
        /// <param name="other">Repository commit object to compare against.</param>
        /// <returns>True if the commit is a match; false otherwise.</returns>
        public abstract bool Equals(RepositoryCommit other);
        /// <summary>
        /// Determines whether or not the target object matches this one.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        /// <returns>True if the commit is a match; false otherwise.</returns>
        public sealed override bool Equals(object obj) => this.Equals(obj as RepositoryCommit);
        /// <summary>
        /// Gets the hash code for the current object.
        /// </summary>
        /// <returns>Hash code.</returns>
        public abstract override int GetHashCode();
        /// <summary>
        /// Gets a friendly human-readable description of this commit.
        /// </summary>
        /// <returns>Friendly description string.</returns>
        /// <remarks>
        /// This method should be implemented to produce a friendly string for the commit that is usable as a
        /// release name.
        /// </remarks>
        public abstract string GetFriendlyDescription();
        /// <summary>
        /// Declared abstract so every subclass must supply its own text form instead of inheriting
        /// object's type-name default.
        /// </summary>
        public abstract override string ToString();
        /// <summary>
        /// Gets runtime variables associated with the repository commit.
        /// </summary>
        /// <returns>Namespace identifiable runtime variables and their values.</returns>
        public virtual IReadOnlyDictionary<RuntimeVariableName, RuntimeValue> GetRuntimeVariables() => null;
    }
}
