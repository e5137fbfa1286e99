namespace Privobex.Extensibility.Configurations;

/// <summary>
/// The host's store of collected configurations and their statuses.
/// </summary>
public abstract class ConfigurationPersistenceContext
{
    /// <summary>
    /// Stores a configuration collected from the server.
    /// </summary>
    public abstract Task StoreConfigurationAsync(PersistedConfiguration configuration);
    /// <summary>
    /// Records whether a configuration matches its template.
    /// </summary>
    public abstract Task SetConfigurationStatusAsync(string configurationTypeName, string configurationKey, ConfigurationStatus status);
}
