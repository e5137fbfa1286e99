namespace Privobex.Extensibility.Operations;

/// <summary>
/// Manages containers attached to a build.
/// </summary>
[AppliesTo(PrivobexProduct.BuildMaster)]
public interface IContainerManager
{
    /// <summary>
    /// Attaches a container to the current build.
    /// </summary>
    /// <param name="container">The container to attach.</param>
    /// <param name="cancellationToken">Used to cancel the operation.</param>
    Task AttachContainerToBuildAsync(AttachedContainer container, CancellationToken cancellationToken);
    /// <summary>
    /// Gets the containers attached to the current build.
    /// </summary>
    /// <param name="cancellationToken">Used to cancel the operation.</param>
    /// <returns>The attached containers.</returns>
    Task<IEnumerable<AttachedContainer>> GetBuildContainersAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Deactivates an attached container.
    /// </summary>
    /// <param name="name">Name of the container.</param>
    /// <param name="tag">Tag of the container.</param>
    /// <param name="source">Source of the container.</param>
    Task DeactivateContainerAsync(string name, string tag, string source);
}
