/*
 * Base for operations that collect a configuration, compare it with a template and record the
 * outcome. By default collection yields null and comparison delegates to the template's own
 * CompareAsync. Status storage marks a configuration Normal when it matches and Warning otherwise,
 * and the collecting interface persists the collected configuration itself.
 */
using System;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.Extensibility.Configurations;

#nullable enable

namespace Privobex.Extensibility.Operations
{
    public abstract class VerifyOperation : Operation, IComparingOperation, ICollectingOperation
    {
        public virtual Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context)
        {
            return Task.FromResult<PersistedConfiguration?>(null);
        }
        public virtual Task<ComparisonResult> CompareAsync(PersistedConfiguration? other, IOperationCollectionContext context) 
        {
            var template = this.GetConfigurationTemplate();
            // Without a template there is nothing to compare against, so this throws instead of
            // returning a result.
            if (template == null)
                throw new InvalidOperationException($"{nameof(GetConfigurationTemplate)} returned null.");

            return template.CompareAsync(other, context);
        }
        public virtual PersistedConfiguration? GetConfigurationTemplate()
        {
            return null;
        }
        public virtual Task StoreConfigurationStatusAsync(PersistedConfiguration actual, ComparisonResult results, ConfigurationPersistenceContext context)
        {
            ArgumentNullException.ThrowIfNull(actual, nameof(actual));
            ArgumentNullException.ThrowIfNull(results, nameof(results));
            ArgumentNullException.ThrowIfNull(context, nameof(context));

            // The status is keyed by the actual configuration's type name and key; for example,
            // AreEqual false stores Warning.
            return context.SetConfigurationStatusAsync(
                actual.ConfigurationTypeName, 
                actual.ConfigurationKey, 
                results.AreEqual ? ConfigurationStatus.Normal : ConfigurationStatus.Warning
            );
        }
        Task ICollectingOperation.StoreAsync(PersistedConfiguration config, ConfigurationPersistenceContext context)
        {
            return config.PersistAsync(context);
        }
    }
}
