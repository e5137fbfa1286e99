// Stand-in for the product server's configuration store: collected configurations and their
// statuses, kept in memory for the run.
using Privobex.Extensibility.Configurations;

namespace Privobex.Host;

public sealed class HostConfigurationStore : ConfigurationPersistenceContext
{
    public List<PersistedConfiguration> Collected { get; } = [];
    public Dictionary<(string Type, string Key), ConfigurationStatus> Statuses { get; } = [];
    /// <summary>
    /// Gets the differences found when each configuration was last compared with its template.
    /// </summary>
    public Dictionary<(string Type, string Key), IReadOnlyList<Difference>> Differences { get; } = [];

    public override Task StoreConfigurationAsync(PersistedConfiguration configuration)
    {
        this.Collected.Add(configuration);
        return Task.CompletedTask;
    }

    public override Task SetConfigurationStatusAsync(string configurationTypeName, string configurationKey, ConfigurationStatus status)
    {
        this.Statuses[(configurationTypeName, configurationKey ?? string.Empty)] = status;
        return Task.CompletedTask;
    }
}
