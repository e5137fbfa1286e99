/*
 * Defines abstract base classes for operations that collect configuration, collect packages,
 * ensure a desired state, or just execute. A collecting operation is driven through CollectAsync
 * and then StoreAsync, where storing hands persistence to the configuration's own PersistAsync.
 * CollectPackagesOperation instead keeps what it collected in a field, returns null from
 * collection and refuses to store, so callers must call CollectAsync before
 * EnumerateCollectedPackages. EnsureOperation compares its template against collected
 * configuration, records the status as InEffect or Drifted, and runs ConfigureAsync when executed.
 */
using System.Collections.Immutable;
using Privobex.Documentation;
using Privobex.Extensibility.Configurations;
using Privobex.ExecutionEngine.Executer;
using Privobex.ExecutionEngine.Mapping;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    /// <summary>
    /// An operation that collects configuration from a server and stores it.
    /// </summary>
    [AppliesTo(PrivobexProduct.Otter)]
    public abstract class CollectOperation : Operation, ICollectingOperation
    {
        public abstract Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context);

        public virtual Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            // Persistence is left to the configuration object itself, so subclasses override this
            // only to change where or how it is stored.
            return config.PersistAsync(context);
        }

#pragma warning disable IDE0060 // Remove unused parameter
        /// <summary>
        /// Lets a synchronous override of CollectAsync return an already built configuration as a
        /// completed task without being declared async.
        /// </summary>
        protected static Task<PersistedConfiguration> Complete(PersistedConfiguration config) => Task.FromResult(config);
#pragma warning restore IDE0060 // Remove unused parameter
    }

    /// <summary>
    /// A strongly typed operation that collects configuration from a server and stores it.
    /// </summary>
    public abstract class CollectOperation<TConfig> : CollectOperation
        where TConfig : PersistedConfiguration, new()
    {
        /// <summary>
        /// Sealed so typed subclasses implement only CollectConfigAsync; the typed result is
        /// awaited and widened to PersistedConfiguration.
        /// </summary>
        public sealed override async Task<PersistedConfiguration> CollectAsync(IOperationCollectionContext context) => await this.CollectConfigAsync(context);
        public sealed override Task StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context) => this.StoreConfigAsync(config, context);

        public abstract Task<TConfig> CollectConfigAsync(IOperationCollectionContext context);
        /// <summary>
        /// base.StoreAsync is a non-virtual call to CollectOperation's implementation, so it does
        /// not loop back through the sealed override above.
        /// </summary>
        public virtual Task StoreConfigAsync(PersistedConfiguration config, ConfigurationPersistenceContext context) => base.StoreAsync(config, context);

#pragma warning disable IDE0060 // Remove unused parameter
        protected static Task<TConfig> Complete(TConfig config) => Task.FromResult(config);
