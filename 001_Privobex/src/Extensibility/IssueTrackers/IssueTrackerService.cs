/*
 * Bridges the untyped issue-tracker service API to strongly typed overloads. Each sealed override
 * casts the incoming IIssueTrackerServiceCredentials to TCredential and forwards it to a protected
 * overload that derived services implement. CredentialType and ProjectType report the two type
 * arguments. Only project-name listing is required; by default namespaces are empty, project
 * validation succeeds and credential validation uses the base class check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

namespace Privobex.Extensibility.IssueTrackers
{
    public abstract class IssueTrackerService<TProject, TCredential> : IssueTrackerService
        where TProject : IssueTrackerProject, new()
        where TCredential : ServiceCredentials, IIssueTrackerServiceCredentials, new()
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override Type CredentialType => typeof(TCredential);
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override Type ProjectType => typeof(TProject);

        /// <summary>
        /// Here and in the other bridges, the cast throws InvalidCastException when the credentials
        /// are not a TCredential, so callers must pass credentials of the service's own type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override IAsyncEnumerable<string> GetNamespacesAsync(IIssueTrackerServiceCredentials credentials, CancellationToken cancellationToken = default)
            => this.GetNamespacesAsync((TCredential)credentials, cancellationToken);
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override IAsyncEnumerable<string> GetProjectNamesAsync(IIssueTrackerServiceCredentials credentials, string? serviceNamespace = null, CancellationToken cancellationToken = default)
            => this.GetProjectNamesAsync((TCredential)credentials, serviceNamespace, cancellationToken);

        /// <summary>
        /// Unlike the other bridges this one is not sealed, so a derived service can still replace
        /// the untyped path itself.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override ValueTask<ValidationResults> ValidateCredentialsAsync(IIssueTrackerServiceCredentials credentials, CancellationToken cancellationToken = default)
            => this.ValidateCredentialsAsync((TCredential)credentials, cancellationToken);
        /// <summary>
        /// The null-forgiving operator passes a null projectName through unchanged, so typed
        /// overrides must handle null themselves.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override Task<ValidationResults> ValidateProjectAsync(IIssueTrackerServiceCredentials credentials, string? projectName, CancellationToken cancellationToken)
            => this.ValidateProjectAsync((TCredential)credentials, projectName!, cancellationToken);

        protected abstract IAsyncEnumerable<string> GetProjectNamesAsync(TCredential credentials, string? serviceNamespace = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// By default any project name is accepted without contacting the tracker.
        /// </summary>
        protected virtual Task<ValidationResults> ValidateProjectAsync(TCredential credentials, string projectName, CancellationToken cancellationToken)
            => Task.FromResult(new ValidationResults(true));
        /// <summary>
        /// By default defers to the base credential check.
        /// </summary>
        protected virtual ValueTask<ValidationResults> ValidateCredentialsAsync(TCredential credentials, CancellationToken cancellationToken = default) => base.ValidateCredentialsAsync(credentials, cancellationToken);
        /// <summary>
        /// By default this yields an empty async sequence, so a service that doesn't override it
        /// reports no namespaces.
        /// </summary>
        protected virtual IAsyncEnumerable<string> GetNamespacesAsync(TCredential credentials, CancellationToken cancellationToken = default) => Enumerable.Empty<string>().ToAsyncEnumerable();
    }
}
