using Privobex.ExecutionEngine;

namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// Interface to identify a variable function that supports evaluation on an action thread.
/// </summary>
public interface IAsyncVariableFunction
{
    /// <summary>
    /// Evaluates the variable.
    /// </summary>
    /// <param name="context">Context of the variable function.</param>
    /// <returns>Runtime value result.</returns>
    ValueTask<RuntimeValue> EvaluateAsync(IVariableFunctionContext context);
}
