/*
 * Holds a nested scope with no header of its own, written as a brace-delimited block and run
 * through the executer.
 */
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

public sealed class AnonymousBlockStatement : Statement
{
    public AnonymousBlockStatement(ScopedStatementBlock statements)
    {
        ArgumentNullException.ThrowIfNull(statements);
        // The block passed in is copied, and the copy's Parent points to this statement, so the
        // caller's block keeps its own parent.
        this.Body = statements.Copy();
        this.Body.Parent = this;
    }

    public ScopedStatementBlock Body { get; }
    /// <summary>
    /// A closing brace ends this statement, so no separator follows it.
    /// </summary>
    internal override bool RequiresStatementSeparator => false;

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.EnterBlock();
        this.Body.Write(writer);
        writer.ExitBlock();
    }

    internal override IEnumerable<ScopedStatementBlock> EnumerateChildScopes()
    {
        yield return this.Body;
    }
    internal override IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent)
    {
        yield return new ScriptTraversalContext(this.Body, parent);
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
