/*
 * Starts an IIS application pool and keeps the flag StartAppPool returns. Rollback stops the pool
 * only when that flag was true, and a failure to stop is logged as a warning instead of being
 * thrown.
 */
using System;
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    public sealed class StartIISAppPoolSubtask : InstallationSubtask
    {
        /// <summary>
        /// Result of StartAppPool. False leaves the pool untouched on rollback.
        /// </summary>
        private bool rollbackShouldStop;

        public string AppPool { get; set; }

        protected override void Run()
        {
            this.rollbackShouldStop = IIS.Current.StartAppPool(this.AppPool);
        }
        protected override void Rollback()
        {
            if (this.rollbackShouldStop)
            {
                try
                {
                    IIS.Current.StopAppPool(this.AppPool);
                }
                catch (Exception ex)
                {
                    this.LogWarning("Could not stop application pool:" + ex);
                }
            }
        }
    }
}
