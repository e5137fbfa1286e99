/*
 * Suggests the qualified names of secure resources whose instance type is TResource or a subtype,
 * scoped to the application in the editor context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Web
{
    public sealed class SecureResourceSuggestionProvider<TResource> : ISuggestionProvider
        where TResource : SecureResource
    {
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
        {
            // The application ID is read through IResourceResolutionContext and wrapped in a
            // CredentialResolutionContext with a null environment; any other kind of context gives
            // a null application ID.
            var credentialsSuggestions = from cred in SDK.GetSecureResources(new CredentialResolutionContext((config.EditorContext as IResourceResolutionContext)?.ApplicationId, null))
                                         where typeof(TResource).IsAssignableFrom(cred.InstanceType)
                                         select cred.QualifiedName;

            return credentialsSuggestions.ToAsyncEnumerable();
        }
    }
}
