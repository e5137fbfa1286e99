namespace Privobex.Agents;

/// <summary>
/// An agent service for the agent's file system.
/// </summary>
public interface IFileOperationsExecuter
{
    /// <summary>
    /// Gets the directory under which operations on the agent get their working directories.
    /// </summary>
    Task<string> GetBaseWorkingDirectoryAsync();
}
