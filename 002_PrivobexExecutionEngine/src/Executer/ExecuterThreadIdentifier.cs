namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Identifies one executer thread; two identifiers are equal when they name the same thread.
/// </summary>
public readonly record struct ExecuterThreadIdentifier(ExecuterThread Thread);
