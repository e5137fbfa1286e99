using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a hard failure statement, which will cause the deployment to fail.
/// </summary>
public sealed class FailStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FailStatement"/> class.
    /// </summary>
    public FailStatement() { }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // Written as the bare keyword "fail".
        writer.Write("fail");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
