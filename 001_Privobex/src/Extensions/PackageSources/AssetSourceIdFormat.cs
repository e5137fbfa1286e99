namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents the acceptable format IDs for downloading a ProGet Asset Directory
/// </summary>
public enum AssetSourceIdFormat
{
    /// <summary>
    /// SecureResource:ID
    /// </summary>
    SecureResource,
    /// <summary>
    /// ProGetAssetDirectory:AssetDirectoryName:Url:ApiKey
    /// </summary>
    ProGetAssetDirectory
}
