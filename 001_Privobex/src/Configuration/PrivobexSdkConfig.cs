using Privobex.Configuration;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Agents;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Serialization;
using static SDK;

namespace Privobex.Configuration;

/// <summary>Encapsulates connection information required to use the Privobex SDK assembly.</summary>
public abstract class PrivobexSdkConfig
{
    /// <summary>Initializes the Privobex SDK connection info.</summary>
    /// <param name="config">The configuration.</param>
    public static void Initialize(PrivobexSdkConfig config)
    {
        // Initialization may happen only once per process; a second call throws instead of
        // replacing the active configuration.
        if (SDK.Current != null)
            throw new InvalidOperationException("SDK has already been initialized.");

        // The configuration is assigned before the serializer registration, so a null config
        // throws before any types are registered.
        SDK.Current = config ?? throw new ArgumentNullException(nameof(config));

        // Registration runs only on the first successful Initialize, which keeps RuntimeValue and
        // RuntimeMapValue registered at most once.
        RegisterSerializableTypes();
    }

    /// <summary>
    /// Gets a path to store common temporary files, such as script.
    /// (The directory should already exist.)
    /// </summary>
    public virtual string? CommonTempPath => null;
    /// <summary>Gets the base URL of the Privobex product site.</summary>
    public abstract string BaseUrl { get; }
    /// <summary>Gets the product name of the host Privobex product</summary>
    public abstract string ProductName { get; }
    /// <summary>Gets the product version of the host Privobex product</summary>
    public abstract Version ProductVersion { get; }
    /// <summary>
    /// Gets the most derived <see cref="Privobex.Security.SecuredTask"/> type,
    /// which is used to help match Task IDs to the derived JSON config
    /// </summary>
    public abstract Type SecuredTaskType { get; }
    /// <summary>Gets the name of the default Raft repository to use.</summary>
    public abstract string DefaultRaftName { get; }
    /// <summary>Gets how long a task checker instance should be viable for.</summary>
    public virtual TimeSpan TaskCheckerExpiration => TimeSpan.FromMinutes(10);

    /// <summary>Creates a pre-configured HTTP client using the specified options.</summary>
    /// <param name="options">Any options for HTTP client creation.</param>
    /// <returns>The HTTP client to use.</returns>
    /// <remarks>
    /// When configuring an <see cref="HttpCompletionOption"/> within <paramref name="options"/>, any caller that uses the response
    /// must handle freeing it with Dispose once reading the contents is finished, or memory leaks will occur.
    /// </remarks>
    public virtual HttpClient CreateHttpClient(HttpClientCreationOptions? options) => this.CreateHttpClient();
    /// <summary>Creates a preconfigured HTTP client.</summary>
    /// <returns>The HTTP client to use.</returns>
    public abstract HttpClient CreateHttpClient();
    /// <summary>
    /// Enumerates all credential materials in the credential vault.
    /// </summary>
    /// <returns>All credential materials.</returns>
    public abstract IEnumerable<CredentialsInfo> GetCredentials();
    /// <summary>
    /// Enumerates credential materials in the credential vault.
    /// Returns only untyped credentials; GetCredentials(IResourceResolutionContext) should be used to obtain
    /// typed credentials.
    /// </summary>
    /// <param name="context">Context for this credential retrieval</param>
    /// <returns>Matching credential materials.</returns>
    public virtual IEnumerable<CredentialsInfo> GetCredentials(ICredentialResolutionContext context)
    {
        // Candidates are credentials scoped to no environment or to the context's environment, and
        // to no application or to the context's application. Ordering puts the most specific
        // first: a credential bound to both scores 0 on the first key, then app-only before
        // env-only before global. For example, with the same name bound to app 5 only and to env 2
        // only, the app-bound one is returned first, so FirstOrDefault in the by-name overload
        // prefers it.
        return SDK.GetCredentials()
            .Where(c => c.EnvironmentId == null || c.EnvironmentId == context.EnvironmentId)
            .Where(c => c.ApplicationId == null || c.ApplicationId == context.ApplicationId)
            .OrderBy(c => c.ApplicationId == null || c.EnvironmentId == null ? 1 : 0) // matches both env & app
            .ThenBy(c => c.ApplicationId == null ? 1 : 0) // matches app
            .ThenBy(c => c.EnvironmentId == null ? 1 : 0) // matches env
            .ThenBy(c => c.Name);
    }
    /// <summary>
    /// Gets a credential with the specified name in the credential vault.
    /// Returns only untyped credentials; GetCredentials(IResourceResolutionContext) should be used to obtain
    /// typed credentials.
    /// </summary>
    /// <param name="context">Context for this credential retrieval</param>
    /// <param name="name">The name of the credentials to retrieve.</param>
    /// <returns>Matching credential material.</returns>
    public virtual CredentialsInfo? GetCredentials(ICredentialResolutionContext context, string name)
    {
        // Null context and a null or empty name both throw ArgumentNullException, so an empty name
        // is rejected the same way a missing one is.
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // Relies on the ordering above, so when several credentials share a name the most
        // specifically scoped one wins; the name comparison ignores case.
        return this.GetCredentials(context)
            .FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }
    /// <summary>
    /// Gets a credential with the specified identifier in the credential vault.
    /// Returns only untyped credentials; GetCredentials(IResourceResolutionContext) should be used to obtain
    /// typed credentials.
    /// </summary>
    /// <param name="id">The ID of the credentials to retrieve.</param>
    /// <returns>Matching credential material.</returns>
    public abstract CredentialsInfo? GetCredentialById(int id);

