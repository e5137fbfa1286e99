using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Web;

namespace Privobex.Extensibility.IssueTrackers;

/// <summary>
/// Represents a provider that extends BuildMaster.
/// </summary>
[AppliesToAttribute(PrivobexProduct.BuildMaster)]
public abstract class IssueTrackerService : ILogSink
{
    /// <summary>
    /// Gets the type of credential supported by this extension.
    /// </summary>
    public abstract Type CredentialType { get; }
    /// <summary>
    /// Gets the type representing the project.
    /// </summary>
    public abstract Type ProjectType { get; }
    /// <summary>
    /// Gets the name of the issue-tracking product.
    /// </summary>
    public abstract string ServiceName { get; }
    /// <summary>
    /// Gets the name of the default version field.
    /// </summary>
    public abstract string DefaultVersionFieldName { get; }
    /// <summary>
    /// Gets an enumerable of project names.
    /// </summary>
    /// <param name="credentials">Credentials to be used when communicating with the server.</param>
    /// <param name="serviceNamespace">The issue tracker's namespace, if any.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>Project names.</returns>
    public abstract IAsyncEnumerable<string> GetProjectNamesAsync(IIssueTrackerServiceCredentials credentials, string serviceNamespace = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The constructor is internal, so only types in this assembly can derive from this class
    /// directly. Plugins derive from subclasses declared there.
    /// </summary>
    internal IssueTrackerService()
    {
    }

    /// <summary>
    /// Display name for Username.
    /// </summary>
    public virtual string UsernameDisplayName => "Username";
    /// <summary>
    /// Display name for Password.
    /// </summary>
    public virtual string PasswordDisplayName => "Password";
    /// <summary>
    /// Display name for Project.
    /// </summary>
    public virtual string ProjectDisplayName => "Project";
    /// <summary>
    /// Display name for Version.
    /// </summary>
    public virtual string VersionDisplayName => "Version";
    /// <summary>
    /// Display name for Api Url
    /// </summary>
    public virtual string ApiUrlDisplayName => "API Url";
    /// <summary>
    /// Placeholder text for Api Url.
    /// </summary>
    public virtual string ApiUrlPlaceholderText => string.Empty;
    /// <summary>
    /// Gets a value indicating whether there is a default API Url.
    /// </summary>
    public virtual bool HasDefaultApiUrl { get; }
    /// <summary>
    /// Display name for Namespace.
    /// </summary>
    public virtual string NamespaceDisplayName => null;
    /// <summary>
    /// Version closed description.
    /// </summary>
    public virtual string VersionClosedDescription => $"{this.VersionDisplayName} is Closed.";

    /// <summary>
    /// Enumerates Namespace names.
    /// </summary>
    /// <param name="credentials">Credentials to be used when communicating with the server.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>List of namespace names.</returns>
    public virtual IAsyncEnumerable<string> GetNamespacesAsync(IIssueTrackerServiceCredentials credentials, CancellationToken cancellationToken = default) => Enumerable.Empty<string>().ToAsyncEnumerable();
    /// <summary>
    /// Validates the project.
    /// </summary>
    /// <param name="credentials">Credentials to be used when communicating with the server.</param>
    /// <param name="projectName">Project name as used by the issue tracking service.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>Validation results.</returns>    
    public virtual Task<ValidationResults> ValidateProjectAsync(IIssueTrackerServiceCredentials credentials, string projectName, CancellationToken cancellationToken) => Task.FromResult(new ValidationResults(true));
    /// <summary>
    /// Validates the supplied credentials.
    /// </summary>
    /// <param name="credentials">Credentials to be used when communicating with the server.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>Validation results.</returns> 
    public virtual async ValueTask<ValidationResults> ValidateCredentialsAsync(IIssueTrackerServiceCredentials credentials, CancellationToken cancellationToken = default)
    {
        // Every exception from logging or enumeration becomes a failed result instead of
        // propagating. This includes a null credentials argument and OperationCanceledException
        // from a cancelled token.
        try
        {
            this.LogInformation($"Validating Connection to {credentials.ServiceUrl} with Username \"{credentials.UserName}\"...");

            // Stays null when NamespaceDisplayName is null (the default). In that case no
            // namespaces are enumerated and projects are listed without a namespace.
            string? @namespace = null;
            if (this.NamespaceDisplayName is not null)
            {
                this.LogDebug("Enumerating Namespaces...");

                // The whole namespace sequence is enumerated and only the last name is kept. For
                // namespaces "a", "b", "c", projects are listed under "c".
                await foreach (var projectName in this.GetNamespacesAsync(credentials, cancellationToken).ConfigureAwait(false))
                {
                    @namespace = projectName;
                }

                // An empty namespace list is only a warning. Project enumeration still runs with a
                // null namespace.
                if (@namespace is null)
                {
                    this.LogWarning("No namespaces were found.");
                }
            }

            this.LogDebug("Enumerating projects...");

            var found = 0;

            await foreach (var projectName in this.GetProjectNamesAsync(credentials, @namespace, cancellationToken).ConfigureAwait(false))
            {
                this.LogDebug("Found \"" + projectName + "\".");

                // The comparison uses the value before the increment, so the loop stops on the
                // seventh name. For names 1–7, found is 0–6 when compared; at the seventh, 6 > 5,
                // found becomes 7, and the loop breaks. At most seven names are logged.
                if (found++ > 5)
                {
                    break;
                }
            }

            if (found == 0)
            {
                this.LogWarning("No projects were found.");
            }
            else
            {
                // Because of the early break, the count never exceeds 7. A service with 50
                // projects still reports "Found 7 projects."
                this.LogInformation($"Found {found} projects.");
            }

            return true;
        }
        catch (Exception ex)
        {
            // Only the exception message is returned; the stack trace and inner exceptions are
            // dropped.
            return new ValidationResults(false, "An error occurred during validation: " + ex.Message);
        }
    }

    /// <summary>
    /// Log calls made through this sink end up here and are raised as MessageLogged. With no
    /// subscriber, the message is discarded.
    /// </summary>
    void ILogSink.Log(IMessage message) => MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
    /// <summary>
    /// Occurs when a message is logged.
    /// </summary>
    public event EventHandler<Diagnostics.LogMessageEventArgs>? MessageLogged;
}
/// <summary>
/// Represents an item or target for the upcoming release.
/// </summary>
/// <param name="Version">Issue tracker version.</param>
/// <param name="IsClosed">Whether issue tracker version is closed or not.</param>
public sealed record IssueTrackerVersion(string? Version, bool IsClosed);

/// <summary>
/// Provides version field name custom resolution functionality on top of <see cref="IIssueTrackerService" />.
/// </summary>
public interface IVersionFieldProvider
{
    /// <summary>
    /// Gets the name that was selected in the version field drop down.
    /// </summary>
    string VersionFieldName { get; set; }
    /// <summary>
    /// Enumerates version names.
    /// </summary>
    /// <param name="context">Credential resolution context.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>List of version field names.</returns>
    IAsyncEnumerable<string> EnumerateVersionFieldsAsync(Extensibility.Credentials.ICredentialResolutionContext context, CancellationToken cancellationToken = default) => Enumerable.Empty<string>().ToAsyncEnumerable();
}
