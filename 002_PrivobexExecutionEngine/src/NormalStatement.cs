using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a statement that sets the execution status, warning status, and error status to normal.
/// </summary>
public sealed class NormalStatement : Statement
{
    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // Written as "force normal".
        writer.Write("force normal");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
