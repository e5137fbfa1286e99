using System.ComponentModel;
using System.Security;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.IssueSources;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Git;
using Privobex.Host;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Tests;

public class FileSystemTests
{
    private sealed class Item(bool directory) : FileSystemItem
    {
        public override string Name => string.Empty;
        public override long? Size => null;
        public override bool IsDirectory => directory;
    }

    private sealed class MemoryFileSystem : FileSystem
    {
        public readonly Dictionary<string, byte[]> Files = [];
        public readonly HashSet<string> Directories = [];

        public override Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default)
            => this.Files.Remove(fileName) ? Task.CompletedTask : throw new FileNotFoundException(fileName);
        public override Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default)
        {
            if (!overwrite && this.Files.ContainsKey(targetName))
                throw new IOException(targetName + " exists.");
            this.Files[targetName] = this.Files[sourceName];
            return Task.CompletedTask;
        }
        public override Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default)
            => Task.FromResult<FileSystemItem?>(this.Files.ContainsKey(path) ? new Item(false) : this.Directories.Contains(path) ? new Item(true) : null);
    }

    private sealed class ChunkStream : UploadStream
    {
        public readonly MemoryStream Written = new();

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.Written.Write(buffer, offset, count);
            this.IncrementBytesWritten(count);
        }
    }

    [Fact]
    public async Task MoveCopiesThenDeletesAndExistenceComesFromTheItemInfo()
    {
        var fs = new MemoryFileSystem { Files = { ["a.txt"] = [1], ["b.txt"] = [2] }, Directories = { "dir" } };

        await Assert.ThrowsAsync<IOException>(() => fs.MoveFileAsync("a.txt", "b.txt", false));
        Assert.Equal([1], fs.Files["a.txt"]);
        await Assert.ThrowsAsync<ArgumentException>(() => fs.MoveFileAsync("a.txt", "", true));
        await fs.MoveFileAsync("a.txt", "b.txt", true);
        Assert.Equal(["b.txt"], fs.Files.Keys);
        Assert.Equal([1], fs.Files["b.txt"]);

        Assert.Equal((true, false), (await fs.FileExistsAsync("b.txt"), await fs.DirectoryExistsAsync("b.txt")));
        Assert.Equal((false, true), (await fs.FileExistsAsync("dir"), await fs.DirectoryExistsAsync("dir")));
        Assert.Equal((false, false), (await fs.FileExistsAsync("a.txt"), await fs.DirectoryExistsAsync("a.txt")));
    }

    [Fact]
    public async Task RefusesDotSegmentsAndUnsupportedResumableUploads()
    {
        foreach (var bad in new[] { "a/../b", "..\\x", ".", ".../y" })
            Assert.Throws<ArgumentException>(() => FileSystem.EnsurePathIsProperlyRooted(bad));
        foreach (var good in new[] { "a/.hidden", "file.", "a..b" })
            FileSystem.EnsurePathIsProperlyRooted(good);

        var fs = new MemoryFileSystem();
        Assert.Contains(nameof(MemoryFileSystem), (await Assert.ThrowsAsync<NotSupportedException>(() => fs.BeginResumableUploadAsync("f"))).Message);
        await Assert.ThrowsAsync<NotSupportedException>(() => fs.CompleteResumableUploadAsync("f", []));

        using var upload = new ChunkStream();
        upload.Write([1, 2, 3]);
        await upload.WriteAsync(new byte[] { 4, 5 });
        Assert.Equal(5, upload.BytesWritten);
        Assert.Equal([1, 2, 3, 4, 5], upload.Written.ToArray());
        Assert.Null(await upload.CommitAsync());
        Assert.Throws<NotSupportedException>(() => upload.Position);
    }
}

public sealed class TrackerCredentials : ServiceCredentials, IIssueTrackerServiceCredentials
{
    public string? UserName { get; set; }
    public SecureString? Password { get; set; }
    public override RichDescription GetServiceDescription() => new(this.ServiceUrl);
    public override RichDescription GetCredentialDescription() => new(this.UserName);
    public override ValueTask<ValidationResults> ValidateAsync(CancellationToken cancellationToken = default) => new TrackerService().ValidateCredentialsAsync(this, cancellationToken);
}

