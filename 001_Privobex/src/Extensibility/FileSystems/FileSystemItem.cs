namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// Describes a file or directory in a <see cref="FileSystem"/>.
/// </summary>
public abstract class FileSystemItem
{
    /// <summary>
    /// Gets the name of the file or directory.
    /// </summary>
    public abstract string Name { get; }
    /// <summary>
    /// Gets the size of the file or directory in bytes.
    /// </summary>
    public abstract long? Size { get; }
    /// <summary>
    /// Gets a value indicating whether this item is a directory.
    /// </summary>
    public abstract bool IsDirectory { get; }
    /// <summary>
    /// Gets the date the file was last modified. Some file systems may not store this information at all.
    /// </summary>
    public virtual DateTimeOffset? LastModifyTime => default;
    /// <summary>
    /// Gets the public URL of this file, if the current <see cref="FileSystem"/> has publicly accessible files.
    /// </summary>
    public virtual string? PublicUrl => default;
}
