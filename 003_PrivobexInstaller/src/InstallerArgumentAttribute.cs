using System;

namespace Privobex.Installer
{
    /// <summary>
    /// Attribute used to represent an installer argument mechanism. Only properties may use this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class InstallerArgumentAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value whether to hide the value of the argument from the log.
        /// </summary>
        public bool HideFromLog { get; set; } = false;
    }
}
