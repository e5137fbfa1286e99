/*
 * Abstract credential type for Azure services that adds an application ID and secret. It lists web
 * apps, resource groups and subscriptions as asynchronous streams that accept a cancellation
 * token.
 */
using System.Security;
using Privobex.Extensibility.Credentials;

namespace Privobex.Extensibility.Azure;

[AppliesTo(PrivobexProduct.BuildMaster)]
public abstract class AzureServiceCredentials : ServiceCredentials
{
    protected AzureServiceCredentials() { }

    public abstract string? ApplicationId { get; set; }
    public abstract SecureString? Secret { get; set; }
    public override string? ServiceUrl { get => base.ServiceUrl; set => base.ServiceUrl = value; }

    public abstract IAsyncEnumerable<string> GetWebApps(string? resourceGroup = null, CancellationToken cancellationToken = default);
    public abstract IAsyncEnumerable<string> GetResourceGroups(CancellationToken cancellationToken = default);
    /// <summary>
    /// Each subscription is returned as its ID with a name that may be null.
    /// </summary>
    public abstract IAsyncEnumerable<(string Id, string? Name)> GetSubscriptions(CancellationToken cancellationToken = default);
}
