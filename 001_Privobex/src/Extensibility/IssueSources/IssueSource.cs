using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.IssueSources;

/// <summary>
/// Encapsulates a source of "issue" information.
/// </summary>
[SlimSerializable]
[AppliesToAttribute(PrivobexProduct.BuildMaster)]
public abstract class IssueSource
{
    /// <summary>
    /// Gets or sets the name of the issue source resource.
    /// </summary>
    [Persistent]
    public string? ResourceName { get; set; }

    /// <summary>
    /// Gets the collection of issues from specified source.
    /// </summary>
    /// <param name="context">Resolution context.</param>
    /// <param name="cancellationToken">Cancellation token to stop async operation.</param>
    /// <returns>An <see cref="IAsyncEnumerable{IIssueTrackerIssue}"/>.</returns>
    public abstract IAsyncEnumerable<IIssueTrackerIssue> EnumerateIssuesAsync(IIssueSourceEnumerationContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a rich description for this issue source.
    /// </summary>
    /// <returns>Rich description for this issue source.</returns>
    public abstract Documentation.RichDescription GetDescription();

    /// <summary>
    /// Gets a <see cref="Type"/> array of compatible resources.
    /// </summary>
    public virtual Type[] CompatibleResources => [];
    /// <summary>
    /// Gets <see cref="SecureResource"/> reference.
    /// </summary>
    /// <param name="context">Specifies the resolution context for the resource reference.</param>
    /// <returns>The resource, or <see langword="null"/> when no resource name is set.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">The specified resource is incompatible with this issue source.</exception>
    public SecureResource? GetResource(IResourceResolutionContext context)
    {
        // A null context throws even when no resource name is set, because this check runs first.
        ArgumentNullException.ThrowIfNull(context);

        // A null, empty or whitespace-only name returns null without attempting any resolution.
        if (string.IsNullOrWhiteSpace(this.ResourceName)) return null;

        var resourceRef = SecureResource.Create(SecureResourceType.General, this.ResourceName!, context);

        // This is an exact type match, not an assignability check. A subclass of a listed type is
        // rejected. With the default empty CompatibleResources, every named resource is rejected.
        // For IssueSource<TResource>, only exactly TResource passes.
        if (!this.CompatibleResources.Contains(resourceRef.GetType()))
        {
            // The message names both the resolved resource type and this source's type so a
            // mismatch can be diagnosed.
            throw new InvalidOperationException($"The specified resource (\"{this.ResourceName}\") are a {resourceRef.GetType().Name}, which is not compatible with this issue source ({this.GetType().Name}).");
        }
        return resourceRef;
    }
}

/// <summary>
/// Represents an issue source that only accesses a specific resource type.
/// </summary>
public abstract class IssueSource<TResource> : IssueSource where TResource : SecureResource
{
    /// <inheritdoc/>
    public sealed override Type[] CompatibleResources => [typeof(TResource)];
}
