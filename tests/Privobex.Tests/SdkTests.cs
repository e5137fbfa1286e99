/*
 * Tests several SDK pieces: RichDescription rendering to plain text and HTML, extension variable
 * functions evaluated by OperationHost, a script language's parameter parsing and action-statement
 * mapping, saving a raft to a zip, and equality of user directory principals. MemoryRaftItem and
 * MemoryRaft keep raft items, variables and projects in memory, so the raft tests need no storage.
 */
using System.ComponentModel;
using System.IO.Compression;
using System.Text;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ScriptLanguages;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensibility.VariableFunctions;
using Privobex.ExecutionEngine.Executer;
using Privobex.Host;

namespace Privobex.Tests;

public class RichDescriptionTests
{
    [Fact]
    public void WritesPlainTextAndHtml()
    {
        // Twelve nested directories make the path long enough that the plain text drops the
        // middle: only /srv/directory1/ and the last segments directory11/directory12/app remain
        // around "...".
        var longPath = "/srv/" + string.Join("/", Enumerable.Range(1, 12).Select(i => "directory" + i)) + "/app";
        var description = new RichDescription(
            "Deploy ", new Hilite("$App"), " to ", new DirectoryHilite(longPath),
            " files ", new ListHilite("a<b", "c"), " matching ", new MaskHilite(["*.dll", "*.exe"], ["bin"]),
            " with ", new StandardText("%map.key and @list[0] <b>"));

        var plain = description.ToString();
        var html = description.ToHtml();

        Assert.StartsWith("Deploy $App to /srv/directory1/", plain);
        Assert.Contains("/srv/directory1/.../directory11/directory12/app files", plain);
        Assert.EndsWith("/app files a<b, c matching *.dll or *.exe except bin with %map.key and @list[0] <b>", plain);
        Assert.True(plain.Length < longPath.Length + 100);
        // In HTML, each hilite is wrapped in spans, variables get a variable span, and text is
        // HTML-escaped. Inside StandardText only the %map part of %map.key is marked as a
        // variable.
        Assert.Contains("<span class=\"hilite\"><span class=\"variable\">$App</span></span>", html);
        Assert.Contains("a&lt;b, c", html);
        Assert.Contains("<span class=\"variable\"><span class=\"variable\">%map</span>.key</span>", html);
        Assert.EndsWith("&lt;b&gt;", html);
    }
}

