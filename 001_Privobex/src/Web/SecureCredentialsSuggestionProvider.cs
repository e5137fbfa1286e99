/*
 * Suggests the qualified names of stored credentials whose instance type is TCredentials or
 * derives from it, scoped by the application and environment taken from the editor context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;

namespace Privobex.Web
{
    public sealed class SecureCredentialsSuggestionProvider<TCredentials> : ISuggestionProvider
        where TCredentials : SecureCredentials
    {
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
        {
            var environment = (config.EditorContext as ICredentialResolutionContext)?.EnvironmentId;

            // If EditorContext is not an ICredentialResolutionContext, both the application ID and
            // the environment are passed as null.
            var credentialsSuggestions = from cred in SDK.GetCredentials(new CredentialResolutionContext((config.EditorContext as ICredentialResolutionContext)?.ApplicationId, environment))
                                         where typeof(TCredentials).IsAssignableFrom(cred.InstanceType)
                                         select cred.QualifiedName;

            return credentialsSuggestions.ToAsyncEnumerable();
        }
    }
}
