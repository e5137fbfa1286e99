namespace Privobex.ExecutionEngine;

/// <summary>
/// Where a set statement creates a variable that does not exist yet.
/// </summary>
public enum VariableAssignmentMode
{
    Default,
    Local,
    Global
}
