/*
 * Builds a LogMessageEventArgs from separate arguments and hands it to a sink; the level-named
 * extensions pass only a message, plus an exception for errors.
 */
namespace Privobex.Diagnostics;

/// <summary>
/// Writes messages to an <see cref="ILogSink"/>.
/// </summary>
public static class LogSink
{
    public static void Log(ILogSink sink, MessageLevel level, string message, string? details = null, string? category = null, object? contextData = null, Exception? exception = null)
    {
        // A null sink throws before any message is built.
        ArgumentNullException.ThrowIfNull(sink);
        // The constructor takes category before details, the reverse of this method's parameter
        // order.
        sink.Log(new LogMessageEventArgs(level, message, category, details, contextData, exception));
    }

    public static void LogDebug(this ILogSink sink, string message) => Log(sink, MessageLevel.Debug, message);
    public static void LogInformation(this ILogSink sink, string message) => Log(sink, MessageLevel.Information, message);
    public static void LogWarning(this ILogSink sink, string message) => Log(sink, MessageLevel.Warning, message);
    public static void LogError(this ILogSink sink, string message, Exception? exception = null) => Log(sink, MessageLevel.Error, message, exception: exception);
}
