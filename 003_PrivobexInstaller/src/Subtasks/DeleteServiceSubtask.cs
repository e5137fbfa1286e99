/*
 * Removes a Windows service through the Service Control Manager if it is registered. It opens the
 * manager, then the service by name, requests deletion, and closes the two handles in finally
 * blocks in the reverse order of opening. A manager that cannot be opened and a service that
 * cannot be opened are both only logged. A false result from DeleteService is logged as an error
 * but does not throw. No rollback is overridden.
 */
using System;

namespace Privobex.Installer.Subtasks
{
    public sealed class DeleteServiceSubtask : InstallationSubtask
    {
        public string ServiceName { get; set; }

        protected override void Run()
        {
            this.LogDebug("Opening SCManager to check for " + this.ServiceName + "...");
            var manager = ServiceApi.OpenSCManager(null, null, ServiceApi.SCM_ACCESS.SC_MANAGER_ALL_ACCESS);
            // A zero handle means the open failed. Run returns early without throwing.
            if (manager == IntPtr.Zero)
            {
                this.LogWarning("Could not open SCManager.");
                return;
            }

            try
            {
                this.LogDebug("Checking to see if " + this.ServiceName + " service is already registered...");
                var service = ServiceApi.OpenService(manager, this.ServiceName, ServiceApi.SERVICE_ACCESS.SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                {
                    this.LogDebug("Service is not already registered.");
                }
                else
                {
                    try
                    {
                        this.LogInformation("Deleting " + this.ServiceName + " service...");
                        if (ServiceApi.DeleteService(service))
                            this.LogInformation("Service deleted.");
                        else
                            this.LogError("Could not delete service.");
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The service handle is closed before the manager handle, which the outer
                        // finally closes.
                        ServiceApi.CloseServiceHandle(service);
                    }
                }
            }
            finally
            {
                ServiceApi.CloseServiceHandle(manager);
            }
        }
    }
}
