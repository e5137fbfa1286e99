namespace Privobex.Extensibility.Operations;

/// <summary>
/// An operation that the host runs by executing it: execute operations, and ensure operations
/// when they configure.
/// </summary>
public interface IExecutingOperation
{
    Task ExecuteAsync(IOperationExecutionContext context);
}
