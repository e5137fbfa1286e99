/*
 * Suggests package source IDs to an editor. It goes through each credential in scope and keeps
 * those that deserialize as ProGet server credentials. It asks each of those servers for its feed
 * package sources and yields the source IDs whose package type matches this provider's, ignoring
 * case. Results stream out as each server answers.
 */
using System.Runtime.CompilerServices;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions;
using Privobex.Extensions.Credentials;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensions.PackageSources;

public class PackageSourceSuggestionProvider(string packageType) : ISuggestionProvider
{
    public string PackageType { get; } = packageType;

    public virtual async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // When the editor context cannot resolve credentials, this falls back to
        // CredentialResolutionContext.None.
        var context = config.EditorContext as ICredentialResolutionContext ?? CredentialResolutionContext.None;

        foreach (var credential in SDK.GetCredentials(context))
        {
            // Credentials that do not deserialize as ProGet server credentials are skipped without
            // error.
            if (Persistence.TryDeserializeFromPersistedObjectXml<ProGetServiceCredentials>(credential.Configuration, out var creds, true))
            {
                var client = new LilProGetClient(creds);

                // The credential's qualified name is passed along with each request for that
                // server's sources.
                await foreach (var source in client.GetFeedPackageSourcesAsync(credential.QualifiedName, cancellationToken).ConfigureAwait(false))
                {
                    if (string.Equals(source.PackageType, this.PackageType, StringComparison.OrdinalIgnoreCase))
                        yield return source.SourceId.ToString();
                }
            }
        }
    }

}
