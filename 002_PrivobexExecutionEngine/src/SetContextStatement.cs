using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a statement block that is executed once per execution context.
/// </summary>
public sealed class SetContextStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SetContextStatement"/> class.
    /// </summary>
    /// <param name="contextType">Type of context value.</param>
    /// <param name="contextValue">Context value.</param>
    /// <param name="body">Body of the iteration.</param>
    public SetContextStatement(string contextType, string? contextValue, ScopedStatementBlock body)
    {
        ArgumentException.ThrowIfNullOrEmpty(contextType);
        ArgumentNullException.ThrowIfNull(body);

        this.ContextType = contextType;
        // A null value becomes empty, so the writer always has a literal.
        this.ContextValue = contextValue ?? string.Empty;
        // The body is copied and re-parented, as with the other block statements.
        this.Body = body.Copy();
        this.Body.Parent = this;
    }

    /// <summary>
    /// Gets the type of context value.
    /// </summary>
    public string ContextType { get; }
    /// <summary>
    /// Gets the context value.
    /// </summary>
    public string ContextValue { get; }
    /// <summary>
    /// Gets the body of the iteration.
    /// </summary>
    public ScopedStatementBlock Body { get; }

    /// <summary>
    /// No separator is needed because the statement ends with a block.
    /// </summary>
    internal override bool RequiresStatementSeparator => false;

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("for ");
        writer.Write(this.ContextType);
        writer.Write(' ');
        // The value literal ends at a newline or at '{', which starts the body.
        writer.WriteLiteral(this.ContextValue, '\n', '{');
        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        // The body gets its own traversal context under the caller's context.
        return [new ScriptTraversalContext(this.Body, parent)];
    }
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        return [this.Body];
    }
}
