namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Optional interface for IUserDirectory implementation that supports redirecting users to a password change page.
/// </summary>
public interface IHasChangePasswordUrl
{
    /// <summary>
    /// Gets a URL that, when set, will redirect logged in users to a page to change their password.
    /// </summary>
    string? PasswordChangeUrl { get; }
}
