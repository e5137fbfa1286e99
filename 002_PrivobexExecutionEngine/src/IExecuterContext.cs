/*
 * Gives host code a live view into a running execution. It can read the current statement,
 * external context, cancellation, status and log scope, read and write variables synchronously or
 * asynchronously, list the enclosing scopes and variables, and register a progress callback.
 */
using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine;

/// <summary>
/// View of executer state passed to host callbacks during execution.
/// </summary>
public interface IExecuterContext
{
    /// <summary>
    /// Null when the top frame has not started a statement.
    /// </summary>
    Statement? CurrentStatement { get; }
    object? ExternalContext { get; }
    CancellationToken CancellationToken { get; }
    ExecutionStatus ExecutionStatus { get; }
    ActiveNamedScope LogScope { get; }
    bool HasErrorHandler { get; }

    /// <summary>
    /// Null when the name resolves neither in a frame nor in the host.
    /// </summary>
    RuntimeValue? GetVariableValue(RuntimeVariableName variableName);
    ValueTask<RuntimeValue?> GetVariableValueAsync(RuntimeVariableName variableName);
    void SetVariableValue(RuntimeVariableName variableName, RuntimeValue variableValue);
    Task SetVariableValueAsync(RuntimeVariableName variableName, RuntimeValue variableValue);
    IEnumerable<ScopedStatementBlock> GetContainingScopes();
    IEnumerable<IRuntimeVariable> GetExecutionVariables();
    void SetReportProgressDelegate(Func<StatementProgress> getProgress);
}
