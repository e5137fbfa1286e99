using System.Diagnostics.CodeAnalysis;
using Privobex.Documentation;
using Privobex.Serialization;

#nullable enable

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Base class for all credentials.
/// </summary>
[SlimSerializable]
public abstract class SecureCredentials
{
    /// <summary>
    /// When overridden in a derived class, returns a rich description of the credentials that can be
    /// used in the UI.
    /// </summary>
    /// <returns>Rich description of credentials.</returns>
    public abstract RichDescription GetDescription();

    /// <summary>
    /// Creates an instance of a <see cref="SecureCredentials"/>.
    /// </summary>
    /// <param name="credentialName">Credential name or $(credential::name).</param>
    /// <param name="context">Application- and environment-specific credential data.</param>
    /// <returns>Instance of a <see cref="SecureCredentials"/>.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> or <paramref name="credentialName"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">The specified credential name is not valid or could not be resolved.</exception>
    public static SecureCredentials Create(string credentialName, ICredentialResolutionContext context)
    {
        // Both null and empty names throw ArgumentNullException, not ArgumentException.
        if (string.IsNullOrEmpty(credentialName))
            throw new ArgumentNullException(nameof(credentialName));
        ArgumentNullException.ThrowIfNull(context);

        var appId = context.ApplicationId;
        var envId = context.EnvironmentId;

        // Splitting drops empty parts. For example, "global::Deploy" becomes ["global", "Deploy"],
        // "::Deploy" and "Deploy::" both reduce to the plain name "Deploy", and "a::b::c" is
        // rejected.
        var parts = credentialName.Split(["::"], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 2)
            throw new ArgumentException($"\"{credentialName}\" is an invalid credential name.");
        if (parts.Length == 2)
        {
            // The prefix is matched case-insensitively, so "GLOBAL::x" is accepted.
            if (!string.Equals(parts[0], "global", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"\"global\" is the only permitted first part of \"{credentialName}\"");

            credentialName = parts[1];
            // A global name ignores the application but keeps the environment ID from the context.
            appId = null;
        }

        // Names are compared case-insensitively, and the first match in the order returned by
        // SDK.GetCredentials wins.
        var credentials = SDK.GetCredentials(new CredentialResolutionContext(appId, envId))
            .FirstOrDefault(c => c.Name.Equals(credentialName, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"The specified credentials (\"{credentialName}\") were not found.");

        return credentials.CreateInstance();
    }
    /// <summary>
    /// Creates an instance of a <see cref="SecureCredentials"/>.
    /// </summary>
    /// <param name="credentialName">Credential name or $(credential::name).</param>
    /// <param name="context">Application- and environment-specific credential data.</param>
    /// <returns>Instance of a <see cref="SecureCredentials"/>.</returns>
    public static SecureCredentials? TryCreate([AllowNull]string credentialName, [AllowNull]ICredentialResolutionContext context)
    {
        // A null name or context returns null without throwing.
        if (credentialName == null || context == null)
            return null;

        // Every failure returns null, including an unknown name and any exception thrown by
        // CreateInstance.
        try
        {
            return Create(credentialName, context);
        }
        catch
        {
            return null;
        }
    }
}