#pragma warning restore IDE0060 // Remove unused parameter
    }

    /// <summary>
    /// An operation that gathers server information from the agent and converts that info
    /// into package configuration.
    /// </summary>
    [AppliesTo(PrivobexProduct.Otter)]
    public abstract class CollectPackagesOperation : Operation, ICollectingOperation
    {
        /// <summary>
        /// Stays null until CollectAsync has run; holding a materialized list means repeated
        /// enumeration does not re-run a lazy source.
        /// </summary>
        private IReadOnlyList<PackageConfiguration>? packages;

        public abstract string PackageType { get; }

        protected abstract Task<IEnumerable<PackageConfiguration>> CollectPackagesAsync(IOperationCollectionContext context);

        public IEnumerable<PackageConfiguration> EnumerateCollectedPackages()
        {
            if (this.packages == null)
                throw new InvalidOperationException("Packages were not yet collected from the server.");

            return this.packages;
        }

        async Task<PersistedConfiguration?> ICollectingOperation.CollectAsync(IOperationCollectionContext context)
        {
            var packages = await this.CollectPackagesAsync(context).ConfigureAwait(false);
            // If CollectPackagesAsync returns null the field stays null, so the exception below is
            // thrown and EnumerateCollectedPackages keeps throwing afterwards.
            this.packages = packages?.ToList();

            if (this.packages == null)
                throw new InvalidOperationException("CollectPackagesAsync returned null; an empty enumerable should be returned instead.");

            // Packages are read through EnumerateCollectedPackages, so nothing is returned as
            // persisted configuration.
            return null;
        }
        Task ICollectingOperation.StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            throw new InvalidOperationException("Cannot directly Store collected packages; instead use EnumerateCollectedPackages.");
        }
    }

    /// <summary>
    /// An operation that ensures a desired state.
    /// </summary>
    public abstract class EnsureOperation : Operation, IComparingOperation, ICollectingOperation, IExecutingOperation
    {
        public abstract Task ConfigureAsync(IOperationExecutionContext context);

        /// <summary>
        /// Returning null here means nothing was collected for comparison.
        /// </summary>
        public virtual Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context) => Task.FromResult<PersistedConfiguration?>(null);
        public virtual PersistedConfiguration? GetConfigurationTemplate() => null;
        public virtual Task<ComparisonResult> CompareAsync(PersistedConfiguration? other, IOperationCollectionContext context)
        {
            var template = this.GetConfigurationTemplate();
            // The base GetConfigurationTemplate returns null, so an operation that overrides
            // neither it nor CompareAsync throws here; EnsureOperation<TConfig> supplies Template.
            if (template == null)
                throw new InvalidOperationException("GetConfigurationTemplate returned null.");

            return template.CompareAsync(other, context);
        }
        public virtual Task StoreConfigurationStatusAsync(PersistedConfiguration actual, ComparisonResult results, ConfigurationPersistenceContext context)
        {
            ArgumentNullException.ThrowIfNull(actual);
            ArgumentNullException.ThrowIfNull(results);
            ArgumentNullException.ThrowIfNull(context);

            // The null-forgiving operators assume the collected configuration has its type name
            // and key set; an equal comparison maps to InEffect and any difference to Drifted.
            return context.SetConfigurationStatusAsync(
                actual.ConfigurationTypeName!,
                actual.ConfigurationKey!,
                results.AreEqual ? ConfigurationStatus.InEffect : ConfigurationStatus.Drifted
            );
        }
        /// <summary>
        /// For an ensure operation, executing means applying the desired state through
        /// ConfigureAsync.
        /// </summary>
        Task IExecutingOperation.ExecuteAsync(IOperationExecutionContext context)
        {
            return this.ConfigureAsync(context);
        }
        public virtual void AddCustomInputStateValues(OperationInputState state)
        {
        }
        Task ICollectingOperation.StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            // Same delegation to the configuration's own PersistAsync as
            // CollectOperation.StoreAsync.
            return config.PersistAsync(context);
        }

#pragma warning disable IDE0060 // Remove unused parameter
        protected static Task Complete() => Task.CompletedTask;
        protected static Task<PersistedConfiguration> Complete(PersistedConfiguration config) => Task.FromResult(config);
#pragma warning restore IDE0060 // Remove unused parameter
    }

    /// <summary>
    /// A strongly typed operation that ensures that a server is in a desired state.
    /// </summary>
    public abstract class EnsureOperation<TConfig> : EnsureOperation, ITemplateContainer<TConfig>
        where TConfig : PersistedConfiguration, new()
    {
        /// <summary>
        /// Persisted with the operation; if it is never set, GetConfigurationTemplate returns null
        /// and CompareAsync throws.
        /// </summary>
        [Persistent]
        public TConfig? Template { get; set; }

        public override PersistedConfiguration? GetConfigurationTemplate() => this.Template;
    }

    /// <summary>
    /// An operation that performs an action or a set of actions against one or more servers.
    /// </summary>
    public abstract class ExecuteOperation : Operation, IExecutingOperation
    {
        public abstract Task ExecuteAsync(IOperationExecutionContext context);

        /// <summary>
        /// A property rather than a method, so an override can write return Complete; without
        /// parentheses.
        /// </summary>
        protected static Task Complete => Task.CompletedTask;
    }
}
