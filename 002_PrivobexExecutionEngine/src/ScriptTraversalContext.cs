namespace Privobex.ExecutionEngine;

/// <summary>
/// A block met while traversing a script, with the context of the block that contains it.
/// </summary>
public sealed class ScriptTraversalContext
{
    public ScriptTraversalContext(ScopedStatementBlock scope, ScriptTraversalContext? parentContext)
    {
        this.Scope = scope ?? throw new ArgumentNullException(nameof(scope));
        this.ParentContext = parentContext;
    }

    public ScopedStatementBlock Scope { get; }
    public ScriptTraversalContext? ParentContext { get; }
}
