using Privobex.Diagnostics;

namespace Privobex.Extensibility.IssueSources;

/// <summary>
/// Provides parameters for issue tracking enumeration
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IIssueSourceEnumerationContext
{
    /// <summary>Gets the database ID of the issue source being querying, if available.</summary>
    int? IssueSourceId { get; }
    /// <summary>Gets the current release execution ID, if available.</summary>
    int? ExecutionId { get; }
    /// <summary>Gets the operation log.</summary>
    ILogSink Log { get; }
    /// <summary>Gets the release ID, if available.</summary>
    int? ReleaseId { get; }
    /// <summary>Gets the project ID, if available.</summary>
    int? ProjectId { get; }
}
