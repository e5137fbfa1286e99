/*
 * Talks to a ProGet server over one HttpClient, which the constructor configures with the service
 * base URL and either an API key header or basic authentication. Validation reads the server
 * version from a HEAD request to the health endpoint, then counts the feeds returned by the
 * management feed list. Feeds are streamed as they are deserialized: inactive feeds and feeds of
 * another type are skipped, and a missing endpoint URL is built from the base address. Each feed
 * is wrapped in a package source class chosen by its feed type, and that source copies the service
 * URL and credentials from the client.
 */
#nullable enable
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Privobex.Diagnostics;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.PackageSources;
using Privobex.Web;

namespace Privobex.ProGet;

/// <summary>Little ProGet client.</summary>
internal sealed class LilProGetClient
{
    private readonly HttpClient http;
    private readonly ProGetServiceCredentials credentials;

    public LilProGetClient(ProGetServiceCredentials credentials)
    {
        ArgumentNullException.ThrowIfNull(credentials);

        var basePath = credentials.ServiceUrl;
        if (string.IsNullOrWhiteSpace(basePath))
            throw new ArgumentException("ServiceUrl is required.");

        if (!basePath.EndsWith('/'))
            basePath += '/';

        this.http = SDK.CreateHttpClient();
        this.http.BaseAddress = new Uri(basePath);

        // An API key takes precedence. Basic authentication is added only when the user name is
        // non-blank and the password is non-empty; otherwise requests carry no credentials.
        if (!string.IsNullOrWhiteSpace(credentials.APIKey))
        {
            this.http.DefaultRequestHeaders.Add("X-ApiKey", credentials.APIKey);
        }
        else if (!string.IsNullOrWhiteSpace(credentials.UserName) && !string.IsNullOrEmpty(credentials.Password))
        {
            // The basic credential is "user:password" encoded as UTF-8 bytes and then as Base64.
            var auth = PrivobexLib.UTF8Encoding.GetBytes($"{credentials.UserName}:{credentials.Password}");
            this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(auth));
        }

