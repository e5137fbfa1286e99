/*
 * Wraps the native LocalDB instance API in SqlUserInstance.dll as static methods that list
 * installed versions and instances, read their details, and create, delete, share, unshare, start
 * and stop instances. The static constructor runs Initialize once. Initialize searches the
 * registry for installed LocalDB versions, newest first, and loads the first library path it can,
 * which sets available. Listing methods return empty arrays while available is false, the info
 * methods throw, and the other operations call the native functions without checking it. Each
 * native call returns a uint status where nonzero means failure, and that status becomes an
 * Exception.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace Privobex.Installer.Configuration
{
    /// <summary>
    /// Encapsulates access to LocalDB instance operations such as starting, stopping, and creating instances.
    /// </summary>
    public static class LocalDb
    {
        /// <summary>
        /// Becomes true only when Initialize loads a library. It stays false if the registry key is
        /// missing, if no path loads, or if Initialize throws.
        /// </summary>
        private static bool available;

        /// <summary>
        /// Runs once, before the first use of any member of the class, so the library is loaded
        /// before any DllImport call resolves.
        /// </summary>
        static LocalDb()
        {
            // Exceptions are swallowed so that type initialization never fails; a failure simply
            // leaves available false.
            try
            {
                Initialize();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets an array of the currently installed LocalDB versions.
        /// </summary>
        /// <returns>Array of the currently installed LocalDB versions.</returns>
        public static unsafe string[] GetVersions()
        {
            // With no library loaded there is nothing to call, so the caller gets an empty list
            // instead of an exception.
            if (!available)
                return new string[0];

            const int MAX_LOCALDB_VERSION_LENGTH = NativeMethods.MAX_LOCALDB_VERSION_LENGTH;

            // The buffer has 10 fixed-width slots of 44 chars each (43 plus a terminator), 440
            // chars in total, allocated on the stack.
            char* buffer = stackalloc char[(MAX_LOCALDB_VERSION_LENGTH + 1) * 10];
            // On input this is the slot capacity; the native call overwrites it with the number of
            // versions it wrote.
            uint entries = 10;
            uint hr;
            // Any nonzero status throws an Exception with no message.
            if ((hr = NativeMethods.LocalDBGetVersions(buffer, ref entries)) != 0)
                throw new Exception();

            var names = new string[entries];
            for(uint i = 0; i < entries; i++)
            {
                // Slot i starts at char offset i × 44, so slot 2 starts at char 88. new
                // string(char*) reads up to the first null in that slot.
                names[i] = new string(buffer + i * (MAX_LOCALDB_VERSION_LENGTH + 1));
            }
            return names;
        }
        /// <summary>
        /// Gets information about a LocalDB version.
        /// </summary>
        /// <param name="versionName">Name of the version.</param>
        /// <returns>Information about the LocalDB version.</returns>
        public static unsafe LocalDbVersionInfo GetVersionInfo(string versionName)
        {
            // Both null and empty raise ArgumentNullException.
            if (string.IsNullOrEmpty(versionName))
                throw new ArgumentNullException(nameof(versionName));
            // Unlike GetVersions, an unavailable library throws here instead of returning an empty
            // result.
            if (!available)
                throw new Exception("Not installed.");

            // The size field is filled in before the call, and the same value is passed as the
            // buffer length.
            var info = new NativeMethods.LocalDBVersionInfo
            {
                cbLocalDBVersionInfoSize = (uint)sizeof (NativeMethods.LocalDBVersionInfo)
            };

            uint hr;
            // The address of this stack local is passed as the output buffer, and the native call
            // fills the struct in place.
            if ((hr = NativeMethods.LocalDBGetVersionInfo(versionName, (IntPtr)(&info), info.cbLocalDBVersionInfoSize)) != 0)
                throw new Exception(GetErrorMessage(hr));

            return new LocalDbVersionInfo(info);
        }
        /// <summary>
        /// Gets an array of the currently installed LocalDB instances.
        /// </summary>
        /// <returns>Array of the currently isntalled LocalDB instances.</returns>
        public static unsafe string[] GetInstances()
        {
            if (!available)
                return new string[0];

            const int MAX_LOCALDB_INSTANCE_NAME_LENGTH = NativeMethods.MAX_LOCALDB_INSTANCE_NAME_LENGTH;

            // The buffer has 64 slots of 129 chars each (128 plus a terminator), 8256 chars in
            // total.
            char* buffer = stackalloc char [(MAX_LOCALDB_INSTANCE_NAME_LENGTH + 1) * 64];
            uint entries = 64;
            uint hr;
            if ((hr = NativeMethods.LocalDBGetInstances(buffer, ref entries)) != 0)
                throw new Exception();

            var names = new string[entries];
            for(uint i = 0; i < entries; i++)
            {
                // Slot i starts at i × 129, so slot 1 starts at char 129.
                names[i] = new string(buffer + i * (MAX_LOCALDB_INSTANCE_NAME_LENGTH + 1));
            }
            return names;
        }
        /// <summary>
        /// Gets information about a LocalDB instance.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <returns>Information about the instance.</returns>
        public static unsafe LocalDbInstanceInfo GetInstanceInfo(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));
            if (!available)
                throw new Exception("Not installed.");

            var info = new NativeMethods.LocalDBInstanceInfo
            {
                cbLocalDBInstanceInfoSize = (uint)sizeof (NativeMethods.LocalDBInstanceInfo)
            };

            uint hr;
            // A failure here throws without the formatted message that GetVersionInfo includes.
            if ((hr = NativeMethods.LocalDBGetInstanceInfo(instanceName, (IntPtr)(&info), info.cbLocalDBInstanceInfoSize)) != 0)
                throw new Exception();

            return new LocalDbInstanceInfo(info);
        }
        /// <summary>
        /// Creates an instance of the latest available version.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        public static void CreateInstance(string instanceName)
        {
            // Passing null selects the newest version that parses.
            CreateInstance(instanceName, null);
        }
        /// <summary>
        /// Creates an instance of the specified LocalDB version.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="version">Version to create.</param>
        public static void CreateInstance(string instanceName, string version)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));

            if (string.IsNullOrEmpty(version))
            {
                // Names are compared as parsed Version values, not as strings. For "11.0", "13.0"
                // and "9.0" this picks "13.0". Names that do not parse are dropped.
                version = GetVersions().Select(v => new { v, p = TryParseVersion(v) }).Where(a => a.p != null).OrderByDescending(a => a.p).Select(a => a.v).FirstOrDefault();
                // Throws when no version name parses, which includes the case where the library is
                // unavailable and GetVersions returns an empty array.
                if (version == null)
                    throw new Exception();
            }

            uint hr;
            if ((hr = NativeMethods.LocalDBCreateInstance(version, instanceName, 0)) != 0)
                throw new Exception();
        }
        /// <summary>
        /// Deletes an instance.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        public static void DeleteInstance(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));

            uint hr;
            if ((hr = NativeMethods.LocalDBDeleteInstance(instanceName, 0)) != 0)
                throw new Exception();
        }
        /// <summary>
        /// Shares an instance with a named instance.
        /// </summary>
        /// <param name="owner">Owner of the private instance.</param>
        /// <param name="privateInstanceName">Name of the private instance.</param>
        /// <param name="sharedInstanceName">Name for the shared instance.</param>
        public static void ShareInstance(SecurityIdentifier owner, string privateInstanceName, string sharedInstanceName)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));
            if (string.IsNullOrEmpty(privateInstanceName))
                throw new ArgumentNullException(nameof(privateInstanceName));
            if (string.IsNullOrEmpty(sharedInstanceName))
                throw new ArgumentNullException(nameof(sharedInstanceName));

            // The SID is written into a byte array sized by BinaryLength and passed to the native
            // call as a raw array.
            var binaryOwner = new byte[owner.BinaryLength];
            owner.GetBinaryForm(binaryOwner, 0);

            uint hr;
            if ((hr = NativeMethods.LocalDBShareInstance(binaryOwner, privateInstanceName, sharedInstanceName, 0)) != 0)
                throw new Exception();
        }
        /// <summary>
        /// Removes a shared instance.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        public static void UnshareInstance(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));

            uint hr;
            if ((hr = NativeMethods.LocalDBUnshareInstance(instanceName, 0)) != 0)
                throw new Exception();
        }

        /// <summary>
        /// Starts a LocalDB instance.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        public static void StartInstance(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));

            // The native call writes the instance's connection string into this 1000-char buffer,
            // and len passes its capacity. The result is discarded, so the method only reports
            // success or failure.
            var connectionString = new StringBuilder(1000);
            uint len = 1000;

            uint hr;
            if ((hr = NativeMethods.LocalDBStartInstance(instanceName, 0, connectionString, ref len)) != 0)
                throw new Exception();
        }
        /// <summary>
        /// Stops a LocalDB instance.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        public static void StopInstance(string instanceName)
        {
            if (string.IsNullOrEmpty(instanceName))
                throw new ArgumentNullException(nameof(instanceName));

            uint hr;
            // 120 is passed as the ulTimeout argument.
            if ((hr = NativeMethods.LocalDBStopInstance(instanceName, 0, 120)) != 0)
                throw new Exception();
        }

        /// <summary>
        /// Reads the installed-versions key under HKLM, read-only.
        /// </summary>
        private static void Initialize()
        {
            using (var parentKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions", false))
            {
                // A missing key leaves available false.
                if (parentKey == null)
                    return;

                // Subkey names that do not parse as versions are dropped, and the rest are ordered
                // newest first. For subkeys "12.0" and "13.0", "13.0" is tried first.
                var localDbVersions = parentKey.GetSubKeyNames()
                    .Select(n => new { n, v = TryParseVersion(n) })
                    .Where(a => a.v != null)
                    .OrderByDescending(a => a.v)
                    .Select(a => a.n)
                    .ToList();

                foreach (var localDbVersion in localDbVersions)
                {
                    // A subkey that cannot be opened gives null, which the ?. on the next line
                    // turns into a null path.
                    using (var key = parentKey.OpenSubKey(localDbVersion, false))
                    {
                        // A value that is missing or is not a string becomes null and is skipped.
                        string instanceApiPath = key?.GetValue("InstanceAPIPath") as string;
                        if (!string.IsNullOrEmpty(instanceApiPath))
                        {
                            // Loading by full path puts the module in the process, so the later
                            // DllImport of "SqlUserInstance.dll" binds to this loaded module by
                            // name instead of searching for it.
                            // A path that cannot be loaded moves on to the next older version.
                            if (NativeMethods.LoadLibrary(instanceApiPath) != IntPtr.Zero)
                            {
                                available = true;
                                // The search stops at the first version whose library loads, so
                                // only one library is ever loaded.
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns null when s does not parse, and callers filter on that null.
        /// </summary>
        private static Version TryParseVersion(string s)
        {
            Version.TryParse(s, out var ver);
            return ver;
        }
        private static unsafe string GetErrorMessage(uint hr)
        {
            uint len = 8192;
            var buffer = new StringBuilder((int)len);
            // The status of the format call is ignored, so a failed lookup returns whatever the
            // buffer holds.
            NativeMethods.LocalDBFormatMessage(hr, 0, 0, buffer, ref len);
            return buffer.ToString();
        }

        internal static unsafe class NativeMethods
        {
            /// <summary>
            /// These lengths exclude the terminating null. Callers and the struct layouts add 1
            /// where they need a terminator.
            /// </summary>
            public const int MAX_LOCALDB_INSTANCE_NAME_LENGTH = 128;
            public const int MAX_STRING_SID_LENGTH = 186;
            public const int LOCALDB_MAX_SQLCONNECTION_BUFFER_SIZE = 260;
            public const int MAX_LOCALDB_VERSION_LENGTH = 43;

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBCreateInstance(
                [MarshalAs(UnmanagedType.LPWStr)] string wszVersion,
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceName,
                uint dwFlags = 0
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBDeleteInstance(
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceName,
                uint dwFlags = 0
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBFormatMessage(
                uint hrLocalDB,
                uint dwFlags,
                uint dwLanguageId,
                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder wszMessage,
                ref uint lpcchMessage
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBGetInstanceInfo(
                [MarshalAs(UnmanagedType.LPWStr)] string wszInstanceName,
                IntPtr pInstanceInfo,
                uint dwInstanceInfoSize
            );

            /// <summary>
            /// pInstanceNames is a buffer of fixed-width slots of MAX_LOCALDB_INSTANCE_NAME_LENGTH
            /// + 1 chars, and the count is passed in and out.
            /// </summary>
            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBGetInstances(
                char* pInstanceNames,
                ref uint lpdwNumberOfInstances
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBGetVersionInfo(
                [MarshalAs(UnmanagedType.LPWStr)] string wszVersionName,
                IntPtr pVersionInfo,
                uint dwVersionInfoSize
            );

            /// <summary>
            /// This uses the same slot scheme as LocalDBGetInstances, with slots of
            /// MAX_LOCALDB_VERSION_LENGTH + 1 chars.
            /// </summary>
            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBGetVersions(
                char* pVersions,
                ref uint lpdwNumberOfVersions
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBShareInstance(
                [MarshalAs(UnmanagedType.LPArray)] byte[] pOwnerSID,
                [MarshalAs(UnmanagedType.LPWStr)] string pInstancePrivateName,
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceSharedName,
                uint dwFlags = 0
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBStartInstance(
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceName,
                uint dwFlags,
                [MarshalAs(UnmanagedType.LPWStr)] StringBuilder wszSqlConnection,
                ref uint lpcchSqlConnection
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBStopInstance(
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceName,
                uint dwFlags,
                uint ulTimeout
            );

            [DllImport("SqlUserInstance.dll")]
            public static extern uint LocalDBUnshareInstance(
                [MarshalAs(UnmanagedType.LPWStr)] string pInstanceSharedName,
                uint dwFlags = 0
            );

            /// <summary>
            /// The library path is passed as a Unicode string. A zero handle means the load failed.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

            /// <summary>
            /// Field order, types and the inline fixed char array sizes determine sizeof. That size
            /// is written into cbLocalDBInstanceInfoSize and passed as the buffer size, so the
            /// layout must match what the native call fills in.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack=8)]
            public unsafe struct LocalDBInstanceInfo
            {
                public uint cbLocalDBInstanceInfoSize;
                public fixed char wszInstanceName[MAX_LOCALDB_INSTANCE_NAME_LENGTH + 1];
                public uint bExists;
                public uint bConfigurationCorrupted;
                public uint bIsRunning;
                public uint dwMajor;
                public uint dwMinor;
                public uint dwBuild;
                public uint dwRevision;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastStartDateUTC;
                public fixed char wszConnection[LOCALDB_MAX_SQLCONNECTION_BUFFER_SIZE];
                public uint bIsShared;
                public fixed char wszSharedInstanceName[MAX_LOCALDB_INSTANCE_NAME_LENGTH + 1];
                public fixed char wszOwnerSID[MAX_STRING_SID_LENGTH + 1];
                public uint bIsAutomatic;
            }
            
            /// <summary>
            /// Follows the same layout rule as LocalDBInstanceInfo; its sizeof goes into
            /// cbLocalDBVersionInfoSize.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack=8)]
            public unsafe struct LocalDBVersionInfo
            {
                public uint cbLocalDBVersionInfoSize;
                public fixed char wszVersion[MAX_LOCALDB_VERSION_LENGTH + 1];
                public uint bExists;
                public uint dwMajor;
                public uint dwMinor;
                public uint dwBuild;
                public uint dwRevision;
            }
        }
    }
}
