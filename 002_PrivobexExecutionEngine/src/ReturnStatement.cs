using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a return statement that stops the current execution context.
/// </summary>
public sealed class ReturnStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReturnStatement"/> class.
    /// </summary>
    public ReturnStatement() { }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // Written as the bare keyword "return".
        writer.Write("return");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
