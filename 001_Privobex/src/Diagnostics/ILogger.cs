namespace Privobex.Diagnostics;

/// <summary>
/// An object that logs messages by level and raises them to its listeners.
/// </summary>
public interface ILogger
{
    event EventHandler<LogMessageEventArgs>? MessageLogged;

    void Log(MessageLevel logLevel, string message);
}
