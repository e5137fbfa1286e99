using System.Diagnostics;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// Runs Windows Installer packages.
    /// </summary>
    public static class WindowsInstaller
    {
        /// <summary>
        /// Installs an .msi package quietly with msiexec; returns whether it succeeded (exit code 0,
        /// or 3010, which asks for a restart).
        /// </summary>
        public static bool Install(string packagePath, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("msiexec.exe", $"/i \"{packagePath}\" /qn {arguments}") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode == 0 || process.ExitCode == 3010;
            }
        }
    }
}
