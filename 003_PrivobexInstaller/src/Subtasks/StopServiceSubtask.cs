using System;
using System.ServiceProcess;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Stops a service if it is running.
    /// </summary>
    public sealed class StopServiceSubtask : InstallationSubtask
    {
        /// <summary>
        /// Set only when Run found the service running, so rollback restarts only a service this
        /// subtask stopped. A service that was already stopped stays stopped.
        /// </summary>
        private bool startOnRollback;

        /// <summary>
        /// Gets or sets the time to wait for a service to stop or start. The default is 30 seconds.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Gets or sets the name of the service to stop.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Stops the service if it is running.
        /// </summary>
        protected override void Run()
        {
            this.LogDebug("Stopping service " + this.ServiceName + "...");
            using (var sc = new ServiceController(this.ServiceName))
            {
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    this.startOnRollback = true;
                    sc.Stop();
                }

                // The wait runs even when Stop was not called, so a service that is already
                // stopping is waited out as well.
                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, this.Timeout);
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    this.LogError("Service did not stop within 30 seconds.");
                    // The error is rethrown so the installer fails here. The flag is already set,
                    // so rollback still tries to restart the service.
                    throw;
                }

                this.LogDebug(this.ServiceName + " service stopped.");
            }
        }
        /// <summary>
        /// Starts the service that was stopped earlier.
        /// </summary>
        protected override void Rollback()
        {
            // Nothing happens if Run never reached a running service, including when Run failed
            // before checking the status.
            if (this.startOnRollback)
            {
                this.LogDebug("Starting service " + this.ServiceName + "...");
                using (var sc = new ServiceController(this.ServiceName))
                {
                    sc.Start();
                    try
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Running, this.Timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // A start timeout is only logged, so rollback of the other subtasks
                        // carries on.
                        this.LogWarning("Service did not start within 30 seconds.");
                    }
                    this.LogDebug(this.ServiceName + " service started.");
                }
            }
        }
    }
}
