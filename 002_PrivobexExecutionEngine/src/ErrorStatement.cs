using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents an error failure statement, which will cause the deployment to fail, but lazy finish.
/// </summary>
public sealed class ErrorStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorStatement"/> class.
    /// </summary>
    public ErrorStatement() { }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // Written as the bare keyword "error".
        writer.Write("error");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
