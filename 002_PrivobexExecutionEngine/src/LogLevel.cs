namespace Privobex.ExecutionEngine;

/// <summary>
/// Level of a logged message.
/// </summary>
public enum LogLevel
{
    Debug,
    Information,
    Warning,
    Error
}
