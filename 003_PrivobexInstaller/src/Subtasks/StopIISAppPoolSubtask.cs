/*
 * Stops an IIS application pool and keeps the flag StopAppPool returns. Rollback starts the pool
 * again only if that flag was true, and a restart failure is logged as a warning instead of being
 * thrown.
 */
using System;
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    public sealed class StopIISAppPoolSubtask : InstallationSubtask
    {
        /// <summary>
        /// Result of StopAppPool. False leaves the pool as it is on rollback.
        /// </summary>
        private bool rollbackShouldStart;

        public string AppPool { get; set; }

        protected override void Run()
        {
            this.rollbackShouldStart = IIS.Current.StopAppPool(this.AppPool);
        }
        protected override void Rollback()
        {
            if (this.rollbackShouldStart)
            {
                try
                {
                    IIS.Current.StartAppPool(this.AppPool);
                }
                catch (Exception ex)
                {
                    this.LogWarning("Could not restart application pool:" + ex);
                }
            }
        }
    }
}
