/*
 * Holds the processed script block, its errors sorted by line number, and extra header strings,
 * with both lists copied into immutable arrays at construction.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace Privobex.ExecutionEngine.Parser.Processor;

public sealed class ScriptProcessorOutput
{
    internal ScriptProcessorOutput(ScopedStatementBlock script, IEnumerable<ScriptErrorInfo> errors, IEnumerable<string> additionalHeaders)
    {
        this.Script = script;

        var errorList = new List<ScriptErrorInfo>();
        // OrderBy is stable, so errors on the same line keep their input order.
        errorList.AddRange(errors.OrderBy(e => e.LineNumber));
        // Wraps the new array without a second copy; no other reference to it remains.
        this.Errors = ImmutableCollectionsMarshal.AsImmutableArray(errorList.ToArray());

        this.AdditionalHeaders = [.. additionalHeaders];
    }

    public ScopedStatementBlock Script { get; }

    public ImmutableArray<ScriptErrorInfo> Errors { get; }

    public ImmutableArray<string> AdditionalHeaders { get; }
}