public sealed class StatusFilter(string status) : IssuesQueryFilter
{
    public string Status => status;
}

public sealed class TrackerProject : IssueTrackerProject<TrackerCredentials>
{
    private static readonly IssueTrackerIssue[] Issues = [new("1", "open", "bug", "Crash", "", "ann", null, false, ""), new("2", "done", "bug", "Typo", "", "bob", null, true, "")];

    public override RichDescription GetDescription() => new(this.ProjectName);
    public override Task<IssuesQueryFilter> CreateQueryFilterAsync(IVariableEvaluationContext context) => throw new NotSupportedException();
    public override IAsyncEnumerable<IssueTrackerVersion> EnumerateVersionsAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default)
        => new[] { "3.0", "2.0", "1.0" }.Select(v => new IssueTrackerVersion(v, v != "3.0")).ToAsyncEnumerable();
    public override Task EnsureVersionAsync(IssueTrackerVersion version, ICredentialResolutionContext context, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override IAsyncEnumerable<IssueTrackerIssue> EnumerateIssuesAsync(IIssuesEnumerationContext context, CancellationToken cancellationToken = default)
        => Issues.Where(i => i.Status == ((StatusFilter)context.Filter).Status).ToAsyncEnumerable();
    public override Task TransitionIssuesAsync(string fromStatus, string toStatus, string? comment, IIssuesEnumerationContext context, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}

public sealed class TrackerService : IssueTrackerService<TrackerProject, TrackerCredentials>
{
    public string[] Namespaces { get; init; } = [];
    public int ProjectCount { get; init; }
    public string? ListedNamespace { get; private set; }

    public override string ServiceName => "Tracker";
    public override string DefaultVersionFieldName => "fixVersion";
    public override string NamespaceDisplayName => this.Namespaces.Length > 0 ? "Organization" : null;

    protected override IAsyncEnumerable<string> GetNamespacesAsync(TrackerCredentials credentials, CancellationToken cancellationToken = default) => this.Namespaces.ToAsyncEnumerable();
    protected override IAsyncEnumerable<string> GetProjectNamesAsync(TrackerCredentials credentials, string? serviceNamespace = null, CancellationToken cancellationToken = default)
    {
        this.ListedNamespace = serviceNamespace;
        cancellationToken.ThrowIfCancellationRequested();
        if (credentials.ServiceUrl == null)
            throw new InvalidOperationException("No service URL.");
        return Enumerable.Range(1, this.ProjectCount).Select(i => "p" + i).ToAsyncEnumerable();
    }
}

public class IssueTrackerTests
{
    [Fact]
    public async Task ServiceValidatesCredentialsByListingAFewProjects()
    {
        var service = new TrackerService { Namespaces = ["a", "b"], ProjectCount = 10 };
        var messages = new List<string>();
        service.MessageLogged += (_, e) => messages.Add(e.Level + " " + e.Message);
        var credentials = new TrackerCredentials { ServiceUrl = "http://tracker.local", UserName = "ann" };

        Assert.True((await service.ValidateCredentialsAsync(credentials)).IsValid);
        Assert.Equal("b", service.ListedNamespace);
        Assert.Equal("Information Found 7 projects.", messages[^1]);
        Assert.Equal(7, messages.Count(m => m.StartsWith("Debug Found \"p")));
        Assert.True((await service.ValidateProjectAsync(credentials, "p1", default)).IsValid);
        Assert.False((await service.ValidateCredentialsAsync(credentials, new CancellationToken(true))).IsValid);

        var empty = new TrackerService();
        empty.MessageLogged += (_, e) => messages.Add(e.Level + " " + e.Message);
        Assert.True((await empty.ValidateCredentialsAsync(credentials)).IsValid);
        Assert.Null(empty.ListedNamespace);
        Assert.Equal("Warning No projects were found.", messages[^1]);

        var failed = await new TrackerCredentials().ValidateAsync();
        Assert.False(failed.IsValid);
        Assert.Equal("An error occurred during validation: No service URL.", failed.Message);
    }

    [Fact]
    public async Task ProjectTakesRecentVersionsAndIssuesByFilter()
    {
        var project = new TrackerProject();
        var context = new CredentialResolutionContext(5, 2);

        Assert.Equal(["3.0", "2.0"], (await project.GetRecentVersionsAsync(context, 2)).Select(v => v.Version));
        Assert.Equal(3, (await project.GetRecentVersionsAsync(context, 0)).Count);
        Assert.Equal([typeof(TrackerCredentials)], project.CompatibleCredentials);

        var issuesContext = new IssuesEnumerationContext(new StatusFilter("done"), context);
        Assert.Equal((5, 2), (issuesContext.ApplicationId, issuesContext.EnvironmentId));
        Assert.Equal("Typo", Assert.Single(await project.EnumerateIssuesAsync(issuesContext).ToArrayAsync()).Title);

        IMessage? logged = null;
        project.MessageLogged += (_, e) => logged = e;
        ((ILogSink)project).LogWarning("Sync is late.");
        Assert.Equal((MessageLevel.Warning, "Sync is late."), (logged!.Level, logged.Message));
    }
}

[Collection("SDK")]
public class IssueSourceTests
{
    private sealed class Issues<TResource> : IssueSource<TResource> where TResource : SecureResource
    {
        public override IAsyncEnumerable<IIssueTrackerIssue> EnumerateIssuesAsync(IIssueSourceEnumerationContext context, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override RichDescription GetDescription() => new(this.ResourceName);
    }

    [Fact]
    public void ResourceMustBeOfACompatibleType()
    {
        var xml = Persistence.SerializeToPersistedObjectXml(new GenericGitRepository { RepositoryUrl = "http://git.local/repo" });
        TestVault.Use(HostSdkConfig.Load, [], [new { id = 1, name = "Repo", type = "General", configuration = xml }]);
        var context = new CredentialResolutionContext(5, null);

        Assert.Equal("http://git.local/repo", Assert.IsType<GenericGitRepository>(new Issues<GenericGitRepository> { ResourceName = "Repo" }.GetResource(context)).RepositoryUrl);
        Assert.Null(new Issues<GenericGitRepository> { ResourceName = " " }.GetResource(context));
        Assert.Throws<ArgumentNullException>(() => new Issues<GenericGitRepository>().GetResource(null!));
        var error = Assert.Throws<InvalidOperationException>(() => new Issues<TrackerProject> { ResourceName = "Repo" }.GetResource(context));
        Assert.Contains("GenericGitRepository", error.Message);
    }
}

public sealed class HubCredentials : GitServiceCredentials<HubService>
{
    public override string UserName { get; set; }
    public override SecureString Password { get; set; }
    public override RichDescription GetServiceDescription() => new(this.ServiceUrl);
    public override RichDescription GetCredentialDescription() => new(this.UserName);
}

public sealed class HubRepository : GitServiceRepository<HubCredentials>
{
    public override string Namespace { get; set; }
    public override string RepositoryName { get; set; }
    public override RichDescription GetDescription() => new(this.RepositoryName);
    public override Task<IGitRepositoryInfo> GetRepositoryInfoAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override IAsyncEnumerable<GitPullRequest> GetPullRequestsAsync(ICredentialResolutionContext context, bool includeClosed = false, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override Task SetCommitStatusAsync(ICredentialResolutionContext context, string commit, string status, string? description = null, string? statusContext = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override Task MergePullRequestAsync(ICredentialResolutionContext context, string id, string headCommit, string? commitMessage = null, string? method = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}

public sealed class HubService : GitService<HubRepository, HubCredentials>
{
    public override string ServiceName => "Hub";

    protected override IAsyncEnumerable<string> GetNamespacesAsync(HubCredentials credentials, CancellationToken cancellationToken = default)
    {
        this.LogDebug("Listing namespaces of " + credentials.UserName);
        if (credentials.UserName == null)
            throw new InvalidOperationException("No user name.");
        return Enumerable.Range(1, 10).Select(i => credentials.UserName + "-org" + i).ToAsyncEnumerable();
    }
    protected override IAsyncEnumerable<string> GetRepositoryNamesAsync(HubCredentials credentials, string serviceNamespace, CancellationToken cancellationToken = default)
        => new[] { serviceNamespace + "/api", serviceNamespace + "/web" }.ToAsyncEnumerable();
}

public class GitServiceTests
{
    [Fact]
    public async Task ServiceListsAndCredentialsValidateOnASample()
    {
        GitService service = new HubService();
        var credentials = new HubCredentials { UserName = "dev", ServiceUrl = "http://hub.local" };
        Assert.Equal(10, (await service.GetNamespacesAsync(credentials).ToArrayAsync()).Length);
        Assert.Equal(["dev-org1/api", "dev-org1/web"], await service.GetRepositoryNamesAsync(credentials, "dev-org1").ToArrayAsync());
        Assert.Equal((typeof(HubRepository), typeof(HubCredentials)), (service.RepositoryType, service.CredentialType));

        var messages = new List<string>();
        credentials.MessageLogged += (_, e) => messages.Add(e.Message);
        Assert.True((await credentials.ValidateAsync()).IsValid);
        Assert.Contains("Listing namespaces of dev", messages);
        Assert.Equal(7, messages.Count(m => m.StartsWith("Found \"dev-org")));
        Assert.Equal("Found 7 namespaces.", messages[^1]);

        var failed = await new HubCredentials().ValidateAsync();
        Assert.Equal((false, "An error occurred during validation: No user name."), (failed.IsValid, failed.Message));

        var repository = new HubRepository();
        Assert.Equal([typeof(HubCredentials)], repository.CompatibleCredentials);
        await Assert.ThrowsAsync<NotSupportedException>(() => repository.CreatePullRequestAsync(CredentialResolutionContext.None, "feature", "main", "Feature"));
    }
}

public class AgentServiceTests
{
    private interface IPing;
    private sealed class Ping : IPing;

    private sealed class PingAgent : Agent
    {
        public readonly Ping Ping = new();
        public override RichDescription GetDescription() => new("ping agent");
        protected override object? GetAgentServiceInternal(Type service) => service == typeof(IPing) ? this.Ping : null;
    }

    [Fact]
    public async Task ServicesAreLookedUpAndRequestsRaised()
    {
        await using var agent = new PingAgent();
        var requested = new List<Type>();
        agent.ServiceRequested += (_, e) => requested.Add(e.ServiceType);

        Assert.Same(agent.Ping, await agent.GetServiceAsync<IPing>());
        Assert.Null(await agent.TryGetServiceAsync<IDisposable>());
        Assert.Same(agent.Ping, agent.TryGetService<IPing>());
        Assert.Equal([typeof(IPing), typeof(IPing)], requested);

        var error = await Assert.ThrowsAsync<NotSupportedException>(() => agent.GetServiceAsync<IDisposable>().AsTask());
        Assert.Equal("The PingAgent agent does not support the IDisposable interface.", error.Message);
        Assert.Throws<NotSupportedException>(() => agent.GetService<IDisposable>());
    }
}

public class ResourceMonitorTests
{
    [DisplayName("Build folder")]
    public sealed class FolderResource : SecureResource
    {
        public override Type[] CompatibleCredentials => [];
        public override RichDescription GetDescription() => new("folder");
    }

    public sealed class HashState : ResourceMonitorState
    {
        public string? Hash { get; init; }
        public override bool Equals(ResourceMonitorState? other) => other is HashState state && state.Hash == this.Hash;
        public override int GetHashCode() => this.Hash?.GetHashCode() ?? 0;
        public override RichDescription GetDescription() => new("hash " + this.Hash);
    }

    public sealed class FolderMonitor : ResourceMonitor<HashState, FolderResource>
    {
        public Dictionary<string, string> Hashes { get; } = [];
        public override RichDescription GetDescription() => new("folder monitor");
        public override Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(IResourceMonitorContext context, CancellationToken cancellationToken)
        {
            this.LogDebug("Hashing " + this.Hashes.Count + " folders.");
            return Task.FromResult<IReadOnlyDictionary<string, ResourceMonitorState>>(this.Hashes.ToDictionary(p => p.Key, p => (ResourceMonitorState)new HashState { Hash = p.Value }));
        }
    }

    [Fact]
    public async Task StatesByNameAreComparedToFindChanges()
    {
        var monitor = new FolderMonitor { Hashes = { ["a"] = "1", ["b"] = "2" } };
        var logged = new List<string>();
        monitor.MessageLogged += (_, m) => logged.Add(m.Message);
        Assert.Equal((typeof(HashState), typeof(FolderResource), "Build folder"), (monitor.StateType, monitor.ResourceType, monitor.ResourceTypeDisplayName));

        var before = await monitor.GetCurrentStatesAsync(null!, default);
        monitor.Hashes["b"] = "3";
        monitor.Hashes["c"] = "4";
        var after = await monitor.GetCurrentStatesAsync(null!, default);

        var changed = after.Where(p => !before.TryGetValue(p.Key, out var old) || old != p.Value).Select(p => p.Key);
        Assert.Equal(["b", "c"], changed);
        Assert.True(before["a"] == after["a"] && before["a"].Equals((object)after["a"]));
        Assert.True((ResourceMonitorState)null! == null && after["a"] != null);
        Assert.Equal("hash 3", after["b"].ToString());
        Assert.Equal(["Hashing 2 folders.", "Hashing 3 folders."], logged);
    }
}

public class HostCallbackTests
{
    private sealed class StageRequirement : PromotionRequirement
    {
        public override RichDescription GetDescription() => new("Stage needs a build");
        public override Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context) => Task.FromResult(context.BuildNumber == null
            ? new PromotionRequirementStatus(PromotionRequirementState.NotApplicable, "No build.")
            : new PromotionRequirementStatus(PromotionRequirementState.Met, $"Build {context.BuildNumber} goes to {context.PipelineStage} ({context.EnvironmentIds.Count} environments)."));
    }

    private sealed class RecordingConnection : DatabaseConnection
    {
        public override Task ExecuteQueryAsync(string query, CancellationToken cancellationToken)
        {
            if (this.VerboseLogging)
                this.Log(MessageLevel.Debug, "Executing " + query);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task RequirementsReportStatusAndConnectionsLog()
    {
        var environments = new HashSet<int> { 1 };
        var context = new PromotionContext(5, "1.0", "3", "Testing", environments, 9, 12);
        environments.Add(2);
        var status = await new StageRequirement().GetStatusAsync(context);
        Assert.Equal(PromotionRequirementState.Met, status.State);
        Assert.Equal("Build 3 goes to Testing (2 environments).", status.ToString());
        Assert.Equal(PromotionRequirementState.NotApplicable, (await new StageRequirement().GetStatusAsync(new PromotionContext(5, "1.0", null, null, environments, null, null))).State);
        Assert.Throws<ArgumentNullException>(() => new PromotionRequirementStatus(PromotionRequirementState.NotMet, (RichDescription)null!));

        await using var connection = new RecordingConnection { VerboseLogging = true, ConnectionString = "Server=db" };
        var messages = new List<string>();
        connection.MessageLogged += (_, e) => messages.Add(e.Level + " " + e.Message);
        await connection.ExecuteQueryAsync("SELECT 1", default);
        ((ILogger)connection).Log(MessageLevel.Error, "Lost connection.");
        Assert.Equal(["Debug Executing SELECT 1", "Error Lost connection."], messages);
    }
}
