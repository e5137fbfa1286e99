using System;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.ResourceMonitors
{
    /// <summary>
    /// Base class for resource monitors.
    /// </summary>
    /// <typeparam name="TState">Type of the state object returned by this monitor.</typeparam>
    /// <typeparam name="TResource">Type of the resource compared by this monitor.</typeparam>
    public abstract class ResourceMonitor<TState, TResource> : ResourceMonitor
        where TState : ResourceMonitorState, new()
        where TResource : SecureResource
    {
        protected ResourceMonitor()
        {
        }

        /// <summary>
        /// Both types are fixed to the generic arguments. TState must derive from
        /// ResourceMonitorState and have a parameterless constructor, and TResource must be a
        /// SecureResource.
        /// </summary>
        public override Type StateType => typeof(TState);
        /// <summary>
        /// Gets the resource type associated with the monitor.
        /// </summary>
        public override Type ResourceType => typeof(TResource);
    }
}
