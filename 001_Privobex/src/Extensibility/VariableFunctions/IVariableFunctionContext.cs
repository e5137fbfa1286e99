namespace Privobex.Extensibility.VariableFunctions;

/// <summary>
/// Context information and helper methods for extension functions.
/// </summary>
public interface IVariableFunctionContext
{
    /// <summary>
    /// Gets a <see cref="CancellationToken"/> that represents the cancellation state
    /// for this execution.
    /// </summary>
    CancellationToken CancellationToken { get; }
    /// <summary>
    /// Gets the current project ID, if this execution is associated with a release.
    /// </summary>
    int? ProjectId { get; }
    /// <summary>
    /// Gets the current environment ID, if any.
    /// </summary>
    int? EnvironmentId { get; }
    /// <summary>
    /// Gets the current pipeline execution ID, if any.
    /// </summary>
    int? ExecutionId { get; }
    /// <summary>
    /// Gets the current server ID.
    /// </summary>
    int? ServerId { get; }
    /// <summary>
    /// Gets the current server role ID, if any.
    /// </summary>
    int? ServerRoleId { get; }
}
