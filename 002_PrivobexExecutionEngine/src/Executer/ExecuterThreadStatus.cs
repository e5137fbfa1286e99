namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Snapshot of what a thread and its child threads are doing.
/// </summary>
public sealed record ExecuterThreadStatus(string? Title, Statement? CurrentStatement, StatementProgress Progress, int? PercentComplete, IReadOnlyList<ExecuterThreadStatus> ChildThreads);
