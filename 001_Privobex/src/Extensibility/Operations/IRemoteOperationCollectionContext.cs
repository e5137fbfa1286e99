namespace Privobex.Extensibility.Operations;

/// <summary>
/// Context of a collection that runs on an agent.
/// </summary>
public interface IRemoteOperationCollectionContext : IRemoteOperationExecutionContext
{
}
