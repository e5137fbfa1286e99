namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// Base module for streams providing chunked file uploads.
/// </summary>
public abstract class UploadStream : System.IO.Stream
{
    /// <inheritdoc />
    public override bool CanRead => false;
    /// <inheritdoc />
    public override bool CanSeek => false;
    /// <inheritdoc />
    public override bool CanWrite => true;
    /// <inheritdoc />
    public override long Length => throw new NotSupportedException();
    /// <inheritdoc />
    public override long Position
    {
        // The stream is forward-only, so Position is unsupported for both get and set. Progress is
        // read from BytesWritten instead. That value only changes when a derived Write
        // implementation calls IncrementBytesWritten, so any Write override must call it for
        // BytesWritten to be accurate.
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Gets the number of bytes written to the stream.
    /// </summary>
    public long BytesWritten { get; private set; }

    /// <inheritdoc />
    public override void Flush()
    {
    }
    /// <inheritdoc />
    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    /// <inheritdoc />
    public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
    /// <inheritdoc />
    public override void SetLength(long value) => throw new NotSupportedException();

    /// <summary>
    /// Commits any intermediate data written to the stream, if supported by the <see cref="FileSystem" />.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>State data that can be used when continuing the upload using the specified file system,
    /// or <see langword="null" /> if the file system does not support this.</returns>
    public virtual Task<byte[]?> CommitAsync(CancellationToken cancellationToken = default) => Task.FromResult<byte[]?>(null);

    /// <summary>
    /// Increments the bytes written to the stream.
    /// </summary>
    /// <param name="count">Number of bytes to increment by.</param>
    protected void IncrementBytesWritten(long count) => this.BytesWritten += count;
}
