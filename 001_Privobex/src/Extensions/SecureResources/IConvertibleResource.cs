using Privobex.Extensibility.Credentials;

namespace Privobex.Extensions.SecureResources;

/// <summary>
/// Represents a convertible Resource Credential object that can be converted to an equivalent <typeparamref name="TTo"/>.
/// </summary>
public interface IConvertibleResource<out TTo>
{
    /// <summary>
    /// Returns an equivalent <typeparamref name="TTo"/> object given the <see cref="ICredentialResolutionContext"/> that was used to retrieve credentials.
    /// </summary>
    /// <param name="credentialResolutionContext">Context used to resolve a <see cref="ICredentialResolutionContext"/>.</param>
    /// <returns>An equivalent <typeparamref name="TTo"/>.</returns>
    TTo Convert(ICredentialResolutionContext credentialResolutionContext);
}
