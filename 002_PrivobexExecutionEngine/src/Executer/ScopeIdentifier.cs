namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Identifies a log scope: the thread's root scope, or a named scope pushed inside another.
/// Equal identifiers share one active scope.
/// </summary>
public sealed record ScopeIdentifier
{
    public ScopeIdentifier(ExecuterThreadIdentifier thread) => this.Thread = thread;
    private ScopeIdentifier(ScopeIdentifier parent, string? localName, ExecuterThreadIdentifier thread)
    {
        this.Parent = parent;
        this.LocalName = localName;
        this.Thread = thread;
    }

    public ScopeIdentifier? Parent { get; }
    /// <summary>
    /// Gets the name of this scope within its parent, or null for an unnamed or root scope.
    /// </summary>
    public string? LocalName { get; }
    public ExecuterThreadIdentifier Thread { get; }

    /// <summary>
    /// Returns the identifier of a scope nested in this one.
    /// </summary>
    public ScopeIdentifier Push(string? localName, ExecuterThreadIdentifier thread) => new(this, localName, thread);

    public override string ToString() => this.Parent == null ? this.LocalName ?? string.Empty : this.Parent + "/" + this.LocalName;
}
