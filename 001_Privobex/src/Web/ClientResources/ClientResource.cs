namespace Privobex.Web.ClientResources;

/// <summary>
/// A script or style sheet a control needs on its page.
/// </summary>
public abstract class ClientResource(string url)
{
    public string Url { get; } = url;
}
