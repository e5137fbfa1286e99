using Privobex.Extensibility.Credentials;

namespace Privobex.Extensibility.Git;

/// <summary>
/// Base class for repositories managed by a git service.
/// </summary>
/// <typeparam name="TService">Type of credentials used by the repository.</typeparam>
public abstract class GitServiceRepository<TService> : GitServiceRepository where TService : GitServiceCredentials, new()
{
    /// <inheritdoc />
    public override Type[] CompatibleCredentials => [typeof(TService)];
}

/// <summary>
/// Base class for repositories managed by a git service.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class GitServiceRepository : GitRepository
{
    /// <summary>
    /// Outside this assembly, repository types cannot derive from this class directly and must go
    /// through GitServiceRepository&lt;TService&gt;. That class reports exactly one compatible
    /// credential type, TService. A repository therefore only accepts credentials of its own
    /// service's type, and the credential type passed as TService must have a parameterless
    /// constructor.
    /// </summary>
    private protected GitServiceRepository()
    {
    }

    /// <summary>
    /// When overridden in a derived class, gets or sets the namespace where the repository is located.
    /// </summary>
    public abstract string Namespace { get; set; }
    /// <summary>
    /// When overridden in a derived class, gets or sets the repository name.
    /// </summary>
    public abstract string RepositoryName { get; set; }
    /// <summary>
    /// When overridden in a derived class, gets open pull requests.
    /// </summary>
    /// <param name="context">Context that provides application- and environment-specific resources.</param>
    /// <param name="includeClosed">Whether to include closed pull requests in the result.</param>
    public abstract IAsyncEnumerable<GitPullRequest> GetPullRequestsAsync(ICredentialResolutionContext context, bool includeClosed = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new pull request.
    /// </summary>
    /// <param name="context">Context that provides application- and environment-specific resources.</param>
    /// <param name="sourceBranch">Name of the source branch.</param>
    /// <param name="targetBranch">Name of the target branch.</param>
    /// <param name="title">Title of the pull request.</param>
    /// <param name="description">Optional description.</param>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>ID of the created pull request.</returns>
    /// <exception cref="NotSupportedException">Creating pull requests is not supported.</exception>
    public virtual Task<string> CreatePullRequestAsync(ICredentialResolutionContext context, string sourceBranch, string targetBranch, string title, string? description = null, CancellationToken cancellationToken = default) => throw new NotSupportedException($"Pull requests are not supported on {GetType().Name}.");

    /// <summary>
    /// Sets the commit status by a given context name.
    /// </summary>
    /// <param name="context">Context that provides application- and environment-specific resources.</param>
    /// <param name="commit">Commit ID to set the status on.</param>
    /// <param name="status">Status value -- either "pending", "success", "error", or "failure" for all supported tools.</param>
    /// <param name="description">Optional description.</param>
    /// <param name="statusContext">Optional status context (used where there are potentially multiple systems reporting the same status).</param>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>Async task.</returns>
    public abstract Task SetCommitStatusAsync(ICredentialResolutionContext context, string commit, string status, string? description = null, string? statusContext = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Merges the specified pull request.
    /// </summary>>
    /// <param name="context">Context that provides application- and environment-specific resources.</param>
    /// <param name="id">Pull request ID.</param>
    /// <param name="commitMessage">Pull request commit message. Applies only to merge commits.</param>
    /// <param name="method">Commit method &quot;merge&quot;, &quot;squash&quot;, or &quot;rebase&quot;. Defaults to &quot;merge&quot;.</param>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>Async task.</returns>
    public abstract Task MergePullRequestAsync(ICredentialResolutionContext context, string id, string headCommit, string? commitMessage = null, string? method = null, CancellationToken cancellationToken = default);
}