        this.credentials = credentials;
    }

    /// <summary>
    /// Validates the credentials by attempting to connect to the server.
    /// </summary>
    /// <param name="log">Optional log sink for logging messages.</param>
    /// <returns>Validation results indicating success or failure.</returns>
    public async Task<ValidationResults> ValidateConnectionAsync(ILogSink? log = null, CancellationToken cancellationToken = default)
    {
        // Mixed credentials are rejected before any network call. The check is for null rather
        // than blank, so an empty user name alongside an API key still fails.
        if ((this.credentials.APIKey != null) && (this.credentials.UserName != null || this.credentials.Password != null))
            return new ValidationResults(false, "When API Key is specified, User name and Password must be left blank");

        try
        {
            log?.LogDebug("Checking ProGet version...");
            var version = await this.GetProGetVersionAsync(cancellationToken).ConfigureAwait(false);
            log?.LogInformation(version);

            log?.LogDebug("Checking for feed access...");
            int feedCount = 0;
            // Feeds are enumerated without a type filter only to count them, so inactive feeds are
            // not included in the count.
            await foreach (var _ in this.GetFeedsAsync(cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                feedCount++;
            }

            if (feedCount == 0)
            {
                log?.LogWarning("No available feeds.");
            }
            else
            {
                log?.LogInformation($"Found {feedCount} available feeds.");
            }

            // This relies on an implicit conversion from bool to ValidationResults.
            return true;
        }
        catch (HttpRequestException ex)
        {
            // HTTP failures report only the message. Other exceptions, such as the missing version
            // header, report the full exception text including the stack trace.
            return new ValidationResults(false, ex.Message);
        }
        catch (Exception ex)
        {
            return new ValidationResults(false, ex.ToString());
        }
    }

    /// <summary>
    /// Gets a list of feeds.
    /// </summary>
    /// <param name="type">The type of feed to filter the results by. If <see langword="null"/>, all feeds are returned.</param>
    public async IAsyncEnumerable<ProGetFeedInfo> GetFeedsAsync(string? type = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var feed in this.http.GetFromJsonAsAsyncEnumerable("api/management/feeds/list", ProGetClientJsonContext.Default.ProGetFeedInfo, cancellationToken).ConfigureAwait(false))
        {
            // A feed is skipped if it is null, if Active is explicitly false (a null Active
            // passes), or if a type was given and the feed type differs from it, ignoring case.
            if (feed == null || feed.Active == false || !string.IsNullOrEmpty(type) && !type.Equals(feed.FeedType, StringComparison.OrdinalIgnoreCase))
                continue;

            if (feed.EndpointUrl == null)
                feed.EndpointUrl = new Uri(this.http.BaseAddress!, $"endpoints/{Uri.EscapeDataString(feed.Name!)}").ToString();

            yield return feed;
        }
    }

    public async IAsyncEnumerable<IPackageSource> GetFeedPackageSourcesAsync(string credentialName, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var feed in this.GetFeedsAsync(cancellationToken: cancellationToken).ConfigureAwait(false))
        {
            // A credential name of "global::ProGet", in any case, gives ids like "feed::Name". Any
            // other name gives "credentialName/Name".
            var id = string.Equals("global::ProGet", credentialName, StringComparison.OrdinalIgnoreCase)
                ? new PackageSourceId($"feed::{feed.Name}")
                : new PackageSourceId($"{credentialName}/{feed.Name}");

            // Feed types are matched ignoring case, and any unmatched type falls back to the
            // generic ProGetPackageSource.
            if (feed.FeedType!.Equals("nuget", StringComparison.OrdinalIgnoreCase))
                yield return new NuGetPackageSource(id, feed, this);
            else if (feed.FeedType.Equals("universal", StringComparison.OrdinalIgnoreCase))
                yield return new UniversalPackageSource(id, feed, this);
            else if (feed.FeedType.Equals("pypi", StringComparison.OrdinalIgnoreCase))
                yield return new PyPiPackageSource(id, feed, this);
            else if (feed.FeedType.Equals("maven2", StringComparison.OrdinalIgnoreCase))
                yield return new MavenPackageSource(id, feed, this);
            else if (feed.FeedType.Equals("npm", StringComparison.OrdinalIgnoreCase))
                yield return new NpmPackageSource(id, feed, this);
            else
                yield return new ProGetPackageSource(id, feed, this);
        }
    }

    /// <summary>
    /// The key comes from the explicit API key if set. Otherwise a user name of "api" means the
    /// password is the key, any other user name yields "user:password", and no user name yields
    /// null.
    /// </summary>
    private string? GetApiKey()
    {
        if (this.credentials.APIKey != null)
            return this.credentials.APIKey;

        if (this.credentials.UserName == "api")
            return this.credentials.Password;
        else if (this.credentials.UserName != null)
            return $"{this.credentials.UserName}:{this.credentials.Password}";
        else
            return null;
    }
    private async Task<string> GetProGetVersionAsync(CancellationToken cancellationToken = default)
    {
        // The path resolves against the base address. SendAsync does not fail on a non-success
        // status, so only the presence of the version header decides the result.
        using var healthRequest = new HttpRequestMessage(HttpMethod.Head, "health");
        using var response = await this.http.SendAsync(healthRequest, cancellationToken).ConfigureAwait(false);

        var versionHeader = response.Headers.TryGetValues("X-ProGet-Version", out var values) ? values.FirstOrDefault() : null;
        if (string.IsNullOrEmpty(versionHeader))
            throw new InvalidDataException("Server did not respond with a ProGet version header.");

        return versionHeader;
    }

    /// <summary>
    /// Property values are captured once when the source is created, while ViewFeedUrl is
    /// recomputed on each access. BaseUrl is the raw ServiceUrl, without the slash the constructor
    /// appends.
    /// </summary>
    private class ProGetPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : IProGetPackageSource
    {
        public PackageSourceId SourceId { get; } = id;
        public string? PackageType { get; } = feed.FeedType;
        public string BaseUrl { get; } = client.credentials.ServiceUrl;
        public string? FeedName { get; } = feed.Name;
        /// <summary>
        /// Trimming trailing slashes avoids a doubled slash whether or not ServiceUrl ends with
        /// one.
        /// </summary>
        public string? ViewFeedUrl => $"{this.BaseUrl.AsSpan().TrimEnd('/')}/feeds/{Uri.EscapeDataString(this.FeedName!)}";
        public string? UserName { get; } = client.credentials.UserName;
        public string? Password { get; } = client.credentials.Password;
        public string? ApiKey { get; } = client.GetApiKey();

        public string GetViewPackageUrl(string packageName, string packageVersion)
        {
            return $"{this.BaseUrl.AsSpan().TrimEnd('/')}/feeds/{Uri.EscapeDataString(this.FeedName!)}/{EscapeUriString(packageName)}/{Uri.EscapeDataString(packageVersion)}";
        }

        /// <summary>
        /// Each segment is escaped on its own so that slashes in the package name remain path
        /// separators, for example "a b/c" becomes "a%20b/c".
        /// </summary>
        private static string EscapeUriString(string s)
        {
            var parts = s.Split('/');
            return string.Join('/', parts.Select(Uri.EscapeDataString));
        }
    }

    private sealed class NuGetPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : ProGetPackageSource(id, feed, client), INuGetPackageSource
    {
        public string? SourceUrl { get; } = feed.EndpointUrl;
        public string? SymbolSourceUrl => null;
    }

    private sealed class UniversalPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : ProGetPackageSource(id, feed, client), IUniversalPackageSource
    {
        public string? FeedUrl { get; } = feed.EndpointUrl;
    }

    private sealed class PyPiPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : ProGetPackageSource(id, feed, client), IPyPiPackageSource
    {
        public string IndexUrl { get; } = $"{feed.EndpointUrl.AsSpan().TrimEnd('/')}/simple";
    }

    private sealed class MavenPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : ProGetPackageSource(id, feed, client), IMavenPackageSource
    {
        public string? RepositoryUrl { get; } = feed.EndpointUrl;
    }

    private sealed class NpmPackageSource(PackageSourceId id, ProGetFeedInfo feed, LilProGetClient client) : ProGetPackageSource(id, feed, client), INpmPackageSource
    {
        /// <summary>
        /// Trimming and then appending leaves exactly one trailing slash on the registry URL.
        /// </summary>
        public string RegistryUrl { get; } = $"{feed.EndpointUrl.AsSpan().TrimEnd('/')}/";
    }
}
