/*
 * Deletes a registry key tree under a given hive, first taking an in-memory snapshot so Rollback
 * can recreate it. RegistryKeyData copies a key's values with their kinds and its subkeys
 * recursively. Restore writes them back under a parent, recreating each key by the last segment of
 * its name. If the key is absent, no snapshot is taken, the delete is a no-op, and Rollback does
 * nothing. Commit is not overridden, so the snapshot is simply left in memory.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Privobex.Installer.Subtasks
{
    public sealed class DeleteRegistryKeySubtask : InstallationSubtask
    {
        private RegistryKeyData deletedKey;

        public string KeyPath { get; set; }
        public RegistryHive Hive { get; set; }

        protected override void Run()
        {
            // Uses the default registry view, so a 32-bit process on 64-bit Windows sees the
            // redirected view.
            using (var hive = RegistryKey.OpenBaseKey(this.Hive, RegistryView.Default))
            {
                // Opened read-only. A missing key yields null, and no snapshot is taken.
                using (var key = hive.OpenSubKey(this.KeyPath))
                {
                    if (key != null)
                        this.deletedKey = new RegistryKeyData(key);
                }

                // The false argument makes a missing key a no-op instead of an error.
                hive.DeleteSubKeyTree(this.KeyPath, false);
            }
        }
        protected override void Rollback()
        {
            if (this.deletedKey != null)
            {
                // The parent path is everything before the last backslash, so SOFTWARE\A\B gives
                // SOFTWARE\A. A top-level path with no backslash cannot be restored this way and
                // throws.
                int i = this.KeyPath.LastIndexOf('\\');
                if (i < 0)
                    throw new InvalidOperationException();

                var parentKeyPath = this.KeyPath.Substring(0, i);
                using (var hive = RegistryKey.OpenBaseKey(this.Hive, RegistryView.Default))
                using (var parent = hive.OpenSubKey(parentKeyPath, true))
                {
                    this.deletedKey.Restore(parent);
                }
            }
        }

        /// <summary>
        /// Recursive snapshot of one key: its full name, its values keyed case-insensitively, and a
        /// snapshot of each subkey.
        /// </summary>
        private sealed class RegistryKeyData
        {
            public RegistryKeyData(RegistryKey key)
            {
                this.Name = key.Name;
                this.Values = new Dictionary<string, RegistryValue>(StringComparer.OrdinalIgnoreCase);
                this.Subkeys = new List<RegistryKeyData>();

                foreach (var valueName in key.GetValueNames())
                {
                    // DoNotExpandEnvironmentNames keeps %VAR% text in expandable strings as
                    // stored, so the value restores unchanged.
                    var val = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    if (val != null)
                    {
                        // The default, unnamed value is stored under the empty string.
                        this.Values[valueName ?? string.Empty] = new RegistryValue()
                        {
                            Value = val,
                            Kind = key.GetValueKind(valueName)
                        };
                    }
                }

                foreach (var subkeyName in key.GetSubKeyNames())
                {
                    using (var subkey = key.OpenSubKey(subkeyName))
                        this.Subkeys.Add(new RegistryKeyData(subkey));
                }
            }

            public string Name { get; }
            public Dictionary<string, RegistryValue> Values { get; }
            public List<RegistryKeyData> Subkeys { get; }

            public void Restore(RegistryKey parent)
            {
                // Name holds the full path, such as HKEY_LOCAL_MACHINE\SOFTWARE\A\B, so only B is
                // created under the given parent.
                var name = this.Name.Substring(this.Name.LastIndexOf('\\') + 1);
                using (var key = parent.CreateSubKey(name))
                {
                    // Writing with the saved kind keeps types such as DWord or ExpandString. An
                    // empty name writes the default value.
                    foreach (var v in this.Values)
                        key.SetValue(v.Key, v.Value.Value, v.Value.Kind);

                    foreach (var subkey in this.Subkeys)
                        subkey.Restore(key);
                }
            }
        }
        /// <summary>
        /// Pairs a captured value with its RegistryValueKind so the type survives the round trip.
        /// </summary>
        private struct RegistryValue
        {
            public object Value;
            public RegistryValueKind Kind;
        }
    }
}
