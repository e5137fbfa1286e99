/*
 * Represents an await statement with an optional token, written as "await" or "await token" and
 * ended like any other statement.
 */
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

public sealed class AwaitStatement : Statement
{
    public AwaitStatement(string token = null)
    {
        this.Token = token;
    }

    public string Token { get; }

    protected override void WriteInternal(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        writer.BeginStatement();
        writer.Write("await");
        // A null, empty or whitespace-only token is treated as absent and gives a bare "await;".
        if (!string.IsNullOrWhiteSpace(this.Token))
        {
            writer.Write(' ');
            writer.Write(this.Token);
        }
        writer.EndStatement();
    }

    internal override Task ExecuteAsync(ExecuterThread executer) => executer.ExecuteAsync(this);
}
