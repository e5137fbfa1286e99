namespace Privobex.Web.ClientResources;

/// <summary>
/// A script a control needs, loaded after the resources it depends on.
/// </summary>
public sealed class JavascriptResource(string url, params ClientResource[] dependencies) : ClientResource(url)
{
    public IReadOnlyList<ClientResource> Dependencies { get; } = dependencies;
}
