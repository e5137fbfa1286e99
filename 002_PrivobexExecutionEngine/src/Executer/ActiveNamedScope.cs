#nullable enable

using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Log scope shared by nested users through a reference count; the first reference begins it and
/// the last release ends it.
/// </summary>
public class ActiveNamedScope
{
    private int refCount;
    public ActiveNamedScope(ScopeIdentifier current, ActiveNamedScope? parent)
    {
        Current = current ?? throw new ArgumentNullException(nameof(current));
        Parent = parent;
    }

    public ScopeIdentifier Current { get; }
    public ActiveNamedScope? Parent { get; }

    public virtual void Log(LogLevel level, string message) { }
    public virtual void BeginScope() { }
    public virtual void EndScope() { }

    /// <summary>
    /// Adds a reference to this scope when a nested scope is created.
    /// </summary>
    public void AddReference()
    {
        // Only the 0 to 1 transition begins the scope, and it also holds one reference on the
        // parent so the parent stays open while any child is active.
        if (Interlocked.Increment(ref this.refCount) == 1)
        {
            this.Parent?.AddReference();
            this.BeginScope();
        }
    }
    /// <summary>
    /// Releases a reference to this scope when a nested scope is destroyed.
    /// </summary>
    /// <returns>True if the scope was actually ended; otherwise false.</returns>
    public bool Release()
    {
        // Only the drop to zero ends the scope; a Release without a matching AddReference drives
        // the count negative and never ends it.
        if (Interlocked.Decrement(ref this.refCount) == 0)
        {
            try
            {
                this.EndScope();
            }
            finally
            {
                // The parent reference is dropped even when EndScope throws, so the parent can
                // still close.
                try
                {
                    this.Parent?.Release();
                }
                catch
                {
                    // ignore exceptions from a parent scope
                }
            }

            return true;
        }

        return false;
    }
}
