namespace Privobex.Web;

/// <summary>
/// Text shown in an empty editor field of a property.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class PlaceholderTextAttribute(string text) : Attribute
{
    public string Text { get; } = text;
}
