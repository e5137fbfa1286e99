/*
 * Starts a Windows service by name and waits up to Timeout for it to report Running. A timeout is
 * only logged as a warning. Rollback stops the service again only if it was fully stopped before
 * Run, so a service that was already running or starting is left alone.
 */
using System;
using System.ServiceProcess;

namespace Privobex.Installer.Subtasks
{
    public sealed class StartServiceSubtask : InstallationSubtask
    {
        private bool stopOnRollback;

        public string ServiceName { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        protected override void Run()
        {
            this.LogDebug("Starting service " + this.ServiceName + "...");
            using (var sc = new ServiceController(this.ServiceName))
            {
                // Any status other than Stopped, such as StartPending, leaves stopOnRollback
                // false.
                this.stopOnRollback = sc.Status == ServiceControllerStatus.Stopped;
                // Start is skipped when the service is already Running or StartPending, but the
                // wait below still applies.
                if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
                    sc.Start();
                try
                {
                    // A TimeoutException is caught, so a slow start does not fail the step.
                    sc.WaitForStatus(ServiceControllerStatus.Running, this.Timeout);
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    this.LogWarning("Service did not start within 30 seconds.");
                }

                this.LogDebug(this.ServiceName + " service started.");
            }
        }
        protected override void Rollback()
        {
            if (this.stopOnRollback)
            {
                this.LogDebug("Stopping service " + this.ServiceName + "...");
                using (var sc = new ServiceController(this.ServiceName))
                {
                    // Stop is issued, and then the wait uses the same Timeout as the start.
                    sc.Stop();

                    try
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, this.Timeout);
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        this.LogWarning("Service did not stop within 30 seconds.");
                    }

                    this.LogDebug(this.ServiceName + " service stopped.");
                }
            }
        }
    }
}
