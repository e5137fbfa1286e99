using System.Linq;
using System.Threading.Tasks;
using Privobex.UPack.Packaging;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// Provides access to information about an installed product.
    /// </summary>
    public static class PrivobexProduct
    {
        /// <summary>
        /// Asynchronously gets a value indicating whether this product is installed as a component of a hub installation.
        /// </summary>
        /// <param name="productName">The package name of the product.</param>
        /// <returns>True if the product is installed as part of a hub installation; otherwise false.</returns>
        public static async Task<bool> IsHubInstallationAsync(string productName)
        {
            // Any failure, such as a registry that cannot be opened or locked, yields false, so
            // callers treat errors as a non-hub install.
            try
            {
                if (string.IsNullOrEmpty(productName))
                    return false;

                using (var registry = PackageRegistry.GetRegistry(false))
                {
                    // The lock is held only while the package list is read, and the match below
                    // runs after unlocking.
                    await registry.LockAsync().ConfigureAwait(false);
                    var packages = await registry.GetInstalledPackagesAsync().ConfigureAwait(false);
                    await registry.UnlockAsync().ConfigureAwait(false);

                    // Group and name both compare case-insensitively, and the group must be
                    // PrivobexReleases.
                    return packages.Any(p =>
                        string.Equals(p.Group, "PrivobexReleases", System.StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(p.Name, productName, System.StringComparison.OrdinalIgnoreCase)
                    );
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
