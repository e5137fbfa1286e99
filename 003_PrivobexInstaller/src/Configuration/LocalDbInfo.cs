/*
 * Turns the native LocalDB version and instance records into read-only managed objects, all filled
 * in the constructors. Strings come from fixed wide-character buffers, and flags come from native
 * integer fields.
 */
using System;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// An installed version of LocalDB.
    /// </summary>
    public sealed class LocalDbVersionInfo
    {
        internal unsafe LocalDbVersionInfo(LocalDb.NativeMethods.LocalDBVersionInfo info)
        {
            // When reading from a char pointer, new string stops at the first null character, so
            // the unused tail of the buffer is dropped.
            this.Name = new string(info.wszVersion);
            // Any nonzero value counts as true, as with a native BOOL.
            this.Exists = info.bExists != 0;
            this.Version = new Version((int)info.dwMajor, (int)info.dwMinor, (int)info.dwBuild, (int)info.dwRevision);
        }

        public string Name { get; }
        public bool Exists { get; }
        public Version Version { get; }
    }

    /// <summary>
    /// A LocalDB instance.
    /// </summary>
    public sealed class LocalDbInstanceInfo
    {
        internal unsafe LocalDbInstanceInfo(LocalDb.NativeMethods.LocalDBInstanceInfo info)
        {
            this.Name = new string(info.wszInstanceName);
            this.Exists = info.bExists != 0;
            this.ConfigurationCorrupted = info.bConfigurationCorrupted != 0;
            this.IsRunning = info.bIsRunning != 0;
            this.Version = new Version((int)info.dwMajor, (int)info.dwMinor, (int)info.dwBuild, (int)info.dwRevision);
            // Joins the two 32-bit halves of the native file time by shifting the high half up 32
            // bits. The low half is cast to uint first: read as an int, a low half of -1 would
            // sign-extend and set every upper bit, while as a uint it stays 0xFFFFFFFF.
            this.LastStartUtc = DateTime.FromFileTimeUtc(((long)info.ftLastStartDateUTC.dwHighDateTime << 32) | (uint)info.ftLastStartDateUTC.dwLowDateTime);
            this.Connection = new string(info.wszConnection);
            this.IsShared = info.bIsShared != 0;
            this.SharedName = new string(info.wszSharedInstanceName);
            this.OwnerSid = new string(info.wszOwnerSID);
            this.IsAutomatic = info.bIsAutomatic != 0;
        }

        public string Name { get; }
        public bool Exists { get; }
        public bool ConfigurationCorrupted { get; }
        public bool IsRunning { get; }
        public Version Version { get; }
        public DateTime LastStartUtc { get; }
        /// <summary>
        /// Gets the named pipe a running instance listens on.
        /// </summary>
        public string Connection { get; }
        public bool IsShared { get; }
        public string SharedName { get; }
        public string OwnerSid { get; }
        public bool IsAutomatic { get; }
    }
}
