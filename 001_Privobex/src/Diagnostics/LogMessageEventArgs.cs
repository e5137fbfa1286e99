namespace Privobex.Diagnostics;

/// <summary>
/// A logged message, raised to the listeners of a logging object.
/// </summary>
public sealed class LogMessageEventArgs(MessageLevel level, string message, string? category = null, string? details = null, object? contextData = null, Exception? exception = null) : EventArgs, IMessage
{
    public MessageLevel Level { get; } = level;
    public string Message { get; } = message ?? string.Empty;
    public string? Category { get; } = category;
    public string? Details { get; } = details;
    public object? ContextData { get; } = contextData;
    public Exception? Exception { get; } = exception;
}
