// Stand-in for the product server's SDK configuration: what the host tells the Privobex SDK. Its
// credential vault, secure resources and configuration values are read from a JSON file it is
// given, such as:
// { "config": { "PersistenceEncryptionKey": "<base64 AES key>" },
//   "credentials": [ { "id": 1, "name": "Deploy", "applicationId": 5, "environmentId": null,
//                      "legacyType": null, "configuration": "<Object Type=...>...</Object>" } ],
//   "secureResources": [ { "id": 1, "name": "Repo", "type": "GitRepository",
//                          "credentialName": "Deploy", "applicationId": null, "configuration": "..." } ] }
using System.Text.Json;
using System.Text.Json.Serialization;
using Privobex.Configuration;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using static SDK;

namespace Privobex.Host;

public class HostSdkConfig : PrivobexSdkConfig
{
    private readonly VaultFile vault;

    protected HostSdkConfig(string? vaultPath) => this.vault = vaultPath == null ? new VaultFile() : JsonSerializer.Deserialize<VaultFile>(File.ReadAllText(vaultPath), JsonOptions) ?? new VaultFile();

    /// <summary>
    /// Reads the vault file; a missing path gives an empty vault.
    /// </summary>
    public static HostSdkConfig Load(string? vaultPath) => new(vaultPath);

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

    public override string BaseUrl => "http://localhost/";
    public override string ProductName => "Privobex host stand-in";
    public override Version ProductVersion => new(1, 0);
    public override Type SecuredTaskType => typeof(SecuredTask);
    public override string DefaultRaftName => "Default";

    public override HttpClient CreateHttpClient() => new();
    public override HttpClient CreateHttpClient(HttpClientCreationOptions? options)
    {
        if (options?.IgnoreServerCertificateErrors != true)
            return this.CreateHttpClient();

        return new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator });
    }

    public override IEnumerable<CredentialsInfo> GetCredentials() => this.vault.Credentials.Select(c => new CredentialsInfo(c.Id, c.Name, c.Configuration, c.ApplicationId, c.EnvironmentId, c.LegacyType));
    public override CredentialsInfo? GetCredentialById(int id) => this.GetCredentials().FirstOrDefault(c => c.Id == id);
    public override IEnumerable<SecureResourceInfo> GetSecureResources() => this.vault.SecureResources.Select(r => new SecureResourceInfo(r.Id, r.Name, r.Type, r.Configuration, r.CredentialName, r.ApplicationId));
    public override SecureResourceInfo? GetSecureResourceById(int id) => this.GetSecureResources().FirstOrDefault(r => r.Id == id);

    public override string? GetConfigValue(string configKey)
    {
        foreach (var value in this.vault.Config)
        {
            if (string.Equals(value.Key, configKey, StringComparison.OrdinalIgnoreCase) || value.Key.EndsWith(":" + configKey, StringComparison.OrdinalIgnoreCase))
                return value.Value;
        }

        return null;
    }

    public override ITaskChecker? GetCurrentTaskChecker() => null;
    /// <summary>
    /// The stand-in has no signed-in user.
    /// </summary>
    public override IUserDirectoryUser? GetCurrentUser() => null;
    /// <summary>
    /// The stand-in has no user directories.
    /// </summary>
    public override UserDirectory CreateUserDirectory(int directoryId) => throw new NotSupportedException("The host stand-in has no user directories.");
    /// <summary>
    /// These lookups always return empty lists here, and GetRaftItem returns null. A real server
    /// would answer from its own environments, servers, roles, applications and rafts.
    /// </summary>
    public override IEnumerable<EnvironmentInfo> GetEnvironments() => [];
    public override IEnumerable<ServerInfo> GetServers(bool includeInactive) => [];
    public override IEnumerable<ServerRoleInfo> GetServerRoles() => [];
    public override IEnumerable<ApplicationInfo> GetApplications() => [];
    public override IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId) => [];
    public override IEnumerable<ServerInfo> GetServersInRole(int roleId) => [];
    public override IEnumerable<RaftItemInfo> GetRaftItems(RaftItemType type, object? context) => [];
    public override RaftItemInfo? GetRaftItem(RaftItemType type, string itemId, object? context) => null;

    private sealed class VaultFile
    {
        public Dictionary<string, string> Config { get; set; } = [];
        public List<StoredCredentials> Credentials { get; set; } = [];
        public List<StoredResource> SecureResources { get; set; } = [];
    }
    private sealed record StoredCredentials(int Id, string Name, string Configuration, int? ApplicationId, int? EnvironmentId, string? LegacyType);
    private sealed record StoredResource(int Id, string Name, SecureResourceType Type, string Configuration, string? CredentialName, int? ApplicationId);
}
