/*
 * Persisted TConfig Template that GetConfigurationTemplate returns, giving CompareAsync in the
 * base class something to compare against.
 */
using Privobex.Extensibility.Configurations;
using Privobex.Serialization;

namespace Privobex.Extensibility.Operations
{
    public abstract class VerifyOperation<TConfig> : VerifyOperation, ITemplateContainer<TConfig>
        where TConfig : PersistedConfiguration, new()
    {
        [Persistent]
        public TConfig Template { get; set; } = null!;

        public override PersistedConfiguration? GetConfigurationTemplate() => this.Template;
    }
}
