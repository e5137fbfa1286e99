using System.Reflection;

namespace Privobex.Web.Handlers;

/// <summary>
/// URLs of [AjaxMethod] handlers.
/// </summary>
public static class Ajax
{
    /// <summary>
    /// Gets the URL the host serves an [AjaxMethod] handler at: /ajax/{declaring type}/{method}.
    /// </summary>
    /// <exception cref="ArgumentException">The method is not a static [AjaxMethod] handler.</exception>
    public static string GetUrl(Delegate method)
    {
        ArgumentNullException.ThrowIfNull(method);
        var info = method.Method;
        if (!info.IsStatic || !info.IsDefined(typeof(AjaxMethodAttribute)))
            throw new ArgumentException($"{info.Name} is not a static [AjaxMethod] handler.");

        return "/ajax/" + Uri.EscapeDataString(info.DeclaringType!.FullName + "," + info.DeclaringType.Assembly.GetName().Name) + "/" + Uri.EscapeDataString(info.Name);
    }
}
