/*
 * Describes a directory group by a required name and a display name that falls back to that name.
 * Equality and hashing both use the name with ordinal, case-insensitive comparison, so instances
 * can key hash sets and dictionaries, and the interface Equals overloads only match other
 * BasicGroupInfo instances. Group membership checks always answer false, whether called directly
 * or through the ValueTask wrapper.
 */
using System.Diagnostics.CodeAnalysis;

#nullable enable

namespace Privobex.Extensibility.UserDirectories;

/// <summary>
/// Provides basic information about a user directory group.
/// </summary>
public class BasicGroupInfo : IUserDirectoryGroup, IEquatable<BasicGroupInfo>
{
    public BasicGroupInfo(string name)
        : this(name, null)
    {
    }
    public BasicGroupInfo(string name, string? displayName)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);

        Name = name;
        // A null or empty display name falls back to the name, so new BasicGroupInfo("Admins") has
        // DisplayName "Admins".
        DisplayName = !string.IsNullOrEmpty(displayName) ? displayName : name;
    }

    public string Name { get; }
    public string DisplayName { get; }

    public virtual bool IsMemberOfGroup(string groupName)
    {
        // no sub groups
        return false;
    }

    public virtual ValueTask<bool> IsMemberOfGroupAsync(string groupName, CancellationToken cancellationToken = default) => ValueTask.FromResult(this.IsMemberOfGroup(groupName));

    public bool Equals([NotNullWhen(true)] BasicGroupInfo? other)
    {
        if (ReferenceEquals(this, other))
            return true;
        if (other is null)
            return false;
        return string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    bool IEquatable<IUserDirectoryPrincipal>.Equals(IUserDirectoryPrincipal? other) => Equals(other as BasicGroupInfo);
    bool IEquatable<IUserDirectoryGroup>.Equals(IUserDirectoryGroup? other) => Equals(other as BasicGroupInfo);
    public override bool Equals(object? obj) => Equals(obj as BasicGroupInfo);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name);
    public override string ToString() => this.Name;
}
