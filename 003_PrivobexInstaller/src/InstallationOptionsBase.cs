using System;
using System.IO;
using System.Reflection;
using Privobex.UPack;

namespace Privobex.Installer
{
    /// <summary>
    /// Base of a product's installation options. Properties marked [InstallerArgument] can be set
    /// from the command line as /Name=Value.
    /// </summary>
    public abstract class InstallationOptionsBase : IDisposable
    {
        /// <summary>
        /// Gets the version of the product installed on this machine, or null when it is not
        /// installed.
        /// </summary>
        public abstract UniversalPackageVersion InstalledVersion { get; }

        /// <summary>
        /// Gets or sets whether to upgrade the installed product.
        /// </summary>
        [InstallerArgument]
        public bool Upgrade { get; set; }

        /// <summary>
        /// Gets or sets the file the installation log is written to; by default a file in the
        /// temp folder, so the failed page can show and send it.
        /// </summary>
        [InstallerArgument]
        public string LogFile { get; set; } = Path.Combine(Path.GetTempPath(), "InstallerLog.txt");

        /// <summary>
        /// Reads the options of the installed product, so an upgrade keeps them.
        /// </summary>
        public virtual void ReadCurrentInstallation(UniversalPackageVersion installedVersion)
        {
        }

        /// <summary>
        /// Sets an option from a command-line argument; a setter's exception comes out as a
        /// <see cref="TargetInvocationException"/>.
        /// </summary>
        public virtual void OverridePropertyValue(PropertyInfo property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            property.SetValue(this, value);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
