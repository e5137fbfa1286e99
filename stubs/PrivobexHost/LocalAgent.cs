// Stand-in for an agent, the program on a managed server that runs the jobs the product server
// sends it. It runs each job in this process, after the same serialize and deserialize round trip
// that sending the job to another machine would take, and sends its log messages and result back
// the same way.
using System.Reflection;
using Privobex.Agents;
using Privobex.Documentation;
using Privobex.Extensibility.Agents;

namespace Privobex.Host;

public sealed class LocalAgent(string workingDirectory) : Agent, IRemoteJobExecuter, IFileOperationsExecuter
{
    public string WorkingDirectory { get; } = workingDirectory;

    public override RichDescription GetDescription() => new("Local agent at ", new Hilite(this.WorkingDirectory));

    protected override object? GetAgentServiceInternal(Type service) => service.IsInstanceOfType(this) ? this : null;

    public Task<string> GetBaseWorkingDirectoryAsync() => Task.FromResult(this.WorkingDirectory);

    public async Task<object?> ExecuteJobAsync(RemoteJob job, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(job);

        // The job as the agent receives it: a new instance read from what the server wrote.
        using var request = new MemoryStream();
        job.Serialize(request);
        request.Position = 0;
        var received = (RemoteJob)Activator.CreateInstance(job.GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null)!;
        received.Deserialize(request);
        received.MessageLogged += (_, e) => job.Log(e.Level, e.Message);

        var result = await received.ExecuteAsync(cancellationToken).ConfigureAwait(false);

        using var response = new MemoryStream();
        received.SerializeResponse(response, result);
        response.Position = 0;
        return job.DeserializeResponse(response);
    }
}
