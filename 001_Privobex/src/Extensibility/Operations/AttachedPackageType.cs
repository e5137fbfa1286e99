namespace Privobex.Extensibility.Operations;

/// <summary>
/// Specifies a type of attached package.
/// </summary>
public enum AttachedPackageType
{
    /// <summary>
    /// Universal package.
    /// </summary>
    Universal,
    /// <summary>
    /// NuGet package.
    /// </summary>
    NuGet,
    /// <summary>
    /// Npm package.
    /// </summary>
    Npm,
    /// <summary>
    /// Maven package (binary repo).
    /// </summary>
    Maven,
    /// <summary>
    /// Pypi package.
    /// </summary>
    Pypi
}
