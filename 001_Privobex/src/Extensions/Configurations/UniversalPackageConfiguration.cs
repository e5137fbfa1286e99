/*
 * Package configuration with script alias UPack that adds persisted path, cached flag and date,
 * reason, tool and user text fields, marked for slim serialization.
 */
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Serialization;

namespace Privobex.Extensions.Configurations;

[SlimSerializable]
[ScriptAlias("UPack")]
public sealed class UniversalPackageConfiguration : PackageConfiguration
{
    [Persistent]
    public string? Path { get; set; }
    [Persistent]
    public bool Cached { get; set; }
    [Persistent]
    public string? Date { get; set; }
    [Persistent]
    public string? Reason { get; set; }
    [Persistent]
    public string? Tool { get; set; }
    [Persistent]
    public string? User { get; set; }
}
