using System.Diagnostics.CodeAnalysis;
using Privobex.ExecutionEngine.Executer;

namespace Privobex.Extensibility.Operations;

/// <summary>
/// Defines methods for interacting with a Docker host, including authentication and container management.
/// </summary>
/// <remarks>The IDockerHost interface provides asynchronous operations for logging in to and out of Docker
/// registries, invoking Docker commands, and executing commands within Docker containers. All methods support
/// cancellation via a CancellationToken. This interface is typically implemented by classes that offer Docker client or
/// orchestration functionality, abstracting away direct Docker CLI usage.</remarks>
public interface IDockerHost
{
    bool UseWsl { get; set; }

    /// <summary>
    /// Authenticates with a Docker registry using the specified credentials.
    /// </summary>
    /// <remarks>After successful authentication, subsequent Docker operations with the registry specified
    /// by <paramref name="registry"/> will be performed on behalf of the authenticated user. Invalid credentials or
    /// network issues may cause the operation to fail.</remarks>
    /// <param name="registry">The URL or hostname of the Docker registry to authenticate with. Cannot be null or empty.</param>
    /// <param name="userName">The user name to use for authentication with the Docker registry. Cannot be null or empty.</param>
    /// <param name="password">The password associated with the specified user name. Cannot be null or empty.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the login operation.</param>
    /// <returns>A task that represents the asynchronous login operation. The task completes when authentication is finished.</returns>
    Task DockerLoginAsync(string registry, string userName, string password, CancellationToken cancellationToken = default);
    /// <summary>
    /// Asynchronously logs out the current Docker client session.
    /// </summary>
    /// <remarks>Call this method to revoke authentication tokens and ensure that subsequent Docker operations
    /// require re-authentication. If the operation is canceled via <paramref name="cancellationToken"/>, the logout may
    /// not complete.</remarks>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the logout operation.</param>
    /// <returns>A task that represents the asynchronous logout operation. The task completes when the session has been logged
    /// out.</returns>
    Task DockerLogoutAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Executes a Docker command asynchronously with the specified arguments and returns the exit code.
    /// </summary>
    /// <remarks>Use this method to perform Docker operations such as running containers, building images, or
    /// managing Docker resources. If the Docker command fails, the returned exit code will be non-zero. The method
    /// respects the provided cancellation token and will attempt to cancel the operation if requested.</remarks>
    /// <param name="arguments">The command-line arguments to pass to the Docker executable. This should include the Docker command and its
    /// parameters.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation before it completes.</param>
    /// <returns>The exit code returned by the Docker process. An exit code of 0 typically indicates successful execution.</returns>
    Task<int> DockerAsync(string arguments, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the exit code of the command run inside the container.
    /// </summary>
    Task<int> ExecuteInContainerAsync(ContainerStartInfo containerStartInfo, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns false when the path falls outside the execution directory. On true, resolvedPath is
    /// non-null.
    /// </summary>
    bool TryResolveContainerPath(string relativePath, [MaybeNullWhen(false)] out string resolvedPath);
    /// <summary>
    /// A default interface method, so it is only callable through an IDockerHost reference. It
    /// turns a failed resolution into an execution failure.
    /// </summary>
    public string ResolveContainerPath(string relativePath)
    {
        if (!this.TryResolveContainerPath(relativePath, out var resolvedPath))
            throw new Privobex.ExecutionEngine.Executer.ExecutionFailureException(relativePath + " is outside the execution directory which is not supported for containerized operations.");

        return resolvedPath;
    }
}
