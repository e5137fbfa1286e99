using Privobex.Diagnostics;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.ResourceMonitors;

/// <summary>
/// Context object for resource monitors.
/// </summary>
public interface IResourceMonitorContext : ICredentialResolutionContext, ILogSink
{
    /// <summary>
    /// Gets the resource, if any, provided for this operation.
    /// </summary>
    SecureResource? Resource { get; }
}
