/*
 * Suggests image-based service names from the current SDK, filtered by RequiredCapabilities, which
 * subclasses may override. When there is no current SDK, the sequence is empty.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Privobex.Extensibility;

namespace Privobex.Web
{
    public class ImageBasedServiceSuggestionProvider : ISuggestionProvider
    {
        protected virtual ImmutableArray<string> RequiredCapabilities => [];

        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
        {
            return (SDK.Current?.GetImageBasedServiceNames(this.RequiredCapabilities) ?? Enumerable.Empty<string>()).ToAsyncEnumerable();
        }
    }
}
