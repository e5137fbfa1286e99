using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Parser.Processor;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Represents an Otter script that is nested within another execution.
/// </summary>
public interface INestedOtterScript
{
    /// <summary>
    /// Gets the compiled script processor results.
    /// </summary>
    ScriptProcessorOutput CompiledScript { get; }

    /// <summary>
    /// Gets the progress of the script.
    /// </summary>
    OperationProgress? GetProgress();

    /// <summary>
    /// Gets additional variables from the current execution to be passed to the nested script.
    /// </summary>
    /// <param name="variables">Variables to include in the script.</param>
    void SetAdditionalVariables(IReadOnlyDictionary<ExecutionEngine.RuntimeVariableName, IRuntimeVariable> variables);

    /// <summary>
    /// Executes the script.
    /// </summary>
    /// <returns>The script execution status.</returns>
    Task<ExecutionStatus> ExecuteAsync(CancellationToken cancellationToken = default);
}
