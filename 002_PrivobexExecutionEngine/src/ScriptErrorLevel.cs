namespace Privobex.ExecutionEngine;

/// <summary>
/// Severity of a script compilation or validation message.
/// </summary>
public enum ScriptErrorLevel
{
    Warning,
    Error
}
