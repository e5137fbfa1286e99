using System;
using System.Threading.Tasks;
using Privobex.Agents;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// Provides metadata and configuration for an executing collect packages operation.
    /// </summary>
    [Obsolete("No longer used in Otter 3.0; instead implement collection operation that returns PackageListConfiguration")]
    public abstract class ServerCollectionContext : IDisposable
    {
        public abstract Task ClearAllPackagesAsync(string packageType);

        public abstract Task CreateOrUpdatePackageAsync(string packageType, string packageName, string packageVersion, string packageUrl);

        /// <summary>
        /// Like CreateOrUpdatePackageAsync, plus the extra data collected for a universal package.
        /// </summary>
        public abstract Task CreateOrUpdateUniversalPackageAsync(string packageType, string packageName, string packageVersion, string packageUrl, CollectedUniversalPackageData data);

        public abstract Task DeletePackageAsync(string packageType, string packageName);

        /// <summary>
        /// Derived classes override this to release resources; the base holds none, so skipping the
        /// base call loses nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Disposes the object and performs any other necessary cleanup
        /// </summary>
        public void Dispose()
        {
            // Passing true marks an explicit call, so overrides may also release managed
            // resources.
            Dispose(true);

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
    }
}
