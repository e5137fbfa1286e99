/*
 * Installs SQL Server Express 2005 from a 7-Zip archive shipped in the application base directory.
 * The archive is first unpacked with 7za.exe into SQLTMP under that directory. Four MSI packages
 * are then installed from there in a fixed order, and the last one creates the named instance with
 * the engine feature. Any failing step throws and skips the rest. Rollback only warns, so
 * installed packages remain.
 */
using System;
using System.IO;
using System.Security.Principal;
using Privobex.Installer.Configuration;
using Privobex.Installer.Subtasks;

namespace Privobex.Installer.Subtasks
{
    public sealed class InstallSqlSubtask : InstallationSubtask
    {
        public string InstanceName { get; set; } = "SQLExpress";

        protected override void Run()
        {
            // Spaces, tabs and quotes are refused because the name is placed unquoted in the MSI
            // property string. A null name passes this check.
            if (this.InstanceName != null && this.InstanceName.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0)
                throw new InvalidOperationException("Instance name contains invalid characters.");

            this.LogInformation("Unpacking SQL Express installer...");

            // Runs nested through RunSubtask, so 7za output goes to the same task log and a
            // nonzero exit code throws.
            this.RunSubtask(new RunProcessSubtask
            {
                FileName = "7za.exe",
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Arguments = "x -oSQLTMP -y SQLEXPR.7z"
            });

            this.LogDebug("SQLEXPR.7z unpacked.");

            this.LogInformation("Installing SQL Express 2005 (package 1 of 4)...");
            this.InstallMSI("sqlsupport.msi");

            this.LogInformation("Installing SQL Express 2005 (package 2 of 4)...");
            // On 64-bit Windows the _x64 package is chosen, for example sqlncli_x64.msi instead of
            // sqlncli.msi.
            this.InstallMSI($"sqlncli{(Environment.Is64BitOperatingSystem ? "_x64" : string.Empty)}.msi");

            this.LogInformation("Installing SQL Express 2005 (package 3 of 4)...");
            this.InstallMSI($"sqlwriter{(Environment.Is64BitOperatingSystem ? "_x64" : string.Empty)}.msi");

            this.LogInformation("Installing SQL Express 2005 (package 4 of 4)...");
            this.InstallMSI("sqlrun_sql.msi", $"ENABLERANU=0 ADDUSERASADMIN=1 INSTANCENAME={this.InstanceName} ADDLOCAL=SQL_Engine");

            this.LogDebug("SQL Express installation completed.");
        }
        protected override void Rollback()
        {
            this.LogWarning("SQL Server installation cannot be automatically rolled back. To remove it, go to Installed Programs in the control panel.");
        }

        private void InstallMSI(string msiFile, string args = null)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLTMP", msiFile);
            this.LogDebug("Installing " + path + " " + args);
            // A null args value is passed as an empty string.
            if (!WindowsInstaller.Install(path, args ?? string.Empty))
                throw new InvalidOperationException("An error occurred installing SQL Express.");
        }
    }
}
