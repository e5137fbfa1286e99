/*
 * Keeps the threads started from one root executer in a list, along with the state they share:
 * reference-counted log scopes, named locks and global variables. Every read or change of the
 * thread list happens while holding a lock on the list. Log scopes come from the root's host
 * environment on the first request and leave the table when their last reference is released. Lock
 * names beginning with '!' are taken both in this supervisor's own lock manager and in a wider
 * one, so they also exclude executers under other supervisors.
 */
#nullable enable

using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.ExecutionEngine.Executer;

internal sealed class ExecuterSupervisor
{
    /// <summary>
    /// Static, so every supervisor in the process shares it; it is used for '!' locks only when the
    /// host environment is not an IGlobalLockProvider.
    /// </summary>
    private readonly static ExecutionLockManager globalExecutionLocks = new();
    private readonly ExecuterThread rootExecuter;
    private readonly List<ExecuterThreadInfo> threads = [];
    private readonly ConcurrentDictionary<ScopeIdentifier, ActiveNamedScope> activeScopes = new();
    private readonly ConcurrentDictionary<RuntimeVariableName, ExecutionOnlyRuntimeVariable> globalVariables = new ();
    private readonly ExecutionLockManager executionLocks = new ();

    public ExecuterSupervisor(ExecuterThread rootExecuter)
    {
        this.rootExecuter = rootExecuter;
        // The root is registered with no parent and no id so FindThread can resolve it as the
        // parent of the first child; it is not started here.
        this.threads.Add(new ExecuterThreadInfo(rootExecuter, null, null));
    }

    public bool IsRootExecuter(ExecuterThread thread) => this.rootExecuter == thread;

    public ExecuterThreadInfo StartThread(ExecuterThread parent, ExecuterThread child, string? id)
    {
        ArgumentNullException.ThrowIfNull(parent, nameof(parent));
        ArgumentNullException.ThrowIfNull(child, nameof(child));
        if (parent == child)
            throw new ArgumentException("Parent and child cannot be the same instance of ExecuterThread.");

        lock (this.threads)
        {
            if (this.FindThread(child) != null)
                throw new ArgumentException("Another thread already has the specified child thread.");

            var parentInfo = this.FindThread(parent) ?? throw new ArgumentException("Specified parent thread was not found.");

            var info = new ExecuterThreadInfo(child, parentInfo, id);
            this.threads.Add(info);

            // Start runs after the Add and inside the lock, so the child is already listed when it
            // begins running.
            info.Start();

            return info;
        }
    }

    /// <summary>
    /// Returns only direct children of the awaiter that no await has waited for yet, optionally
    /// filtered by id ignoring case; grandchildren are not included.
    /// </summary>
    public List<ExecuterThreadInfo> GetAwaitableThreads(ExecuterThread awaiter, string? id = null)
    {
        ArgumentNullException.ThrowIfNull(awaiter);

        lock (this.threads)
        {
            var awaiterInfo = this.FindThread(awaiter) ?? throw new ArgumentException("The specified awaiter thread was not found.");
            var completedThreads = new List<ExecuterThreadInfo>();

            foreach (var thread in this.threads)
            {
                if (thread.Parent == awaiterInfo && !thread.Awaited)
                {
                    if (id == null || string.Equals(id, thread.Id, StringComparison.OrdinalIgnoreCase))
                        completedThreads.Add(thread);
                }
            }

            return completedThreads;
        }
    }

    public IEnumerable<ExecuterThreadInfo> GetChildThreads(ExecuterThread thread)
    {
         lock (this.threads)
         {
             // ToList copies the matches while the lock is held, so callers enumerate a snapshot
             // outside it.
             return this.threads.Where(t => t.Parent?.Executer == thread).ToList();
         }
    }

