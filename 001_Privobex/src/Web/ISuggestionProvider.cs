using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Extensibility;

namespace Privobex.Web
{
    public interface ISuggestionProvider
    {
        /// <summary>
        /// Gets the list of items to suggest.
        /// </summary>
        /// <param name="config">Configuration to base the suggestions on</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of items that match the provider's criteria</returns>
        IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken);
        /// <summary>
        /// Filters the full list by prefix, ignoring case; an empty startsWith keeps every item.
        /// </summary>
        async IAsyncEnumerable<string> GetSuggestionsAsync(string startsWith, IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // EnumeratorCancellation passes a token given through WithCancellation on to the inner
            // sequence as well.
            await foreach (var result in this.GetSuggestionsAsync(config, cancellationToken).ConfigureAwait(false))
            {
                if (result.StartsWith(startsWith, System.StringComparison.OrdinalIgnoreCase))
                    yield return result;
            }
        }
    }
}
