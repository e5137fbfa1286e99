// Stand-in for classic ASP.NET's System.Web.HttpContext, which .NET has no more: the request's
// query string and the response's redirect, the members the SDK's AJAX handlers use. The host
// builds one for each request it hands to a handler.
using System.Collections.Specialized;

namespace System.Web;

public sealed class HttpContext(NameValueCollection queryString)
{
    public HttpRequest Request { get; } = new(queryString);
    public HttpResponse Response { get; } = new();
}

public sealed class HttpRequest(NameValueCollection queryString)
{
    public NameValueCollection QueryString { get; } = queryString;
}

public sealed class HttpResponse
{
    /// <summary>
    /// Gets the URL the response redirects to, or null.
    /// </summary>
    public string? RedirectLocation { get; private set; }

    public void Redirect(string url) => this.RedirectLocation = url;
}
