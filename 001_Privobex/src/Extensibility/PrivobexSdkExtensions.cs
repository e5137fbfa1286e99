/*
 * Adds a Try-style lookup of a secure resource by type and name to a resolution context.
 */
using System.Diagnostics.CodeAnalysis;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility;

public static class PrivobexSdkExtensions
{
    public static bool TryGetSecureResource(this IResourceResolutionContext context, SecureResourceType type, string? name, [NotNullWhen(true)] out SecureResource? resource)
    {
        // A null context throws, but a null or empty name just returns false with a null resource.
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrEmpty(name))
        {
            resource = null;
            return false;
        }

        // The only other way to get false is TryCreate returning null.
        resource = SecureResource.TryCreate(type, name, context);
        return resource != null;
    }
}
