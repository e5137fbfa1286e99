namespace Privobex.Extensibility.RaftRepositories;

/// <summary>
/// Implemented by Raft types that can be synchronized to a remote source. The result
/// is available in the Raft item's Debug property.
/// </summary>
public interface ISyncRaft
{
    /// <summary>
    /// Synchronize the contents of the raft item.
    /// </summary>
    /// <returns>Task representing the operation.</returns>
    Task SynchronizeAsync(CancellationToken cancellationToken = default);
}
