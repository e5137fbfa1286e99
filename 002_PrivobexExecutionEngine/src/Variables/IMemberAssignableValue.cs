namespace Privobex.ExecutionEngine.Variables;

/// <summary>
/// A fragment that names a member of a value, such as @list[0] or %map.key, which can be assigned.
/// </summary>
public interface IMemberAssignableValue
{
    Task AssignMemberAsync(RuntimeValue value, IVariableEvaluationContext context);
}
