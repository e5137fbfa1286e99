using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Privobex.Documentation;
using Privobex.Serialization;

#nullable enable

namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// Provides access to a particular file system or container, serializable using <see cref="SlimSerializer"/>.
/// </summary>
/// <seealso cref="FileSystemAttribute"/>
[SlimSerializable]
[AppliesTo(PrivobexProduct.ProGet)]
public abstract partial class FileSystem : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Opens a readable stream to the specified file.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="hints">Optional file access hints.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    /// <returns>Stream to read from the file.</returns>
    /// <remarks>
    /// If an exception is thrown before the stream returned by this method is disposed,
    /// it is the responsibility of the caller to dispose this object.
    /// </remarks>
    public abstract Task<System.IO.Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates a file and returns a stream for writing to it.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="hints">Optional file access hints.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    /// <returns>Stream to write to the file.</returns>
    /// <remarks>
    /// If an exception is thrown before the stream returned by this method is disposed,
    /// it is the responsibility of the caller to dispose this object.
    /// </remarks>
    public abstract Task<System.IO.Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes a file.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public abstract Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Copies a file to a new location.
    /// </summary>
    /// <param name="sourceName">The name of the file.</param>
    /// <param name="targetName">The new file name.</param>
    /// <param name="overwrite">Specified whether existing files should be overwritten.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public abstract Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default);
    /// <summary>
    /// Creates a directory.
    /// </summary>
    /// <param name="directoryName">Name of the directory.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="IOException">An error occurred while accessing the directory.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the directory.</exception>
    public abstract Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes a directory.
    /// </summary>
    /// <param name="directoryName">Name of the directory.</param>
    /// <param name="recursive">If set to true, deletes all sub-directories.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="DirectoryNotFoundException">The specified directory was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the directory.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the directory.</exception>
    public abstract Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets the content of a directory.
    /// </summary>
    /// <param name="path">Target directory.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="DirectoryNotFoundException">The specified directory was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the directory.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the directory.</exception>
    /// <returns>Directory listing.</returns>
    public abstract IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default);
    /// <summary>
    /// Gets a file or directory listing, suitable for constructing the path information in a file browser UI.
    /// </summary>
    /// <param name="path">File or directory path.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Directory listing.</returns>
    public abstract Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a value indicating whether file and directory names are case-sensitive.
    /// </summary>
    public virtual bool CaseSensitive => true;
    /// <summary>
    /// Gets a value indicating whether downloads should be performed by redirecting via HTTP(S) to the public URL
    /// provided by <see cref="FileSystemItem.PublicUrl"/>.
    /// </summary>
    /// <remarks>
    /// This value indicates whether downloads should always be performed using the file system provider to create a
    /// stream (<see langword="false" />) or whether the public URL should be used instead (<see langword="true" />).
    /// If <see langword="true" />, the method <see cref="GetInfoAsync"/> must return an instance of <see cref="FileSystemItem" />
    /// that returns a valid value for the <see cref="FileSystemItem.PublicUrl"/> property.
    /// </remarks>
    public virtual bool UsePublicUrlForDownloads => false;

    /// <summary>
    /// Moves a file to a new location.
    /// </summary>
    /// <param name="originalName">The name of the file.</param>
    /// <param name="newName">The new file name.</param>
    /// <param name="overwrite">Specified whether existing files should be overwritten.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public virtual async Task MoveFileAsync(string originalName, string newName, bool overwrite, CancellationToken cancellationToken = default)
    {
        // Both names are checked before anything is copied. A null name throws
        // ArgumentNullException, an empty name throws ArgumentException, and in both cases the
        // source is left untouched.
        ArgumentException.ThrowIfNullOrEmpty(originalName);
        ArgumentException.ThrowIfNullOrEmpty(newName);

        // A move is a copy followed by a delete, so it is not atomic. The copy must come first so
        // the source is only removed after the target exists. If the copy throws, nothing changes.
        // The overwrite flag applies only to this copy step. Providers with a native move or
        // rename can override this method.
        await this.CopyFileAsync(originalName, newName, overwrite, cancellationToken).ConfigureAwait(false);
        // If this delete fails, the file remains at both the original and the new name.
        await this.DeleteFileAsync(originalName, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Determines whether the specified file exists.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the file exists; otherwise false.</returns>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public virtual async ValueTask<bool> FileExistsAsync(string fileName, CancellationToken cancellationToken = default)
    {
        // A path that cannot be found is expected to come back as null rather than throw, and then
        // counts as "not a file".
        var info = await this.GetInfoAsync(fileName, cancellationToken).ConfigureAwait(false);
        // Comparing to false makes both a missing item (null) and a directory at this path return
        // false. Only an existing file returns true.
        return info?.IsDirectory == false;
    }
    /// <summary>
    /// Determines whether the specified directory exists.
    /// </summary>
    /// <param name="directoryName">Name of the directory.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the directory exists; otherwise false.</returns>
    /// <exception cref="IOException">An error occurred while accessing the directory.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the directory.</exception>
    public virtual async ValueTask<bool> DirectoryExistsAsync(string directoryName, CancellationToken cancellationToken = default)
    {
        var info = await this.GetInfoAsync(directoryName, cancellationToken).ConfigureAwait(false);
        // A missing item (null) counts as "no directory". A file at this path also returns false.
        return info?.IsDirectory ?? false;
    }
    /// <summary>
    /// Gets the total file size (in bytes) of a given directory.
    /// </summary>
    /// <param name="path">Target file path.</param>
    /// <param name="recursive">Whether to include sub-directories</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Size of the file in bytes if the size was determined; otherwise null.</returns>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    /// <exception cref="DirectoryNotFoundException">The specified file was not found.</exception>
    /// <exception cref="FileNotFoundException">The specified path is not a file.</exception>
    public virtual ValueTask<long?> GetDirectoryContentSizeAsync(string path, bool recursive, CancellationToken cancellationToken = default) => ValueTask.FromResult<long?>(null);

    /// <summary>
    /// Begins a chunked file upload operation for the specified file.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    /// <returns>Stream to write to the file.</returns>
    /// <remarks>
    /// If an exception is thrown before the stream returned by this method is disposed,
    /// it is the responsibility of the caller to dispose this object.
    /// </remarks>
    public virtual Task<UploadStream> BeginResumableUploadAsync(string fileName, CancellationToken cancellationToken = default) => throw new NotSupportedException("Resumable uploads are not supported by " + this.GetType().Name + ".");

    /// <summary>
    /// Continues a chunked file upload operation using the specified state data.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="state">State data previously received from calls to <see cref="UploadStream.CommitAsync"/>.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    /// <returns>Stream to write to the file.</returns>
    /// <remarks>
    /// If an exception is thrown before the stream returned by this method is disposed,
    /// it is the responsibility of the caller to dispose this object.
    /// </remarks>
    public virtual Task<UploadStream> ContinueResumableUploadAsync(string fileName, byte[] state, CancellationToken cancellationToken = default) => throw new NotSupportedException("Resumable uploads are not supported by " + this.GetType().Name + ".");

    /// <summary>
    /// Completes a chunked file upload operation.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="state">State data previously received from calls to <see cref="UploadStream.CommitAsync"/>.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public virtual Task CompleteResumableUploadAsync(string fileName, byte[] state, CancellationToken cancellationToken = default) => throw new NotSupportedException("Resumable uploads are not supported by " + this.GetType().Name + ".");

    /// <summary>
    /// Cancels a chunked file upload operation.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="state">State data previously received from calls to <see cref="UploadStream.CommitAsync"/>.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="FileNotFoundException">The specified file was not found.</exception>
    /// <exception cref="IOException">An error occurred while accessing the file.</exception>
    /// <exception cref="UnauthorizedAccessException">The credentials are not authorized to access the file.</exception>
    public virtual Task CancelResumableUploadAsync(string fileName, byte[] state, CancellationToken cancellationToken = default) => throw new NotSupportedException("Resumable uploads are not supported by " + this.GetType().Name + ".");

    /// <summary>
    /// Gets a rich description of the package source for use in the user interface.
    /// </summary>
    /// <returns>Rich description of the package source.</returns>
    public virtual RichDescription GetDescription() => new(this.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.GetType().Name);

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        // Standard dispose pattern. Derived classes release their resources in Dispose(bool), and
        // finalization is suppressed in case a derived type adds a finalizer.
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    /// <returns>ValueTask.</returns>
    public virtual ValueTask DisposeAsync()
    {
        // Runs the synchronous Dispose(true) and returns an already-completed ValueTask. Derived
        // classes with asynchronous cleanup must override DisposeAsync itself.
        this.Dispose(true);
        GC.SuppressFinalize(this);

        return default;
    }

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    /// <param name="disposing">True if called from the Dispose method; otherwise false.</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Rejects any path containing a segment made only of dots, with either '/' or '\' as the
    /// separator. For example, "a/../b", "../x", "." and ".../y" throw, while "a/.hidden", "file."
    /// and "a..b" are accepted.
    /// </summary>
    protected internal static void EnsurePathIsProperlyRooted(string path)
    {
        // A null path is tested as an empty string, which never matches, so null passes this
        // check.
        if (RelativePathRegex().IsMatch(path ?? string.Empty))
            throw new ArgumentException("Invalid path specification: " + path);
    }

    /// <summary>
    /// ExplicitCapture keeps the two groups non-capturing because only IsMatch is used.
    /// </summary>
    [GeneratedRegex(@"(^|[/\\])\.+([/\\]|$)", RegexOptions.ExplicitCapture | RegexOptions.Compiled)]
    private static partial Regex RelativePathRegex();
}