    /// <summary>
    /// Enumerates all secure resources.
    /// </summary>
    /// <returns>All secure resources</returns>
    public abstract IEnumerable<SecureResourceInfo> GetSecureResources();
    /// <summary>
    /// Enumerates all available secure resources
    /// </summary>
    /// <param name="context">Context for this secure resource retrieval</param>
    /// <returns>All secure resources</returns>
    public virtual IEnumerable<SecureResourceInfo> GetSecureResources(IResourceResolutionContext context)
    {
        // Application-scoped resources sort before global ones, so a lookup by name prefers the
        // resource bound to the current application; ties are broken by name.
        return SDK.GetSecureResources()
            .Where(c => c.ApplicationId == null || c.ApplicationId == context.ApplicationId)
            .OrderByDescending(c => c.ApplicationId != null)
            .ThenBy(c => c.Name);
    }
    /// <summary>
    /// Gets a secure resource of the specified type with the specified name
    /// </summary>
    /// <param name="context">Context for this secure resource retrieval</param>
    /// <param name="name">The name of the resource to retrieve</param>
    /// <param name="type">The type of resource retrieve</param>
    /// <returns>Matching resource, or null if not credential was found</returns>
    public virtual SecureResourceInfo? GetSecureResource(IResourceResolutionContext context, string name, SecureResourceType type)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // Both the name (case-insensitive) and the type must match, so a resource of the right
        // name but another type yields null.
        return this.GetSecureResources(context)
            .FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase) && r.Type == type);
    }
    /// <summary>Gets a secure resource with the specified identifier.</summary>
    /// <param name="id">The ID of the resource to retrieve.</param>
    /// <returns>Matching resource.</returns>
    public abstract SecureResourceInfo? GetSecureResourceById(int id);

    /// <summary>
    /// Gets the specified configuration value.
    /// </summary>
    /// <param name="configKey">
    /// The configuration key to find. Must match either and entirely (case-insensitive) or from the end of
    /// the full null-separated string key (i.e. "CIDetected" or ":PrivobexCore:Agent:CIDetected").
    /// </param>
    /// <returns>The matching config value, or null if it does not exist.</returns>
    public abstract string? GetConfigValue(string configKey);
    /// <summary>Gets the task checker for the current execution context.</summary>
    /// <returns>Task checker, or null if there is none.</returns>
    public abstract Privobex.Security.ITaskChecker? GetCurrentTaskChecker();
    /// <summary>Creates a user directory.</summary>
    /// <param name="directoryId">The ID of the directory; 0 is the directory the host uses for its users.</param>
    /// <returns>The user directory.</returns>
    public abstract Privobex.Extensibility.UserDirectories.UserDirectory CreateUserDirectory(int directoryId);
    /// <summary>Gets the current BuildMaster user.</summary>
    /// <returns>The current user, or null if none.</returns>
    public abstract Privobex.Extensibility.UserDirectories.IUserDirectoryUser? GetCurrentUser();
    /// <summary>
    /// Gets all available environments.
    /// </summary>
    /// <returns>All environment.</returns>
    public abstract IEnumerable<EnvironmentInfo> GetEnvironments();
    /// <summary>
    /// Gets all available servers
    /// </summary>
    /// <param name="includeInactive">Whether to include disabled servers</param>
    /// <returns>All servers</returns>
    public abstract IEnumerable<ServerInfo> GetServers(bool includeInactive);
    /// <summary>
    /// Gets all available server roles
    /// </summary>
    /// <returns>All server roles</returns>
    public abstract IEnumerable<ServerRoleInfo> GetServerRoles();
    /// <summary>
    /// Gets all available applications.
    /// </summary>
    /// <returns>All applications.</returns>
    public abstract IEnumerable<ApplicationInfo> GetApplications();

    /// <summary>
    /// Gets servers within a given environment
    /// </summary>
    /// <param name="environmentId">The ID of the environment</param>
    /// <returns>Servers within the environment</returns>
    public abstract IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId);
    /// <summary>
    /// Gets server within a given role
    /// </summary>
    /// <param name="roleId">The ID of the role</param>
    /// <returns>Servers within the role</returns>
    public abstract IEnumerable<ServerInfo> GetServersInRole(int roleId);

    /// <summary>Enumerates Raft item information from the central Privobex Hub service.</summary>
    /// <param name="type">The type of raft items to retrieve.</param>
    /// <param name="context">Raft context (application, environment, server role or server objects). Optional.</param>
    /// <returns>Matching Raft item information.</returns>
    public abstract IEnumerable<RaftItemInfo> GetRaftItems(RaftItemType type, object? context);
    /// <summary>Gets Raft item information from the central Privobex Hub service.</summary>
    /// <param name="type">The type of raft item to retrieve.</param>
    /// <param name="itemId">The ID of the raft item.</param>
    /// <param name="context">Raft context (application, environment, server role or server objects). Optional.</param>
    /// <returns>Matching Raft item information, or null if not found.</returns>
    public abstract RaftItemInfo? GetRaftItem(RaftItemType type, string itemId, object? context);

    /// <summary>Creates an artifact for the specified context.</summary>
    /// <param name="applicationId">ID of the application to which the artifact belongs.</param>
    /// <param name="releaseNumber">Release number to which this artifact belongs.</param>
    /// <param name="buildNumber">Release branch number/build number to which this artifact belongs.</param>
    /// <param name="deployableId">ID of the deployable to which this artifact belongs (if any).</param>
    /// <param name="executionId">ID of the pipeline execution to which this artifact belongs.</param>
    /// <param name="artifactName">Name of the artifact.</param>
    /// <param name="artifactData">Archived artifact data.</param>
    /// <param name="overwrite">Whether to overwrite an existing artifact of the same name, if it already exists.</param>
    /// <returns>Task representing the operation.</returns>
    public virtual Task CreateArtifactAsync(
        int applicationId,
        string releaseNumber,
        string buildNumber,
        int? deployableId,
        int? executionId,
        string artifactName,
        Stream artifactData,
        bool overwrite) => throw new NotSupportedException("Artifacts may only be created in BuildMaster");

    /// <summary>Creates an artifact for the specified context.</summary>
    /// <param name="context">Execution context (operation or pipeline execution).</param>
    /// <param name="artifactName">Name of the artifact.</param>
    /// <param name="artifactData">Archived artifact data.</param>
    /// <param name="overwrite">Whether to overwrite an existing artifact of the same name, if it already exists.</param>
    /// <returns>Task representing the operation.</returns>
    public virtual Task CreateArtifactAsync(
        object context,
        string artifactName,
        Stream artifactData,
        bool overwrite) => throw new NotSupportedException("Artifacts may only be created in BuildMaster");

    /// <summary>Gets a collection of known services in deployables that are image-based.</summary>
    /// <param name="requiredCapabilities">if specified, a subset of capabilities to match</param>
    /// <returns>The names of the matching services.</returns>
    public virtual IEnumerable<string> GetImageBasedServiceNames(IReadOnlyCollection<string> requiredCapabilities) => [];


    private static void RegisterSerializableTypes()
    {
#pragma warning disable BMSEC004 // Unauthorized SlimBinaryFormatter registration - already guaranteed authorized via hooksig
        // TryRegisterType is used for both types so the formatter can round-trip runtime values
        // through the custom handlers below.
        SlimBinaryFormatter.TryRegisterType<RuntimeValue>(SerializeRuntimeValue, DeserializeRuntimeValue);
        SlimBinaryFormatter.TryRegisterType<RuntimeMapValue>(SerializeRuntimeMap, DeserializeRuntimeMap);
#pragma warning restore BMSEC004 // Unauthorized SlimBinaryFormatter registration
    }

    private static void SerializeRuntimeValue(RuntimeValue value, Stream stream)
    {
        // leaveOpen keeps the caller's stream usable after the writer is disposed, since the
        // formatter owns that stream.
        using var writer = new BinaryWriter(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
        SerializeSubRuntimeValue(value, writer);
    }

    private static RuntimeValue DeserializeRuntimeValue(Stream stream)
    {
        // leaveOpen is needed here for the same reason as in the writer; disposing the reader must
        // not close the caller's stream.
        using var reader = new BinaryReader(stream, PrivobexLib.UTF8Encoding, leaveOpen: true);
        return DeserializeSubRuntimeValue(reader);
    }

    private static void SerializeRuntimeMap(RuntimeMapValue value, Stream stream)
    {
        // A map is wrapped as a RuntimeValue so it shares the tagged format; the stream therefore
        // starts with the Map tag byte.
        var runtimeValue = new RuntimeValue(value);
        SerializeRuntimeValue(runtimeValue, stream);
    }
    private static RuntimeMapValue DeserializeRuntimeMap(Stream stream)
    {
        var runtimeValue = DeserializeRuntimeValue(stream);
        // AsMap expects the stored value to be a map; data written by SerializeRuntimeMap always
        // is.
        return runtimeValue.AsMap();
    }

    /// <summary>
    /// Writes a one-byte type tag followed by the payload, recursing for nested values;
    /// DeserializeSubRuntimeValue must read fields in exactly this order, so any change here needs
    /// a matching change there or previously stored data becomes unreadable.
    /// </summary>
    internal static void SerializeSubRuntimeValue(RuntimeValue value, BinaryWriter writer)
    {
        writer.Write((byte)value.ValueType);

        switch (value.ValueType)
        {
            case RuntimeValueType.Scalar:
                // A null scalar is written as an empty string, so a round trip turns null into ""
                // and the two cannot be told apart after deserialization.
                writer.Write(value.AsString() ?? string.Empty);
                break;

            case RuntimeValueType.Vector:
                // The items are materialized first so the count written before them matches the
                // number of elements that follow, even if the enumerable is lazy.
                var items = value.AsEnumerable().ToList();
                SlimBinaryFormatter.WriteLength(writer, items.Count);
                foreach (var item in items)
                {
                    SerializeSubRuntimeValue(item, writer);
                }
                break;

            case RuntimeValueType.Map:
                var dict = value.AsDictionary();
                SlimBinaryFormatter.WriteLength(writer, dict.Count);
                // Map keys are written as length-prefixed strings ahead of each value; the reader
                // depends on this key-then-value order.
                foreach (var kvp in dict)
                {
                    writer.Write(kvp.Key);
                    SerializeSubRuntimeValue(kvp.Value, writer);
                }
                break;

            default:
                throw new ArgumentException("Invalid RuntimeValue type.");
        }
    }

    /// <summary>
    /// The first byte is the RuntimeValueType tag written by SerializeSubRuntimeValue; any other
    /// value raises InvalidDataException rather than guessing a shape, so an unknown tag from a
    /// newer writer fails here instead of misreading the rest of the stream.
    /// </summary>
    internal static RuntimeValue DeserializeSubRuntimeValue(BinaryReader reader)
    {
        var valueType = (RuntimeValueType)reader.ReadByte();

        switch (valueType)
        {
            case RuntimeValueType.Scalar:
                return reader.ReadString();

            case RuntimeValueType.Vector:
                var vectorCount = SlimBinaryFormatter.ReadLength(reader);
                // The capacity comes straight from the stream, so a corrupt length can request a
                // large allocation before any item is read.
                var items = new List<RuntimeValue>(vectorCount);
                for (int i = 0; i < vectorCount; i++)
                {
                    items.Add(DeserializeSubRuntimeValue(reader));
                }
                return new RuntimeValue(items);

            case RuntimeValueType.Map:
                var mapCount = SlimBinaryFormatter.ReadLength(reader);
                // Duplicate keys in the stream make Dictionary.Add throw, so a malformed map fails
                // loudly instead of silently keeping one entry.
                var dict = new Dictionary<string, RuntimeValue>(mapCount);
                for (int i = 0; i < mapCount; i++)
                {
                    var key = reader.ReadString();
                    var runtimeValue = DeserializeSubRuntimeValue(reader);
                    dict.Add(key, runtimeValue);
                }
                return new RuntimeValue(dict);

            default:
                throw new InvalidDataException("Invalid RuntimeValue type.");
        }
    }
}
