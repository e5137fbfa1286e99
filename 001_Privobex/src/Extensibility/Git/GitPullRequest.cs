namespace Privobex.Extensibility.Git;

/// <summary>
/// Describes a pull request in a Git repository.
/// </summary>
/// <param name="Id">ID of the pull request.</param>
/// <param name="BrowseUrl">Web browser URL for the pull request.</param>
/// <param name="Title">Title of the pull request.</param>
/// <param name="Closed">True if the pull request is closed, otherwise false.</param>
/// <param name="FromBranch">Pull request's source branch.</param>
/// <param name="ToBranch">Pull request's destination branch.</param>
public sealed record GitPullRequest(string Id, string BrowseUrl, string Title, bool Closed, string FromBranch, string ToBranch);
