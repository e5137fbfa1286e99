using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// One block on the executer stack: its statement cursor, local variables, and resources released
/// when the frame is disposed.
/// </summary>
internal sealed class ExecuterStackFrame : IAsyncDisposable
{
    private readonly Dictionary<RuntimeVariableName, ExecutionOnlyRuntimeVariable> variables = [];

    public ExecuterStackFrame(ScopedStatementBlock block, bool logicalBarrier = default)
    {
        this.Block = block;
        this.LogicalBarrier = logicalBarrier;
    }

    public ExecuterStackFrame(ScopedStatementBlock block, IEnumerator<RuntimeValue> iterator)
        : this(block)
    {
        this.Iterator = iterator;
    }

    public ScopedStatementBlock Block { get; }
    public IEnumerator<RuntimeValue>? Iterator { get; }

    /// <summary>
    /// Gets the index of the next statement to execute.
    /// </summary>
    public int StatementIndex { get; private set; }

    /// <summary>
    /// Gets or sets context that statements use to interact with the rest of the program.
    /// </summary>
    public object? ExternalContext { get; set; }
    public int RetryAttempt { get; set; }
    public CancellationTokenSource? TimeoutCancelTokenSource { get; set; }
    public string? ContextIterationType { get; set; }
    /// <summary>
    /// Gets or sets an exclusive token used to restrict access across executers.
    /// </summary>
    public string? ExclusiveToken { get; set; }
    public bool ReleaseExternalContext { get; set; }


    public bool HasDescription => !string.IsNullOrWhiteSpace(this.Block.Parent?.Description);

    /// <summary>
    /// Gets whether this is a barrier to logics such as goto, break, and do failure handling.
    /// </summary>
    public bool LogicalBarrier { get; }

    public ExecutionOnlyRuntimeVariable? TryGetVariable(RuntimeVariableName name)
    {
        this.variables.TryGetValue(name, out var value);
        return value;
    }

    /// <summary>
    /// Declaring a name that already exists replaces the earlier variable instead of failing.
    /// </summary>
    public void CreateVariable(ExecutionOnlyRuntimeVariable variable) => this.variables[variable.Name] = variable;

    /// <summary>
    /// Returns the next statement to execute and advances the index.
    /// </summary>
    /// <returns>Next statement to execute or null.</returns>
    public Statement? NextStatement()
    {
        // Returns null once every statement has run; Reset rewinds the cursor to zero for another
        // pass over the block.
        if (this.StatementIndex < this.Block.Statements.Length)
            return this.Block.Statements[this.StatementIndex++];

        return null;
    }
    public void Reset()
    {
        this.StatementIndex = 0;
    }

    public IEnumerable<ExecutionOnlyRuntimeVariable> EnumerateVariables() => this.variables.Values;
    /// <summary>
    /// Builds a scope name from the parent's description. For example "Deploy.App\nmore text" gives
    /// "Deploy_App"; a description with no line break is returned whole, without the dot
    /// replacement.
    /// </summary>
    public string? GetScopeName()
    {
        var name = this.Block.Parent?.Description?.Trim();
        if (string.IsNullOrEmpty(name))
            return null;

        var index = name.IndexOf('\n');

        // Use the full name when there is no line break.
        if (index <= 0)
            return name;

        // If the first line provides a true identifier, then use it.
        var lineOne = name[..index].Trim();
        // A blank first line yields no name at all rather than falling back to the later lines.
        if (string.IsNullOrEmpty(lineOne))
            return null;

        return lineOne.Replace('.', '_');
    }

    public async ValueTask DisposeAsync()
    {
        this.TimeoutCancelTokenSource?.Dispose();

        this.Iterator?.Dispose();

        // The external context is released only when this frame was marked as owning it.
        if (this.ReleaseExternalContext && this.ExternalContext is IDisposableContext d)
            await d.ReleaseAsync().ConfigureAwait(false);
    }
}
