using System.Security;

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Legacy credentials of another product's API: its host and API key.
/// </summary>
public interface IPrivobexProductCredentials
{
    string? Host { get; }
    SecureString? ApiKey { get; }
}
