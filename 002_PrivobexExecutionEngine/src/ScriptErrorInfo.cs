/*
 * Pairs an error level and message with an optional script location and formats them for display.
 */
using Privobex.ExecutionEngine.Parser;

namespace Privobex.ExecutionEngine;

public sealed record ScriptErrorInfo(ScriptErrorLevel Level, string Message, ScriptLocation? Location = null)
{
    public int? LineNumber => this.Location?.Line + 1;
    public override string ToString() => this.LineNumber is not null ? $"Line {this.LineNumber}: {this.Level}: {this.Message}" : $"{this.Level}: {this.Message}";
}
