namespace Privobex.Extensibility.Operations;

/// <summary>
/// Interface for importing CI artifacts.
/// </summary>
public interface IImportCIArtifactsOperation
{
    /// <summary>
    /// Gets or sets the resource or project name.
    /// </summary>
    string? ResourceName { get; set; }
    /// <summary>
    /// Gets or sets the build ID to import artifacts from.
    /// </summary>
    string? BuildId { get; set; }
    /// <summary>
    /// Gets or sets the artifact name to import. Null to import all artifacts.
    /// </summary>
    string? ArtifactName { get; set; }
    /// <summary>
    /// Gets or sets file include patterns.
    /// </summary>
    IEnumerable<string>? Includes { get; set; }
    /// <summary>
    /// Gets or sets file exclude patterns.
    /// </summary>
    IEnumerable<string>? Excludes { get; set; }
}
