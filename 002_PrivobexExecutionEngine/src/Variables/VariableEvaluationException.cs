using Privobex.ExecutionEngine.Executer;

namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// Thrown when an expression cannot be evaluated, for example when it names a variable that does
/// not exist; the executer reports its message as a failure of the statement.
/// </summary>
public sealed class VariableEvaluationException(string message) : ExecutionFailureException(message)
{
}
