namespace Privobex.Extensibility.IssueSources;

/// <summary>
/// Represents an issue from a tracking system
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IIssueTrackerIssue
{
    /// <summary>
    /// Gets the ID of the issue.
    /// </summary>
    string Id { get; }
    /// <summary>
    /// Gets the status of the issue.
    /// </summary>
    string Status { get; }
    /// <summary>
    /// Gets the classification of the issue.
    /// </summary>
    string Type { get; }
    /// <summary>
    /// Gets the title of the issue.
    /// </summary>
    string Title { get; }
    /// <summary>
    /// Gets the description of the issue.
    /// </summary>
    string Description { get; }
    /// <summary>
    /// Gets the user who submitted the issue.
    /// </summary>
    string Submitter { get; }
    /// <summary>
    /// Gets the date the issue was submitted.
    /// </summary>
    DateTime SubmittedDate { get; }
    /// <summary>
    /// Gets a value indicating whether or not the issue is closed.
    /// </summary>
    bool IsClosed { get; }
    /// <summary>Optional URL to a user-viewable web page representing the issue.</summary>
    string? Url { get; }
}