    public ActiveNamedScope GetOrCreateActiveLogScope(ScopeIdentifier scope, ActiveNamedScope? parent)
    {
        // Fetching and referencing a scope is one step under the table's lock, so a scope released
        // meanwhile is never handed out.
        lock (this.activeScopes)
        {
            // Every access to the table holds this lock, so the factory runs only for an absent
            // key. An existing scope keeps the parent it was created with, and the parent argument
            // is then ignored.
            var activeScope = this.activeScopes.GetOrAdd(scope, s => this.rootExecuter.HostEnvironment.CreateLogScope(s, parent));
            // The first reference also references the parent chain and begins the scope.
            activeScope.AddReference();
            return activeScope;
        }
    }

    public void ReleaseActiveLogScope(ActiveNamedScope scope)
    {
        lock (this.activeScopes)
        {
            // Release returns true only when the count drops to zero; removing the entry makes the
            // next request create a fresh scope.
            if (scope.Release())
                this.activeScopes.TryRemove(scope.Current, out _);
        }
    }

    public async Task AcquireLockAsync(string lockName, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(lockName);

        // TrimStart removes every leading '!', so "!db" and "!!db" both name the lock "db" in the
        // local and the wider managers.
        if (lockName.StartsWith('!'))
        {
            var trimmedName = lockName.TrimStart('!');
            await this.executionLocks.AcquireLockAsync(trimmedName, cancellationToken).ConfigureAwait(false);
            try
            {
                if (this.rootExecuter.HostEnvironment is IGlobalLockProvider lockProvider)
                    await lockProvider.AcquireLockAsync(trimmedName, cancellationToken).ConfigureAwait(false);
                else
                    await globalExecutionLocks.AcquireLockAsync(trimmedName, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // If the wider lock fails or is cancelled, the local lock is released so it is not
                // left held alone.
                this.executionLocks.ReleaseLock(trimmedName);
                throw;
            }
        }
        else
        {
            // Names without '!' only exclude threads under this supervisor.
            await this.executionLocks.AcquireLockAsync(lockName, cancellationToken).ConfigureAwait(false);
        }
    }
    public void ReleaseLock(string lockName)
    {
        ArgumentNullException.ThrowIfNull(lockName);

        // The caller must pass the same name it acquired with, so both managers get the same
        // trimmed name.
        if (lockName.StartsWith('!'))
        {
            var trimmedName = lockName.TrimStart('!');
            this.executionLocks.ReleaseLock(trimmedName);
            if (this.rootExecuter.HostEnvironment is IGlobalLockProvider lockProvider)
                lockProvider.ReleaseLock(trimmedName);
            else
                globalExecutionLocks.ReleaseLock(trimmedName);
        }
        else
        {
            this.executionLocks.ReleaseLock(lockName);
        }
    }

    [return: MaybeNull]
    public ExecutionOnlyRuntimeVariable TryGetGlobalVariable(RuntimeVariableName variableName)
    {
        ArgumentNullException.ThrowIfNull(variableName);

        // Yields null when no variable of that name has been declared.
        return this.globalVariables.TryGetValue(variableName, out var variable) ? variable : default;
    }
    public void DeclareGlobalVariable(RuntimeVariableName variableName, RuntimeValue initialValue)
    {
        ArgumentNullException.ThrowIfNull(variableName);

        var variable = new ExecutionOnlyRuntimeVariable(variableName, initialValue);
        // TryAdd makes a second declaration fail, even a concurrent one; the first value is kept.
        if (!this.globalVariables.TryAdd(variableName, variable))
            throw new ExecutionFailureException($"Global variable {variableName} has already been declared.");
    }

    public IEnumerable<ExecutionOnlyRuntimeVariable> GetGlobalVariables() => this.globalVariables.Values;

    /// <summary>
    /// Does its own linear search by reference and takes no lock; both callers hold the lock on the
    /// thread list.
    /// </summary>
    private ExecuterThreadInfo? FindThread(ExecuterThread executer)
    {
        foreach (var thread in this.threads)
        {
            if (thread.Executer == executer)
                return thread;
        }

        return null;
    }
}
