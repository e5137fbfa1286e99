namespace Privobex.Web.ClientResources;

/// <summary>
/// The shared client libraries of the product's pages.
/// </summary>
public static class PrivobexLibCR
{
    public static readonly ClientResource select2 = new JavascriptResource("/resources/select2/select2.js");
}
