namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Supplies variable values and function results while a processed string is evaluated. A null
/// result means the variable or function does not exist.
/// </summary>
public interface IVariableEvaluationContext
{
    RuntimeValue? TryGetVariableValue(RuntimeVariableName variableName);
    ValueTask<RuntimeValue?> TryGetVariableValueAsync(RuntimeVariableName variableName);
    RuntimeValue? TryEvaluateFunction(RuntimeVariableName functionName, IList<RuntimeValue> arguments);
    Task<RuntimeValue?> TryEvaluateFunctionAsync(RuntimeVariableName functionName, IList<RuntimeValue> arguments);
}
