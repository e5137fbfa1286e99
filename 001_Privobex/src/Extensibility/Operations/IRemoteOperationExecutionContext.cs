namespace Privobex.Extensibility.Operations;

/// <summary>
/// Context for operations executed remotely (i.e. on an agent or other remote runner)
/// </summary>
public interface IRemoteOperationExecutionContext
{
    /// <summary>Gets the resolved working directory.</summary>
    string WorkingDirectory { get; }
    /// <summary>Gets whether to simulate execution of the script.</summary>
    bool Simulation { get; }
    /// <summary>
    /// Gets the <see cref="CancellationToken"/> indicating whether this operation has been cancelled.
    /// </summary>
    CancellationToken CancellationToken { get; }
    /// <summary>
    /// Gets the path of a temporary directory available to the operation. Will be deleted when the operation is complete.
    /// </summary>
    string? TempDirectory { get; }

    /// <summary>Resolves a path defined in an operation.</summary>
    /// <param name="path">Path to resolve.</param>
    /// <returns>Fully qualified path.</returns>
    string? ResolvePath([System.Diagnostics.CodeAnalysis.AllowNull] string path);
}
