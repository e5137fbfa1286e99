/*
 * Holds an action's outcome: the status execution should move to and optional string return
 * values. The shorter constructors fill in null return values or the Normal status.
 */
#nullable enable

using System.Diagnostics.CodeAnalysis;

namespace Privobex.ExecutionEngine.Executer;

public sealed class ActionExecutionResult
{
    public ActionExecutionResult(ExecutionStatus targetStatus, [AllowNull] IDictionary<string, string>? returnValues)
    {
        this.TargetStatus = targetStatus;
        this.ReturnValues = returnValues;
    }
    public ActionExecutionResult(ExecutionStatus targetStatus) : this(targetStatus, null)
    {
    }
    public ActionExecutionResult(IDictionary<string, string>? returnValues) : this(ExecutionStatus.Normal, returnValues)
    {
    }

    public ExecutionStatus TargetStatus { get; }
    public IDictionary<string, string>? ReturnValues { get; }

    /// <summary>
    /// Lets an action return a bare ExecutionStatus, which becomes a result with no return values.
    /// </summary>
    public static implicit operator ActionExecutionResult(ExecutionStatus status) => new (status);
}
