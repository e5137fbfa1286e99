/*
 * Marks a property with no data; allowed once per property and inherited by overrides.
 */
namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class DisableVariableExpansionAttribute : Attribute;
