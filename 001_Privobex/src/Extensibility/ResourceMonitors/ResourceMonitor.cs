using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensibility.ResourceMonitors
{
    /// <summary>
    /// Base class for resource monitors.
    /// </summary>
    [AppliesTo(PrivobexProduct.BuildMaster)]
    public abstract class ResourceMonitor : ILogSink
    {
        protected ResourceMonitor()
        {
        }

        /// <summary>
        /// Runtime type of the states that GetCurrentStatesAsync returns.
        /// </summary>
        public abstract Type StateType { get; }
        public abstract Type ResourceType { get; }
        /// <summary>
        /// Gets the change detection state for the specified resource.
        /// </summary>
        /// <param name="context">Resource monitoring context.</param>
        /// <param name="cancellationToken">A CancellationToken that is used to determine if the task has been cancelled.</param>
        public abstract Task<IReadOnlyDictionary<string, ResourceMonitorState>> GetCurrentStatesAsync(IResourceMonitorContext context, CancellationToken cancellationToken);
        /// <summary>
        /// Log only raises this event. When nothing is subscribed, logged messages are discarded.
        /// </summary>
        public event EventHandler<IMessage> MessageLogged;
        /// <summary>
        /// Uses the DisplayNameAttribute on the resource type, or falls back to the type's simple
        /// name when the attribute is absent.
        /// </summary>
        public virtual string ResourceTypeDisplayName => this.ResourceType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.ResourceType.Name;
        public void Log(IMessage message)
        {
            this.MessageLogged?.Invoke(this, message);
        }
        /// <summary>
        /// Gets a detailed description for the resource monitor.
        /// </summary>
        /// <returns>Rich description.</returns>
        public abstract RichDescription GetDescription();
    }
}
