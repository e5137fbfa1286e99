using System.ComponentModel;
using System.Security;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using Privobex.Web;

#nullable enable

namespace Privobex.Extensibility.Git;

/// <summary>
/// Base class for git services (e.g. GitHub, GitLab).
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class GitService : ILogSink
{
    /// <summary>
    /// Outside this assembly, extensions cannot derive from this class directly and must go through
    /// GitService&lt;TRepository,TCredential&gt;.
    /// </summary>
    private protected GitService()
    {
    }

    /// <summary>
    /// When overridden in a derived class, defines the credentials that the service uses.
    /// </summary>
    public abstract Type CredentialType { get; }
    /// <summary>
    /// When overridden in a derived class, defines the repository that the service uses.
    /// </summary>
    public abstract Type RepositoryType { get; }
    /// <summary>
    /// When overridden in a derived class, gets the name of the service (e.g. GitHub, GitLab).
    /// </summary>
    public abstract string ServiceName { get; }
    /// <summary>
    /// Occurs when a message is logged.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    /// <summary>
    /// Gets the display name to use for namespaces in that would be controlled by the service.
    /// </summary>
    public virtual string NamespaceDisplayName => "Namespace";
    /// <summary>
    /// Gets the display name to use for repositories in that would be controlled by the service.
    /// </summary>
    public virtual string RepositoryDisplayName => "Repository";
    /// <summary>
    /// Gets the display name to use for the API URL used by the service.
    /// </summary>
    public virtual string ApiUrlDisplayName => "API URL";
    /// <summary>
    /// Gets the placeholder text to show in the API URL textbox.
    /// </summary>
    public virtual string ApiUrlPlaceholderText => string.Empty;
    /// <summary>
    /// Gets the display name to use for the username used by the service.
    /// </summary>
    public virtual string UsernameDisplayName => "Username";
    /// <summary>
    /// Gets the display name to use for the password used by the service.
    /// </summary>
    public virtual string PasswordDisplayName => "Password";
    /// <summary>
    /// Gets a value indicating whether a default API URL exists.
    /// </summary>
    public virtual bool HasDefaultApiUrl => false;

    /// <summary>
    /// When overridden in a derived class, gets the namespaces available using the specified credentials.
    /// </summary>
    /// <param name="credentials">Credentials that grant access to the namespaces.</param>
    /// <returns>Async namespace collection.</returns>
    public abstract IAsyncEnumerable<string> GetNamespacesAsync(GitServiceCredentials credentials, CancellationToken cancellationToken = default);

    /// <summary>
    /// When overriden in a derived class, gets the repositories available using the specified credentials.
    /// </summary>
    /// <param name="credentials">Credentials that grant access to the repositories.</param>
    /// <param name="serviceNamespace">Namespace containing the repository to retrieve.</param>
    /// <returns>Async repository name collection.</returns>
    public abstract IAsyncEnumerable<string> GetRepositoryNamesAsync(GitServiceCredentials credentials, string serviceNamespace, CancellationToken cancellationToken = default);

    /// <summary>
    /// Relays messages written to this sink into the MessageLogged event. If nothing is subscribed,
    /// the message is dropped.
    /// </summary>
    void ILogSink.Log(IMessage message) => MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
}

/// <summary>
/// Base class for git services (e.g. GitHub, GitLab).
/// </summary>
/// <typeparam name="TRepository">Type of repositories.</typeparam>
/// <typeparam name="TCredential">Type of credentials.</typeparam>
public abstract class GitService<TRepository,TCredential> : GitService where TRepository : GitServiceRepository, new() where TCredential : GitServiceCredentials, new()
{
    /// <inheritdoc />
    public sealed override Type CredentialType => typeof(TCredential);
    /// <inheritdoc />
    public override Type RepositoryType => typeof(TRepository);

    /// <inheritdoc />
    public sealed override IAsyncEnumerable<string> GetNamespacesAsync(GitServiceCredentials credentials, CancellationToken cancellationToken = default) => GetNamespacesAsync((TCredential)credentials, cancellationToken);
    /// <inheritdoc />
    public sealed override IAsyncEnumerable<string> GetRepositoryNamesAsync(GitServiceCredentials credentials, string serviceNamespace, CancellationToken cancellationToken = default) => GetRepositoryNamesAsync((TCredential)credentials, serviceNamespace, cancellationToken);

