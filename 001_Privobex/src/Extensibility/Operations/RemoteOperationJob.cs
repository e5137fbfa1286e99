/*
 * Runs an Operation as a remote job. The serialized job carries the working directory, temp
 * directory, simulation flag and operation, and Deserialize rebuilds them in that same order
 * before execution. ExecuteAsync relays the operation's log messages to the job log, builds a
 * context from the job fields and calls the derived overload. It logs any unexpected exception on
 * the operation and replaces it with ExecutionFailureException. Results travel in both directions
 * through SlimBinaryFormatter.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.IO;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    internal abstract class RemoteOperationJob : RemoteJob
    {
        public Operation Operation { get; set; }
        public string WorkingDirectory { get; set; }
        public string TempDirectory { get; set; }
        public bool Simulation { get; set; }

        protected abstract Task<object> ExecuteAsync(IRemoteOperationExecutionContext context);

        public sealed override async Task<object> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Forwards only the level and message text; the category and details on the event args
            // are not passed on.
            this.Operation.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            var context = new Context(this.Simulation, this.WorkingDirectory, this.TempDirectory, cancellationToken);

            try
            {
                return await this.ExecuteAsync(context);
            }
            catch (Exception ex) when (ex is not OperationCanceledException and not ExecutionFailureException)
            {
                this.Operation.LogError("Unhandled exception: " + ex.ToString());
                throw new ExecutionFailureException();
            }
        }
        
        public sealed override void Serialize(Stream stream)
        {
            // leaveOpen keeps the caller's stream open when the writer is disposed.
            using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
            // The write order must match Deserialize: two length-prefixed strings, a bool, then
            // the operation. A null directory makes BinaryWriter throw.
            writer.Write(this.WorkingDirectory);
            writer.Write(this.TempDirectory);
            writer.Write(this.Simulation);
            SlimBinaryFormatter.Serialize(this.Operation, stream);
        }
        public sealed override void Deserialize(Stream stream)
        {
            using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
            this.WorkingDirectory = reader.ReadString();
            this.TempDirectory = reader.ReadString();
            this.Simulation = reader.ReadBoolean();
            this.Operation = (Operation)SlimBinaryFormatter.Deserialize(stream);
        }
        public sealed override void SerializeResponse(Stream stream, object? result)
        {
            SlimBinaryFormatter.Serialize(result, stream);
        }
        public sealed override object? DeserializeResponse(Stream stream)
        {
            return SlimBinaryFormatter.Deserialize(stream);
        }

        /// <summary>
        /// One object serves as both the collection and the execution context, which lets
        /// RemoteCollectJob cast the execution context to the collection interface.
        /// </summary>
        private sealed class Context(bool simulation, string workingDirectory, string tempDirectory, CancellationToken cancellationToken) : IRemoteOperationCollectionContext, IRemoteOperationExecutionContext
        {
            public CancellationToken CancellationToken { get; } = cancellationToken;
            public bool Simulation { get; } = simulation;
            public string WorkingDirectory { get; } = workingDirectory;
            public string TempDirectory { get; } = tempDirectory;

            /// <summary>
            /// A null or empty path yields the working directory. Any other path is combined with
            /// the working directory and made canonical by PathEx, so a relative "logs" resolves
            /// beneath the working directory.
            /// </summary>
            public string ResolvePath(string? path)
            {
                if (string.IsNullOrEmpty(path))
                    return this.WorkingDirectory;
                else
                    return PathEx.MakeCanonical(PathEx.Combine(this.WorkingDirectory, path));
            }
        }
    }
}
