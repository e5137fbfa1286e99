/*
 * Checks how the SDK resolves credentials and secure resources from a test vault. It covers which
 * of several same-named entries a scope picks, how a resource reaches its credentials, and how
 * cascaded and legacy credentials are filled in or converted. It also checks how credentials are
 * persisted. Each test first installs a vault through TestVault and HostSdkConfig.Load, which
 * replaces the SDK's global configuration, so these tests depend on running one at a time.
 * Credential objects are written with Persistence before they go into the vault, and the last test
 * shows a password does not appear in that XML.
 */
using System.Security.Cryptography;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.Git;
using Privobex.Host;
using Privobex.Serialization;
using LegacyUsernamePassword = Privobex.Extensibility.Credentials.UsernamePasswordCredentials;
using UsernamePasswordCredentials = Privobex.Extensions.Credentials.UsernamePasswordCredentials;

namespace Privobex.Tests;

/// <summary>
/// Credentials for the cascading test. A child entry that names a parent takes the parent's values
/// for the properties it leaves null, as the Child and Loop1 assertions expect.
/// </summary>
[ScriptAlias("Cascade")]
public sealed class CascadeCredentials : CascadedResourceCredentials
{
    [Persistent]
    public string? Host { get; set; }
    [Persistent]
    public string? User { get; set; }
    public override Documentation.RichDescription GetDescription() => new(this.Host);
}

/// <summary>
/// A minimal holder of credential properties. The last test expects SetValues to copy the named
/// legacy credentials into UserName and Password and then clear CredentialName.
/// </summary>
public sealed class CredentialedOperation : IHasCredentials<LegacyUsernamePassword>
{
    public string? CredentialName { get; set; }
    public string? UserName { get; set; }
    public System.Security.SecureString? Password { get; set; }
}

/// <summary>
/// Every test here replaces the SDK's global configuration. xUnit runs the tests of one collection
/// one after another, so sharing the SDK collection keeps them from overlapping.
/// </summary>
[Collection("SDK")]
public class CredentialTests
{
    /// <summary>
    /// Persists credentials with the vault's key, then makes a vault of them the SDK's configuration.
    /// </summary>
    private static void UseVault(params (int Id, string Name, object Credentials, int? App, int? Env)[] credentials) => UseVault(credentials, []);
    /// <summary>
    /// The first Use installs a vault with no entries so that the serialization below already has
    /// the vault's key, and the second Use replaces it with the stored entries. Resource
    /// credentials are stored under their preferred script alias, for example Cascade for
    /// CascadeCredentials. Other credentials are stored with none.
    /// </summary>
    private static void UseVault((int Id, string Name, object Credentials, int? App, int? Env)[] credentials, object[] resources)
    {
        TestVault.Use(HostSdkConfig.Load);
        var stored = credentials.Select(c => TestVault.Credential(c.Id, c.Name, Persistence.SerializeToPersistedObjectXml(c.Credentials), c.App, c.Env,
            c.Credentials is ResourceCredentials ? ScriptAliasAttribute.GetPreferredScriptAlias(c.Credentials.GetType())!.Alias : null)).ToArray();
        TestVault.Use(HostSdkConfig.Load, stored, resources);
    }

    /// <summary>
    /// User("app") gives user name app with password pw-app, so assertions can tell entries apart
    /// by either value.
    /// </summary>
    private static UsernamePasswordCredentials User(string name) => new() { UserName = name, Password = AH.CreateSecureString("pw-" + name) };

    [Fact]
    public void MostSpecificCredentialsWin()
    {
        // Deploy exists at global scope, for application 5, and for application 5 with environment
        // 2. Other exists only for application 6. The context (5, 2) matches entry 3's scope
        // exactly.
        UseVault((1, "Deploy", User("global"), null, null), (2, "Deploy", User("app"), 5, null), (3, "Deploy", User("app-env"), 5, 2), (4, "Other", User("o"), 6, null));
        var context = new CredentialResolutionContext(5, 2);

        // Entry 3 wins over entries 2 and 1. With environment 3 no entry matches exactly, so the
        // application-level entry 2 is picked, and the lower-case name still finds Deploy.
        Assert.Equal("app-env", ((UsernamePasswordCredentials)SecureCredentials.Create("Deploy", context)).UserName);
        Assert.Equal("app", ((UsernamePasswordCredentials)SecureCredentials.Create("deploy", new CredentialResolutionContext(5, 3))).UserName);
        // The global:: prefix picks entry 1 even though more specific entries match the context.
        var global = (UsernamePasswordCredentials)SecureCredentials.Create("global::Deploy", context);
        Assert.Equal("global", global.UserName);
        Assert.Equal("pw-global", AH.Unprotect(global.Password));
        // Other is scoped to application 6, so from application 5 TryCreate gives null and Create
        // throws. The app:: prefix is expected to throw as well.
        Assert.Null(SecureCredentials.TryCreate("Other", context));
        Assert.Throws<ArgumentException>(() => SecureCredentials.Create("Other", context));
        Assert.Throws<ArgumentException>(() => SecureCredentials.Create("app::Deploy", context));
    }

