namespace Privobex;

/// <summary>
/// Marks a property of an extension that must have a value.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class RequiredAttribute : Attribute
{
}
