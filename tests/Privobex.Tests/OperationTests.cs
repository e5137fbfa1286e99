/*
 * Defines operations over a small Tag configuration and runs scripts through OperationHost to
 * check how execute, ensure, collect, verify and remote-verify operations report status, write the
 * log and fill the host's Store. Every test goes through RunAsync, which builds a new host that
 * logs into a StringWriter and loads both the Hello example extension and this assembly, so the
 * script aliases declared here resolve. RunAsync then compiles and executes the script and hands
 * back the status, the log text and the host, whose Store is inspected afterwards. The Tag
 * operations read and write files in the host's working directory, so runs that reuse a directory
 * see files left by earlier runs.
 */
using Privobex.Agents;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.Configurations;
using Privobex.Host;
using Privobex.Serialization;

namespace Privobex.Tests;

/// <summary>
/// Name is the configuration key, and the tests look up Store entries for this type by the pair
/// ("Tag", Name). Exists defaults to true, so a template that omits Exists asks for the file to be
/// present.
/// </summary>
[ScriptAlias("Tag")]
public sealed class TagConfiguration : PersistedConfiguration, IExistential
{
    [Persistent, ConfigurationKey, ScriptAlias("Name")]
    public string? Name { get; set; }
    [Persistent, ScriptAlias("Value")]
    public string? Value { get; set; }
    [Persistent, ScriptAlias("Exists")]
    public bool Exists { get; set; } = true;
}

