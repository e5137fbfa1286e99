namespace Privobex;

/// <summary>
/// Marker attribute with no members; any meaning comes only from code that looks for it, such as
/// editors, which do not show a property so marked.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
public sealed class UndisclosedAttribute : Attribute
{
}
