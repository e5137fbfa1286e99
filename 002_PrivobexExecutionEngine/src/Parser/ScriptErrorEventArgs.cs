/*
 * Event payload that carries one ScriptErrorInfo, fixed at construction.
 */
namespace Privobex.ExecutionEngine.Parser;

internal sealed class ScriptErrorEventArgs : EventArgs
{
    public ScriptErrorEventArgs(ScriptErrorInfo error) => this.Error = error;
    public ScriptErrorInfo Error { get; }
}
