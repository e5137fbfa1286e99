namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// Specifies additional options for reading and writing files.
/// Can be combined.
/// </summary>
[Flags]
public enum FileAccessHints
{
    /// <summary>
    /// Represents default file access hint.
    /// </summary>
    Default = 0x00,
    /// <summary>
    /// Indicates that the file access is asynchronous, when
    /// using asynchronous task-based calls.
    /// </summary>
    Asynchronous = 0x01,
    /// <summary>
    /// Indicates the file will be accessed in an unordered fashion.
    /// </summary>
    RandomAccess = 0x02
}
