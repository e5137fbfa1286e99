using System.Diagnostics.CodeAnalysis;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser;

namespace Privobex.ExecutionEngine;

/// <summary>
/// Represents a script statement.
/// </summary>
public abstract class Statement
{
    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    protected abstract void WriteInternal(ScriptWriter writer);

    private protected Statement() { }

    /// <summary>
    /// Gets the line number where this statement was defined.
    /// </summary>
    public int? LineNumber => this.Location?.Line + 1;
    /// <summary>
    /// Gets or sets the location in the source where this statement was defined.
    /// </summary>
    public ScriptLocation? Location { get; internal set; }
    /// <summary>
    /// Gets or sets a user-supplied description for the statement.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// By default a statement needs a separator; block statements override this to false.
    /// </summary>
    internal virtual bool RequiresStatementSeparator => true;

    /// <summary>
    /// Writes the statement to a <see cref="ScriptWriter"/>.
    /// </summary>
    /// <param name="writer">Target writer.</param>
    public void Write(ScriptWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);

        // Each statement gets a blank line before it, and then its description as a comment.
        writer.EnsureBlankLine();
        if (!string.IsNullOrWhiteSpace(this.Description))
            writer.WriteComment(this.Description);

        this.WriteInternal(writer);
    }

    internal virtual IEnumerable<ScriptErrorInfo> ValidateInternal(ScriptTraversalContext context) => [];
    /// <summary>
    /// Each subclass dispatches to its own executer overload.
    /// </summary>
    internal abstract Task ExecuteAsync(ExecuterThread executer);
    internal virtual IEnumerable<ScriptTraversalContext> EnumerateChildContexts(ScriptTraversalContext parent) => [];
    internal virtual IEnumerable<ScopedStatementBlock> EnumerateChildScopes() => [];
}
