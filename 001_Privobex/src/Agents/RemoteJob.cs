using Privobex.Diagnostics;

namespace Privobex.Agents;

/// <summary>
/// A job that is serialized, sent to an agent and run there; its result comes back the same way.
/// </summary>
public abstract class RemoteJob : ILogger
{
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    public abstract Task<object?> ExecuteAsync(CancellationToken cancellationToken);
    public abstract void Serialize(Stream stream);
    public abstract void Deserialize(Stream stream);
    public abstract void SerializeResponse(Stream stream, object? result);
    public abstract object? DeserializeResponse(Stream stream);

    /// <summary>
    /// Raises a message to the job's listeners; on an agent, the executer sends it back to the caller.
    /// </summary>
    public void Log(MessageLevel logLevel, string message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(logLevel, message));
}
