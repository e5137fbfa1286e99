namespace Privobex.Extensibility.SecureResources;

/// <summary>
/// Represents the type of secure resource.
/// </summary>
public enum SecureResourceType
{
    /// <summary>
    /// Specifies a general purpose resource.
    /// </summary>
    General = 0,
    /// <summary>
    /// Specifies an issue tracker resource.
    /// </summary>
    IssueTrackerProject = 1,
    /// <summary>
    /// Specifies a Git repository resource.
    /// </summary>
    GitRepository = 2,
    /// <summary>
    /// Specifies a CI project resource.
    /// </summary>
    CIProject = 3,
    /// <summary>
    /// Represents a Docker private repository
    /// </summary>
    DockerRepository = 4
}
