using Privobex.Extensibility.Configurations;

namespace Privobex.Extensibility;

/// <summary>
/// Generic interface that provides access to component configuration.
/// </summary>
#pragma warning disable CS0419 // Ambiguous reference in cref attribute
public interface IComponentConfiguration
#pragma warning restore CS0419 // Ambiguous reference in cref attribute
{
    /// <summary>Gets a configured value by property name.</summary>
    /// <param name="propertyName">The property name to queriy.</param>
    /// <returns>Configured value of the component.</returns>
    ComponentConfigurationValue this[string propertyName] { get; }

    /// <summary>Gets the context assigned to the UI descriptors.</summary>
    object? EditorContext { get; }
}
