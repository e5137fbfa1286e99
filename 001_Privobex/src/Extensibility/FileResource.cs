/*
 * Abstract file: subclasses supply its size, content type and a read stream; Modified and ETag
 * default to null.
 */
namespace Privobex.Extensibility;

public abstract class FileResource
{
    public virtual DateTimeOffset? Modified => null;
    public virtual string? ETag => null;

    public abstract long Size { get; }
    public abstract string? ContentType { get; }

    public abstract Stream OpenRead();
}
