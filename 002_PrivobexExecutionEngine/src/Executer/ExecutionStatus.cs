namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Outcome of an execution; the order matters, since status only climbs from Normal to Fault.
/// </summary>
public enum ExecutionStatus
{
    Normal,
    Warning,
    Error,
    Fault
}
