/*
 * Base class for installer steps that run under a parent task and may later be rolled back or
 * committed. The internal RunSubtask, RollbackSubtask and CommitSubtask entry points attach the
 * parent task before a phase and clear it after the phase returns normally. Logging and
 * cancellation checks go through that parent and are silently skipped while it is null. Subclasses
 * must implement Run, and Rollback and Commit default to doing nothing.
 */
using System;
using System.Reflection;
using System.Threading;

namespace Privobex.Installer.Subtasks
{
    public abstract class InstallationSubtask
    {
        private IInstallationTask parentTask;

        protected abstract void Run();
        protected virtual void Rollback() { }
        protected virtual void Commit() { }

        protected void Log(LogLevel level, string message)
        {
            this.parentTask?.Log(level, message);
        }
        protected void LogDebug(string message)
        {
            this.Log(LogLevel.Debug, message);
        }
        protected void LogInformation(string message)
        {
            this.Log(LogLevel.Information, message);
        }
        protected void LogWarning(string message)
        {
            this.Log(LogLevel.Warning, message);
        }
        protected void LogError(string message)
        {
            this.Log(LogLevel.Error, message);
        }

        protected void ThrowIfCancellationRequested()
        {
            this.parentTask?.CancellationToken?.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Runs a nested subtask under this subtask's parent, so its log lines and cancellation
        /// checks reach the same task.
        /// </summary>
        protected void RunSubtask(InstallationSubtask subtask)
        {
            if (subtask == null)
                throw new ArgumentNullException(nameof(subtask));

            subtask.RunSubtask(this.parentTask);
        }
        /// <summary>
        /// delay is in seconds. With the defaults, an action that always fails runs 5 times with 4
        /// waits of 5 seconds between attempts, and then the last exception is thrown. A success
        /// breaks out at once, with no wait.
        /// </summary>
        protected void Retry(Action action, int attempts = 5, int delay = 5)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var attempt = 0;
            Exception error = null;
            do
            {
                try
                {
                    action();
                    break;
                }
                catch (Exception ex)
                {
                    // A TargetInvocationException is unwrapped, so the log and the thrown error
                    // show the inner cause.
                    var realEx = (ex as TargetInvocationException)?.InnerException ?? ex;
                    this.LogDebug($"Attempt {attempt + 1} failed: {realEx}");
                    error = realEx;
                    attempt++;
                }

                if (attempt < attempts)
                {
                    this.LogDebug($"Waiting {delay} seconds before trying again...");
                    Thread.Sleep(delay * 1000);
                }
            }
            while (attempt < attempts);

            // Reached only when every attempt failed, and error then holds the last exception.
            if (attempt >= attempts)
                throw error;
        }

        /// <summary>
        /// Sets parentTask for the phase and clears it once Run returns normally.
        /// </summary>
        internal void RunSubtask(IInstallationTask parentTask)
        {
            this.parentTask = parentTask;
            this.Run();
            this.parentTask = null;
        }
        internal void RollbackSubtask(IInstallationTask parentTask)
        {
            this.parentTask = parentTask;
            this.Rollback();
            this.parentTask = null;
        }
        internal void CommitSubtask(IInstallationTask parentTask)
        {
            this.parentTask = parentTask;
            this.Commit();
            this.parentTask = null;
        }
    }
}
