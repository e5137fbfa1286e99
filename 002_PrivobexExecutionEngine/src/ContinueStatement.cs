using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a continue statement.
/// </summary>
public sealed class ContinueStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContinueStatement"/> class.
    /// </summary>
    public ContinueStatement() { }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // Written as a bare keyword, so the whole statement is "continue" plus the terminator.
        writer.Write("continue");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
