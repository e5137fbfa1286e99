namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Progress of the statement being executed, as reported by the host or by the executer while it
/// waits.
/// </summary>
public readonly record struct StatementProgress(int? PercentComplete, string? Message, bool Busy = false);
