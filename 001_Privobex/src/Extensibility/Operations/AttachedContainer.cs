using Privobex.ExecutionEngine.Executer;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Represents a Docker container as an executable image with a tag and other properties.
/// </summary>
/// <remarks>This class encapsulates the details of a Docker container, including its name, version tag,
/// source, and activity status.</remarks>
[AppliesTo(PrivobexProduct.BuildMaster)]
public sealed class AttachedContainer
{
    /// <summary>
    /// Name and tag must be non-empty, and an empty value throws ArgumentNullException. An empty
    /// source is stored as null. Digest is stored unchecked.
    /// </summary>
    public AttachedContainer(string name, string tag, string digest, string source, bool active)
    {
        if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
        this.Name = name;
        if (string.IsNullOrEmpty(tag)) throw new ArgumentNullException(nameof(tag));
        this.Tag = tag;
        this.ContainerSource = AH.NullIf(source, string.Empty);
        this.Digest = digest;
        this.Active = active;
    }
    /// <summary>
    /// Containers created through this overload are active.
    /// </summary>
    public AttachedContainer(string name, string tag, string digest, string source)
        : this(name, tag, digest, source, true)
    {
    }

    public string Name { get; }
    public string Tag { get; }
    public string Digest { get; }
    public string? ContainerSource { get; }
    public bool Active { get; }

    /// <summary>
    /// Example: name "app" and tag "1.2" give "app:1.2". Digest and source are left out.
    /// </summary>
    public override string ToString() => this.Name + ":" + this.Tag;
}
