using Privobex.Web;

namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Represents a user that can authenticate with a user directory.
/// </summary>
public interface IUserDirectoryUser : IUserDirectoryPrincipal, IEquatable<IUserDirectoryUser>
{
    /// <summary>
    /// Gets the email address of the user.
    /// </summary>
    string? EmailAddress { get; }
}
