using System.Collections.Concurrent;

namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Named locks for with lock blocks; names ignore case, and a lock is held by at most one block.
/// </summary>
internal sealed class ExecutionLockManager
{
    private readonly ConcurrentDictionary<string, SemaphoreSlim> locks = new(StringComparer.OrdinalIgnoreCase);

    public Task AcquireLockAsync(string lockName, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(lockName);
        return this.locks.GetOrAdd(lockName, _ => new SemaphoreSlim(1, 1)).WaitAsync(cancellationToken);
    }

    public void ReleaseLock(string lockName)
    {
        ArgumentNullException.ThrowIfNull(lockName);
        if (this.locks.TryGetValue(lockName, out var semaphore))
            semaphore.Release();
    }
}
