namespace Privobex.Extensibility.Git;

/// <summary>
/// Describes the type of the target we're targeting when doing a browse operation.
/// </summary>
public enum GitBrowseTargetType
{
    /// <summary>
    /// Commit reference.
    /// </summary>
    Commit,
    /// <summary>
    /// Git tag.
    /// </summary>
    Tag,
    /// <summary>
    /// Git branch.
    /// </summary>
    Branch
}
