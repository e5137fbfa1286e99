using System.Diagnostics.CodeAnalysis;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web;

#nullable enable

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Base class for credentials that represent some sort of service.
/// </summary>
public abstract class ServiceCredentials : SecureCredentials, ILogSink
{
    /// <summary>
    /// Gets or sets the URL to the service.
    /// </summary>
    [Persistent]
    public virtual string? ServiceUrl { get; set; }

    /// <inheritdoc />
    public override RichDescription GetDescription() => this.GetServiceDescription();
    /// <summary>
    /// When overridden in a derived class, gets a user-visible rich description of the service.
    /// </summary>
    public abstract RichDescription GetServiceDescription();
    /// <summary>
    /// When overridden in a derived class, gets a user-visible rich description of the credentials.
    /// </summary>
    /// <returns>User-visible description of the credentials.</returns>
    public abstract RichDescription GetCredentialDescription();
    /// <summary>
    /// When overriden in a derived class, validates the service by reading from it.
    /// </summary>
    /// <param name="cancellationToken">Token to cancel operation.</param>
    /// <returns>Validation result.</returns>
    public abstract ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the host name from <see cref="ServiceUrl"/> if possible.
    /// </summary>
    /// <param name="hostName">Resolved hostname from <see cref="ServiceUrl"/>.</param>
    /// <returns>True if the hostname could be resolved from <see cref="ServiceUrl"/>; otherwise false.</returns>
    protected bool TryGetServiceUrlHostName([NotNullWhen(true)] out string? hostName)
    {
        // Only absolute URIs yield a host. A relative or malformed URL returns false, because
        // Uri.TryCreate reports failure instead of throwing.
        if (this.ServiceUrl != null && Uri.TryCreate(this.ServiceUrl, UriKind.Absolute, out var uri))
        {
            hostName = uri.Host;
            return true;
        }

        // The out value is set to null on failure, as NotNullWhen(true) allows.
        hostName = null;
        return false;
    }

    /// <summary>
    /// Relays messages written to this sink into MessageLogged. If nothing is subscribed, the
    /// message is dropped.
    /// </summary>
    void ILogSink.Log(IMessage message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));

    public event EventHandler<LogMessageEventArgs>? MessageLogged;
}
