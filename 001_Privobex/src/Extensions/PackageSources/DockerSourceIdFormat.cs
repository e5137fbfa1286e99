namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Represents the acceptable format IDs for downloading layers from a Docker Registry
/// </summary>
public enum DockerSourceIdFormat
{
    /// <summary>
    /// SecureResource:ID
    /// </summary>
    SecureResource,
    /// <summary>
    /// ProGetDocker:DockerFeedName:DockerImageName:Url:ApiKey
    /// </summary>
    ProGetDockerRegistry
}
