using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Privobex.UPack.Packaging
{
    /// <summary>
    /// A registry of the packages installed on this machine, or for this user: the file
    /// installedPackages.json (a JSON array of <see cref="RegisteredPackage"/>) in the registry's
    /// folder. Readers and writers take the registry's lock, the file .lock in that folder.
    /// </summary>
    public sealed class PackageRegistry : IDisposable
    {
        private const string PackagesFileName = "installedPackages.json";
        private const string LockFileName = ".lock";
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        private FileStream lockStream;

        public PackageRegistry(string registryRoot)
        {
            if (string.IsNullOrEmpty(registryRoot))
                throw new ArgumentNullException(nameof(registryRoot));

            this.RegistryRoot = registryRoot;
        }

        public string RegistryRoot { get; }

        /// <summary>
        /// Gets the machine's registry, in the common application data folder, or the current
        /// user's, in the local application data folder.
        /// </summary>
        public static PackageRegistry GetRegistry(bool openUserRegistry)
        {
            var folder = Environment.GetFolderPath(openUserRegistry ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.CommonApplicationData);
            return new PackageRegistry(Path.Combine(folder, "upack"));
        }

        /// <summary>
        /// Takes the registry's lock, waiting while another process holds it.
        /// </summary>
        public async Task LockAsync(CancellationToken cancellationToken = default)
        {
            if (this.lockStream != null)
                return;

            Directory.CreateDirectory(this.RegistryRoot);
            while (true)
            {
                try
                {
                    this.lockStream = new FileStream(Path.Combine(this.RegistryRoot, LockFileName), FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose);
                    return;
                }
                catch (IOException)
                {
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        public Task UnlockAsync()
        {
            this.lockStream?.Dispose();
            this.lockStream = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the installed packages; a registry with no file has none.
        /// </summary>
        public async Task<IReadOnlyList<RegisteredPackage>> GetInstalledPackagesAsync()
        {
            var path = Path.Combine(this.RegistryRoot, PackagesFileName);
            if (!File.Exists(path))
                return Array.Empty<RegisteredPackage>();

            using (var stream = File.OpenRead(path))
                return await JsonSerializer.DeserializeAsync<List<RegisteredPackage>>(stream, JsonOptions).ConfigureAwait(false) ?? new List<RegisteredPackage>();
        }

        public void Dispose() => this.UnlockAsync();
    }
}
