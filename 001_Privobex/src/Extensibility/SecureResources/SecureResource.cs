using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Privobex.Extensibility.SecureResources;

/// <summary>
/// Base type for reusable named resources that may reference credential data.
/// </summary>
[SlimSerializable]
public abstract class SecureResource
{
    /// <summary>
    /// Gets the credential types supported by this resource class.
    /// </summary>
    public abstract Type[] CompatibleCredentials { get; }

    /// <summary>
    /// Gets the name of the credentials used by this resource, if any.
    /// </summary>
    public string? CredentialName { get; set; }

    /// <summary>
    /// Returns a rich description of the resource.
    /// </summary>
    public abstract RichDescription GetDescription();

    /// <summary>
    /// Validates the secure resource.
    /// </summary>
    /// <param name="log">Log sink.</param>
    /// <param name="context">Credential resolution context.</param>
    public virtual Task ValidateAsync(ILogSink log, ICredentialResolutionContext context)
    {
        // The default performs no checks and only logs, so subclasses override this to actually
        // validate.
        log.LogInformation("This resource did not provide any validation.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the credentials for the secure resource specified for the credentials name.
    /// </summary>
    /// <param name="context">Credentials resolution context.</param>
    public SecureCredentials? GetCredentials(ICredentialResolutionContext context)
    {
        // Public entry point over an internal virtual, so only this assembly can override how
        // credentials are resolved.
        return this.GetCredentialsInternal(context);
    }

    /// <summary>
    /// Gets the credentials for the secure resource specified for the credentials name.
    /// </summary>
    /// <param name="context">Credentials resolution context.</param>
    internal virtual SecureCredentials? GetCredentialsInternal(ICredentialResolutionContext context)
    {
        // A null, empty or whitespace-only name means the resource uses no credentials, so null is
        // returned rather than an error.
        if (string.IsNullOrWhiteSpace(this.CredentialName))
        {
            return null;
        }

        // A name that is set but cannot be resolved is an error, unlike a name that is not set at
        // all.
        var credentials = SecureCredentials.Create(this.CredentialName, context)
            ?? throw new InvalidOperationException($"The specified credentials (\"{this.CredentialName}\") was not found.");

        var credentialsType = credentials.GetType();
        // IsAssignableFrom also accepts subclasses of a listed type, and the first match returns.
        // An empty CompatibleCredentials array always ends in the exception below.
        foreach (var compatibleType in this.CompatibleCredentials)
        {
            if (compatibleType.IsAssignableFrom(credentialsType))
                return credentials;
        }

        throw new InvalidOperationException($"The specified credentials (\"{this.CredentialName}\") are a {credentials.GetType().Name}, which is not compatible with this resource ({this.GetType().Name}).");
    }

    /// <summary>
    /// Creates a secure resource instance from an alias.
    /// </summary>
    /// <param name="type">Resource type.</param>
    /// <param name="resourceName">Resource alias.</param>
    /// <param name="context">Resolution context.</param>
    /// <returns>Secure resource object.</returns>
    public static SecureResource Create(SecureResourceType type, string resourceName, IResourceResolutionContext context)
    {
        // An empty name also throws ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(resourceName))
            throw new ArgumentNullException(nameof(resourceName));

        ArgumentNullException.ThrowIfNull(context);

        var applicationId = context.ApplicationId;

        // "global::Db" gives ["global", "Db"] and "Db" gives ["Db"]. Because empty entries are
        // removed, "::Db" is one part and is treated as unqualified. Three or more parts are
        // rejected.
        string[] parts = resourceName.Split("::", StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 2)
            throw new ArgumentException($"\"{resourceName}\" is an invalid resource name.");

        if (parts.Length == 2)
        {
            // The prefix is compared case-insensitively, so "GLOBAL::Db" is accepted.
            if (!string.Equals(parts[0], "global", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"\"global\" is the only permitted first-part of \"{resourceName}\"");
            }

            resourceName = parts[1];
            // Clearing the application ID forces a global lookup even when the caller's context
            // names an application.
            applicationId = null;
        }

        // A new context is built instead of passing the caller's one, so the global override above
        // takes effect.
        var info = SDK.GetSecureResource(new ResourceResolutionContext(applicationId), resourceName, type);
        if (info == null)
        {
            throw new ArgumentException($"The specified {type} resource (\"{resourceName}\") was not found.");
        }

        // Every call creates a new instance from the stored resource info.
        return info.CreateInstance();
    }

    /// <summary>
    /// Attempts to create a secure resource instance from an alias.
    /// </summary>
    /// <param name="type">Resource type.</param>
    /// <param name="resourceName">Resource alias.</param>
    /// <param name="context">Resolution context.</param>
    /// <returns>Secure resource object.</returns>
    public static SecureResource? TryCreate(SecureResourceType type, [AllowNull] string resourceName, [AllowNull] IResourceResolutionContext context)
    {
        // Null inputs return null up front. Any other failure, including an empty name, a bad
        // prefix or a missing resource, is swallowed below and also yields null.
        if (resourceName == null || context == null)
            return null;

        try
        {
            return Create(type, resourceName, context);
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// Base type for reusable named resources that reference one credential type.
/// </summary>
/// <typeparam name="TCredentials">Supported credential type.</typeparam>
public abstract class SecureResource<TCredentials> : SecureResource
    where TCredentials : SecureCredentials
{
    /// <summary>
    /// Gets the credential types supported by this resource class.
    /// </summary>
    public override Type[] CompatibleCredentials => [typeof(TCredentials)];
}

/// <summary>
/// Base type for reusable named resources that reference two credential types.
/// </summary>
/// <typeparam name="TCredentials1">Supported credential type.</typeparam>
/// <typeparam name="TCredentials2">Supported credential type.</typeparam>
public abstract class SecureResource<TCredentials1, TCredentials2> : SecureResource
    where TCredentials1 : SecureCredentials
    where TCredentials2 : SecureCredentials
{
    /// <summary>
    /// Gets the credential types supported by this resource class.
    /// </summary>
    public override Type[] CompatibleCredentials => [typeof(TCredentials1), typeof(TCredentials2)];
}

/// <summary>
/// Base type for reusable named resources that reference three credential types.
/// </summary>
/// <typeparam name="TCredentials1">Supported credential type.</typeparam>
/// <typeparam name="TCredentials2">Supported credential type.</typeparam>
/// <typeparam name="TCredentials3">Supported credential type.</typeparam>
public abstract class SecureResource<TCredentials1, TCredentials2, TCredentials3> : SecureResource
    where TCredentials1 : SecureCredentials
    where TCredentials2 : SecureCredentials
    where TCredentials3 : SecureCredentials
{
    /// <summary>
    /// Gets the credential types supported by this resource class.
    /// </summary>
    public override Type[] CompatibleCredentials => [typeof(TCredentials1), typeof(TCredentials2), typeof(TCredentials3)];
}
