/*
 * Holds a directory user's name, display name, optional email, optional password-change URL and an
 * optional set of group names. Only the URL can change after construction, and the shorter
 * constructors chain down to the four-argument one with nulls. Equality and hashing compare names
 * ordinally ignoring case, and the interface Equals overloads return false for any principal that
 * is not a BasicUserInfo.
 */
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Provides basic information about a user from a user directory.
/// </summary>
public class BasicUserInfo : IUserDirectoryUser, IHasChangePasswordUrl, IEquatable<BasicUserInfo>
{
    /// <summary>
    /// Null when no group list was given; otherwise a case-insensitive set, so names that differ
    /// only in case collapse to one entry.
    /// </summary>
    private readonly HashSet<string>? groupNames;

    public BasicUserInfo(string name, string? displayName, string? emailAddress, IEnumerable<string>? groupNames)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        Name = name;
        DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : name;
        EmailAddress = AH.NullIf(emailAddress, string.Empty);

        if (groupNames is not null)
            this.groupNames = new HashSet<string>(groupNames, StringComparer.OrdinalIgnoreCase);
    }
    public BasicUserInfo(string name, string? displayName, string? emailAddress)
        : this(name, displayName, emailAddress, null)
    {
    }
    public BasicUserInfo(string name, string? displayName)
        : this(name, displayName, null)
    {
    }
    public BasicUserInfo(string name)
        : this(name, null)
    {
    }

    public string Name { get; }
    public string DisplayName { get; }
    public string? EmailAddress { get; }
    public string? PasswordChangeUrl { get; set; }

    public virtual bool IsMemberOfGroup(string groupName)
    {
        if (this.groupNames is null)
            return false;

        // The lookup ignores case: a user built with groups ["Admins"] returns true for
        // IsMemberOfGroup("admins").
        return this.groupNames.Contains(groupName);
    }

    public virtual ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default) => ValueTask.FromResult(this.IsMemberOfGroup(groupName));

    public bool Equals([NotNullWhen(true)] BasicUserInfo? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A BasicGroupInfo with the same name casts to null here and so compares unequal.
    /// </summary>
    bool IEquatable<IUserDirectoryPrincipal>.Equals(IUserDirectoryPrincipal? other) => Equals(other as BasicUserInfo);
    bool IEquatable<IUserDirectoryUser>.Equals(IUserDirectoryUser? other) => Equals(other as BasicUserInfo);
    public override bool Equals([NotNullWhen(true)] object? obj) => Equals(obj as BasicUserInfo);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}
