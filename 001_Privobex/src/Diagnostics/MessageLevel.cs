namespace Privobex.Diagnostics;

/// <summary>
/// Severity of a logged message.
/// </summary>
public enum MessageLevel
{
    Debug,
    Information,
    Warning,
    Error
}
