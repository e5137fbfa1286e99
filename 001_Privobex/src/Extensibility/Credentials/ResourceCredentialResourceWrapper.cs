using Privobex.Documentation;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Presents legacy resource credentials that have no resource form of their own as a secure
/// resource whose credentials are the wrapped ones.
/// </summary>
public sealed class ResourceCredentialResourceWrapper(ResourceCredentials credentials) : SecureResource
{
    public ResourceCredentials Credentials { get; } = credentials ?? throw new ArgumentNullException(nameof(credentials));

    public override Type[] CompatibleCredentials => [this.Credentials.GetType()];
    public override RichDescription GetDescription() => this.Credentials.GetDescription();

    internal override SecureCredentials? GetCredentialsInternal(ICredentialResolutionContext context) => this.Credentials.ToSecureCredentials();
}
