namespace Privobex.Web.Handlers;

/// <summary>
/// Marks a static method that the page's script may call through the URL <see cref="Ajax.GetUrl"/> gives.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class AjaxMethodAttribute : Attribute
{
}
