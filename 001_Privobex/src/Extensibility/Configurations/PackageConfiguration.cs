using Privobex.Serialization;

namespace Privobex.Extensibility.Configurations;

/// <summary>
/// A package installed on a server, as collected by a collect packages operation.
/// </summary>
[SlimSerializable]
public abstract class PackageConfiguration : PersistedConfiguration
{
    [Persistent]
    [ConfigurationKey]
    public string? PackageName { get; set; }
    [Persistent]
    public string? PackageVersion { get; set; }
}
