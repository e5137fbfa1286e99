namespace Privobex.Extensibility.Credentials;

/// <summary>
/// Thrown when credentials scoped to one environment are used in another.
/// </summary>
public sealed class CredentialsEnvironmentException(ResourceCredentials credentials, int? environmentId)
    : InvalidOperationException($"The credentials are scoped to environment {credentials.EnvironmentId} and cannot be used in {(environmentId == null ? "no environment" : "environment " + environmentId)}.")
{
    public ResourceCredentials Credentials { get; } = credentials;
    public int? EnvironmentId { get; } = environmentId;
}
