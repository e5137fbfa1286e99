/*
 * Covers SDK configuration: Initialize may run only once, credentials resolve with the most
 * specific scope first, and UserContext checks privileges through the configured ITaskChecker.
 * TestVault writes a JSON vault file holding the encryption key, the credentials and the secure
 * resources, builds a configuration from its path, and installs it as SDK.Current. Because
 * SDK.Current is global, these tests sit in a collection that disables parallel runs.
 */
using System.Text.Json;
using Privobex.Configuration;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.UserDirectories;
using Privobex.Host;
using Privobex.Security;
using Privobex.Serialization;

namespace Privobex.Tests;

/// <summary>
/// Every class marked [Collection("SDK")] runs in sequence, never alongside another in this
/// collection.
/// </summary>
[CollectionDefinition("SDK", DisableParallelization = true)]
public class SdkCollection;

/// <summary>
/// Writes a vault file for the host stand-in and makes it the SDK's configuration.
/// </summary>
internal static class TestVault
{
    public static readonly string Key = Convert.ToBase64String(new byte[32]);

    /// <summary>
    /// A shorthand for vaults without secure resources.
    /// </summary>
    public static T Use<T>(Func<string, T> create, params object[] credentials) where T : PrivobexSdkConfig => Use(create, credentials, []);
    public static T Use<T>(Func<string, T> create, object[] credentials, object[] secureResources) where T : PrivobexSdkConfig
    {
        var path = Path.GetTempFileName();
        // The anonymous object's property names become the JSON names config, credentials and
        // secureResources, with the key stored under Persistence.EncryptionKeyConfigKey.
        File.WriteAllText(path, JsonSerializer.Serialize(new { config = new Dictionary<string, string> { [Persistence.EncryptionKeyConfigKey] = Key }, credentials, secureResources }));
        var config = create(path);
        SDK.Current = config;
        return config;
    }

    /// <summary>
    /// A null applicationId or environmentId leaves the credential unscoped on that axis.
    /// </summary>
    public static object Credential(int id, string name, string xml, int? applicationId = null, int? environmentId = null, string? legacyType = null)
        => new { id, name, configuration = xml, applicationId, environmentId, legacyType };
}

[Collection("SDK")]
public class SdkConfigTests
{
    /// <summary>
    /// The current user is always admin, and the checker grants privilege 7 only to admin on task
    /// id 1 and returns 0 for everything else.
    /// </summary>
    private sealed class CheckerConfig(string path) : HostSdkConfig(path)
    {
        public override ITaskChecker? GetCurrentTaskChecker() => new Checker();
        public override IUserDirectoryUser? GetCurrentUser() => new BasicUserInfo("admin");

        private sealed class Checker : ITaskChecker
        {
            public int FindPrivilege(IUserDirectoryUser user, in ScopedTask scopedTask) => user.Name == "admin" && scopedTask.Task.Id == 1 ? 7 : 0;
            public bool CanPerformAnyTask(IUserDirectoryUser user) => true;
        }
    }

    [Fact]
    public void InitializeOnceAndOrderCredentialsMostSpecificFirst()
    {
        SDK.Current = null;
        var xml = "<Object Type=\"x\" />";
        var config = HostSdkConfig.Load(null);
        PrivobexSdkConfig.Initialize(config);
        // A second Initialize call is rejected with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => PrivobexSdkConfig.Initialize(config));

        TestVault.Use(HostSdkConfig.Load,
            TestVault.Credential(1, "Db", xml),
            TestVault.Credential(2, "Db", xml, environmentId: 2),
            TestVault.Credential(3, "Db", xml, applicationId: 5),
            TestVault.Credential(4, "Db", xml, applicationId: 5, environmentId: 2),
            TestVault.Credential(5, "Db", xml, applicationId: 6));

        // For application 5 and environment 2, credential 5 (application 6) is excluded, and the
        // rest are ordered by how specific their scope is: both scopes (4), application only (3),
        // environment only (2), then unscoped (1). For application 7 only the environment-scoped 2
        // is the best match, and "db" still finds "Db".
        Assert.Equal([4, 3, 2, 1], SDK.GetCredentials(new CredentialResolutionContext(5, 2)).Select(c => c.Id));
        Assert.Equal(2, SDK.Current!.GetCredentials(new CredentialResolutionContext(7, 2), "db")!.Id);
    }

    [Fact]
    public void UserContextChecksPrivilegesThroughTaskChecker()
    {
        SDK.Current = null;
        UserContext.InvalidateCache();
        // With no configuration set, reading the task checker throws. InvalidateCache clears
        // cached values so the next read sees the newly installed configuration.
        Assert.ThrowsAny<Exception>(() => UserContext.CurrentTaskChecker);
        TestVault.Use(p => new CheckerConfig(p));
        UserContext.InvalidateCache();
        var deploy = new ScopedTask(new SecuredTask(1, "Deploy"));
        var admin = new ScopedTask(new SecuredTask(2, "Admin"));

        // Task 1 yields privilege 7, so Deploy is allowed. Task 2 yields 0, so Admin is denied and
        // the exception reports PrivilegeId 0. A guest user gets 0 for Deploy as well.
        Assert.True(UserContext.Current.CanPerformTask(deploy));
        UserContext.Current.ValidatePrivileges(deploy);
        Assert.False(UserContext.Current.CanPerformTask(admin));
        var denied = Assert.Throws<SecuredTaskDeniedException>(() => UserContext.Current.ValidatePrivileges(admin));
        Assert.Equal(0, denied.PrivilegeId);
        Assert.False(new UserContext(new BasicUserInfo("guest")).CanPerformTask(deploy));
    }
}
