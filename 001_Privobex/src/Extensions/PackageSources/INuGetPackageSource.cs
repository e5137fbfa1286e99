namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents information about a NuGet feed; used primarily to pass information to an operation.
/// </summary>
public interface INuGetPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the NuGet username.
    /// </summary>
    string? UserName { get; }
    /// <summary>
    /// Gets the NuGet password.
    /// </summary>
    string? Password { get; }
    /// <summary>
    /// Gets the NuGet API key, if any.
    /// </summary>
    string? ApiKey { get; }
    /// <summary>
    /// Gets the NuGet source URL.
    /// </summary>
    string? SourceUrl { get; }
    /// <summary>
    /// Gets the NuGet symbol source URL.
    /// </summary>
    string? SymbolSourceUrl { get; }
}