/// <summary>
/// Ensures a file named for the tag in the working directory holds its value, or is absent.
/// </summary>
[ScriptAlias("Ensure-Tag")]
public sealed class EnsureTagOperation : EnsureOperation<TagConfiguration>
{
    /// <summary>
    /// Reports the current state for comparison with Template: Exists comes from the file system,
    /// and Value is read only when the file exists, otherwise it is null. Name is assumed to be set
    /// by the script, because Path.Combine would reject null.
    /// </summary>
    public override Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context)
    {
        var path = Path.Combine(context.WorkingDirectory, this.Template.Name!);
        // The tests expect a second Exists: false run to show no drift even though Value here is
        // null and the template says "old", so Value is not counted as drift once the file is
        // meant to be absent.
        return Task.FromResult<PersistedConfiguration?>(new TagConfiguration { Name = this.Template.Name, Exists = File.Exists(path), Value = File.Exists(path) ? File.ReadAllText(path) : null });
    }

    /// <summary>
    /// Runs only when drift was found: a present tag writes Value as the whole file, and an absent
    /// tag deletes the file.
    /// </summary>
    public override Task ConfigureAsync(IOperationExecutionContext context)
    {
        var path = Path.Combine(context.WorkingDirectory, this.Template.Name!);
        if (this.Template.Exists)
            File.WriteAllText(path, this.Template.Value);
        else
            File.Delete(path);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Collects the tag "release" with the value "1.0".
/// </summary>
[ScriptAlias("Collect-Tag")]
public sealed class CollectTagOperation : CollectOperation<TagConfiguration>
{
    /// <summary>
    /// Returns a fixed tag through the base class's Complete helper. The test expects it in
    /// Store.Collected ahead of the packages collected by the next statement.
    /// </summary>
    public override Task<TagConfiguration> CollectConfigAsync(IOperationCollectionContext context) => Complete(new TagConfiguration { Name = "release", Value = "1.0" });
}

/// <summary>
/// Always yields two packages, a at version 1 and b at version 2, which the store keeps in that
/// order. The test also expects StoreAsync on this operation, called directly, to throw
/// InvalidOperationException.
/// </summary>
[ScriptAlias("Collect-UPacks")]
public sealed class CollectUPacksOperation : CollectPackagesOperation
{
    public override string PackageType => "UPack";
    protected override Task<IEnumerable<PackageConfiguration>> CollectPackagesAsync(IOperationCollectionContext context)
        => Task.FromResult<IEnumerable<PackageConfiguration>>([new UniversalPackageConfiguration { PackageName = "a", PackageVersion = "1" }, new UniversalPackageConfiguration { PackageName = "b", PackageVersion = "2" }]);
}

/// <summary>
/// Verifies the tag "release" has the value "1.0".
/// </summary>
[ScriptAlias("Verify-Tag")]
public sealed class VerifyTagOperation : VerifyOperation<TagConfiguration>
{
    /// <summary>
    /// The actual Value is always "1.0" and takes the template's Name, so a template Value of 2.0
    /// produces a warning drift and 1.0 matches.
    /// </summary>
    public override Task<PersistedConfiguration?> CollectAsync(IOperationCollectionContext context) => Task.FromResult<PersistedConfiguration?>(new TagConfiguration { Name = this.Template.Name, Value = "1.0" });
}

/// <summary>
/// On the agent, runs echo with the template's value and collects what it printed.
/// </summary>
[ScriptAlias("Verify-Echo")]
public sealed class VerifyEchoOperation : RemoteVerifyOperation<TagConfiguration>
{
    protected internal override async Task<PersistedConfiguration?> RemoteCollectAsync(IRemoteOperationCollectionContext context)
    {
        var output = new List<string>();
        // The handler is attached before the command starts so that each line echo logs is
        // captured. The last captured message becomes the actual Value, or null if nothing was
        // logged.
        this.MessageLogged += (_, e) => output.Add(e.Message);
        await this.ExecuteCommandLineAsync(context, new RemoteProcessStartInfo { FileName = "echo", Arguments = "agent says " + this.Template.Value });
        // With Value hi, echo prints "agent says hi", which differs from the expected "hi", so the
        // test expects a Warning status and that line as the ActualValue.
        return new TagConfiguration { Name = this.Template.Name, Value = output.LastOrDefault() };
    }
}

/// <summary>
/// Runs echo on the server's agent and returns its exit code.
/// </summary>
[ScriptAlias("Run-Echo")]
public sealed class RunEchoOperation : ExecuteOperation
{
    /// <summary>
    /// Text is placed inside the double-quoted sh -c command and is expanded by the shell.
    /// </summary>
    [ScriptAlias("Text")]
    public string? Text { get; set; }
    /// <summary>
    /// Output lets a script bind the value after the run, as in ExitCode =&gt; $code.
    /// </summary>
    [Output, ScriptAlias("ExitCode")]
    public int ExitCode { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // sh echoes Text and then exits with 4. ExecuteCommandLineAsync returns that exit code,
        // and the test shows the execution status stays Normal while $code becomes 4.
        this.ExitCode = await this.ExecuteCommandLineAsync(context, new RemoteProcessStartInfo { FileName = "sh", Arguments = $"-c \"echo {this.Text}; exit 4\"" });
    }
}

/// <summary>
/// Shares the non-parallel "SDK" collection with the tests that replace the global SDK.Current.
/// </summary>
[Collection("SDK")]
public class OperationTests
{
    /// <summary>
    /// A null workingDirectory gets a new temporary directory, so runs only share files when a
    /// directory is passed in. Compile must succeed, because the asserted non-null result is what
    /// gets executed.
    /// </summary>
    private static async Task<(ExecutionStatus Status, string Log, OperationHost Host)> RunAsync(string script, string? workingDirectory = null)
    {
        var output = new StringWriter();
        var host = new OperationHost(output, workingDirectory ?? Directory.CreateTempSubdirectory().FullName);
        host.LoadExtension(typeof(HelloExtension.GreetOperation).Assembly);
        host.LoadExtension(typeof(OperationTests).Assembly);
        var compiled = host.Compile(script);
        Assert.NotNull(compiled);
        return (await host.ExecuteAsync(compiled), output.ToString(), host);
    }

    [Fact]
    public async Task RunsTheExampleScriptsExecuteOperation()
    {
        // hello.otter is read from the test output directory.
        var (status, log, _) = await RunAsync(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hello.otter")));

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains("[Information] Last greeting: Hello, team!", log);
        // Splitting on the greeting and subtracting one counts its occurrences: three greetings
        // split the log into four pieces.
        Assert.Equal(3, log.Split("Hello, world!").Length - 1);

        (status, log, _) = await RunAsync("Hello::Greet World (Times: many);");
        // "many" cannot convert to the Int32 Times property, which turns into a Fault status and a
        // logged message.
        Assert.Equal(ExecutionStatus.Fault, status);
        Assert.Contains("Cannot convert property \"Times\" value \"many\" to Int32 type.", log);
    }

    [Fact]
    public async Task EnsureConfiguresOnlyWhenDrifted()
    {
        // The four runs share this directory so that each one sees the file the previous one left.
        var directory = Directory.CreateTempSubdirectory().FullName;
        var (status, log, host) = await RunAsync("Ensure-File (Name: a.txt, Text: one);", directory);
        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal("one", File.ReadAllText(Path.Combine(directory, "a.txt")));
        // On the first run the file is absent, so the configuration is Drifted with exactly one
        // difference, on Text.
        Assert.Equal(ConfigurationStatus.Drifted, host.Store.Statuses[("File", "a.txt")]);
        Assert.Equal("Text", Assert.Single(host.Store.Differences[("File", "a.txt")]).Name);

        (status, log, host) = await RunAsync("Ensure-File (Name: a.txt, Text: one);", directory);
        Assert.Equal(ConfigurationStatus.InEffect, host.Store.Statuses[("File", "a.txt")]);
        Assert.Empty(host.Store.Differences[("File", "a.txt")]);
        Assert.DoesNotContain("Writing", log);

        (_, log, host) = await RunAsync("Ensure-Tag (Name: a.txt, Value: old, Exists: false);", directory);
        Assert.Contains("Drift: Exists: expected \"False\", actual \"True\"", log);
        Assert.False(File.Exists(Path.Combine(directory, "a.txt")));
        (_, log, host) = await RunAsync("Ensure-Tag (Name: a.txt, Value: old, Exists: false);", directory);
        Assert.DoesNotContain("Drift", log);
        Assert.Equal(ConfigurationStatus.InEffect, host.Store.Statuses[("Tag", "a.txt")]);
    }

    [Fact]
    public async Task CollectStoresAndCollectPackagesRefusesStore()
    {
        var (_, _, host) = await RunAsync("Collect-Tag; Collect-UPacks;");

        Assert.Collection(host.Store.Collected,
            c => Assert.Equal("1.0", Assert.IsType<TagConfiguration>(c).Value),
            c => Assert.Equal("a", Assert.IsType<UniversalPackageConfiguration>(c).PackageName),
            c => Assert.Equal("b", Assert.IsType<UniversalPackageConfiguration>(c).PackageName));
        // Casting to ICollectingOperation reaches StoreAsync directly, which the package collector
        // refuses.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ((ICollectingOperation)new CollectUPacksOperation()).StoreAsync(new TagConfiguration(), host.Store));
    }

    [Fact]
    public async Task VerifyReportsDriftAsWarning()
    {
        // For a verify operation, drift sets both the execution status and the stored
        // configuration status to Warning, and is logged at warning level.
        var (status, log, host) = await RunAsync("Verify-Tag (Name: release, Value: 2.0);");
        Assert.Equal(ExecutionStatus.Warning, status);
        Assert.Equal(ConfigurationStatus.Warning, host.Store.Statuses[("Tag", "release")]);
        Assert.Contains("[Warning] Drift: Value: expected \"2.0\", actual \"1.0\"", log);

        (status, _, host) = await RunAsync("Verify-Tag (Name: release, Value: 1.0);");
        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Equal(ConfigurationStatus.Normal, host.Store.Statuses[("Tag", "release")]);
    }

    [Fact]
    public async Task CommandLineRunsOnTheAgent()
    {
        var (status, log, _) = await RunAsync("Run-Echo (Text: from the agent, ExitCode => $code); Log-Information exit $code;");

        Assert.Equal(ExecutionStatus.Normal, status);
        Assert.Contains("[Information] from the agent", log);
        Assert.Contains("[Information] exit 4", log);
    }

    [Fact]
    public async Task RemoteVerifyRunsOnTheAgentAfterARoundTrip()
    {
        var (status, log, host) = await RunAsync("Verify-Echo (Name: echo, Value: hi);");

        Assert.Contains("[Information] agent says hi", log);
        Assert.Equal(ExecutionStatus.Warning, status);
        Assert.Equal("agent says hi", Assert.Single(host.Store.Differences[("Tag", "echo")]).ActualValue);
    }
}
