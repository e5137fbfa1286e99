/*
 * Defines secure resources for the servers of three products, each using token credentials. The
 * subclasses supply only a product name and script alias, while the shared base marks the server
 * URL as persistent and builds the description.
 */
using System.ComponentModel;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;

namespace Privobex.Extensions.SecureResources;

/// <summary>
/// The server of another product, reached with an API key (token credentials).
/// </summary>
public abstract class ProductSecureResource : SecureResource<TokenCredentials>
{
    [Persistent]
    [DisplayName("Server URL")]
    public string? ServerUrl { get; set; }

    protected abstract string ProductName { get; }

    /// <summary>
    /// The description is the product name followed by the highlighted URL, e.g. "ProGet at " then
    /// the URL; a null URL shows as an empty highlight.
    /// </summary>
    public override RichDescription GetDescription() => new(this.ProductName + " at ", new Hilite(this.ServerUrl ?? string.Empty));
}

[ScriptAlias("ProGet")]
[DisplayName("ProGet")]
public sealed class ProGetSecureResource : ProductSecureResource
{
    protected override string ProductName => "ProGet";
}

[ScriptAlias("BuildMaster")]
[DisplayName("BuildMaster")]
public sealed class BuildMasterSecureResource : ProductSecureResource
{
    protected override string ProductName => "BuildMaster";
}

[ScriptAlias("Otter")]
[DisplayName("Otter")]
public sealed class OtterSecureResource : ProductSecureResource
{
    protected override string ProductName => "Otter";
}
