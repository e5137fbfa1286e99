namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents a package source.
/// </summary>
public interface IPackageSource
{
    /// <summary>
    /// Gets the source ID and format.
    /// </summary>
    PackageSourceId SourceId { get; }
    /// <summary>
    /// Package type, such as "NuGet", "Maven", etc
    /// </summary>
    string PackageType { get; }

    /// <summary>
    /// Gets the URL to view a package in the management client.
    /// </summary>
    /// <param name="packageName">Package name.</param>
    /// <param name="packageVersion">Package version.</param>
    /// <returns>The URL to view a package.</returns>
    string? GetViewPackageUrl(string? packageName, string packageVersion);
}
