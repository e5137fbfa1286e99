using Privobex.Extensibility.Configurations;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// Defines a collecting operation.
    /// </summary>
    public interface ICollectingOperation
    {
        /// <summary>
        /// Collects the information from an operation and returns its results.
        /// </summary>
        /// <param name="context">Required parameters for executing the operation.</param>
        /// <returns>Results of the operation.</returns>
        Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context);

        /// <summary>
        /// Stores the collected information to the server.
        /// </summary>
        /// <param name="config">The collected configuration to store.</param>
        /// <param name="context">Context information for the storing information.</param>
        Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context);
    }
}
