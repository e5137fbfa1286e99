/*
 * Starts local HTTP servers on loopback ports and drives client code against them. One feed server
 * covers credential validation, typed package-source listing and package-source suggestions built
 * from vault credentials. A git server covers remote branch listing over real repositories built
 * with the git command line. Ports come from FreePort, which both classes use, and each server is
 * started before its Url is used. Vault contents are set through the static TestVault.Use before
 * each scenario, so both classes join the "SDK" collection.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Privobex.Diagnostics;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Git;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.Git;
using Privobex.Extensions.PackageSources;
using Privobex.Host;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.StandIns;
using UsernamePasswordCredentials = Privobex.Extensions.Credentials.UsernamePasswordCredentials;

namespace Privobex.Tests;

/// <summary>
/// xUnit runs the tests of one collection one after another, so the vault contents one test sets
/// with the static TestVault.Use don't interleave with another's.
/// </summary>
[Collection("SDK")]
public class FeedServerTests : IDisposable
{
    /// <summary>
    /// Six feeds, of which "Old" is inactive; the tests expect only the five active ones to be
    /// counted and listed, in this order. Packages carries an explicit EndpointUrl, which is listed
    /// as given rather than built from the server address.
    /// </summary>
    private static readonly FeedDefinition[] Feeds =
    [
        new("NuGetFeed", "nuget"),
        new("Packages", "universal", EndpointUrl: "http://127.0.0.1/upack/Packages"),
        new("Python", "pypi"),
        new("Java", "maven2"),
        new("Node", "npm"),
        new("Old", "nuget", Active: false)
    ];

    /// <summary>
    /// Both servers accept the API key "key-1" and report "2025.1" as their version; emptyServer
    /// has no feeds, so it exercises the warning path.
    /// </summary>
    private readonly FeedServer server = new(FreePort(), "2025.1", "key-1", null, null, Feeds);
    private readonly FeedServer emptyServer = new(FreePort(), "2025.1", "key-1", null, null, []);

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets freshly started servers, and
    /// Dispose stops them afterwards.
    /// </summary>
    public FeedServerTests()
    {
        this.server.Start();
        this.emptyServer.Start();
        // Called with no credentials, so a test starts from an empty credential list unless it
        // sets its own.
        TestVault.Use(HostSdkConfig.Load);
    }

    public void Dispose()
    {
        this.server.Dispose();
        this.emptyServer.Dispose();
    }

    /// <summary>
    /// Binds to port 0 so the OS picks a free loopback port, reads the assigned number and releases
    /// it for the caller to bind. The unreachable-server case also uses it to get a port with
    /// nothing listening.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Validates a URL and key pair and returns the result together with every logged message, each
    /// formatted as "Level: Message" so one string match checks both level and text.
    /// </summary>
    private static async Task<(bool Valid, string? Message, List<string> Log)> ValidateAsync(string url, string apiKey)
    {
        var credentials = new ProGetServiceCredentials { ServiceUrl = url, APIKey = apiKey };
        var log = new List<string>();
        credentials.MessageLogged += (_, e) => log.Add($"{e.Level}: {e.Message}");
        var result = await credentials.ValidateAsync();
        return (result.IsValid, result.Message, log);
    }

    [Fact]
    public async Task ValidatesCredentials()
    {
        var (valid, _, log) = await ValidateAsync(this.server.Url, "key-1");
        Assert.True(valid);
        // The log carries the server's version and the number of active feeds: five, because Old
        // is inactive.
        Assert.Contains("Information: 2025.1", log);
        Assert.Contains("Information: Found 5 available feeds.", log);

        (valid, var message, _) = await ValidateAsync(this.server.Url, "wrong");
        Assert.False(valid);
        Assert.Contains("401", message);

        (valid, message, _) = await ValidateAsync($"http://127.0.0.1:{FreePort()}/", "key-1");
        Assert.False(valid);
        Assert.False(string.IsNullOrEmpty(message));

        (valid, _, log) = await ValidateAsync(this.emptyServer.Url, "key-1");
        Assert.True(valid);
        Assert.Contains("Warning: No available feeds.", log);
    }

    [Fact]
    public async Task ListsTypedPackageSourcesOfActiveFeeds()
    {
        // The trailing slash is trimmed here, yet the expected URLs below append "endpoints/..."
        // directly to server.Url, which ends with a slash, so the client must put the separator
        // back.
        var client = new LilProGetClient(new ProGetServiceCredentials { ServiceUrl = this.server.Url.TrimEnd('/'), APIKey = "key-1" });
        var sources = await client.GetFeedPackageSourcesAsync("Team").ToListAsync();

        // Each active feed becomes one source with id "Team/<feed>", where Team is the name passed
        // above; the inactive Old feed is absent.
        Assert.Equal(["Team/NuGetFeed", "Team/Packages", "Team/Python", "Team/Java", "Team/Node"], sources.Select(s => s.SourceId.ToString()));
        // Each feed type maps to its own source interface and URL shape: NuGet uses
        // endpoints/<feed>, PyPI adds /simple, Maven adds nothing and npm ends with a slash. The
        // npm source also carries the API key.
        Assert.Equal(this.server.Url + "endpoints/NuGetFeed", Assert.IsAssignableFrom<INuGetPackageSource>(sources[0]).SourceUrl);
        Assert.Equal("http://127.0.0.1/upack/Packages", Assert.IsAssignableFrom<IUniversalPackageSource>(sources[1]).FeedUrl);
        Assert.Equal(this.server.Url + "endpoints/Python/simple", Assert.IsAssignableFrom<IPyPiPackageSource>(sources[2]).IndexUrl);
        Assert.Equal(this.server.Url + "endpoints/Java", Assert.IsAssignableFrom<IMavenPackageSource>(sources[3]).RepositoryUrl);
        Assert.Equal(this.server.Url + "endpoints/Node/", Assert.IsAssignableFrom<INpmPackageSource>(sources[4]).RegistryUrl);
        Assert.Equal("key-1", ((INpmPackageSource)sources[4]).ApiKey);
        Assert.Equal(PackageSourceIdFormat.ProGetFeed, sources[0].SourceId.Format);
    }

    /// <summary>
    /// Minimal editor configuration: every property reads as the default value, and EditorContext
    /// returns the object given at construction, here a credential resolution context for
    /// application 5.
    /// </summary>
    private sealed class EditorConfiguration(object context) : IComponentConfiguration
    {
        public ComponentConfigurationValue this[string propertyName] => default;
        public object? EditorContext => context;
    }

    [Fact]
    public async Task SuggestsFeedsOfVisibleFeedCredentials()
    {
        // Serializes ProGet credentials for this server, with the given key, in the persisted XML
        // form the vault stores.
        string Stored(string key) => Persistence.SerializeToPersistedObjectXml(new ProGetServiceCredentials { ServiceUrl = this.server.Url, APIKey = key });
        // Four credentials: one with no application, one for application 5, one for application 6,
        // and a username/password credential of another type.
        TestVault.Use(HostSdkConfig.Load,
            TestVault.Credential(1, "ProGet", Stored("key-1")),
            TestVault.Credential(2, "Team", Stored("key-1"), applicationId: 5),
            TestVault.Credential(3, "Elsewhere", Stored("key-1"), applicationId: 6),
            TestVault.Credential(4, "Login", Persistence.SerializeToPersistedObjectXml(new UsernamePasswordCredentials { UserName = "u" })));

        var context = new EditorConfiguration(new CredentialResolutionContext(5, null));
        // With application 5 as context, each provider returns only its own feed type, as the
        // "Team"-qualified id and as a "feed::" id. Nothing comes from "Elsewhere" (application 6)
        // or from the username/password credential.
        Assert.Equal(["Team/NuGetFeed", "feed::NuGetFeed"], await new NuGetPackageSourceSuggestionProvider().GetSuggestionsAsync(context, default).ToListAsync());
        Assert.Equal(["Team/Python", "feed::Python"], await new PyPiPackageSourceSuggestionProvider().GetSuggestionsAsync(context, default).ToListAsync());
        Assert.Equal(["Team/Node", "feed::Node"], await new NpmPackageSourceSuggestionProvider().GetSuggestionsAsync(context, default).ToListAsync());
    }
}

[Collection("SDK")]
public class GitServerTests
{
    /// <summary>
    /// Runs git in the given directory and passes each argument separately. A fixed author and
    /// committer identity lets commits succeed without user configuration. The helper asserts exit
    /// code 0 and returns the trimmed standard output.
    /// </summary>
    private static string Git(string directory, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("git") { WorkingDirectory = directory, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var argument in arguments)
            startInfo.ArgumentList.Add(argument);
        startInfo.Environment["GIT_AUTHOR_NAME"] = startInfo.Environment["GIT_COMMITTER_NAME"] = "test";
        startInfo.Environment["GIT_AUTHOR_EMAIL"] = startInfo.Environment["GIT_COMMITTER_EMAIL"] = "test@localhost";
        using var process = Process.Start(startInfo)!;
        // Standard output is read to the end before WaitForExit, so a full output pipe can't stall
        // the process.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output.Trim();
    }

    [Fact]
    public async Task ListsRemoteBranchesOfARealRepository()
    {
        // Builds a non-bare repository "app" under a temp root with branch main and a branch
        // feature one commit ahead, then returns to main.
        var root = Directory.CreateTempSubdirectory().FullName;
        var repository = Directory.CreateDirectory(Path.Combine(root, "app")).FullName;
        Git(repository, "init", "-q", "-b", "main");
        Git(repository, "commit", "-q", "--allow-empty", "-m", "first");
        Git(repository, "checkout", "-q", "-b", "feature");
        Git(repository, "commit", "-q", "--allow-empty", "-m", "second");
        Git(repository, "checkout", "-q", "main");

        TestVault.Use(HostSdkConfig.Load);
        TestVault.Use(HostSdkConfig.Load, TestVault.Credential(1, "GitLogin", Persistence.SerializeToPersistedObjectXml(new UsernamePasswordCredentials { UserName = "dev", Password = AH.CreateSecureString("pw") })));
        // Both servers serve every repository under root and require dev/pw; the dumb one is the
        // server whose text/plain response is asserted below.
        using var server = new GitServer(FeedServerTests.FreePort(), root, "dev", "pw");
        using var dumb = new GitServer(FeedServerTests.FreePort(), root, "dev", "pw", dumb: true);
        server.Start();
        dumb.Start();
        var context = new CredentialResolutionContext();

        var branches = await new GenericGitRepository { RepositoryUrl = server.Url + "app", CredentialName = "GitLogin" }.GetRemoteBranchesAsync(context).ToListAsync();
        // Order() is applied because only the set of names is asserted, not the order in which the
        // server lists them.
        Assert.Equal(["feature", "main"], branches.Select(b => b.Name).Order());
        var main = branches.Single(b => b.Name == "main");
        // The branch target is the full commit hash, and ToString shows it shortened to seven
        // characters after the name.
        Assert.Equal(Git(repository, "rev-parse", "main"), main.Target.ToString());
        Assert.Equal($"main => {Git(repository, "rev-parse", "--short=7", "main")}", main.ToString());

        // With HEAD not advertised, the first ref is a branch and carries git's capabilities.
        Git(root, "init", "-q", "--bare", "-b", "missing", "bare");
        // Pushing feature as develop gives the bare repository its only branch, while its HEAD
        // still names "missing", which has no commits.
        Git(repository, "push", "-q", Path.Combine(root, "bare"), "feature:refs/heads/develop");
        var develop = await new GenericGitRepository { RepositoryUrl = server.Url + "bare", CredentialName = "GitLogin" }.GetRemoteBranchesAsync(context).ToListAsync();
        Assert.Equal("develop", Assert.Single(develop).Name);

        // Against the dumb server, the client logs the content type it received and throws
        // InvalidDataException.
        var wrongType = new GenericGitRepository { RepositoryUrl = dumb.Url + "app", CredentialName = "GitLogin" };
        var log = new List<string>();
        wrongType.MessageLogged += (_, e) => log.Add(e.Message);
        await Assert.ThrowsAsync<InvalidDataException>(async () => await wrongType.GetRemoteBranchesAsync(context).ToListAsync());
        Assert.Contains("Content-Type received: text/plain", log);

        // Without a CredentialName, the request to the credential-protected server fails with
        // HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(async () => await new GenericGitRepository { RepositoryUrl = server.Url + "app" }.GetRemoteBranchesAsync(context).ToListAsync());
    }
}
