/*
 * Declares the advapi32 service control manager calls. A caller opens the manager, opens a service
 * through that handle, may delete it, and closes each handle with CloseServiceHandle, the service
 * before the manager. Handles are raw IntPtr values.
 */
using System;
using System.Runtime.InteropServices;

namespace Privobex.Installer
{
    /// <summary>
    /// The service control manager functions of advapi32.
    /// </summary>
    internal static class ServiceApi
    {
        /// <summary>
        /// Each access right is a separate bit, so rights combine with |; for example,
        /// SC_MANAGER_CONNECT | SC_MANAGER_CREATE_SERVICE is 0x0003.
        /// </summary>
        [Flags]
        public enum SCM_ACCESS : uint
        {
            SC_MANAGER_CONNECT = 0x0001,
            SC_MANAGER_CREATE_SERVICE = 0x0002,
            SC_MANAGER_ENUMERATE_SERVICE = 0x0004,
            SC_MANAGER_LOCK = 0x0008,
            SC_MANAGER_QUERY_LOCK_STATUS = 0x0010,
            SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0020,
            SC_MANAGER_ALL_ACCESS = 0xF003F
        }

        [Flags]
        public enum SERVICE_ACCESS : uint
        {
            SERVICE_QUERY_CONFIG = 0x0001,
            SERVICE_CHANGE_CONFIG = 0x0002,
            SERVICE_QUERY_STATUS = 0x0004,
            SERVICE_ENUMERATE_DEPENDENTS = 0x0008,
            SERVICE_START = 0x0010,
            SERVICE_STOP = 0x0020,
            SERVICE_PAUSE_CONTINUE = 0x0040,
            SERVICE_INTERROGATE = 0x0080,
            SERVICE_USER_DEFINED_CONTROL = 0x0100,
            DELETE = 0x10000,
            SERVICE_ALL_ACCESS = 0xF01FF
        }

        /// <summary>
        /// Because SetLastError is set, the Win32 error code of a failed call can be read through
        /// Marshal.GetLastWin32Error. A failed open returns IntPtr.Zero.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, SCM_ACCESS desiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr scManager, string serviceName, SERVICE_ACCESS desiredAccess);

        /// <summary>
        /// Marks the service for deletion; it is removed once every open handle to it is closed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseServiceHandle(IntPtr scObject);
    }
}
