namespace Privobex.Extensibility.Configurations;

/// <summary>
/// Marks the property that serves as the key of a configuration.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
public sealed class ConfigurationKeyAttribute : Attribute
{
}
