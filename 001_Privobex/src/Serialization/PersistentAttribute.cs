namespace Privobex.Serialization;

/// <summary>
/// Marks a property that is stored with its object; an encrypted one is never stored as plain text.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class PersistentAttribute : Attribute
{
    public bool Encrypted { get; set; }
}
