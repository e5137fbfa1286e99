/*
 * Base class for a project linked to an issue tracker. It persists the namespace, project name,
 * version-mapping expression, last sync time and last sync error, and declares abstract hooks that
 * derived trackers implement to build a query filter, list and ensure versions, enumerate issues
 * and move issues between statuses. Messages logged through ILogSink are re-raised as the
 * MessageLogged event, so callers must subscribe to that event to see them. The generic subclass
 * limits the project to exactly one credential type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensibility.IssueTrackers
{
    [AppliesTo(PrivobexProduct.BuildMaster)]
    public abstract class IssueTrackerProject : SecureResource, ILogSink
    {
        /// <summary>
        /// This constructor is private protected, so only classes in this assembly can derive
        /// directly; code outside the assembly must derive from the generic subclass below.
        /// </summary>
        private protected IssueTrackerProject()
        {
        }

        [Persistent]
        [Undisclosed]
        public string? Namespace { get; set; }
        [Persistent]
        [Undisclosed]
        public string? ProjectName { get; set; }
        [Persistent]
        [PlaceholderText("$ReleaseNumber")]
        [SuggestableValue("$ReleaseNumber", "$ReleaseName")]
        public string? SimpleVersionMappingExpression { get; set; }
        [Persistent]
        [Undisclosed]
        public DateTime? LastSync { get; set; }
        [Persistent]
        [Undisclosed]
        public string? LastSyncError { get; set; }

        public abstract Task<IssuesQueryFilter> CreateQueryFilterAsync(IVariableEvaluationContext context);
        /// <summary>
        /// Takes versions from EnumerateVersionsAsync in the order they arrive and stops after
        /// count items. For example, count 5 over a stream of 8 returns the first 5, and it returns
        /// fewer if the stream ends early.
        /// </summary>
        public virtual async Task<IReadOnlyList<IssueTrackerVersion>> GetRecentVersionsAsync(ICredentialResolutionContext context, int count = 5, CancellationToken cancellationToken = default)
        {
            List<IssueTrackerVersion> versions = [];

            await foreach (var version in this.EnumerateVersionsAsync(context, cancellationToken).ConfigureAwait(false))
            {
                versions.Add(version);
                // The pre-decrement means count 1 stops right after the first item is added.
                if (--count == 0)
                    break;
            }

            return versions;
        }
        public abstract IAsyncEnumerable<IssueTrackerVersion> EnumerateVersionsAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default);
        public abstract Task EnsureVersionAsync(IssueTrackerVersion version, ICredentialResolutionContext context, CancellationToken cancellationToken = default);
        public abstract IAsyncEnumerable<IssueTrackerIssue> EnumerateIssuesAsync(IIssuesEnumerationContext context, CancellationToken cancellationToken = default);
        public abstract Task TransitionIssuesAsync(string fromStatus, string toStatus, string? comment, IIssuesEnumerationContext context, CancellationToken cancellationToken = default);

        /// <summary>
        /// This explicit interface member copies the level, text, category, details and context
        /// data into event args and raises MessageLogged. If nothing has subscribed, the
        /// null-conditional call does nothing.
        /// </summary>
        void ILogSink.Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));

        public event EventHandler<LogMessageEventArgs>? MessageLogged;
    }
    
    /// <summary>
    /// Fixes CompatibleCredentials to a one-element array holding TServiceCredentials. The
    /// constraints require that type to be a ServiceCredentials, implement
    /// IIssueTrackerServiceCredentials and have a parameterless constructor.
    /// </summary>
    public abstract class IssueTrackerProject<TServiceCredentials> : IssueTrackerProject
        where TServiceCredentials : ServiceCredentials, IIssueTrackerServiceCredentials, new()
    {
        public sealed override Type[] CompatibleCredentials => [typeof(TServiceCredentials)];
    }
}
