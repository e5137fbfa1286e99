/*
 * Holds a name with an optional namespace, splits ns::name text into its parts, and compares whole
 * names without regard to case.
 */
namespace Privobex.ExecutionEngine;

/// <summary>
/// A name with an optional namespace, written ns::name.
/// </summary>
public sealed class QualifiedName : IEquatable<QualifiedName>
{
    public QualifiedName(string name, string? @namespace = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        this.Name = name;
        // An empty namespace is kept as null, so FullName has no leading ::.
        this.Namespace = string.IsNullOrEmpty(@namespace) ? null : @namespace;
    }

    public string Name { get; }
    public string? Namespace { get; }
    public string FullName => this.Namespace == null ? this.Name : this.Namespace + "::" + this.Name;

    public static QualifiedName Parse(string fullName)
    {
        ArgumentException.ThrowIfNullOrEmpty(fullName);
        var index = fullName.IndexOf("::", StringComparison.Ordinal);
        // Only the first :: splits the text. a::b::c gives namespace a and name b::c, and ::x
        // gives x with no namespace, while x:: throws because the name is empty.
        return index < 0 ? new QualifiedName(fullName) : new QualifiedName(fullName[(index + 2)..], fullName[..index]);
    }

    public bool Equals(QualifiedName? other) => other is not null && string.Equals(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as QualifiedName);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.FullName);
    public override string ToString() => this.FullName;
}
