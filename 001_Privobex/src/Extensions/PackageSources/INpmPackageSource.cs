namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents information about an NPM registry; used primarily to pass information to an operation.
/// </summary>
public interface INpmPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the npm username.
    /// </summary>
    string? UserName { get; }
    /// <summary>
    /// Gets the npm password.
    /// </summary>
    string? Password { get; }
    /// <summary>
    /// Gets the npm API key.
    /// </summary>
    string? ApiKey { get; }
    /// <summary>
    /// Gets the npm registry URL.
    /// </summary>
    string? RegistryUrl { get; }
}