    [Fact]
    public void SecureResourceRefusesIncompatibleCredentials()
    {
        // Both resources share one configuration and differ only in the name of their credentials.
        var xml = Persistence.SerializeToPersistedObjectXml(new GenericGitRepository { RepositoryUrl = "http://git.local/repo" });
        UseVault(
            [(1, "Deploy", User("git"), null, null), (2, "Token", new TokenCredentials { Token = AH.CreateSecureString("t") }, null, null)],
            [new { id = 1, name = "Repo", type = "GitRepository", configuration = xml, credentialName = "Deploy" }, new { id = 2, name = "Bad", type = "GitRepository", configuration = xml, credentialName = "Token" }]);
        var context = new CredentialResolutionContext(5, null);

        var repo = Assert.IsType<GenericGitRepository>(SecureResource.Create(SecureResourceType.GitRepository, "Repo", context));
        Assert.Equal("http://git.local/repo", repo.RepositoryUrl);
        Assert.Equal("git", Assert.IsType<UsernamePasswordCredentials>(repo.GetCredentials(context)).UserName);

        // Creating the resource that names token credentials succeeds, and the mismatch only shows
        // when its credentials are asked for. Looking up Repo under another resource type gives
        // null.
        var bad = SecureResource.Create(SecureResourceType.GitRepository, "global::Bad", context);
        Assert.Contains("not compatible", Assert.Throws<InvalidOperationException>(() => bad.GetCredentials(context)).Message);
        Assert.Null(SecureResource.TryCreate(SecureResourceType.IssueTrackerProject, "Repo", context));
    }

    [Fact]
    public void LegacyCredentialsInheritConvertAndFillMappedProperties()
    {
        UseVault(
            (1, "Parent", new CascadeCredentials { Host = "parent-host", User = "parent-user" }, null, null),
            (2, "Child", new CascadeCredentials { User = "child-user", ParentCredentialName = "Parent" }, null, null),
            (3, "Legacy", new LegacyUsernamePassword { UserName = "old", Password = AH.CreateSecureString("secret") }, null, null),
            (4, "Modern", User("new"), null, null),
            (5, "Loop1", new CascadeCredentials { User = "loop-user", ParentCredentialName = "Loop2" }, null, null),
            (6, "Loop2", new CascadeCredentials { Host = "loop-host", ParentCredentialName = "Loop1" }, null, null));

        // Child has no Host, so it takes parent-host from Parent and keeps its own user. Loop1 and
        // Loop2 name each other as parents, and the test expects resolution to return with Host
        // from Loop2 and User from Loop1.
        var child = (CascadeCredentials)ResourceCredentials.Create("Cascade", "Child");
        Assert.Equal("parent-host", child.Host);
        Assert.Equal("child-user", child.User);
        var loop = (CascadeCredentials)ResourceCredentials.Create("Cascade", "Loop1");
        Assert.Equal(("loop-host", "loop-user"), (loop.Host, loop.User));

        // A legacy entry converts to the new credential class. A new-style entry asked for under
        // the UsernamePassword type comes back as the legacy class with the same password. An
        // unknown name throws InvalidOperationException here, where SecureCredentials.Create
        // throws ArgumentException.
        var legacy = ResourceCredentials.Create<LegacyUsernamePassword>("Legacy");
        Assert.Equal("old", Assert.IsType<UsernamePasswordCredentials>(legacy.ToSecureCredentials()).UserName);
        var shim = Assert.IsType<LegacyUsernamePassword>(ResourceCredentials.Create("UsernamePassword", "Modern"));
        Assert.Equal("pw-new", AH.Unprotect(shim.Password));
        Assert.Throws<InvalidOperationException>(() => ResourceCredentials.Create("Cascade", "Missing"));

        // TryGetCredentials resolves CredentialName. SetValues then copies the values into the
        // operation's own properties and leaves CredentialName null.
        var operation = new CredentialedOperation { CredentialName = "Legacy" };
        Assert.Equal("old", ((LegacyUsernamePassword)operation.TryGetCredentials()!).UserName);
        operation.SetValues();
        Assert.Equal("old", operation.UserName);
        Assert.Equal("secret", AH.Unprotect(operation.Password));
        Assert.Null(operation.CredentialName);
    }

    [Fact]
    public void PrivateKeyDescriptionHasPublicKeyFingerprint()
    {
        // The expected fingerprint is the MD5 hash of the public key bytes, written as lower-case
        // hex pairs joined by colons, so the 16 hash bytes give 16 pairs. Because Passphrase is
        // set, the text reads with passphrase.
        var key = new byte[] { 1, 2, 3, 4 };
        var description = new PrivateKeyCredentials { UserName = "deploy", PublicKey = key, Passphrase = AH.CreateSecureString("p") }.GetDescription().ToString();

        var fingerprint = string.Join(":", MD5.HashData(key).Select(b => b.ToString("x2")));
        Assert.Equal($"Private key with passphrase, user: deploy, public key fingerprint: {fingerprint}", description);
    }

    [Fact]
    public void PersistsEncryptedAndReadsOlderTypeNames()
    {
        // Installs a vault so Persistence has a key. The next assertion shows the password does
        // not appear in the written XML.
        TestVault.Use(HostSdkConfig.Load);
        var xml = Persistence.SerializeToPersistedObjectXml(new LegacyUsernamePassword { UserName = "u", Password = AH.CreateSecureString("hunter2") });
        Assert.DoesNotContain("hunter2", xml);

        // Swaps the type name for another one that deserialization is expected to map to the same
        // class. NotEqual makes sure the replacement matched, since otherwise the test would only
        // read back the unchanged XML.
        var older = xml.Replace(typeof(LegacyUsernamePassword).FullName + ",Privobex", "Privobex.BuildMaster.Extensibility.Credentials.UsernamePasswordCredentials,BuildMasterCore");
        Assert.NotEqual(xml, older);
        var restored = Assert.IsType<LegacyUsernamePassword>(Persistence.DeserializeFromPersistedObjectXml(older));
        Assert.Equal("u", restored.UserName);
        Assert.Equal("hunter2", AH.Unprotect(restored.Password));

        // With a configuration loaded without a vault file, the XML written under the vault is
        // expected to fail to read.
        SDK.Current = HostSdkConfig.Load(null);
        Assert.Throws<InvalidOperationException>(() => Persistence.DeserializeFromPersistedObjectXml(xml));
    }
}
