namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// An executer thread in a supervisor's tree: the root, or a child started for a with async block.
/// </summary>
internal sealed class ExecuterThreadInfo(ExecuterThread executer, ExecuterThreadInfo? parent, string? id)
{
    public ExecuterThread Executer { get; } = executer;
    public ExecuterThreadInfo? Parent { get; } = parent;
    /// <summary>
    /// Gets the async token that an await statement can name, or null.
    /// </summary>
    public string? Id { get; } = id;
    /// <summary>
    /// Gets the running execution; null until <see cref="Start"/> is called.
    /// </summary>
    public Task<ExecutionStatus> Task { get; private set; } = null!;
    /// <summary>
    /// Gets or sets whether an await statement has already waited for this thread, so it is not
    /// waited for, and its failure merged, a second time.
    /// </summary>
    public bool Awaited { get; set; }

    public void Start() => this.Task = System.Threading.Tasks.Task.Run(this.Executer.ExecuteAsync);
}
