using System;
using Privobex.Documentation;

namespace Privobex.Extensibility.ResourceMonitors
{
    /// <summary>
    /// Abstract class that is the base for classes that represent the current change state of a resource.
    /// </summary>
    public abstract class ResourceMonitorState : IEquatable<ResourceMonitorState>
    {
        protected ResourceMonitorState()
        {
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise the abstract Equals decides,
        /// so subclasses must keep GetHashCode consistent with it.
        /// </summary>
        public static bool operator ==(ResourceMonitorState a, ResourceMonitorState b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ResourceMonitorState a, ResourceMonitorState b) => !(a == b);

        public abstract override int GetHashCode();
        public override bool Equals(object obj) => obj is ResourceMonitorState other && this.Equals(other);
        /// <summary>
        /// Text comes from GetDescription, so it follows whatever each subclass describes.
        /// </summary>
        public override string ToString() => this.GetDescription().ToString();
        public abstract bool Equals(ResourceMonitorState other);
        public abstract RichDescription GetDescription();
    }
}
