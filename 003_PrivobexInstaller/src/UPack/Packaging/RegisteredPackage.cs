namespace Privobex.UPack.Packaging
{
    /// <summary>
    /// A package recorded as installed in a package registry.
    /// </summary>
    public sealed class RegisteredPackage
    {
        public string Group { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string InstallPath { get; set; }
        public string InstallationDate { get; set; }
        public string InstallationReason { get; set; }
        public string InstalledUsing { get; set; }
        public string InstalledBy { get; set; }
    }
}
