using Privobex;
using Privobex.Configuration;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

/// <summary>
/// Entry point to the host product's services: the configuration the host initialized the SDK
/// with, and the credentials, secure resources and HTTP clients it provides.
/// </summary>
public static class SDK
{
    /// <summary>
    /// Gets or sets the host's configuration; <see cref="PrivobexSdkConfig.Initialize"/> sets it.
    /// </summary>
    public static PrivobexSdkConfig? Current { get; set; }

    private static PrivobexSdkConfig Config => Current ?? throw new InvalidOperationException("SDK has not been initialized.");

    public static IEnumerable<CredentialsInfo> GetCredentials() => Config.GetCredentials();
    public static IEnumerable<CredentialsInfo> GetCredentials(ICredentialResolutionContext context) => Config.GetCredentials(context);
    public static IEnumerable<SecureResourceInfo> GetSecureResources() => Config.GetSecureResources();
    public static IEnumerable<SecureResourceInfo> GetSecureResources(IResourceResolutionContext context) => Config.GetSecureResources(context);
    public static SecureResourceInfo? GetSecureResource(IResourceResolutionContext context, string name, SecureResourceType type) => Config.GetSecureResource(context, name, type);
    public static HttpClient CreateHttpClient() => Config.CreateHttpClient();
    public static HttpClient CreateHttpClient(HttpClientCreationOptions? options) => Config.CreateHttpClient(options);

    /// <summary>
    /// Credentials stored in the host's vault, as the XML of their persistent properties.
    /// </summary>
    /// <param name="Configuration">The persisted XML of the credentials.</param>
    /// <param name="LegacyResourceCredentialTypeName">For legacy resource credentials, the type name they were stored under.</param>
    public sealed record CredentialsInfo(int Id, string Name, string Configuration, int? ApplicationId = null, int? EnvironmentId = null, string? LegacyResourceCredentialTypeName = null)
    {
        /// <summary>
        /// Gets the type of the stored credentials, or null when it cannot be loaded.
        /// </summary>
        public Type? InstanceType => Persistence.GetPersistedType(this.Configuration);
        /// <summary>
        /// Gets the name to refer to these credentials by: global ones are prefixed with global::.
        /// </summary>
        public string QualifiedName => this.ApplicationId == null ? "global::" + this.Name : this.Name;

        /// <summary>
        /// Creates the credentials; legacy resource credentials are converted to their current form.
        /// </summary>
        public SecureCredentials CreateInstance()
        {
            var instance = (SecureCredentials)Persistence.DeserializeFromPersistedObjectXml(this.Configuration)!;
            if (instance is ResourceCredentials legacy)
            {
                legacy.ApplicationId = this.ApplicationId;
                legacy.EnvironmentId = this.EnvironmentId;
                return legacy.ToSecureCredentials();
            }

            return instance;
        }
    }

    /// <summary>
    /// A secure resource stored by the host, as the XML of its persistent properties.
    /// </summary>
    public sealed record SecureResourceInfo(int Id, string Name, SecureResourceType Type, string Configuration, string? CredentialName = null, int? ApplicationId = null)
    {
        public Type? InstanceType => Persistence.GetPersistedType(this.Configuration);
        public string QualifiedName => this.ApplicationId == null ? "global::" + this.Name : this.Name;

        public SecureResource CreateInstance()
        {
            var instance = (SecureResource)Persistence.DeserializeFromPersistedObjectXml(this.Configuration)!;
            instance.CredentialName = this.CredentialName;
            return instance;
        }
    }

    public sealed record EnvironmentInfo(int Id, string Name, int? ParentEnvironmentId = null);
    public sealed record ApplicationInfo(int Id, string Name);
    public sealed record ServerInfo(int Id, string Name, bool Active = true);
    public sealed record ServerRoleInfo(int Id, string Name);
    public sealed record RaftItemInfo(string Id, string Name, Privobex.Extensibility.RaftRepositories.RaftItemType Type);
}
