namespace Privobex.ExecutionEngine;

/// <summary>
/// A named runtime value that scripts can read.
/// </summary>
public interface IRuntimeVariable
{
    RuntimeVariableName Name { get; }

    RuntimeValue GetValue();
}
