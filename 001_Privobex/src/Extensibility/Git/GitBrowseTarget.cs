namespace Privobex.Extensibility.Git;

/// <summary>
/// Represents a target to be browsed in a Git repository.
/// </summary>
/// <param name="Type">The <see cref="GitBrowseTargetType"/> for the target.</param>
/// <param name="Value">The name of the target in a Git repository.</param>
public readonly record struct GitBrowseTarget(GitBrowseTargetType Type, string Value);
