using System.ComponentModel;
using System.Reflection;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;

#nullable enable

namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Represents a directory (e.g. Active Directory) that can be used by Privobex products for user and group information.
/// </summary>
[SlimSerializable]
[AppliesTo(PrivobexProduct.BuildMaster | PrivobexProduct.ProGet | PrivobexProduct.Otter)]
public abstract class UserDirectory : ILogSink
{
    /// <summary>
    /// The built-in principals are shared single instances; since equality is by name, a directory
    /// user named the same compares equal.
    /// </summary>
    public static IUserDirectoryUser AnonymousUser { get; } = new BasicUserInfo("Anonymous", "Anonymous User");
    public static IUserDirectoryUser ApiKeyUser { get; } = new BasicUserInfo("API", "API Key");
    public static IUserDirectoryGroup EveryoneGroup { get; } = new BasicGroupInfo("Everyone", "All Users");
    public static IUserDirectoryGroup AuthenticatedGroup { get; } = new BasicGroupInfo("Authenticated", "Authenticated Users");

    /// <summary>
    /// Gets user information for the specified user name, or null if the specified user cannot not be found.
    /// </summary>
    public abstract Task<IUserDirectoryUser?> TryGetUserAsync(string userName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets user information for the specified user name after validating the user and password, or null if the specified user cannot not be found or the password is not valid.
    /// </summary>
    public abstract Task<IUserDirectoryUser?> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets group information from the directory, null if the specified group does
    /// not exist.
    /// </summary>
    public abstract Task<IUserDirectoryGroup?> TryGetGroupAsync(string groupName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets directory users who are members of the specified group.
    /// </summary>
    public abstract IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Searches directory for users who match the supplied search term.
    /// </summary>
    public abstract IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string searchTerm, CancellationToken cancellationToken = default);
    /// <summary>
    /// Searches directory for groups that match the supplied search term.
    /// </summary>
    public abstract IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string searchTerm, CancellationToken cancellationToken = default);
    /// <summary>
    /// Searches directory for users and groups who match the supplied search term.
    /// </summary>
    public abstract IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string searchTerm, CancellationToken cancellationToken = default);

    /// <summary>
    /// The description attribute is preferred, then the display name, then the class name.
    /// </summary>
    public virtual RichDescription GetDescription()
    {
        var type = GetType();
        string description = type.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName
            ?? type.Name;
        return new RichDescription(description);
    }
    /// <summary>
    /// The default rejects an empty logon name and otherwise recognises no one; directories that
    /// map web server logons override it.
    /// </summary>
    public virtual ValueTask<IUserDirectoryUser?> TryParseLogonUserAsync(string logonUser, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(logonUser);
        return ValueTask.FromResult<IUserDirectoryUser?>(null);
    }

    public event EventHandler<LogMessageEventArgs>? MessageLogged;
    /// <summary>
    /// Null messages are ignored; others are passed to MessageLogged subscribers and are lost if
    /// there are none.
    /// </summary>
    public void Log(IMessage? message)
    {
        if (message != null)
        {
            this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData));
        }
    }
}
