namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// A host that shares locks named with a leading ! across executions.
/// </summary>
public interface IGlobalLockProvider
{
    Task AcquireLockAsync(string lockName, CancellationToken cancellationToken);
    void ReleaseLock(string lockName);
}
