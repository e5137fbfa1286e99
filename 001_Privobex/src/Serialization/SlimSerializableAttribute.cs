namespace Privobex.Serialization;

/// <summary>
/// Marks a type, and the types derived from it, that <see cref="SlimBinaryFormatter"/> may write
/// and read by its public read-write properties.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class SlimSerializableAttribute : Attribute
{
}
