/*
 * Represents a break statement, written as "break;", which hands itself to the executer when run.
 */
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

public sealed class BreakStatement : Statement
{
    public BreakStatement() { }

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("break");
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
