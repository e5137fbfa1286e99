namespace Privobex.ExecutionEngine.Parser;

/// <summary>
/// Contains information about the location in a script where an error occurred.
/// </summary>
/// <param name="Offset">Character offset since the beginning of the script file where the error occurred.</param>
/// <param name="Line">The line number where the error occurred.</param>
/// <param name="Column">Character position in <paramref name="Line"/> where the error occurred.</param>
/// <param name="Length">The length of the error that occurred, starting at <paramref name="Offset"/>.</param>
public readonly record struct ScriptLocation(int Offset, int Line, int Column, int? Length = null)
{
    /// <inheritdoc/>
    public override string ToString() => $"Ln: {this.Line}, Ch: {this.Column}, Off: {this.Offset}";
}
