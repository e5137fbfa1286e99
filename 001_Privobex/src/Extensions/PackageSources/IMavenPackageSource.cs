namespace Privobex.Extensions.PackageSources;


/// <summary>
/// Describes a Maven source (repository).
/// </summary>
public interface IMavenPackageSource : IPackageSource
{
    /// <summary>
    /// Gets the Maven username, if any.
    /// </summary>
    string? UserName { get; }
    /// <summary>
    /// Gets the Maven password, if any.
    /// </summary>
    string? Password { get; }
    /// <summary>
    /// Gets the Maven API key, if any.
    /// </summary>
    string? ApiKey { get; }
    /// <summary>
    /// Gets the Maven repository URL (usually /repository).
    /// </summary>
    string? RepositoryUrl { get; }
}
