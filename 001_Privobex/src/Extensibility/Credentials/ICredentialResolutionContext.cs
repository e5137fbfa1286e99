using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Context for credential resolution via SDK.GetCredentials(ICredentialResolutionContext).
/// </summary>
public interface ICredentialResolutionContext : IResourceResolutionContext
{
    /// <summary>Gets the environment ID of the current execution.</summary>
    int? EnvironmentId { get; }
}
