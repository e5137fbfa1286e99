/*
 * Tests the web editors. Editors render an extension's persistent properties as form fields and
 * write posted values back. Each extension kind has its own editor factory, which rejects other
 * kinds. Variable template inputs and the principal picker are tested as well. Html.Render turns a
 * control into a string, and Html.Names pulls its field names in document order, so a test can
 * build a posted form without knowing the generated names. TestUserDirectory serves fixed users
 * and groups to the editor factory check and, through a host configuration override, to the
 * principal picker search.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.FileSystems;
using Privobex.Extensibility.IssueSources;
using Privobex.Extensibility.PromotionRequirements;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensibility.VariableTemplates;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.Git;
using Privobex.Host;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Editors;
using UsernamePasswordCredentials = Privobex.Extensions.Credentials.UsernamePasswordCredentials;

namespace Privobex.Tests;

/// <summary>
/// Fast has the value 0 and Careful 1; the editor uses these numbers as option values and the
/// Description as Careful's label.
/// </summary>
public enum DeployMode
{
    Fast,
    [Description("Careful mode")]
    Careful
}

/// <summary>
/// The category description is HTML and the test expects it rendered unescaped.
/// </summary>
[CategoryDescription("Connection", "<b>How to connect</b>")]
public sealed class EditorTestCredentials : SecureCredentials
{
    /// <summary>
    /// DisplayName sets the field label and Description its help text.
    /// </summary>
    [Persistent, DisplayName("Host name"), Description("Where to connect")]
    public string? Host { get; set; }
    /// <summary>
    /// With encrypted persistence, the current value is never rendered into the form, but a posted
    /// value is still written back.
    /// </summary>
    [Persistent(Encrypted = true)]
    public SecureString? Secret { get; set; }
    [Persistent]
    public bool Enabled { get; set; }
    [Persistent]
    public int Port { get; set; }
    [Persistent]
    public DeployMode Mode { get; set; }
    [Persistent]
    public string[]? Tags { get; set; }
    /// <summary>
    /// Red and green are offered as suggestions; a current value outside them, such as purple, is
    /// still shown selected, and a posted value outside them is accepted.
    /// </summary>
    [Persistent, SuggestableValue("red", "green")]
    public string? Color { get; set; }
    /// <summary>
    /// Undisclosed properties get no field at all, so an instance written from the form keeps null
    /// here.
    /// </summary>
    [Persistent, Undisclosed]
    public string? Hidden { get; set; }

    public override RichDescription GetDescription() => new(this.Host);
}

internal static class Html
{
    /// <summary>
    /// Renders the control through SlimHtmlTextWriter into a string.
    /// </summary>
    public static string Render(ISimpleControl control)
    {
        var text = new StringWriter();
        control.Render(new SlimHtmlTextWriter(text));
        return text.ToString();
    }

    /// <summary>
    /// Returns every name attribute value in order of appearance; the tests rely on that order
    /// following the order of the fields.
    /// </summary>
    public static string[] Names(string html) => Regex.Matches(html, "name=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToArray();
}

public class ExtensionEditorTests
{
    [Fact]
    public void RendersFieldsAndReadsPostedValuesBack()
    {
        var editor = CredentialsEditor.GetEditor(typeof(EditorTestCredentials));
        editor.BindToInstance(new EditorTestCredentials { Host = "h1", Secret = AH.CreateSecureString("old"), Enabled = true, Port = 22, Mode = DeployMode.Careful, Tags = ["a", "b"], Color = "purple", Hidden = "x" });

        var html = Html.Render(editor.EditorControl);
        Assert.Contains("data-category=\"Connection\"", html);
        Assert.Contains("<b>How to connect</b>", html);
        // Seven labels in declaration order, using DisplayName where given; Hidden has no label.
        Assert.Equal(["Host name:", "Secret:", "Enabled:", "Port:", "Mode:", "Tags:", "Color:"], Regex.Matches(html, "<label>([^<]+)</label>").Select(m => m.Groups[1].Value));
        Assert.Contains(">h1</textarea>", html);
        // The encrypted secret's old value must not appear anywhere in the page.
        Assert.DoesNotContain("value=\"old\"", html);
        Assert.Contains(" checked>Enabled", html);
        Assert.Contains(">22</textarea>", html);
        Assert.Contains("<option value=\"1\" selected>Careful mode</option>", html);
        // A string array is edited as one textarea with one item per line.
        Assert.Contains(">a\nb</textarea>", html);
        Assert.Contains("<option value=\"red\">red</option>", html);
        Assert.Contains("<option value=\"purple\" selected>purple</option>", html);
        Assert.Contains("Where to connect", html);

        var names = Html.Names(html);
        // names[0] to names[6] are Host, Secret, Enabled, Port, Mode, Tags and Color, in the order
        // of the labels.
        Assert.Equal(7, names.Length);
        // Enabled (names[2]) is left out because an unchecked box posts nothing, which reads back
        // as false. "0" selects Fast, the empty line in the tags is dropped, and blue is taken
        // though it isn't a suggestion.
        var form = new NameValueCollection { [names[0]] = "h2", [names[1]] = "new", [names[3]] = "2222", [names[4]] = "0", [names[5]] = "x\n\ny", [names[6]] = "blue" };
        SimpleControl.ProcessPost(editor.EditorControl, form);
        Assert.Empty(SimpleControl.GetValidationErrors(editor.EditorControl));

        // Written into a fresh instance, so every asserted value must come from the post, not from
        // the bound instance.
        var posted = new EditorTestCredentials();
        editor.WriteToInstance(posted);
        Assert.Equal("h2", posted.Host);
        Assert.Equal("new", AH.Unprotect(posted.Secret));
        Assert.False(posted.Enabled);
        Assert.Equal(2222, posted.Port);
        Assert.Equal(DeployMode.Fast, posted.Mode);
        Assert.Equal(["x", "y"], posted.Tags!);
        Assert.Equal("blue", posted.Color);
        Assert.Null(posted.Hidden);

        // Posting a non-integer port produces exactly one validation error, with this message.
        form[names[3]] = "many";
        SimpleControl.ProcessPost(editor.EditorControl, form);
        Assert.Equal("\"many\" is not an integer.", Assert.Single(SimpleControl.GetValidationErrors(editor.EditorControl)));
    }
}

public class TypedEditorTests
{
    /// <summary>
    /// Only Root is persistent; every file operation throws NotSupportedException, and the test
    /// only builds editors for this type.
    /// </summary>
    private sealed class TestFileSystem : FileSystem
    {
        [Persistent]
        public string? Root { get; set; }
        public override Task<Stream> OpenReadAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<Stream> CreateFileAsync(string fileName, FileAccessHints hints = FileAccessHints.Default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task DeleteFileAsync(string fileName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task CopyFileAsync(string sourceName, string targetName, bool overwrite, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task CreateDirectoryAsync(string directoryName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task DeleteDirectoryAsync(string directoryName, bool recursive, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override IAsyncEnumerable<FileSystemItem> ListContentsAsync(string path, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override Task<FileSystemItem?> GetInfoAsync(string path, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class TestIssueSource : IssueSource
    {
        [Persistent]
        public string? Query { get; set; }
        public override IAsyncEnumerable<IIssueTrackerIssue> EnumerateIssuesAsync(IIssueSourceEnumerationContext context, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public override RichDescription GetDescription() => new(this.Query);
    }

    private sealed class TestPromotionRequirement : PromotionRequirement
    {
        [Persistent]
        public int Approvals { get; set; }
        public override Task<PromotionRequirementStatus> GetStatusAsync(PromotionContext context) => throw new NotSupportedException();
        public override RichDescription GetDescription() => new();
    }

    private sealed class TestVariableType : VariableTemplateType
    {
        public override RichDescription GetDescription() => new("test");
    }

    [Fact]
    public void EachEditorTakesItsKindOnly()
    {
        // Each editor factory paired with a concrete type of the kind it accepts; the extra
        // arguments are what a factory takes beyond the type, such as a function returning a name.
        var editors = new (Func<Type, ExtensionEditor> Create, Type Concrete)[]
        {
            (t => CredentialsEditor.GetEditor(t), typeof(UsernamePasswordCredentials)),
            (t => SecureResourceEditor.GetEditor(t, () => "cred"), typeof(GenericGitRepository)),
            (t => FileSystemEditor.GetEditor(t), typeof(TestFileSystem)),
            (t => IssueSourceEditor.GetEditor(t, () => "res"), typeof(TestIssueSource)),
            (t => IssueTrackerProjectEditor.GetEditor(t), typeof(TrackerProject)),
            (t => PromotionRequirementEditor.GetEditor(t), typeof(TestPromotionRequirement)),
            (t => RaftRepository2Editor.GetEditor(t, 3), typeof(MemoryRaft)),
            (t => UserDirectoryEditor.GetEditor(t), typeof(TestUserDirectory)),
            (t => VariableTemplateTypeEditor.GetEditor(t), typeof(TestVariableType)),
        };

        foreach (var (create, concrete) in editors)
        {
            Assert.NotNull(create(concrete).EditorControl);
            // A credentials type is swapped for a file system type and any other type for a
            // credentials type. Each factory therefore gets a type of another kind and must throw
            // ArgumentException or a subclass.
            var otherKind = typeof(SecureCredentials).IsAssignableFrom(concrete) ? typeof(TestFileSystem) : typeof(EditorTestCredentials);
            Assert.ThrowsAny<ArgumentException>(() => create(otherKind));
        }

        // PrivateKeyCredentials gets its own editor subclass instead of the general credentials
        // editor.
        Assert.IsType<PrivateKeyCredentialsEditor>(CredentialsEditor.GetEditor(typeof(PrivateKeyCredentials)));
        // The resource monitor editor takes both a monitor type and a resource type, and throws
        // when given the SecureResource base as the resource type.
        Assert.NotNull(ResourceMonitorEditor.GetEditor(typeof(ResourceMonitorTests.FolderMonitor), typeof(ResourceMonitorTests.FolderResource)).EditorControl);
        Assert.Throws<ArgumentException>(() => ResourceMonitorEditor.GetEditor(typeof(ResourceMonitorTests.FolderMonitor), typeof(SecureResource)));

        // With nothing posted, writing still sets CredentialName from the function given to the
        // factory, here "Deploy".
        var secureResource = SecureResourceEditor.GetEditor(typeof(GenericGitRepository), () => "Deploy");
        var repository = new GenericGitRepository();
        secureResource.WriteToInstance(repository);
        Assert.Equal("Deploy", repository.CredentialName);
    }
}

/// <summary>
/// Fixed directory of two users and one group. Lookups match names exactly, searches match
/// case-sensitive substrings of the name, and FindPrincipalsAsync lists matching users before
/// matching groups. Password validation and group membership throw NotSupportedException.
/// </summary>
internal sealed class TestUserDirectory : UserDirectory
{
    private static readonly BasicUserInfo[] Users = [new("bobby", "Bobby Tables"), new("alice", "Alice")];
    private static readonly BasicGroupInfo[] Groups = [new("bob-fans", "Bob's fans")];

    public override Task<IUserDirectoryUser?> TryGetUserAsync(string userName, CancellationToken cancellationToken = default) => Task.FromResult<IUserDirectoryUser?>(Users.FirstOrDefault(u => u.Name == userName));
    public override Task<IUserDirectoryUser?> TryGetAndValidateUserAsync(string userName, string password, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override Task<IUserDirectoryGroup?> TryGetGroupAsync(string groupName, CancellationToken cancellationToken = default) => Task.FromResult<IUserDirectoryGroup?>(Groups.FirstOrDefault(g => g.Name == groupName));
    public override IAsyncEnumerable<IUserDirectoryUser> GetGroupMembersAsync(string groupName, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public override IAsyncEnumerable<IUserDirectoryUser> FindUsersAsync(string searchTerm, CancellationToken cancellationToken = default) => Users.Where(u => u.Name.Contains(searchTerm)).ToAsyncEnumerable();
    public override IAsyncEnumerable<IUserDirectoryGroup> FindGroupsAsync(string searchTerm, CancellationToken cancellationToken = default) => Groups.Where(g => g.Name.Contains(searchTerm)).ToAsyncEnumerable();
    public override IAsyncEnumerable<IUserDirectoryPrincipal> FindPrincipalsAsync(string searchTerm, CancellationToken cancellationToken = default)
        => this.FindUsersAsync(searchTerm, cancellationToken).Cast<IUserDirectoryPrincipal>().Concat(this.FindGroupsAsync(searchTerm, cancellationToken));
}

public class VariableTemplateInputTests
{
    /// <summary>
    /// Description is "the " plus the name, which the checkbox shows as its label; no template is
    /// required, and lists restrict input to their values.
    /// </summary>
    private sealed record Template(string Name, VariableTemplateType Type, string? InitialValue = null, IReadOnlyList<string>? ListValues = null, bool ListMultiple = false, bool Sensitive = false, string? ValueWhenChecked = null) : IVariableTemplate
    {
        public string? Description => "the " + this.Name;
        public bool Required => false;
        public bool ListRestrict => true;
    }

    /// <summary>
    /// Creates the input and renders it to learn its field names. It then posts the form the
    /// callback builds from those names and returns the resulting value.
    /// </summary>
    private static string PostBack(IVariableTemplate template, Func<string[], NameValueCollection> form)
    {
        var input = template.Type.CreateInput(template, new VariableTemplateContext(1));
        SimpleControl.ProcessPost(input, form(Html.Names(Html.Render(input))));
        return input.Value;
    }

    [Fact]
    public void RendersEachTypeAndReadsItsValue()
    {
        var constant = new Template("Version", VariableTemplateType.Constant, "1.0 <beta>");
        // The constant is HTML-escaped when shown, and an empty post leaves its initial value
        // unchanged.
        Assert.Contains("1.0 &lt;beta&gt;", Html.Render(constant.Type.CreateInput(constant, new VariableTemplateContext(1))));
        Assert.Equal("1.0 <beta>", PostBack(constant, _ => []));

        var checkbox = new Template("Debug", VariableTemplateType.Checkbox, "true");
        Assert.Contains(" checked>the Debug", Html.Render(checkbox.Type.CreateInput(checkbox, new VariableTemplateContext(1))));
        // An empty post unchecks the box and reads "false"; with ValueWhenChecked set, posting
        // "on" yields that value instead.
        Assert.Equal("false", PostBack(checkbox, _ => []));
        Assert.Equal("yes", PostBack(checkbox with { ValueWhenChecked = "yes" }, n => new() { [n[0]] = "on" }));

        var list = new Template("Targets", VariableTemplateType.List, "@(a)", ["a", "b"], ListMultiple: true);
        Assert.Contains("<option value=\"a\" selected>a</option><option value=\"b\">b</option>", Html.Render(list.Type.CreateInput(list, new VariableTemplateContext(1))));
        // Adding both values under the one field name selects both, and the value comes back as
        // the list literal "@(a, b)".
        Assert.Equal("@(a, b)", PostBack(list, n => { var f = new NameValueCollection(); f.Add(n[0], "a"); f.Add(n[0], "b"); return f; }));

        var text = new Template("Name", VariableTemplateType.Text, "x");
        // The text input is labelled with the variable's name as $Name, and a sensitive template
        // still returns the posted text.
        Assert.Contains("$Name:", Html.Render(text.Type.CreateInput(text, new VariableTemplateContext(1))));
        Assert.Equal("y", PostBack(text, n => new() { [n[0]] = "y" }));
        Assert.Equal("s3", PostBack(text with { Sensitive = true }, n => new() { [n[0]] = "s3" }));
    }

    /// <summary>
    /// Options come from the template context: the application and release ids joined by a dot,
    /// then "latest". With context (7, 3) that gives "7.3".
    /// </summary>
    private sealed class ReleaseList : DynamicListVariableType
    {
        public override RichDescription GetDescription() => new("Releases");
        public override IAsyncEnumerable<string> EnumerateListValuesAsync(VariableTemplateContext context) => new[] { $"{context.ApplicationId}.{context.ReleaseId}", "latest" }.ToAsyncEnumerable();
    }

    [Fact]
    public async Task DynamicListLoadsItsOptionsWithTheTemplateContext()
    {
        var context = new VariableTemplateContext(7, 3);
        var template = new Template("Release", new ReleaseList(), "latest");
        var input = template.Type.CreateInput(template, context);
        // A dynamic list renders as a single form field holding a single Select2, whose options
        // are loaded through GetOptionsAsync, here called with two nulls.
        var select = input.Controls.OfType<SlimFormField>().Single().Controls.OfType<Select2>().Single();
        Assert.Equal(["7.3", "latest"], await select.GetOptionsAsync!(null, null).Select(o => o.Value).ToArrayAsync());
        Assert.Equal("latest", input.Value);
        // Viewed as a credential resolution context, the template context keeps application 7 and
        // has no environment.
        Assert.Equal((7, null), (((ICredentialResolutionContext)context).ApplicationId, ((ICredentialResolutionContext)context).EnvironmentId));

        // A custom list type isn't basic, while the built-in List is.
        Assert.Equal((false, true), (template.Type.IsBasicType, VariableTemplateType.List.IsBasicType));
        Assert.Equal(["Checkbox", "Text", "List", "Constant"], new[] { VariableTemplateType.Checkbox, VariableTemplateType.Text, VariableTemplateType.List, VariableTemplateType.Constant }.Select(t => t.GetDescription().ToString()));
        // The renderer HTML-escapes the value.
        Assert.Equal("1 &lt; 2", Html.Render(template.Type.CreateRenderer("1 < 2", context)));
    }
}

[Collection("SDK")]
public class PrincipalPickerTests
{
    /// <summary>
    /// Host configuration that reports "admin" as the current user and returns the fixed directory
    /// for any directory id.
    /// </summary>
    private sealed class DirectoryConfig(string path) : HostSdkConfig(path)
    {
        public override IUserDirectoryUser? GetCurrentUser() => new BasicUserInfo("admin");
        public override UserDirectory CreateUserDirectory(int directoryId) => new TestUserDirectory();
    }

    [Fact]
    public async Task RendersAndSearchesPrincipals()
    {
        TestVault.Use(p => new DirectoryConfig(p));
        // Picker that allows several principals, with alice preselected; its ID becomes the hidden
        // field's id and name.
        var picker = new PrincipalPicker { ID = "owner", AllowMultiple = true, SelectedPrincipals = ["alice"] };
        var html = Html.Render(picker);
        Assert.Contains("<input type=\"hidden\" id=\"owner\" name=\"owner\" value=\"alice\">", html);
        Assert.Contains("PrincipalPicker.Initialize({\"searchUrl\":\"/ajax/", html);
        Assert.Contains("\"fieldSelector\":\"#owner\",\"allowMultiple\":true", html);

        // FindPrincipalsAsync is private and static, so it is found by reflection; the rendered
        // search URL contains its escaped name.
        var search = typeof(PrincipalPicker).GetMethod("FindPrincipalsAsync", BindingFlags.NonPublic | BindingFlags.Static)!;
        Assert.Contains(Uri.EscapeDataString(search.Name), html);
        // Calls the search with the filter text, the filter type as an int and 0. It then reads
        // the results property of the returned object and formats each result as "id/icon".
        async Task<string[]> Find(string filter, PrincipalPickerFilter type)
        {
            var result = await (Task<object>)search.Invoke(null, [filter, (int)type, 0])!;
            var results = (System.Collections.IEnumerable)result.GetType().GetProperty("results")!.GetValue(result)!;
            return results.Cast<object>().Select(r => r.GetType().GetProperty("id")!.GetValue(r) + "/" + r.GetType().GetProperty("icon")!.GetValue(r)).ToArray();
        }

        // The search text itself comes first as a user, then matching users with icon 1 and groups
        // with icon 2; the User filter drops the group.
        Assert.Equal(["bob/1", "bobby/1", "bob-fans/2"], await Find("bob", PrincipalPickerFilter.Any));
        Assert.Equal(["bob/1", "bobby/1"], await Find("bob", PrincipalPickerFilter.User));
        // "e" matches alice but neither bobby nor bob-fans, and the groups Everyone and
        // Authenticated also match. With the User filter, "anon" yields the text itself and
        // Anonymous.
        Assert.Equal(["e/1", "alice/1", "Everyone/2", "Authenticated/2"], await Find("e", PrincipalPickerFilter.Any));
        Assert.Equal(["anon/1", "Anonymous/1"], await Find("anon", PrincipalPickerFilter.User));
    }
}
