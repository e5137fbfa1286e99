namespace Privobex.ExecutionEngine;

/// <summary>
/// A runtime variable that scripts can also assign.
/// </summary>
public interface ISettableRuntimeVariable : IRuntimeVariable
{
    void SetValue(RuntimeValue value);
}
