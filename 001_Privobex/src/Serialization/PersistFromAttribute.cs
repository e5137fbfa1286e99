namespace Privobex.Serialization;

/// <summary>
/// Names an earlier "Type,Assembly" name that objects of this type were stored under, so they
/// still load as this type.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class PersistFromAttribute(string typeName) : Attribute
{
    public string TypeName { get; } = typeName;
}
