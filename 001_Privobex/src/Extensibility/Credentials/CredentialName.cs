namespace Privobex.Extensibility.Credentials;

/// <summary>
/// A reference to legacy resource credentials: Name, or TypeName::Name.
/// </summary>
public sealed class CredentialName(string? typeName, string name)
{
    public string? TypeName { get; } = string.IsNullOrEmpty(typeName) ? null : typeName;
    public string Name { get; } = name;

    /// <summary>
    /// Parses Name or TypeName::Name; returns null for an empty or malformed name.
    /// </summary>
    public static CredentialName? TryParse(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;

        var parts = s.Split("::");
        return parts.Length switch
        {
            1 => new CredentialName(null, parts[0]),
            2 when parts[1].Length > 0 => new CredentialName(parts[0], parts[1]),
            _ => null
        };
    }

    public override string ToString() => this.TypeName == null ? this.Name : this.TypeName + "::" + this.Name;
}
