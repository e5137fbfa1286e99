using Privobex.Extensibility.Configurations;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Defines a collecting operation that can compare collected configuration with a template.
/// </summary>
public interface IComparingOperation : ICollectingOperation
{
    /// <summary>
    /// Compares the collected configuration with another configuration.
    /// </summary>
    /// <param name="other">The configuration to compare against.</param>
    /// <param name="context">Required parameters for executing the operation.</param>
    /// <returns>Results of the comparison.</returns>
    Task<ComparisonResult> CompareAsync(PersistedConfiguration other, IOperationCollectionContext context);

    /// <summary>
    /// Gets the template configuration of the operation.
    /// </summary>
    /// <returns>The template configuration.</returns>
    PersistedConfiguration GetConfigurationTemplate();

    /// <summary>
    /// Stores the status of a configuration comparison to the server.
    /// </summary>
    /// <param name="actual">The actual configuration.</param>
    /// <param name="results">Results of the comparison.</param>
    /// <param name="context">Context information for the storing information.</param>
    Task StoreConfigurationStatusAsync(PersistedConfiguration actual, ComparisonResult results, ConfigurationPersistenceContext context);
}
