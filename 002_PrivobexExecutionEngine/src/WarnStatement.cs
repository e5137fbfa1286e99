using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a warning failure statement, which will cause the deployment status to be warning at its completion.
/// </summary>
public sealed class WarnStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WarnStatement"/> class.
    /// </summary>
    public WarnStatement(bool force = false) => this.Force = force;

    public bool Force {get;}

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        // The "force" prefix comes before the keyword, giving "force warn".
        if (this.Force)
            writer.Write("force ");
        writer.Write("warn");
        writer.EndStatement();
    }

    /// <summary>
    /// Dispatch goes to the executer overload for this type.
    /// </summary>
    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
