namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Thrown inside the executer when a statement fails, so the engine can unwind to a retry or try
/// handler; a fail-fast failure skips them and faults the execution.
/// </summary>
public class ExecutionFailureException : Exception
{
    public ExecutionFailureException()
    {
    }
    public ExecutionFailureException(bool failFast) => this.FailFast = failFast;
    /// <summary>
    /// A failure with a message has the message logged when it is handled.
    /// </summary>
    public ExecutionFailureException(string? message) : base(message) => this.LogMessage = true;
    public ExecutionFailureException(bool failFast, string? message) : base(message)
    {
        this.FailFast = failFast;
        this.LogMessage = true;
    }

    public bool FailFast { get; }
    public bool LogMessage { get; }
}
