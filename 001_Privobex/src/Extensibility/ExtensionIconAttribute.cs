using System;

namespace Privobex.Extensibility
{
    /// <summary>
    /// Provides an icon/image for Privobex extensions. The URL should be relative to folder hosting the extension package.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ExtensionIconAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtensionIconAttribute" /> class.
        /// </summary>
        /// <param name="url">URL relative the the extension (.upack) that is hosting the icon.</param>
        public ExtensionIconAttribute(string url)
        {
            // The value is stored exactly as given, with no null or format check; since the
            // attribute allows only one use per assembly, this is the package's single icon path.
            this.Url = url;
        }

        /// <summary>
        /// Gets or sets path (URL) of the extension's icon. This should be relative to the folder that is hosting the extension.
        /// </summary>
        public string Url { get; }
    }
}
