namespace Privobex.Extensions.PackageSources;

/// <summary>
/// Identifies a package source: a secure resource's name, a package-feed server's feed as
/// feed::Name (on the global ProGet credentials) or CredentialName/Name, or a URL.
/// </summary>
public sealed class PackageSourceId(string value) : IEquatable<PackageSourceId>
{
    private readonly string value = !string.IsNullOrWhiteSpace(value) ? value : throw new ArgumentNullException(nameof(value));

    public PackageSourceIdFormat Format
    {
        get
        {
            if (this.value.StartsWith("feed::", StringComparison.OrdinalIgnoreCase) || (this.value.Contains('/') && !this.value.Contains("://")))
                return PackageSourceIdFormat.ProGetFeed;
            if (this.value.Contains("://"))
                return PackageSourceIdFormat.Url;
            return PackageSourceIdFormat.SecureResource;
        }
    }

    public bool Equals(PackageSourceId? other) => other is not null && string.Equals(this.value, other.value, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => this.Equals(obj as PackageSourceId);
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.value);
    public override string ToString() => this.value;
}
