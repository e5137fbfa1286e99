/*
 * Marks a property with no data; allowed once and inherited by overrides.
 */
namespace Privobex.Extensibility;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class OutputAttribute : Attribute;
