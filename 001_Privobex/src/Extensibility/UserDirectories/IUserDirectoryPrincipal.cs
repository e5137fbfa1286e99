namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Represents a user or group.
/// </summary>
public interface IUserDirectoryPrincipal : IEquatable<IUserDirectoryPrincipal>
{
    /// <summary>
    /// Gets the name of the principal.
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Gets the display name of the principal.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Determines if the principal is a member of the specified group.
    /// </summary>
    /// <param name="groupName">Name of the group to search.</param>
    /// <param name="cancellationToken">Used to cancel login.</param>
    /// <returns>True if the user is a member; otherwise, false.</returns>
    ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default);
}
