
namespace Privobex.Extensibility.VariableFunctions
{
    /// <summary>
    /// Indicates that a given variable function parameter exposes a settings for the plugin-configuration (found on the 
    /// Admin | Configuration page) backed by a variable function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ExtensionConfigurationVariableAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating the type of value the configuration is meant to set.
        /// </summary>
        public ExpectedValueDataType Type { get; set; }
        /// <summary>
        /// Optional type that supplies suggested values for the setting; null when there are none.
        /// </summary>
        public Type? SuggestionProvider { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the plugin configuration needs to be filled.
        /// </summary>
        public bool Required { get; set; }
    }
}
