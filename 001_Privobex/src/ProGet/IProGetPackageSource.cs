using Privobex.Extensions.PackageSources;

namespace Privobex.ProGet;

/// <summary>
/// Describes a ProGet package source (feed).
/// </summary>
public interface IProGetPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the URL to view a feed in ProGet's user interface.
    /// </summary>
    string ViewFeedUrl { get; }
}
