namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// A group of a user directory.
/// </summary>
public interface IUserDirectoryGroup : IUserDirectoryPrincipal, IEquatable<IUserDirectoryGroup>
{
}
