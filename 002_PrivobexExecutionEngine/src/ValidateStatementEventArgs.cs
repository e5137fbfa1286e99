/*
 * Event data for validating one statement. It locates the statement by its index into the context
 * scope's statement list and collects warnings and errors tagged with that statement's location.
 */
namespace Privobex.ExecutionEngine;

public sealed class ValidateStatementEventArgs : EventArgs
{
    /// <summary>
    /// Created on the first message, so validation that reports nothing allocates no list. Until
    /// then, Errors yields an empty sequence.
    /// </summary>
    private List<ScriptErrorInfo>? errors;

    internal ValidateStatementEventArgs(ScriptTraversalContext context, int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        this.Context = context ?? throw new ArgumentNullException(nameof(context));
        this.StatementIndex = index;
    }

    /// <summary>
    /// Gets the traversal context.
    /// </summary>
    public ScriptTraversalContext Context { get; }

    /// <summary>
    /// Gets the index of the current statement being validated.
    /// </summary>
    public int StatementIndex { get; }

    /// <summary>
    /// Looked up on each access rather than stored, so it reads whatever the scope's statement list
    /// holds at that index.
    /// </summary>
    public Statement Statement => this.Context.Scope.Statements[this.StatementIndex];

    internal IEnumerable<ScriptErrorInfo> Errors => this.errors ?? Enumerable.Empty<ScriptErrorInfo>();

    public void AddMessage(ScriptErrorLevel level, string message)
    {
        // Whitespace-only messages are also rejected with ArgumentNullException, even though the
        // string itself is not null.
        if (string.IsNullOrWhiteSpace(message))
            throw new ArgumentNullException(nameof(message));

        this.errors ??= new List<ScriptErrorInfo>(capacity: 10);
        this.errors.Add(new ScriptErrorInfo(level, message, this.Statement.Location));
    }

    public void AddWarning(string message)
    {
        this.AddMessage(ScriptErrorLevel.Warning, message);
    }
    public void AddError(string message)
    {
        this.AddMessage(ScriptErrorLevel.Error, message);
    }
}
