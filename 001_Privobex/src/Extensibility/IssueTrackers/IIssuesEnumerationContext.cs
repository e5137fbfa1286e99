using Privobex.Extensibility.Credentials;

namespace Privobex.Extensibility.IssueTrackers
{
    /// <summary>
    /// Provides parameters for issue tracking enumeration
    /// </summary>
    public interface IIssuesEnumerationContext : ICredentialResolutionContext
    {
        /// <summary>
        /// Gets the filter used to query issues.
        /// </summary>
        IssuesQueryFilter Filter { get; }
    }
}