    /// <summary>
    /// When overridden in a derived class, gets the namespaces available using the specified credentials.
    /// </summary>
    /// <param name="credentials">Credentials that grant access to the namespaces.</param>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>Async namespace collection.</returns>
    protected abstract IAsyncEnumerable<string> GetNamespacesAsync(TCredential credentials, CancellationToken cancellationToken = default);

    /// <summary>
    /// When overriden in a derived class, gets the repositories available using the specified credentials.
    /// </summary>
    /// <param name="credentials">Credentials that grant access to the repositories.</param>
    /// <param name="serviceNamespace">Namespace containing the repository to retrieve.</param>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>Async repository name collection.</returns>
    protected abstract IAsyncEnumerable<string> GetRepositoryNamesAsync(TCredential credentials, string serviceNamespace, CancellationToken cancellationToken = default);
}

/// <summary>
/// Credentials required by the git service.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class GitServiceCredentials : ServiceCredentials, IUsernamePassword
{
    /// <summary>
    /// Outside this assembly, credential types cannot derive from this class directly and must go
    /// through GitServiceCredentials&lt;TService&gt;.
    /// </summary>
    private protected GitServiceCredentials()
    {
    }

    /// <summary>
    /// When overridden in a derived class, gets or sets the remote repository user name.
    /// </summary>
    public abstract string UserName { get; set; }
    /// <summary>
    /// When overridden in a derived class, gets or sets the remote repository password.
    /// </summary>
    public abstract SecureString Password { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether SSL certificate checking will be ignored.
    /// </summary>
    [Persistent]
    public virtual bool IgnoreCertificateCheck { get; set; }
}

/// <summary>
/// Credentials required by the git service.
/// </summary>
/// <typeparam name="TService">Type of git service.</typeparam>
public abstract class GitServiceCredentials<TService> : GitServiceCredentials where TService : GitService, new()
{
    /// <inheritdoc />
    public override async ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default)
    {
        // Every exception from the block below becomes a failed ValidationResults and is never
        // rethrown. This includes cancellation and cast failures.
        try
        {
            // A new service instance is created for each validation call, which is why TService
            // carries the new() constraint.
            var instance = new TService();
            // Routes the service's own messages through this credential's log sink, so they appear
            // with the validation output.
            instance.MessageLogged += (_, args) => LogSink.Log(this, args.Level, args.Message, args.Details, args.Category, args.ContextData, args.Exception);

            this.LogInformation($"Validating Connection to {this.ServiceUrl} with Username \"{this.UserName}\"...");
            this.LogDebug("Enumerating Namespaces...");

            var found = 0;
            // The generic service casts these credentials to its own credential type when this
            // call is made. If TService expects a different credential type, an
            // InvalidCastException is thrown and the catch below reports it.
            await foreach (var namespaceName in instance.GetNamespacesAsync(this, cancellationToken).ConfigureAwait(false))
            {
                this.LogDebug("Found \"" + namespaceName + "\".");
                // Post-increment means the check sees the old count, so enumeration stops after
                // the seventh namespace. For example, with 20 namespaces available, found ends at
                // 7 and the message reports "Found 7 namespaces." The count is a sample, not a
                // total.
                if (found++ > 5)
                    break;
            }

            // Finding no namespaces is logged as a warning only. The result is still a success.
            if (found == 0)
            {
                this.LogWarning("No namespaces were found.");
            }
            else
            {
                this.LogInformation($"Found {found} namespaces.");
            }

            // Relies on ValidationResults converting implicitly from bool. Reaching this line
            // means validation passed.
            return true;
        }
        catch (Exception ex)
        {
            // Only ex.Message is kept. The exception type, stack trace and inner exceptions are
            // not part of the result.
            return new ValidationResults(false, "An error occurred during validation: " + ex.Message);
        }
    }
}
