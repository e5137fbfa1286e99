namespace Privobex.Extensibility.Operations;

/// <summary>
/// Manages packages attached to a build.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IPackageManager
{
    /// <summary>
    /// Attaches a package to the current build.
    /// </summary>
    /// <param name="package">The package to attach.</param>
    /// <param name="cancellationToken">Used to cancel the operation.</param>
    Task AttachPackageToBuildAsync(AttachedPackage package, CancellationToken cancellationToken);
    /// <summary>
    /// Gets the packages attached to the current build.
    /// </summary>
    /// <param name="cancellationToken">Used to cancel the operation.</param>
    /// <returns>The attached packages.</returns>
    Task<IEnumerable<AttachedPackage>> GetBuildPackagesAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Deactivates an attached package.
    /// </summary>
    /// <param name="name">Name of the package.</param>
    /// <param name="version">Version of the package.</param>
    /// <param name="source">Source of the package.</param>
    Task DeactivatePackageAsync(string name, string version, string source);
}
