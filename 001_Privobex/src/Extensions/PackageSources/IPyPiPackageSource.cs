namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents a PyPi source (Feed); used primarily to pass information to an operation.
/// </summary>
public interface IPyPiPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the PyPi username.
    /// </summary>
    string? UserName { get; }
    /// <summary>
    /// Gets the PyPi password.
    /// </summary>
    string? Password { get; }
    /// <summary>
    /// Gets the PyPi API key.
    /// </summary>
    string? ApiKey { get; }
    /// <summary>
    /// Gets the PyPi index Url.
    /// </summary>
    string? IndexUrl { get; }
}
