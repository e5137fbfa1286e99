using Privobex.Diagnostics;

namespace Privobex.Extensibility;

/// <summary>
/// Specialized log sink for nested log objects.
/// </summary>
public interface IScopedLog : ILogSink, IDisposable
{
    /// <summary>Creates a scoped log for a nested entry point.</summary>
    /// <param name="scopeName">The name of the nest scope.</param>
    /// <returns>A scoped log object.</returns>
    IScopedLog CreateNestedLog(string scopeName);
}
