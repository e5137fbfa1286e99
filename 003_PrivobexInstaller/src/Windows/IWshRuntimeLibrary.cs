/*
 * Declares COM interop types for the Windows Script Host shell. Creating a WshShellClass creates
 * the COM object. CreateShortcut returns the shortcut as a plain object, which IWshShortcut
 * describes: set TargetPath, then Save writes the .lnk file. All members are called through
 * IDispatch by their DispId numbers, so those numbers matter, not the order of declaration.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The Windows Script Host shell objects (WScript.Shell), which create .lnk shortcuts; reached
// through their dispatch interfaces.
namespace IWshRuntimeLibrary
{
    [ComImport, Guid("41904400-BE18-11D3-A28B-00104BD35090"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface WshShell
    {
        [DispId(1002)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string pathLink);
    }

    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(1005)]
        string TargetPath { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(2001)]
        void Save();
    }

    [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass : WshShell
    {
        [DispId(1002), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string pathLink);
    }
}
