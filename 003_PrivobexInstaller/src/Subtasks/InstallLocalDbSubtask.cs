/*
 * Installs SQL LocalDB from an MSI in the application base directory, then makes sure a named
 * instance exists and is shared. After the install it lists the existing instances. If the shared
 * form .\Name is already present, it stops. Otherwise it creates the private instance if that is
 * missing, then shares it under the same name using the current Windows user's SID. Rollback only
 * logs a warning and does not undo the install.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Privobex.Installer.Configuration;
using Privobex.Installer.Subtasks;

namespace Privobex.Installer.Subtasks
{
    public sealed class InstallLocalDbSubtask : InstallationSubtask
    {
        public string InstanceName { get; set; } = "Privobex";

        protected override void Run()
        {
            this.LogInformation("Installing SQL LocalDB...");

            this.InstallMSI("SqlLocalDB.msi");

            this.LogDebug("LocalDB installed.");

            this.LogDebug("Verifying LocalDB installation...");
            string[] instances;
            try
            {
                // Listing the instances also confirms that LocalDB works after the install. A
                // failure is logged and rethrown.
                instances = LocalDb.GetInstances();
            }
            catch
            {
                this.LogError("Error retreiving instance names from LocalDB.");
                throw;
            }
            this.LogDebug("LocalDB verified.");

            // The comparison ignores case. With InstanceName X, an existing .\x counts as already
            // shared, and nothing more is done.
            if (instances.Contains(@".\" + this.InstanceName, StringComparer.OrdinalIgnoreCase))
            {
                this.LogInformation(@"LocalDB instance .\" + this.InstanceName + " is already created.");
                return;
            }

            if (instances.Contains(this.InstanceName, StringComparer.OrdinalIgnoreCase))
            {
                this.LogInformation("LocalDB instance \"" + this.InstanceName + "\" is already created.");
            }
            else
            {
                this.LogInformation("Creating " + this.InstanceName + " LocalDB instance...");
                LocalDb.CreateInstance(this.InstanceName);

                this.LogDebug("LocalDB instance created.");
            }

            this.LogInformation(@"Creating shared LocalDB instance (.\" + this.InstanceName + ")...");

            // Passes the current user's SID, the private instance name and the shared name, which
            // are the same string here.
            LocalDb.ShareInstance(WindowsIdentity.GetCurrent().User, this.InstanceName, this.InstanceName);

            this.LogDebug("Shared LocalDB instance created.");
        }
        protected override void Rollback()
        {
            this.LogWarning("SQL LocalDB installation cannot be automatically rolled back. To remove it, go to Installed Programs in the control panel.");
        }

        private void InstallMSI(string msiFile, string args = null)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, msiFile);
            this.LogDebug("Installing " + path + " " + args);
            // A false result from WindowsInstaller.Install becomes an exception, which stops Run
            // before any instance work.
            if (!WindowsInstaller.Install(path, args))
                throw new InvalidOperationException("An error occurred installing LocalDB.");
        }
    }
}
