namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents the acceptable format IDs for downloading a Universal Package
/// </summary>
public enum PackageSourceIdFormat
{
    /// <summary>
    /// SecureResource:ID
    /// </summary>
    SecureResource,
    /// <summary>
    /// ProGetFeed:FeedType:FeedName:Url:ApiKey
    /// </summary>
    ProGetFeed,
    /// <summary>
    /// Repo Url
    /// </summary>
    Url
}
