using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a statement block that is executed for each iteration of contextual evaluation.
/// </summary>
public sealed class ContextIterationStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContextIterationStatement"/> class.
    /// </summary>
    /// <param name="contextType">Type of context value.</param>
    /// <param name="source">Source code for the iteration values.</param>
    /// <param name="body">Body of the iteration.</param>
    public ContextIterationStatement(string contextType, string source, ScopedStatementBlock body)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(contextType);
        ArgumentException.ThrowIfNullOrWhiteSpace(source);
        ArgumentNullException.ThrowIfNull(body);

        this.ContextType = contextType;
        this.Source = source;
        // The block is copied so later changes to the caller's block do not reach this statement,
        // and the copy is re-parented so traversal from the body finds this statement.
        this.Body = body.Copy();
        this.Body.Parent = this;
    }

    /// <summary>
    /// Gets the type of context value.
    /// </summary>
    public string ContextType { get; }
    /// <summary>
    /// Gets the source code for the iteration values.
    /// </summary>
    public string Source { get; }
    /// <summary>
    /// Gets the body of the iteration.
    /// </summary>
    public ScopedStatementBlock Body { get; }

    /// <summary>
    /// No separator is needed because the statement ends with a closing block rather than a
    /// terminator.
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
        writer.Write("foreach ");
        writer.Write(this.ContextType);
        writer.Write(" in ");
        // The source literal is written up to a newline or an opening brace, either of which would
        // start the body.
        writer.WriteLiteral(this.Source, '\n', '{');
        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }

    /// <summary>
    /// Dispatch goes to the overload for this exact type so the executer handles context iteration
    /// itself.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);

    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        // The body gets its own traversal context whose parent is the caller's context.
        return [new ScriptTraversalContext(this.Body, parent)];
    }
    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        return [this.Body];
    }
}