public class VariableFunctionTests
{
    /// <summary>
    /// Arguments after the numbered parameters go into Rest. DisplayName provides the name shown
    /// when an argument is missing.
    /// </summary>
    [ScriptAlias("Join")]
    [VariadicVariableFunction(nameof(Rest))]
    private sealed class JoinFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0)]
        [DisplayName("first value")]
        public string? First { get; set; }
        [VariableFunctionParameter(1, Optional = true)]
        public int Count { get; set; }
        public IEnumerable<string>? Rest { get; set; }

        /// <summary>
        /// $Join(a, 3, b, c) sets First to a, Count to 3 and Rest to b and c, which gives
        /// "ax3+b,c".
        /// </summary>
        protected override object? EvaluateScalar(IVariableFunctionContext context) => $"{this.First}x{this.Count}+{string.Join(",", this.Rest!)}";
    }

    [ScriptAlias("Items")]
    private sealed class ItemsFunction : VectorVariableFunction
    {
        /// <summary>
        /// The vector mixes a string and an int, and the loop logs "item 5" for the number.
        /// </summary>
        protected override System.Collections.IEnumerable EvaluateVector(IVariableFunctionContext context) => new object[] { "a", 5 };
    }

    [ScriptAlias("Pair")]
    private sealed class PairFunction : VariableFunction
    {
        [VariableFunctionParameter(0)]
        public string? Key { get; set; }
        [VariableFunctionParameter(1)]
        public string? Value { get; set; }

        /// <summary>
        /// Returns a one-entry map, so %Pair(k, v).k evaluates to v.
        /// </summary>
        public override RuntimeValue Evaluate(IVariableFunctionContext context) => new(new Dictionary<string, RuntimeValue> { [this.Key!] = this.Value! });
    }

    [ScriptAlias("Double")]
    private sealed class DoubleFunction : ScalarVariableFunction
    {
        [VariableFunctionParameter(0)]
        public decimal Value { get; set; }

        /// <summary>
        /// 1.5 times 2 as a decimal is 3.0, and the invariant culture prints it with a dot.
        /// </summary>
        protected override object? EvaluateScalar(IVariableFunctionContext context) => (this.Value * 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public async Task HostEvaluatesExtensionFunctionsInScripts()
    {
        var output = new StringWriter();
        var host = new OperationHost(output, Directory.CreateTempSubdirectory().FullName);
        host.LoadExtension(typeof(VariableFunctionTests).Assembly);
        // A German culture, whose decimal separator is a comma, checks that "1.5" is read and
        // "3.0" is written independently of the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");

        var status = await host.ExecuteAsync(host.Compile("""
            Log-Information $Join(a, 3, b, c);
            foreach $x in @Items() { Log-Information item $x; }
            Log-Information %Pair(k, v).k;
            Log-Information $Double(1.5);
            """)!);
        Assert.Equal(ExecutionStatus.Normal, status);
        // ReplaceLineEndings turns each line break into | so the comparison does not depend on the
        // platform's newline.
        Assert.Equal("[Information] ax3+b,c|[Information] item a|[Information] item 5|[Information] v|[Information] 3.0|", output.ToString().ReplaceLineEndings("|"));

        // An empty $Join call yields an error-level status and a message naming the missing "first
        // value".
        status = await host.ExecuteAsync(host.Compile("Log-Information $Join();")!);
        Assert.True(status >= ExecutionStatus.Error);
        Assert.Contains("$Join: Missing argument \"first value\"", output.ToString());
    }
}

public class ScriptLanguageTests
{
    /// <summary>
    /// DefaultProperty makes the first positional argument of Sh-Call the ScriptName. ExecuteAsync
    /// does nothing, since only the mapping to and from action statements is tested.
    /// </summary>
    [ScriptAlias("Sh-Call")]
    [DefaultProperty(nameof(ScriptName))]
    public sealed class ShCallOperation : ExecuteOperation, IScriptingOperation
    {
        public ScriptLanguageInfo? ScriptLanguage => null;
        [ScriptAlias("ScriptName")]
        public string? ScriptName { get; set; }
        public string? Arguments { get; set; }
        public IReadOnlyDictionary<string, RuntimeValue>? InputVariables { get; set; }
        public IReadOnlyDictionary<string, string?>? EnvironmentVariables { get; set; }
        public IEnumerable<string>? OutputVariables { get; set; }
        [ScriptAlias("Parameters")]
        public IReadOnlyDictionary<string, RuntimeValue>? Parameters { get; set; }
        public override Task ExecuteAsync(IOperationExecutionContext context) => Complete;
    }

    /// <summary>
    /// Declares that parameters are passed as arguments and that calls to .sh scripts map to
    /// ShCallOperation.
    /// </summary>
    private sealed class ShellLanguage : ScriptLanguageInfo
    {
        public override string LanguageName => "Shell";
        public override string FileExtension => ".sh";
        public override ScriptParameterUsage ParameterUsage => ScriptParameterUsage.Arguments;
        public override Type CallOperationType => typeof(ShCallOperation);

        /// <summary>
        /// Each line starting with "# param " is parsed as one parameter, and the first "# summary
        /// " line becomes the summary. For example, "# param Target (default=prod)" gives a Target
        /// parameter whose default is prod.
        /// </summary>
        protected override ScriptInfo ParseScriptInfo(RaftItem2 script)
        {
            var lines = script.ReadAllText().Split('\n');
            return new ScriptInfo(
                lines.Where(l => l.StartsWith("# param ")).Select(l => ScriptParameterInfo.Parse(l["# param ".Length..])),
                lines.FirstOrDefault(l => l.StartsWith("# summary "))?["# summary ".Length..]);
        }
    }

    [Fact]
    public void ParsesParameterLine()
    {
        // The format is a name, options in parentheses and a description after the colon. out sets
        // the OutputVariable usage, the quoted values are split on commas, and bool sets the type.
        // Combining out with var is rejected with FormatException.
        var p = ScriptParameterInfo.Parse("Target (default=prod, optional, out, values=\"prod,test\", bool): Where to deploy");

        Assert.Equal("Target", p.Name);
        Assert.Equal("prod", p.DefaultValue);
        Assert.True(p.Optional);
        Assert.Equal(ScriptParameterUsage.OutputVariable, p.Usage);
        Assert.Equal(["prod", "test"], p.SuggestableValues);
        Assert.Equal(ScriptParameterType.Bool, p.Type);
        Assert.Equal("Where to deploy", p.Description);
        Assert.Throws<FormatException>(() => ScriptParameterInfo.Parse("Target (out, var)"));
    }

    [Fact]
    public void ReadsScriptsAndWritesActions()
    {
        var language = new ShellLanguage();
        // FileName comes from the raft item's name, not from the content.
        var info = language.GetScriptInfo(new MemoryRaftItem(RaftItemType.Script, "deploy.sh", "# summary Deploys\n# param Target (default=prod)\necho"));
        Assert.Equal("deploy.sh", info.FileName);
        Assert.Equal("Deploys", info.Summary);
        Assert.Equal("prod", Assert.Single(info.Parameters).DefaultValue);

        // The script name becomes the single positional argument, and the parameters are written
        // as a map literal under Parameters.
        var action = language.GetActionStatement(new ScriptStatementInfo("deploy.sh", new Dictionary<string, string> { ["Target"] = "$env" }, typeof(ShCallOperation)));
        Assert.Equal("Sh-Call", action.ActionName.FullName);
        Assert.Equal("deploy.sh", Assert.Single(action.PositionalArguments));
        Assert.Equal("%(Target: $env)", action.Arguments["Parameters"]);

        // Reading reverses the mapping and finds the parameter under "target" regardless of case.
        // An action whose name is not Sh-Call throws ArgumentException.
        var read = language.ReadActionStatement(action);
        Assert.Equal("deploy.sh", read.ScriptName);
        Assert.Equal("$env", read.Parameters["target"]);
        Assert.Throws<ArgumentException>(() => language.ReadActionStatement(new ActionStatement("Other-Action")));
    }
}

/// <summary>
/// Holds its content as a string: the timestamp is fixed at the Unix epoch, and the bytes and
/// streams are built from that string as UTF-8.
/// </summary>
internal sealed class MemoryRaftItem(RaftItemType type, string name, string content) : RaftItem2(type, name)
{
    public override DateTimeOffset LastWriteTime => DateTimeOffset.UnixEpoch;
    public override long? ItemSize => content.Length;
    public override byte[] ReadAllBytes() => Encoding.UTF8.GetBytes(content);
    public override string ReadAllText() => content;
    public override Stream OpenRead() => new MemoryStream(this.ReadAllBytes());
    public override TextReader OpenTextReader() => new StringReader(content);
}

public class RaftRepositoryTests
{
    [Fact]
    public async Task SavesZipWithStandardEntryNames()
    {
        // The variable values contain "; " and a vector literal to check that they survive the
        // standard variables format unchanged.
        var raft = new MemoryRaft();
        raft.SetVariable(RuntimeVariableName.Parse("$Version"), "1.2; beta");
        raft.SetVariable(RuntimeVariableName.Parse("@Servers"), "@(web1, web2)");
        raft.WriteRaftItem(RaftItemType.Script, "deploy.ps1", "Write-Host hi");
        raft.WriteRaftItem(RaftItemType.DeploymentScript, "main", "Log-Information hi;");
        var project = new MemoryRaft();
        project.WriteRaftItem(RaftItemType.TextFile, "web.config", "<x/>");
        raft.Projects["App"] = project;

        using var stream = new MemoryStream();
        await raft.SaveToZipAsync(stream);
        using var zip = new ZipArchive(new MemoryStream(stream.ToArray()));

        // Entries are expected in this exact order: variables first, then scripts, plans, and
        // project templates under projects/App.
        Assert.Equal(["variables", "scripts/deploy.ps1", "plans/main", "projects/App/templates/web.config"], zip.Entries.Select(e => e.FullName));
        using var reader = new StreamReader(zip.GetEntry("variables")!.Open());
        var variables = MemoryRaft.Read(reader);
        // Lookups with lowercase names find $Version and @Servers, so variable names compare
        // without regard to case.
        Assert.Equal("1.2; beta", variables[RuntimeVariableName.Parse("$version")]);
        Assert.Equal("@(web1, web2)", variables[RuntimeVariableName.Parse("@servers")]);
    }
}

public class PrincipalTests
{
    [Fact]
    public void ComparesPrincipalsAndKnowsBuiltInOnes()
    {
        // Principals compare by name without regard to case and ignore the display name, while a
        // group and a user with the same name are never equal.
        Assert.Equal(new BasicUserInfo("Bob"), new BasicUserInfo("BOB", "Robert"));
        Assert.Equal<IUserDirectoryPrincipal>(new BasicGroupInfo("Admins"), new BasicGroupInfo("admins", "Administrators"));
        Assert.NotEqual<IUserDirectoryPrincipal>(new BasicGroupInfo("Admins"), new BasicUserInfo("Admins"));
        Assert.Equal("Everyone", UserDirectory.EveryoneGroup.Name);
        Assert.Equal("Anonymous User", UserDirectory.AnonymousUser.DisplayName);
    }
}

/// <summary>
/// Writes add items to a list and variables go into a dictionary. GetProjects ignores recursive,
/// and an unknown project name makes the dictionary indexer throw KeyNotFoundException.
/// </summary>
internal sealed class MemoryRaft : RaftRepository2
{
    public Dictionary<RuntimeVariableName, string?> Variables { get; } = [];
    public List<RaftItem2> Items { get; } = [];
    public Dictionary<string, MemoryRaft> Projects { get; } = [];

    public override IReadOnlyDictionary<RuntimeVariableName, string?> GetVariables() => this.Variables;
    public override void SetVariable(RuntimeVariableName name, string? value) => this.Variables[name] = value;
    public override bool DeleteVariable(RuntimeVariableName name) => this.Variables.Remove(name);
    public override IEnumerable<RaftItem2> GetRaftItems() => this.Items;
    public override RaftRepository2 GetProjectScopedRaftRepository(string project) => this.Projects[project];
    public override IEnumerable<string> GetProjects(bool recursive) => this.Projects.Keys;
    public override void DeleteRaftItem(RaftItemType type, string name) => this.Items.RemoveAll(i => i.ItemType == type && i.ItemName == name);
    /// <summary>
    /// Content is decoded as UTF-8, with null treated as empty. The timestamp and user name are not
    /// stored.
    /// </summary>
    public override void WriteRaftItem(RaftItemType type, string name, byte[]? content, DateTimeOffset? timestamp = null, string? userName = null)
        => this.Items.Add(new MemoryRaftItem(type, name, Encoding.UTF8.GetString(content ?? [])));

    /// <summary>
    /// Makes the base class's standard variable reader available so the test can parse the zip's
    /// variables entry.
    /// </summary>
    public static IReadOnlyDictionary<RuntimeVariableName, string?> Read(TextReader reader) => ReadStandardVariableData(reader);
}
