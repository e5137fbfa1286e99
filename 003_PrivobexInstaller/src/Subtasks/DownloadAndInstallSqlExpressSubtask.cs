/*
 * Downloads a SQL Server Express setup package into a fresh temporary folder and runs it
 * unattended to create a named instance with only the database engine. The instance name is
 * checked first, because it is placed inside double quotes on the command line. Windows versions
 * below 6.1 are rejected before anything is downloaded. The temporary folder is deleted in finally
 * whether the install succeeds or fails, and errors from that delete are ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Privobex.Installer.Subtasks
{
    public sealed class DownloadAndInstallSqlExpressSubtask : InstallationSubtask
    {
        public string InstanceName { get; set; }

        protected override void Run()
        {
            if (string.IsNullOrEmpty(this.InstanceName))
                throw new InvalidOperationException("Instance name is required.");
            // A quote in the name would end the quoted /INSTANCENAME argument early.
            if (this.InstanceName.IndexOf('"') >= 0)
                throw new InvalidOperationException("Instance name contains invalid characters.");

            if (Environment.OSVersion.Version < new Version(6, 1))
                throw new InvalidOperationException("Automated SQL Express installation is not supported for this version of Windows. Install SQL manually before proceeding.");

            // A new GUID folder under the temp path, so files from earlier runs cannot collide
            // with this one.
            var folderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(folderPath);

                // 64-bit Windows at 6.2 or later gets 2016, and everything else gets 2014. For
                // example, 64-bit 6.1 gets 2014 with the x64 package.
                var sqlVersion = Environment.Is64BitOperatingSystem && Environment.OSVersion.Version >= new Version(6, 2) ? "2016" : "2014";
                var packageName = Environment.Is64BitOperatingSystem ? "SQLEXPR_x64_ENU.exe" : "SQLEXPR32_x86_ENU.exe";
                var packagePath = Path.Combine(folderPath, packageName);
                this.LogInformation($"Downloading SQL Express {sqlVersion} (this may take a while)...");
                using (var client = new WebClient())
                    client.DownloadFile($"https://cdn.example/downloads/sql/{sqlVersion}/{packageName}", packagePath);

                this.LogInformation($"Installing SQL Express {sqlVersion} (this may take a while)...");
                var info = new ProcessStartInfo(packagePath, $"/QS /ACTION=install /IACCEPTSQLSERVERLICENSETERMS /INSTANCENAME=\"{this.InstanceName}\" /ADDCURRENTUSERASSQLADMIN /Features=SQLEngine");
                // With UseShellExecute off, the downloaded file is started directly as an
                // executable.
                info.UseShellExecute = false;
                using (var process = Process.Start(info))
                {
                    process.WaitForExit();
                    // Only negative exit codes count as failure here. Zero and positive codes
                    // pass.
                    if (process.ExitCode < 0)
                    {
                        this.LogError("SQL Express installer failed.");
                        throw new InvalidOperationException($"SQL Express installer returned exit code {process.ExitCode}.");
                    }
                }
            }
            finally
            {
                try
                {
                    Directory.Delete(folderPath, true);
                }
                catch { }
            }
        }
    }
}
