namespace Privobex.Extensibility.FileSystems;

/// <summary>
/// Marks a property that is not shown by the importer.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class HideFromImporterAttribute : Attribute
{
}
