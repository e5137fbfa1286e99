using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Adds or updates key/value pairs on an App.config or Web.config file.
    /// </summary>
    public sealed class WriteConfigFileSubtask : InstallationSubtask
    {
        /// <summary>
        /// Stays null when the file did not exist before Run, and rollback then deletes it.
        /// </summary>
        private byte[] originalFileBytes;
        /// <summary>
        /// Restored after the bytes are written back, because WriteAllBytes would otherwise leave
        /// the rollback time as the file's last write time.
        /// </summary>
        private DateTime originalFileWriteTime;

        /// <summary>
        /// Gets the collection of configuration values to add or update.
        /// </summary>
        public ConfigValueCollection Values { get; } = new ConfigValueCollection();
        /// <summary>
        /// Gets or sets the path of the config file to modify.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Gets or sets whether the values in the <see cref="Values"/> collection refer to settings in an appSettings block.
        /// </summary>
        public bool SettingsOnly { get; set; }

        /// <summary>
        /// Writes the values to the configuration file.
        /// </summary>
        protected override void Run()
        {
            // Starting document, used when the file is missing or cannot be parsed.
            XDocument configXml = new XDocument(
                this.SettingsOnly
                ? new XElement("appSettings")
                : new XElement("configuration", new XElement("appSettings"))
            );

            if (File.Exists(this.FileName))
            {
                this.originalFileBytes = File.ReadAllBytes(this.FileName);
                this.originalFileWriteTime = File.GetLastWriteTimeUtc(this.FileName);

                // Any parse failure falls back to the document above, so the saved file then holds
                // only the written settings. The original bytes are still kept for rollback.
                try
                {
                    configXml = XDocument.Load(new MemoryStream(this.originalFileBytes, false));
                }
                catch
                {
                }
            }

            // In settings-only mode the file itself is an appSettings block. A loaded document
            // with any other root is replaced by a bare appSettings element.
            if (this.SettingsOnly)
            {
                if (configXml.Element("appSettings") == null)
                    configXml = new XDocument(new XElement("appSettings"));

                this.Values.Munge(configXml.Root);
            }
            else
            {
                // A root other than configuration is discarded. An existing configuration root
                // without appSettings gets one appended, and only its first appSettings child is
                // updated.
                if (configXml.Element("configuration") == null)
                    configXml = new XDocument(new XElement("configuration", new XElement("appSettings")));
                else if (configXml.Root.Element("appSettings") == null)
                    configXml.Root.Add(new XElement("appSettings"));

                this.Values.Munge(configXml.Root.Element("appSettings"));
            }

            this.LogDebug("Writing settings to " + this.FileName + "...");
            configXml.Save(this.FileName);
            this.LogDebug("Settings written.");
        }
        /// <summary>
        /// Restores the original configuration file if changes were made.
        /// </summary>
        protected override void Rollback()
        {
            if (this.originalFileBytes != null)
            {
                File.WriteAllBytes(this.FileName, this.originalFileBytes);
                File.SetLastWriteTimeUtc(this.FileName, this.originalFileWriteTime);
            }
            else
            {
                File.Delete(this.FileName);
            }
        }

        /// <summary>
        /// Represents a collection of configuration values to munge with a config file.
        /// </summary>
        public sealed class ConfigValueCollection : IEnumerable<KeyValuePair<string, object>>
        {
            /// <summary>
            /// Keys compare case-insensitively, matching GetElement, so "Port" and "port" count as
            /// one key.
            /// </summary>
            private readonly Dictionary<string, ConfigValue> values = new Dictionary<string, ConfigValue>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Only the subtask creates a collection; callers reach it through Values.
            /// </summary>
            internal ConfigValueCollection()
            {
            }

            /// <summary>
            /// Adds a configuration value.
            /// </summary>
            /// <param name="key">The key to add.</param>
            /// <param name="value">The value to set.</param>
            public void Add(string key, object value)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, including one
                // differing only in case.
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");

                this.values.Add(key, new ConfigValue { Key = key, Value = value });
            }
            /// <summary>
            /// Adds a configuration value.
            /// </summary>
            /// <param name="key">The key to add.</param>
            /// <param name="value">The value to set.</param>
            /// <param name="createOnly">
            /// Determines that the value should be created only if it does not already exist;
            /// otherwise, it will overwrite the current value.
            /// </param>
            public void Add(string key, object value, bool createOnly)
            {
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException("key");

                this.values.Add(key, new ConfigValue { Key = key, Value = value, CreateOnly = createOnly });
            }

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                // Pairs hold the raw object. CreateOnly is not exposed.
                return this.values.Values.Select(v => new KeyValuePair<string, object>(v.Key, v.Value)).GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            /// <summary>
            /// Values that are null or turn into an empty string are skipped: no element is added
            /// and an existing one is left as it is. Example: file has key="Port" value="80";
            /// Add("port", 8080, true) keeps 80, while Add("port", 8080) writes "8080".
            /// </summary>
            internal void Munge(XElement targetSettings)
            {
                foreach (var value in this.values)
                {
                    // value.Value is the ConfigValue, and its Value is the object to write.
                    string valueString = value.Value?.Value?.ToString();
                    if (!string.IsNullOrEmpty(valueString))
                    {
                        var element = GetElement(targetSettings, value.Key);
                        if (element == null)
                        {
                            // A new entry gets the value below even when CreateOnly is set;
                            // CreateOnly only protects existing elements.
                            element = new XElement("add", new XAttribute("key", value.Key));
                            targetSettings.Add(element);
                        }
                        else if (value.Value?.CreateOnly ?? false)
                        {
                            continue;
                        }

                        element.SetAttributeValue("value", valueString);
                    }
                }
            }

            private static XElement GetElement(XElement settings, string key)
            {
                // Only the first add element with a matching key is updated; later duplicates in
                // the file are left unchanged.
                return settings.Elements("add")
                    .FirstOrDefault(e => string.Equals((string)e.Attribute("key"), key, StringComparison.OrdinalIgnoreCase));
            }

            private sealed class ConfigValue
            {
                public string Key { get; set; }
                public object Value { get; set; }
                public bool CreateOnly { get; set; }
            }
        }
    }
}
