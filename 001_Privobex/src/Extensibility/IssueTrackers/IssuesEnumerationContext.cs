/*
 * Carries the query filter together with the environment and application ids. The extra
 * constructor copies both ids from a credential resolution context.
 */
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.IssueTrackers
{
    public sealed record IssuesEnumerationContext(IssuesQueryFilter Filter, int? EnvironmentId, int? ApplicationId) : IIssuesEnumerationContext
    {
        public IssuesEnumerationContext(IssuesQueryFilter Filter, ICredentialResolutionContext credentialResolutionContext)
            : this(Filter, credentialResolutionContext.EnvironmentId, credentialResolutionContext.ApplicationId)
        {
        }

    }
}
