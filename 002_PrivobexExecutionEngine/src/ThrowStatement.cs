using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a throw statement.
/// </summary>
public sealed class ThrowStatement : Statement
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ThrowStatement"/> class.
    /// </summary>
    /// <param name="errorMessage">Optional error message.</param>
    public ThrowStatement(string? errorMessage = null)
    {
        // An empty message is stored as null, so the two are treated the same.
        this.ErrorMessage = !string.IsNullOrEmpty(errorMessage) ? errorMessage : null;
    }

    /// <summary>
    /// Gets the optional error message.
    /// </summary>
    public string? ErrorMessage { get; }

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("throw");
        // With no message only the "throw" keyword is written.
        if (!string.IsNullOrEmpty(this.ErrorMessage))
        {
            writer.Write(' ');
            writer.WriteLiteral(this.ErrorMessage, ';');
        }
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
