using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a try-catch statement.
/// </summary>
public sealed class TryStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TryStatement"/> class.
    /// </summary>
    /// <param name="body">Try body.</param>
    /// <param name="errorHandler">Catch body.</param>
    public TryStatement(ScopedStatementBlock body, ScopedStatementBlock errorHandler)
    {
        ArgumentNullException.ThrowIfNull(body);
        ArgumentNullException.ThrowIfNull(errorHandler);

        // Both blocks are copied and re-parented so each belongs only to this statement.
        this.Body = body.Copy();
        this.Body.Parent = this;
        this.ErrorHandler = errorHandler.Copy();
        this.ErrorHandler.Parent = this;
    }

    /// <summary>
    /// Gets the body of the try statement.
    /// </summary>
    public ScopedStatementBlock Body { get; }
    /// <summary>
    /// Gets the body of the catch statement.
    /// </summary>
    public ScopedStatementBlock ErrorHandler { get; }

    internal override bool RequiresStatementSeparator => false;

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("try");
        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
        // The catch begins as its own statement after the try block closes.
        writer.BeginStatement();
        writer.Write("catch");
        writer.EnterBlock();
        this.ErrorHandler.Write(writer);
        writer.ExitBlock();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        // The body and the handler are each traversed under the same parent context.
        return [new ScriptTraversalContext(this.Body, parent), new ScriptTraversalContext(this.ErrorHandler, parent)];
    }
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        return [this.Body, this.ErrorHandler];
    }
}
