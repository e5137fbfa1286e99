/*
 * Verify operation whose collection step runs as a remote job. CollectAsync packs this operation,
 * the context's working directory, the agent's base working directory (used as the temp directory)
 * and the simulation flag into a RemoteCollectJob, runs it through the agent's job executer, and
 * casts the result back to a configuration. When the job runs, it marks the operation it holds as
 * remote and calls RemoteCollectAsync, which derived classes override. The isRemote flag decides
 * which ExecuteCommandLineAsync overload may be used.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Diagnostics;
using Privobex.Extensibility.Configurations;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    public abstract class RemoteVerifyOperation : VerifyOperation, ISlimSerializablePropertyContainer
    {
        /// <summary>
        /// Set to true only by RemoteCollectJob, just before RemoteCollectAsync runs.
        /// </summary>
        private bool isRemote;

        public sealed override async Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context)
        {
            var remoteProcess = new RemoteCollectJob()
            {
                Operation = this,
                WorkingDirectory = context.WorkingDirectory,
                TempDirectory = await (await context.Agent.GetServiceAsync<IFileOperationsExecuter>()).GetBaseWorkingDirectoryAsync(),
                Simulation = context.Simulation
            };

            var remoteJobExecuter = context.Agent.GetService<IRemoteJobExecuter>();
            // Messages from the job are logged again on this operation, by level and text.
            remoteProcess.MessageLogged += (s, e) => this.Log(e.Level, e.Message);
            return (PersistedConfiguration?)await remoteJobExecuter.ExecuteJobAsync(remoteProcess, context.CancellationToken);
        }

        protected internal virtual Task<PersistedConfiguration?> RemoteCollectAsync(IRemoteOperationCollectionContext context)
        {
            // By default nothing is collected, so CollectAsync returns null unless this is
            // overridden.
            return Task.FromResult<PersistedConfiguration?>(null);
        }
        protected Task<int> ExecuteCommandLineAsync(IRemoteOperationExecutionContext context, RemoteProcessStartInfo startInfo)
        {
            // The remote-context overload works only after the job has set isRemote; on an
            // instance where it is false, it throws NotSupportedException.
            if (!this.isRemote)
                throw new NotSupportedException();

            return this.ExecuteCommandLineLocalAsync(context, startInfo);
        }
        protected Task<int> ExecuteCommandLineAsync(IOperationExecutionContext context, RemoteProcessStartInfo startInfo)
        {
            // Mirror check: once isRemote is set, the local-context overload throws instead.
            if (this.isRemote)
                throw new NotSupportedException();

            return base.ExecuteCommandLineAsync(context, startInfo);
        }

        IEnumerable<SlimSerializedProperty> ISlimSerializablePropertyContainer.GetProperties() => this.GetProperties();
        void ISlimSerializablePropertyContainer.SetProperties(IEnumerable<SlimSerializedProperty> properties) => this.SetProperties(properties);

        private sealed class RemoteCollectJob : RemoteOperationJob
        {
            protected override async Task<object?> ExecuteAsync(IRemoteOperationExecutionContext context)
            {
                var operation = (RemoteVerifyOperation)this.Operation;
                operation.isRemote = true;
                return await operation.RemoteCollectAsync((IRemoteOperationCollectionContext)context).ConfigureAwait(false);
            }
        }
    }
}
