using System.Text;

namespace Privobex;

/// <summary>
/// Shared instances used throughout the SDK.
/// </summary>
public static class PrivobexLib
{
    /// <summary>
    /// UTF-8 without a byte order mark.
    /// </summary>
    public static Encoding UTF8Encoding { get; } = new UTF8Encoding(false);
    public static Task NullTask => Task.CompletedTask;
}
