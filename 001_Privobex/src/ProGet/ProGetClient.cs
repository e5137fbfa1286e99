/*
 * Wraps a ProGet server's HTTP API behind one HttpClient that the constructor configures once,
 * with a base address and either an API-key header or basic authentication. Every later call
 * reuses that client and those headers. Feed methods read the management feed list: package feeds
 * go one way and asset directories the other, and inactive entries are skipped in both.
 * GetFeedPackageSourcesAsync turns package feeds into typed source records that carry the
 * credentials on. Release methods read the SCA endpoints, where GetMaybeJsonAsync maps a 404 to
 * null. ValidateConnectionAsync chains the version check and feed enumeration into a single
 * pass/fail result.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.PackageSources;
using Privobex.Web;

namespace Privobex.ProGet;

public sealed class ProGetClient
{
    /// <summary>
    /// Created once in the constructor. Its base address always ends with '/', and its default
    /// headers carry the authentication, so every relative request below inherits both.
    /// </summary>
    private readonly HttpClient http;
    /// <summary>
    /// Kept so later calls can reuse the service URL as a fallback link and hand the user name,
    /// password and API key on to the package sources built from feeds.
    /// </summary>
    private readonly ProGetServiceCredentials credentials;

    public ProGetClient(ProGetServiceCredentials credentials)
    {
        string url = credentials.ServiceUrl;
        if (string.IsNullOrWhiteSpace(url))
            throw new ArgumentException("ServiceUrl is required.");

        if (!url.EndsWith('/'))
            url += "/";

        http = SDK.CreateHttpClient();
        http.BaseAddress = new Uri(url);

        // An API key wins over a user name and password. Basic auth is used only when there is no
        // key, the user name is not blank and the password is not empty. Otherwise requests go out
        // with no credentials.
        if (!string.IsNullOrWhiteSpace(credentials.APIKey))
        {
            http.DefaultRequestHeaders.Add("X-ApiKey", credentials.APIKey);
        }
        else if (!string.IsNullOrWhiteSpace(credentials.UserName) && !string.IsNullOrEmpty(credentials.Password))
        {
            // The basic token is "user:password" in UTF-8, then Base64. For example, user "a" with
            // password "b" gives "a:b", which is sent as "YTpi".
            var authKey = PrivobexLib.UTF8Encoding.GetBytes(credentials.UserName + ":" + credentials.Password);
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(authKey));
        }

        this.credentials = credentials;
    }

    public RichDescription GetServiceDescription() => this.credentials.GetServiceDescription();

    public async Task<string?> GetServerVersionAsync(CancellationToken cancellationToken = default)
    {
        // Expects the health endpoint to return a JSON object with a string versionNumber. Any
        // other shape ends in InvalidDataException rather than a null result.
        using var response = await this.http.GetAsync("health", cancellationToken).ConfigureAwait(false);
        using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        if (stream is null)
        {
            response.EnsureSuccessStatusCode();
            throw new InvalidDataException("Server did not respond with with a content body for health api.");
        }

        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        // A JSON array or scalar at the root is rejected here, before any property lookup.
        if (json.RootElement.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Invalid JSON: expected object.");

        if (!json.RootElement.TryGetProperty("versionNumber", out var versionNode) || versionNode.ValueKind != JsonValueKind.String)
            throw new InvalidDataException("Invalid JSON: expected versionNumber string property.");

        return versionNode.GetString();
    }
    /// <summary>
    /// Never throws for connection problems; each failure becomes a failed ValidationResults. An
    /// HttpRequestException reports only its message, while any other exception reports its full
    /// text, including the stack trace.
    /// </summary>
    public async Task<ValidationResults> ValidateConnectionAsync(ILogSink? log = null, CancellationToken cancellationToken = default)
    {
        // Only null counts as blank here, so an empty-string user name or password next to an API
        // key is still rejected.
        if (this.credentials.APIKey is not null && (this.credentials.UserName is not null || this.credentials.Password is not null))
            return new ValidationResults(false, "When API Key is specified, User name and Password must be left blank");

        try
        {
            log?.LogDebug("Checking ProGet version...");

            // The version is fetched only when there is a log to write it to. Without a log, only
            // feed access is tested.
            if (log is not null)
            {
                var version = await GetServerVersionAsync(cancellationToken).ConfigureAwait(false);
                log.LogInformation(version!);
            }

            log?.LogDebug("Checking for feed access...");

            int feeds = 0;
            // The count comes from fully enumerating GetFeedsAsync, which drops inactive feeds and
            // asset feeds. For example, three active NuGet feeds plus one asset feed are logged as
            // "Found 3 available feeds."
            await foreach (var feed in GetFeedsAsync(cancellationToken).ConfigureAwait(false))
            {
                feeds++;
            }

            if (feeds == 0)
            {
                log?.LogWarning("No available feeds.");
            }
            else
            {
                log?.LogInformation($"Found {feeds} available feeds.");
            }

            // Reached only after both requests succeed; zero feeds logs a warning but still
            // validates as a success.
            return true;
        }
        catch (HttpRequestException ex)
        {
            return new ValidationResults(false, ex.Message);
        }
        catch (Exception ex)
        {
            return new ValidationResults(false, ex.ToString());
        }
    }

    /// <summary>
    /// Downloads and parses the whole feed list before the first yield, and expects the root to be
    /// a JSON array. Each entry needs a name and a feedType. A feedType that fails a
    /// case-insensitive parse into ProGetFeedType is skipped, as is Asset.
    /// </summary>
    public async IAsyncEnumerable<ProGetFeedInfo> GetFeedsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var stream = await this.http.GetStreamAsync("api/management/feeds/list", cancellationToken).ConfigureAwait(false);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        foreach (var node in json.RootElement.EnumerateArray())
        {
            // A missing active property counts as active. A present one must be a JSON boolean, or
            // GetBoolean throws.
            if (node.TryGetProperty(Utf8Strings.Active, out var activeNode) && !activeNode.GetBoolean())
                continue;

            var name = node.GetProperty(Utf8Strings.Name).GetString()!;
            if (!Enum.TryParse(node.GetProperty(Utf8Strings.FeedType).GetString(), ignoreCase: true, out ProGetFeedType type) || type == ProGetFeedType.Asset)
                continue;

            var canPublish = false;
            // canPublish is true only for a literal JSON true; a missing, false or non-boolean
            // value leaves it false.
            if (node.TryGetProperty(Utf8Strings.CanPublish, out var canPublishNode) && canPublishNode.ValueKind == JsonValueKind.True)
            {
                canPublish = true;
            }
            string? endpointUrl = null;
            if (node.TryGetProperty(Utf8Strings.EndpointUrl, out var endpointNode) && endpointNode.ValueKind == JsonValueKind.String)
            {
                endpointUrl = endpointNode.GetString();
            }
            if (endpointUrl is null)
            {
                endpointUrl = new Uri(this.http.BaseAddress!, $"endpoints/{Uri.EscapeDataString(name)}").ToString();
            }
            // The view URL always comes from the base address plus feeds/{escaped name}, whatever
            // endpointUrl holds.
            yield return new ProGetFeedInfo(type, name, endpointUrl, new Uri(this.http.BaseAddress!, $"feeds/{Uri.EscapeDataString(name)}").ToString(), canPublish);
        }
    }

    /// <summary>
    /// Reads the same feed list as GetFeedsAsync but keeps only the entries it drops. Here feedType
    /// must byte-match lowercase "asset", unlike the case-insensitive enum parse there.
    /// </summary>
    public async IAsyncEnumerable<ProGetAssetDirectoryInfo> GetAssetDirectoriesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var stream = await this.http.GetStreamAsync("api/management/feeds/list", cancellationToken).ConfigureAwait(false);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        foreach (var node in json.RootElement.EnumerateArray())
        {
            if (node.TryGetProperty(Utf8Strings.Active, out var activeNode) && !activeNode.GetBoolean())
                continue;

            // GetProperty throws if an entry has no feedType, which ends the whole enumeration.
            if (!node.GetProperty(Utf8Strings.FeedType).ValueEquals(Utf8Strings.Asset))
                continue;

            var canPublish = false;
            if (node.TryGetProperty(Utf8Strings.CanPublish, out var canPublishNode) && canPublishNode.ValueKind == JsonValueKind.True)
            {
                canPublish = true;
            }

            // Both URLs are always built from the base address and the escaped name, so any
            // endpointUrl the server returns is not used for asset directories.
            yield return new ProGetAssetDirectoryInfo(
                node.GetProperty(Utf8Strings.Name).GetString()!,
                new Uri(this.http.BaseAddress!, $"endpoints/{Uri.EscapeDataString(node.GetProperty("name").GetString()!)}").ToString(),
                new Uri(this.http.BaseAddress!, $"assets/{Uri.EscapeDataString(node.GetProperty("name").GetString()!)}").ToString(),
                canPublish
            );
        }
    }

    /// <summary>
    /// Returns null when the release lookup answers 404. Version is required, while url, the view
    /// links and active are optional.
    /// </summary>
    public async Task<ProGetReleaseInfo?> GetReleaseAsync(string projectName, string releaseNumber, CancellationToken cancellationToken = default)
    {
        using var json = await GetMaybeJsonAsync($"api/sca/releases?project={Uri.EscapeDataString(projectName)}&version={Uri.EscapeDataString(releaseNumber)}", cancellationToken: cancellationToken).ConfigureAwait(false);
        if (json is null)
            return null;

        string? viewReleasesUrl = null;
        // A missing view link falls back to the service URL, so the returned view URLs are never
        // null unless ServiceUrl itself is.
        if (json.RootElement.TryGetProperty(Utf8Strings.ViewReleaseUrl, out var viewReleasesNode))
        {
            viewReleasesUrl = viewReleasesNode.GetString();
        }
        string? viewIssuesUrl = null;
        if (json.RootElement.TryGetProperty(Utf8Strings.ViewIssuesUrl, out var viewIssuesNode))
        {
            viewIssuesUrl = viewIssuesNode.GetString();
        }

        var version = json.RootElement.GetProperty(Utf8Strings.Version).GetString();
        string? url = null;
        if (json.RootElement.TryGetProperty(Utf8Strings.Url, out var urlNode))
        {
            url = urlNode.GetString();
        }

        var enabled = true;
        // The release counts as disabled only when active is a literal JSON false; a missing or
        // null value keeps it enabled.
        if (json.RootElement.TryGetProperty(Utf8Strings.Active, out var activeNode) && activeNode.ValueKind == JsonValueKind.False)
        {
            enabled = false;
        }

        return new ProGetReleaseInfo(projectName, version!, url, enabled, viewReleasesUrl ?? credentials.ServiceUrl, viewIssuesUrl ?? credentials.ServiceUrl);
    }
    public async Task EnsureRelease(string projectName, string releaseNumber, string? releaseUrl, bool? active, CancellationToken cancellationToken = default)
    {
        // PostAsJsonAsync serializes the anonymous object with web defaults, so null releaseUrl or
        // active go out as JSON nulls. Any non-success status throws.
        using var response = await this.http.PostAsJsonAsync("api/sca/releases", new { projectName, releaseNumber, releaseUrl, active}, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Uses GetJsonAsync, so a missing release throws instead of giving an empty sequence. If the
    /// release JSON has no packages array, it falls back to the export endpoint and reads its
    /// components array.
    /// </summary>
    public async IAsyncEnumerable<ProGetReleasePackageInfo> GetReleasePackagesAsync(string projectName, string releaseNumber, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var json = await GetJsonAsync($"api/sca/releases?project={Uri.EscapeDataString(projectName)}&version={Uri.EscapeDataString(releaseNumber)}", cancellationToken).ConfigureAwait(false);
        if (!json.RootElement.TryGetProperty("packages", out var packagesNode) || packagesNode.ValueKind != JsonValueKind.Array)
        {
            using var spdxdoc = await GetJsonAsync($"api/sca/export?project={Uri.EscapeDataString(projectName)}&version={Uri.EscapeDataString(releaseNumber)}&format=json", cancellationToken).ConfigureAwait(false);
            if (!spdxdoc.RootElement.TryGetProperty("components", out var spdxPackagesNode) || spdxPackagesNode.ValueKind != JsonValueKind.Array)
                throw new InvalidDataException("Invalid SBOM document: missing components array.");

            // Components without a string purl that PUrl.TryParse accepts are dropped. The rest
            // are ordered by their purl text, so the output order does not follow the export's
            // order.
            foreach (var (purl, c) in spdxPackagesNode.EnumerateArray()
                .Select(c => (c, purl: c.TryGetProperty("purl", out var purlNode) && purlNode.ValueKind == JsonValueKind.String && PUrl.TryParse(purlNode.GetString(), out var purl) ? purl : null))
                .Where(a => a.purl is not null)
                .OrderBy(a => a.purl!.ToString())
                .Select(a => (a.purl!, a.c)))
            {
                // Only licenses given as an object with a string id are collected; any entry in
                // another form is passed over.
                List<string>? licenses = [];
                if (c.TryGetProperty("licenses", out var licensesNode) && licensesNode.ValueKind == JsonValueKind.Array && licensesNode.GetArrayLength() > 0)
                {
                    for (int i = 0; i < licensesNode.GetArrayLength(); i++)
                    {
                        if (licensesNode[i].TryGetProperty("license", out var licenseObjectNode)
                            && licenseObjectNode.ValueKind == JsonValueKind.Object
                            && licenseObjectNode.TryGetProperty("id", out var spdxIdNode)
                            && spdxIdNode.ValueKind == JsonValueKind.String)
                        {
                            licenses.Add(spdxIdNode.GetString()!);
                        }
                    }
                }

                yield return new ProGetReleasePackageInfo(
                    purl,
                    $"{http.BaseAddress}packages/from-purl?purl={Uri.EscapeDataString(purl.ToString())}",
                    [.. licenses],
                    0
                );
            }

            // Ends the sequence so the packages-array loop below does not run on the fallback
            // path.
            yield break;
        }

        foreach (var node in packagesNode.EnumerateArray())
        {
            // Entries whose purl is missing, not a string or not parsable are skipped silently.
            if (!node.TryGetProperty(Utf8Strings.PUrl, out var purlNode) || purlNode.ValueKind != JsonValueKind.String || !PUrl.TryParse(purlNode.GetString(), out var purl))
                continue;

            yield return new ProGetReleasePackageInfo(
                purl,
                $"{http.BaseAddress}packages/from-purl?purl={Uri.EscapeDataString(purl.ToString())}",
                node.TryGetProperty("licenses", out var licensesNode) && licensesNode.ValueKind == JsonValueKind.Array
                    ? [.. licensesNode.EnumerateArray().Select(v => v.GetString()).Where(s => s != null)!]
                    : [],
                node.TryGetProperty("vulnerabilities", out var vulnerabilitiesNode) && vulnerabilitiesNode.ValueKind == JsonValueKind.Array
                    ? vulnerabilitiesNode.EnumerateArray().Count()
                    : 0
            );
        }
    }

    /// <summary>
    /// A 404 from the issues endpoint yields an empty sequence. Unlike the package listing, an
    /// unparsable purl or a non-integer number throws here instead of being skipped.
    /// </summary>
    public async IAsyncEnumerable<ProGetReleaseIssueInfo> GetReleaseIssuesAsync(string projectName, string releaseNumber, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var json = await GetMaybeJsonAsync($"api/sca/issues?project={Uri.EscapeDataString(projectName)}&version={Uri.EscapeDataString(releaseNumber)}", cancellationToken: cancellationToken).ConfigureAwait(false);

        if (json is null)
            yield break;

        foreach (var node in json.RootElement.EnumerateArray())
        {
            var purl = PUrl.Parse(node.GetProperty(Utf8Strings.PUrl).GetString()!);
            var number = node.GetProperty(Utf8Strings.Number).GetInt32();
            var resolved = node.TryGetProperty(Utf8Strings.Resolved, out var resolvedNode) && resolvedNode.ValueKind == JsonValueKind.True;
            string? vulnerability = null;
            string type;

            var typeNode = node.GetProperty(Utf8Strings.Type);
            // The one-letter type codes map to display names. Any other value becomes "Unknown"
            // rather than an error.
            if (typeNode.ValueEquals(Utf8Strings.V))
            {
                type = "Vulnerable Package";
                // The vulnerability property is read only for the "V" code and must exist there; a
                // JSON null value becomes an empty string.
                vulnerability = node.GetProperty(Utf8Strings.Vulnerability).GetString() ?? string.Empty;
            }
            else if (typeNode.ValueEquals(Utf8Strings.M))
            {
                type = "Missing Package";
            }
            else if (typeNode.ValueEquals(Utf8Strings.O))
            {
                type = "Outdated Package";
            }
            else if (typeNode.ValueEquals(Utf8Strings.L))
            {
                type = "License Violation";
            }
            else
            {
                type = "Unknown";
            }

            yield return new ProGetReleaseIssueInfo(purl, number, resolved, type, vulnerability);
        }
    }

    /// <summary>
    /// Any failure, including network errors, non-success status or a missing or non-boolean
    /// canView, is reported as false.
    /// </summary>
    public async Task<bool> CanUseScaApiAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            using var json = await GetJsonAsync("api/sca/permissions", cancellationToken).ConfigureAwait(false);

            return json.RootElement.GetProperty(Utf8Strings.CanView).GetBoolean();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Builds one package source per typed feed from GetFeedsAsync. Feed types with no branch below
    /// yield nothing.
    /// </summary>
    internal async IAsyncEnumerable<IPackageSource> GetFeedPackageSourcesAsync(string credentialName, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var f in this.GetFeedsAsync(cancellationToken).ConfigureAwait(false))
        {
            var baseUrl = this.credentials.ServiceUrl;
            var feedName = f.Name;
            // The credential name "global::ProGet", in any letter case, gives ids like
            // "feed::libs". Any other name is prefixed instead: credential "Main" with feed "libs"
            // gives "Main/libs".
            var sourceId = string.Equals("global::ProGet", credentialName, StringComparison.OrdinalIgnoreCase)
                ? new PackageSourceId($"feed::{f.Name}")
                : new PackageSourceId($"{credentialName}/{f.Name}");

            if (f.Type == ProGetFeedType.NuGet)
            {
                yield return new ProGetNuGetFeed(
                    baseUrl,
                    feedName,
                    sourceId,
                    this.credentials.UserName,
                    this.credentials.Password,
                    this.GetApiKey(),
                    f.EndpointUrl,
                    null
                );
            }
            else if (f.Type == ProGetFeedType.Universal)
            {
                // Universal feeds receive the raw APIKey, not GetApiKey, so they get no
                // user-name-based fallback key.
                yield return new ProGetUpackFeed(
                    baseUrl,
                    feedName,
                    sourceId,
                    this.credentials.APIKey,
                    f.EndpointUrl
                );
            }
            else if (f.Type == ProGetFeedType.Pypi)
            {
                yield return new ProGetPyPiFeed(
                    baseUrl,
                    feedName,
                    sourceId,
                    this.credentials.UserName,
                    this.credentials.Password,
                    this.GetApiKey(),
                    $"{f.EndpointUrl.AsSpan().TrimEnd('/')}/simple"
                );
            }
            else if (f.Type == ProGetFeedType.Maven)
            {
                yield return new ProGetMavenFeed(
                    baseUrl,
                    feedName,
                    sourceId,
                    this.credentials.UserName,
                    this.credentials.Password,
                    this.GetApiKey(),
                    f.EndpointUrl
                );
            }
            else if (f.Type == ProGetFeedType.Npm)
            {
                // Trimming and re-adding makes the registry URL end in exactly one slash.
                yield return new ProGetNpmFeed(
                    baseUrl,
                    feedName,
                    sourceId,
                    this.credentials.UserName,
                    this.credentials.Password,
                    this.GetApiKey(),
                    $"{f.EndpointUrl.AsSpan().TrimEnd('/')}/"
                );
            }
        }
    }

    /// <summary>
    /// Derives a key in priority order: an explicit APIKey, then the password when the user name is
    /// "api", then "user:password". With no user name it returns null. For example, user "ci" with
    /// password "x" gives "ci:x".
    /// </summary>
    private string? GetApiKey()
    {
        if (this.credentials.APIKey != null)
            return this.credentials.APIKey;

        if (this.credentials.UserName == "api")
            return this.credentials.Password;

        if (this.credentials.UserName != null)
            return this.credentials.UserName + ":" + this.credentials.Password;

        return null;
    }
    /// <summary>
    /// GetStreamAsync throws HttpRequestException on any non-success status, 404 included. The
    /// caller owns the returned document and must dispose it.
    /// </summary>
    private async Task<JsonDocument> GetJsonAsync(string url, CancellationToken cancellationToken = default)
    {
        using var stream = await this.http.GetStreamAsync(url, cancellationToken).ConfigureAwait(false);
        return await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// A 404 becomes null so callers can treat a missing release as absent. Any other failure
    /// status throws.
    /// </summary>
    private async Task<JsonDocument?> GetMaybeJsonAsync(string url, CancellationToken cancellationToken = default)
    {
        // The response can be disposed on return because ParseAsync reads the whole body into the
        // document first.
        using var response = await this.http.GetAsync(url, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;
        response.EnsureSuccessStatusCode();

        using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared base for the feed source records. It builds view links from BaseUrl with trailing
    /// slashes trimmed, so a base with or without a slash gives the same links.
    /// </summary>
    private abstract record class ProGetFeed(string BaseUrl, string FeedName, PackageSourceId SourceId) : IPackageSource, IProGetPackageSource
    {
        string IPackageSource.GetViewPackageUrl(string packageName, string packageVersion)
        {
            // Package names keep their slashes. For example, feed "npm", package "@scope/pkg" and
            // version "1.0" give ".../feeds/npm/%40scope/pkg/1.0".
            return $"{BaseUrl.TrimEnd('/')}/feeds/{Uri.EscapeDataString(FeedName)}/{EscapeUriString(packageName)}/{Uri.EscapeDataString(packageVersion)}";
        }
        string IProGetPackageSource.ViewFeedUrl
        {
            get { return $"{BaseUrl.TrimEnd('/')}/feeds/{Uri.EscapeDataString(FeedName)}"; }
        }

        private static string EscapeUriString(string s)
        {
            // Each segment is escaped on its own and rejoined with '/', so slashes stay as path
            // separators while every other reserved character is escaped.
            return string.Join('/', s.Split('/').Select(Uri.EscapeDataString));
        }
    }
    /// <summary>
    /// Each record carries the credentials its protocol needs. NuGet sources are always built with
    /// a null symbol source URL.
    /// </summary>
    private sealed record class ProGetNuGetFeed(string BaseUrl, string FeedName, PackageSourceId SourceId, string? UserName, string? Password, string? ApiKey, string SourceUrl, string? SymbolSourceUrl) : ProGetFeed(BaseUrl, FeedName, SourceId), INuGetPackageSource;
    private sealed record class ProGetUpackFeed(string BaseUrl, string FeedName, PackageSourceId SourceId, string? ApiKey, string FeedUrl) : ProGetFeed(BaseUrl, FeedName, SourceId), IUniversalPackageSource;
    private sealed record class ProGetPyPiFeed(string BaseUrl, string FeedName, PackageSourceId SourceId, string? UserName, string? Password, string? ApiKey, string IndexUrl) : ProGetFeed(BaseUrl, FeedName, SourceId), IPyPiPackageSource;
    private sealed record class ProGetMavenFeed(string BaseUrl, string FeedName, PackageSourceId SourceId, string? UserName, string? Password, string? ApiKey, string RepositoryUrl) : ProGetFeed(BaseUrl, FeedName, SourceId), IMavenPackageSource;
    private sealed record class ProGetNpmFeed(string BaseUrl, string FeedName, PackageSourceId SourceId, string? UserName, string? Password, string? ApiKey, string RegistryUrl) : ProGetFeed(BaseUrl, FeedName, SourceId), INpmPackageSource;

    /// <summary>
    /// Property names and codes as UTF-8 literals, so TryGetProperty and ValueEquals compare raw
    /// bytes without allocating strings. Comparisons are case-sensitive.
    /// </summary>
    private static class Utf8Strings
    {
        public static ReadOnlySpan<byte> Name => "name"u8;
        public static ReadOnlySpan<byte> Active => "active"u8;
        public static ReadOnlySpan<byte> FeedType => "feedType"u8;
        public static ReadOnlySpan<byte> CanPublish => "canPublish"u8;
        public static ReadOnlySpan<byte> EndpointUrl => "endpointUrl"u8;
        public static ReadOnlySpan<byte> Asset => "asset"u8;
        public static ReadOnlySpan<byte> ViewReleaseUrl => "viewReleaseUrl"u8;
        public static ReadOnlySpan<byte> ViewIssuesUrl => "viewIssuesUrl"u8;
        public static ReadOnlySpan<byte> Version => "version"u8;
        public static ReadOnlySpan<byte> Url => "url"u8;
        public static ReadOnlySpan<byte> PUrl => "purl"u8;
        public static ReadOnlySpan<byte> Number => "number"u8;
        public static ReadOnlySpan<byte> Resolved => "resolved"u8;
        public static ReadOnlySpan<byte> Type => "type"u8;
        public static ReadOnlySpan<byte> V => "V"u8;
        public static ReadOnlySpan<byte> M => "M"u8;
        public static ReadOnlySpan<byte> O => "O"u8;
        public static ReadOnlySpan<byte> L => "L"u8;
        public static ReadOnlySpan<byte> Vulnerability => "vulnerability"u8;
        public static ReadOnlySpan<byte> CanView => "canView"u8;
    }
}
