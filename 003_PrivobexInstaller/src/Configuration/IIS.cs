using System;
using System.Diagnostics;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// Configures the machine's web server; <see cref="Current"/> manages it through its IIS 6
    /// compatible management interface.
    /// </summary>
    public abstract class IIS
    {
        private static readonly Lazy<IIS> current = new Lazy<IIS>(() => new IIS6());

        public static IIS Current => current.Value;

        public abstract void CreateAppPool(string name, string user, string password);
        public abstract void CreateWebSite(string name, string path, string appPool, int port, string hostName);
        public abstract void DeleteAppPool(string name);
        public abstract void DeleteWebSite(string name);
        public abstract void UpdateWebSiteConfiguration(string name);
        /// <summary>
        /// Gets the name of a site already bound to the port, or null.
        /// </summary>
        public abstract string GetConflictingSite(int port);
        /// <summary>
        /// Starts an application pool; returns whether a rollback should stop it again.
        /// </summary>
        public abstract bool StartAppPool(string name);
        /// <summary>
        /// Stops an application pool; returns whether a rollback should start it again.
        /// </summary>
        public abstract bool StopAppPool(string name);

        /// <summary>
        /// Adds an application pool's account to the local IIS_IUSRS group, which the web server's
        /// workers run in; an account already in it is left as it is.
        /// </summary>
        protected void AddUserToGroup(string user)
        {
            using (var process = Process.Start(new ProcessStartInfo("net", $"localgroup IIS_IUSRS \"{user}\" /add") { UseShellExecute = false, CreateNoWindow = true }))
                process.WaitForExit();
        }

        /// <summary>
        /// Gets the port of a server binding, written address:port:host name; null when it has none.
        /// </summary>
        protected static int? ExtractPort(string binding)
        {
            var parts = binding?.Split(':');
            return parts?.Length >= 2 && int.TryParse(parts[1], out var port) ? port : (int?)null;
        }
    }
}
