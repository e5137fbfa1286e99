using System.Diagnostics;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Base class of all operations. An operation's public read-write properties are its arguments,
/// set by the host from an action's arguments; the messages it logs are raised to the host through
/// <see cref="MessageLogged"/>.
/// </summary>
public abstract class Operation : ILogSink
{
    /// <summary>
    /// Occurs when the operation logs a message.
    /// </summary>
    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    public void Log(MessageLevel level, string message) => this.OnMessageLogged(new LogMessageEventArgs(level, message));
    void ILogSink.Log(IMessage message) => this.OnMessageLogged(new LogMessageEventArgs(message.Level, message.Message, message.Category, message.Details, message.ContextData, message.Exception));

    protected virtual void OnMessageLogged(LogMessageEventArgs e) => this.MessageLogged?.Invoke(this, e);

    /// <summary>
    /// Runs a process on the operation's server: on its agent, through a job the agent runs.
    /// </summary>
    /// <returns>The exit code of the process.</returns>
    protected async Task<int> ExecuteCommandLineAsync(IOperationExecutionContext context, RemoteProcessStartInfo startInfo)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(startInfo);

        var job = new CommandLineJob { StartInfo = startInfo, WorkingDirectory = context.WorkingDirectory };
        job.MessageLogged += (s, e) => this.Log(e.Level, e.Message);

        var executer = await context.Agent.GetServiceAsync<IRemoteJobExecuter>().ConfigureAwait(false);
        return (int)(await executer.ExecuteJobAsync(job, context.CancellationToken).ConfigureAwait(false))!;
    }
    /// <summary>
    /// Runs a process on the machine this code runs on, such as an agent running a remote job.
    /// Standard output is logged as information and standard error as errors.
    /// </summary>
    /// <returns>The exit code of the process.</returns>
    protected async Task<int> ExecuteCommandLineLocalAsync(IRemoteOperationExecutionContext context, RemoteProcessStartInfo startInfo)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(startInfo);

        return await RunProcessAsync(startInfo, context.ResolvePath(startInfo.WorkingDirectory) ?? context.WorkingDirectory, this.Log, context.CancellationToken).ConfigureAwait(false);
    }

    private static async Task<int> RunProcessAsync(RemoteProcessStartInfo startInfo, string workingDirectory, Action<MessageLevel, string> log, CancellationToken cancellationToken)
    {
        var psi = new ProcessStartInfo(startInfo.FileName, startInfo.Arguments ?? string.Empty)
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        foreach (var variable in startInfo.EnvironmentVariables)
            psi.Environment[variable.Key] = variable.Value;

        using var process = new Process { StartInfo = psi };
        process.OutputDataReceived += (s, e) => { if (e.Data != null) log(MessageLevel.Information, e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) log(MessageLevel.Error, e.Data); };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        return process.ExitCode;
    }

    /// <summary>
    /// Gets the values of the operation's public read-write properties, which are what travels with
    /// it to an agent.
    /// </summary>
    protected internal IEnumerable<SlimSerializedProperty> GetProperties() => SlimBinaryFormatter.GetProperties(this);
    protected internal void SetProperties(IEnumerable<SlimSerializedProperty> properties)
    {
        ArgumentNullException.ThrowIfNull(properties);
        SlimBinaryFormatter.SetProperties(this, properties);
    }

    /// <summary>
    /// Runs a command line on the agent on behalf of an operation; its output comes back as log
    /// messages and its exit code as the result.
    /// </summary>
    private sealed class CommandLineJob : RemoteJob
    {
        public RemoteProcessStartInfo StartInfo { get; set; } = new();
        public string WorkingDirectory { get; set; } = string.Empty;

        public override async Task<object?> ExecuteAsync(CancellationToken cancellationToken)
        {
            var workingDirectory = string.IsNullOrEmpty(this.StartInfo.WorkingDirectory) ? this.WorkingDirectory : PathEx.Combine(this.WorkingDirectory, this.StartInfo.WorkingDirectory);
            return await RunProcessAsync(this.StartInfo, workingDirectory, this.Log, cancellationToken).ConfigureAwait(false);
        }

        public override void Serialize(Stream stream)
        {
            using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
            writer.Write(this.WorkingDirectory);
            writer.Write(this.StartInfo.FileName);
            writer.Write(this.StartInfo.Arguments ?? string.Empty);
            writer.Write(this.StartInfo.WorkingDirectory ?? string.Empty);
            SlimBinaryFormatter.WriteLength(writer, this.StartInfo.EnvironmentVariables.Count);
            foreach (var variable in this.StartInfo.EnvironmentVariables)
            {
                writer.Write(variable.Key);
                writer.Write(variable.Value);
            }
        }
        public override void Deserialize(Stream stream)
        {
            using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
            this.WorkingDirectory = reader.ReadString();
            this.StartInfo = new RemoteProcessStartInfo { FileName = reader.ReadString(), Arguments = reader.ReadString(), WorkingDirectory = reader.ReadString() };
            var count = SlimBinaryFormatter.ReadLength(reader);
            for (int i = 0; i < count; i++)
                this.StartInfo.EnvironmentVariables[reader.ReadString()] = reader.ReadString();
        }
        public override void SerializeResponse(Stream stream, object? result) => SlimBinaryFormatter.Serialize(result, stream);
        public override object? DeserializeResponse(Stream stream) => SlimBinaryFormatter.Deserialize(stream);
    }
}
