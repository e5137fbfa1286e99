using System.Diagnostics.CodeAnalysis;
using Privobex.Extensibility.SecureResources;

#nullable enable

namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Context used to resolve credentials.
/// </summary>
/// <param name="ApplicationId">Application ID or null.</param>
/// <param name="EnvironmentId">Environment ID or null.</param>
public sealed record CredentialResolutionContext(int? ApplicationId = null, int? EnvironmentId = null) : ICredentialResolutionContext
{
    /// <summary>
    /// Gets an empty resolution context.
    /// </summary>
    public static readonly CredentialResolutionContext None = new(null, null);
}
