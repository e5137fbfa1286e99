namespace Privobex.Agents;

/// <summary>
/// An agent service that runs a <see cref="RemoteJob"/> on the agent and returns its result.
/// </summary>
public interface IRemoteJobExecuter
{
    Task<object?> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken = default);
}
