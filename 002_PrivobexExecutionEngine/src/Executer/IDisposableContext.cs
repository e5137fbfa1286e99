namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// An external context that the executer releases when the block it was created for ends.
/// </summary>
public interface IDisposableContext
{
    ValueTask ReleaseAsync();
}
