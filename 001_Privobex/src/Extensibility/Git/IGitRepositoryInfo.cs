using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.Git
{
    /// <summary>
    /// Provides information about a Git repository being accessed by a SecureResource.
    /// </summary>
    public interface IGitRepositoryInfo
    {
        /// <summary>
        /// Gets the absolute URL of the repository.
        /// </summary>
        string? RepositoryUrl { get; }
        /// <summary>
        /// Gets the base URL of a site that hosts a rich view of the repository.
        /// </summary>
        string? BrowseUrl { get; }
        /// <summary>
        /// Gets the default branch, typically "main" or "master".
        /// </summary>
        string? DefaultBranch { get; }

        /// <summary>Gets the relative URL to view the target in the configured repository (such as a branch or tag).</summary>
        /// <param name="target">The target to view.</param>
        /// <returns>The requested URL.</returns>
        string? GetBrowseUrlForTarget(GitBrowseTarget target);
    }
}
