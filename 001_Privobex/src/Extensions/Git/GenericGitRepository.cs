/*
 * Describes a Git repository by a required URL, an optional browse URL and a default branch, and
 * accepts only username and password credentials. Repository info is built at once from these
 * stored values, without using the credential context or contacting a server, and it gives no
 * browse link for any target.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Git;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using UsernamePasswordCredentials = Privobex.Extensions.Credentials.UsernamePasswordCredentials;

namespace Privobex.Extensions.Git;

[DisplayName("Generic Git Repository")]
[Description("Connect to a generic Git repository for source code integration")]
[PersistFrom("Privobex.Extensions.Git.Credentials.GitSecureResource,Git")]
public sealed class GenericGitRepository : GitRepository
{
    [Required]
    [Persistent]
    public string? RepositoryUrl { get; set; }
    [Persistent]
    public string? BrowseUrl { get; set; }
    [Persistent]
    public string? DefaultBranch { get; set; }
    /// <summary>
    /// The using alias makes this the Extensions credential type rather than any type of that name
    /// in the Extensibility.Credentials namespace.
    /// </summary>
    public override Type[] CompatibleCredentials => [typeof(UsernamePasswordCredentials)];

    public override RichDescription GetDescription()
    {
        return new RichDescription("Git repository at ", new Hilite(this.RepositoryUrl));
    }

    /// <summary>
    /// Completes synchronously; the context and cancellation token are not used.
    /// </summary>
    public override Task<IGitRepositoryInfo> GetRepositoryInfoAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IGitRepositoryInfo>(new Info(this));
    }

    /// <summary>
    /// Copies the three values when it is created, so later edits to the repository do not change
    /// an info object already handed out.
    /// </summary>
    private sealed class Info : IGitRepositoryInfo
    {
        public Info(GenericGitRepository source)
        {
            this.RepositoryUrl = source.RepositoryUrl;
            this.BrowseUrl = source.BrowseUrl;
            this.DefaultBranch = source.DefaultBranch;
        }
        public string? RepositoryUrl { get; }
        public string? BrowseUrl { get; }
        public string? DefaultBranch { get; }
        /// <summary>
        /// Always null, so callers get no browse link for a specific target.
        /// </summary>
        public string? GetBrowseUrlForTarget(GitBrowseTarget target) => null;
    }
}
