/*
 * Creates a registry subkey if needed and writes the configured values into it. Before each write,
 * Run records whether the value already existed, and if so its raw data and kind. Rollback uses
 * that state from Run: if Run created the subkey, it deletes the whole subkey tree; otherwise it
 * deletes the values Run added and writes the recorded originals back. Because the records are
 * built as each value is written, a Run that stopped partway leaves Rollback with only the values
 * it reached.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Creates or modifies values of a registry key.
    /// </summary>
    public sealed class WriteRegistryKeySubtask : InstallationSubtask
    {
        /// <summary>
        /// True only when the subkey did not exist before Run opened it.
        /// </summary>
        private bool keyCreated;
        /// <summary>
        /// Names compare case-insensitively, so adding "Path" and "PATH" throws on the second add.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds one entry per written value, in write order.
        /// </summary>
        private List<ModifiedRegistryValue> modifiedValues = new List<ModifiedRegistryValue>();

        /// <summary>
        /// Gets or sets the root registry hive.
        /// </summary>
        public RegistryHive RegistryHive { get; set; }
        /// <summary>
        /// Gets or sets the subkey path.
        /// </summary>
        public string Subkey { get; set; }
        /// <summary>
        /// Gets a dictionary of registry value keys and values.
        /// </summary>
        public IDictionary<string, object> Values => this.values;

        /// <summary>
        /// Creates or updates registry values.
        /// </summary>
        protected override void Run()
        {
            this.LogDebug($"Creating {this.Subkey} in {this.RegistryHive}...");
            using (var rootKey = RegistryKey.OpenBaseKey(this.RegistryHive, RegistryView.Default))
            {
                bool exists;
                // Existence is checked with a read-only open first, because CreateSubKey returns a
                // key whether or not it already existed.
                using (var key = rootKey.OpenSubKey(this.Subkey))
                {
                    exists = key != null;
                }

                using (var key = rootKey.CreateSubKey(this.Subkey))
                {
                    this.keyCreated = !exists;
                    this.LogDebug(this.Subkey + " created.");

                    foreach (var value in this.values)
                    {
                        this.LogDebug($"Writing {value.Key}={value.Value}...");

                        // DoNotExpandEnvironmentNames keeps text such as %ProgramFiles%
                        // unexpanded, so a restore writes back the original raw text.
                        var originalValue = key.GetValue(value.Key, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        if (originalValue != null)
                        {
                            // The kind is kept so that a restore can write the value with its
                            // original type, for example ExpandString instead of String.
                            var originalKind = key.GetValueKind(value.Key);
                            this.modifiedValues.Add(new ModifiedRegistryValue(value.Key, originalValue, originalKind, false));
                        }
                        else
                        {
                            // A value that did not exist is marked as created, so Rollback deletes
                            // it instead of restoring it.
                            this.modifiedValues.Add(new ModifiedRegistryValue(value.Key, null, RegistryValueKind.None, true));
                        }

                        // The registry kind is inferred from the .NET type of the value.
                        key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Removes or resets changed registry values and keys.
        /// </summary>
        protected override void Rollback()
        {
            using (var rootKey = RegistryKey.OpenBaseKey(this.RegistryHive, RegistryView.Default))
            {
                if (this.keyCreated)
                {
                    // Deletes the whole subkey, including anything added to it after Run.
                    rootKey.DeleteSubKeyTree(this.Subkey);
                }
                else
                {
                    // Opened writable because rollback both deletes and sets values.
                    using (var key = rootKey.OpenSubKey(this.Subkey, true))
                    {
                        foreach (var value in this.modifiedValues)
                        {
                            if (value.WasCreated)
                                key.DeleteValue(value.Name);
                            else
                                key.SetValue(value.Name, value.OriginalValue, value.OriginalValueKind);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A snapshot of one value as it was before Run wrote it.
        /// </summary>
        private sealed class ModifiedRegistryValue
        {
            public ModifiedRegistryValue(string name, object value, RegistryValueKind kind, bool created)
            {
                this.Name = name;
                this.OriginalValue = value;
                this.OriginalValueKind = kind;
                this.WasCreated = created;
            }

            public string Name { get; }
            public object OriginalValue { get; }
            public RegistryValueKind OriginalValueKind { get; }
            public bool WasCreated { get; }
        }
    }
}
