/*
 * Record carrying an optional application id; None is the shared instance whose id is null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Privobex.Extensibility.SecureResources;

public sealed record ResourceResolutionContext(
    int? ApplicationId = null
) : IResourceResolutionContext
{
    public static readonly ResourceResolutionContext None = new(ApplicationId: null);
}
