using System;
using System.Threading;

namespace Privobex.Installer
{
    /// <summary>
    /// What the installer application and the subtasks see of an installation task.
    /// </summary>
    internal interface IInstallationTask
    {
        event EventHandler<LogMessageEventArgs> LogMessageReceived;

        InstallationOptionsBase Options { set; }
        CancellationToken? CancellationToken { get; set; }

        void Log(LogLevel level, string message);
        /// <summary>
        /// Installs, or upgrades, then commits; on failure rolls back and throws.
        /// </summary>
        void RunInternal();
    }
}
