/*
 * Creates an IIS application pool that runs under the given account, then a website bound to that
 * pool on the given port with host name localhost. No rollback is overridden, so the base class's
 * empty Rollback applies.
 */
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    public sealed class ConfigureIISSubtask : InstallationSubtask
    {
        public string AppPool { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SiteName { get; set; }
        public string SitePath { get; set; }
        public int Port { get; set; }

        protected override void Run()
        {
            this.LogDebug("Creating " + this.AppPool + " app pool...");
            IIS.Current.CreateAppPool(this.AppPool, this.UserName, this.Password);

            this.LogDebug("Creating " + this.SiteName + " website...");
            // The pool must already exist here, because the website is created with AppPool as its
            // pool.
            IIS.Current.CreateWebSite(this.SiteName, this.SitePath, this.AppPool, this.Port, "localhost");
        }
    }
}
