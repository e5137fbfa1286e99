using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Installer.Subtasks;
using Privobex.UPack;

namespace Privobex.Installer
{
    /// <summary>
    /// Base class for performing the installation.
    /// </summary>
    /// <typeparam name="TOptions">The type of the options used for installation.</typeparam>
    public abstract class InstallationTask<TOptions> : IInstallationTask
        where TOptions : InstallationOptionsBase
    {
        private readonly object logEventLock = new object();
        private EventHandler<LogMessageEventArgs> logMessageReceived;
        private StreamWriter logFileStream = null;
        private readonly LinkedList<InstallationSubtask> subtasks = new LinkedList<InstallationSubtask>();
        private CancellationToken? cancellationToken;

        event EventHandler<LogMessageEventArgs> IInstallationTask.LogMessageReceived
        {
            // Adds and removes are serialized with the same lock that guards invocation in
            // OnLogMessageReceived.
            add { lock (this.logEventLock) logMessageReceived = logMessageReceived == null ? value : Delegate.Combine(logMessageReceived, value) as EventHandler<LogMessageEventArgs>; }
            remove { lock (this.logEventLock) if (logMessageReceived != null) logMessageReceived = Delegate.Remove(logMessageReceived, value) as EventHandler<LogMessageEventArgs>; }
        }

        /// <summary>
        /// Gets the installation options.
        /// </summary>
        public TOptions Options { get; private set; }
        /// <summary>
        /// The cast throws InvalidCastException if the options are not TOptions.
        /// </summary>
        InstallationOptionsBase IInstallationTask.Options { set { this.Options = (TOptions)value; } }

        CancellationToken? IInstallationTask.CancellationToken
        {
            get => this.cancellationToken;
            set => this.cancellationToken = value;
        }

        protected abstract void Install();
        protected virtual void Upgrade(UniversalPackageVersion oldVersion)
        {
            throw new NotImplementedException();
        }
        protected virtual void Rollback()
        {
            // Undoes subtasks newest first, so later steps are undone before the steps they built
            // on. A failing rollback is logged and the rest still run.
            while (this.subtasks.Count > 0)
            {
                var subtask = this.subtasks.Last.Value;
                this.subtasks.RemoveLast();

                try
                {
                    subtask.RollbackSubtask(this);
                }
                catch (Exception ex)
                {
                    this.LogError("Error performing rollback: " + ex);
                }
            }
        }
        protected virtual void Commit()
        {
            // Commits oldest first, in the order the subtasks ran. Failures are only warnings,
            // because the install has already succeeded by this point.
            while (this.subtasks.Count > 0)
            {
                var subtask = this.subtasks.First.Value;
                this.subtasks.RemoveFirst();

                try
                {
                    subtask.CommitSubtask(this);
                }
                catch (Exception ex)
                {
                    this.LogWarning("Error committing: " + ex);
                }
            }
        }

        /// <summary>
        /// Runs a subtask and records it for rollback or commit.
        /// </summary>
        protected void RunSubtask(InstallationSubtask subtask)
        {
            if (subtask == null)
                throw new ArgumentNullException(nameof(subtask));

            try
            {
                subtask.RunSubtask(this);
            }
            finally
            {
                // Recorded even when RunSubtask throws, so a partly run subtask still gets its
                // rollback.
                this.subtasks.AddLast(subtask);
            }
        }
        protected void ThrowIfCancellationRequested() => this.cancellationToken?.ThrowIfCancellationRequested();

        /// <summary>
        /// Fires the LogMessageReceived event.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="message">Log message.</param>
        void IInstallationTask.Log(LogLevel level, string message) => this.Log(level, message);
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="message">Message to log.</param>
        protected void Log(LogLevel level, string message)
        {
            // Null, empty and whitespace-only messages are dropped and never reach any listener.
            if (!string.IsNullOrWhiteSpace(message))
                this.OnLogMessageReceived(new LogMessageEventArgs(level, message));
        }
        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        protected void LogDebug(string message) => this.Log(LogLevel.Debug, message);
        /// <summary>
        /// Logs a information message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        protected void LogInformation(string message) => this.Log(LogLevel.Information, message);
        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        protected void LogWarning(string message) => this.Log(LogLevel.Warning, message);
        /// <summary>
        /// Logs a error message.
        /// </summary>
        /// <param name="message">Message to log.</param>
        protected void LogError(string message) => this.Log(LogLevel.Error, message);

        void IInstallationTask.RunInternal()
        {
            IInstallationTask t = this;

            // A log file that cannot be opened only produces a warning, and the install carries on
            // without it.
            if (!string.IsNullOrEmpty(this.Options.LogFile))
            {
                try
                {
                    // A relative LogFile is resolved against the current directory, and an
                    // existing file is overwritten.
                    this.logFileStream = new StreamWriter(Path.Combine(Environment.CurrentDirectory, this.Options.LogFile));
                    t.LogMessageReceived += this.InstallationTask_LogMessageReceived;
                }
                catch (Exception ex)
                {
                    this.LogWarning("Could not open log file " + this.Options.LogFile + ": " + ex.Message);
                }
            }

            // Written after the file handler is attached, so the environment info also lands in
            // the log file.
            this.WriteEnvironmentInfo();

            void InstallOrUpgrade()
            {
                var existingVersion = this.Options.InstalledVersion;
                // No installed version means a fresh install. With a version, Upgrade must be set,
                // or the run fails with no changes made.
                if (existingVersion == null)
                {
                    try
                    {
                        this.Install();
                    }
                    catch
                    {
                        // Any error from Rollback is swallowed, so the original exception is the
                        // one rethrown.
                        try { this.Rollback(); } catch { }
                        throw;
                    }
                    // Commit failures never turn a successful install into a failure.
                    try { this.Commit(); } catch { }
                }
                else if (this.Options.Upgrade)
                {
                    try
                    {
                        this.Upgrade(existingVersion);
                    }
                    catch
                    {
                        try { this.Rollback(); } catch { }
                        throw;
                    }
                    try { this.Commit(); } catch { }
                }
                else
                {
                    throw new InvalidOperationException("The product is already installed.");
                }
            }

            try
            {
                InstallOrUpgrade();
            }
            catch (Exception ex)
            {
                // Cancellation is rethrown without being logged as an error.
                if (!(ex is OperationCanceledException))
                    this.LogError(ex.ToString());
                throw;
            }
            finally
            {
                if (this.logFileStream != null)
                {
                    // The handler is removed before the writer is locked, taking the locks in the
                    // same order as a logging thread, and the stream is closed without a write in
                    // progress.
                    t.LogMessageReceived -= this.InstallationTask_LogMessageReceived;
                    lock (this.logFileStream)
                    {
                        this.logFileStream.Close();
                    }
                    this.logFileStream = null;
                }
            }
        }

        /// <summary>
        /// Each line is flushed at once, so the file stays complete even if the process dies
        /// mid-install. The level is right-aligned in 8 characters.
        /// </summary>
        private void InstallationTask_LogMessageReceived(object sender, LogMessageEventArgs e)
        {
            lock (this.logFileStream)
            {
                this.logFileStream.WriteLine("{0,8}: {1}", e.Level, e.Message);
                this.logFileStream.Flush();
            }
        }
        /// <summary>
        /// Raises the LogMessageReceived event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This method calls the namesake delegate directly. It is not marshalled to the main thread.
        /// </remarks>
        private void OnLogMessageReceived(LogMessageEventArgs e)
        {
            // an important note about event handler design:
            //  * never access events directly from outside; this pattern must be followed at all times
            //  * never assume the client won't unsubscribe during event handling; if you must reference the same event
            //    multiple times inside a handler, cache it first
            lock (this.logEventLock)
                this.logMessageReceived?.Invoke(this, e);
        }

        private void WriteEnvironmentInfo()
        {
            // Options marked HideFromLog, and any property whose name contains "Password", are
            // left out of the logged values.
            var optionProperties = from p in typeof(TOptions).GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance)
                                   let a = (InstallerArgumentAttribute)Attribute.GetCustomAttribute(p, typeof(InstallerArgumentAttribute))
                                   where a != null && !a.HideFromLog && !p.Name.Contains("Password")
                                   select p;

            this.LogDebug($"Product = {InstallerApplication.InstallerProduct} ({InstallerApplication.InstallerVersion})");

            this.LogDebug("OS = " + Environment.OSVersion.VersionString);

            foreach (var p in optionProperties)
                this.LogDebug($"{p.Name} = {p.GetValue(this.Options)}");
        }
    }
}
