namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents information about a universal package feed; used primarily to pass information to an operation.
/// </summary>
public interface IUniversalPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the API key associated with the universal package feed.
    /// </summary>
    string? ApiKey { get; }
    /// <summary>
    /// Gets the URL of the universal packages API endpoint (usually /upack).
    /// </summary>
    string? FeedUrl { get; }
}
