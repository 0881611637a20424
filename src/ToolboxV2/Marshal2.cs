/*
 * Finds a COM object that is already running on Windows. The ProgID is turned into a CLSID through
 * ole32, and oleaut32 then returns the active object registered under that CLSID. Either failing
 * HRESULT is raised as an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace CORE.Operations
{
    // Marshal.GetActiveObject is gone from .NET Core: the running COM object registered under a ProgID.
    public static class Marshal2
    {
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CLSIDFromProgID(string progId, out Guid clsid);

        [DllImport("oleaut32.dll")]
        private static extern int GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object obj);

        public static object GetActiveObject(string progId)
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("COM objects are only found on Windows");
            Marshal.ThrowExceptionForHR(CLSIDFromProgID(progId, out Guid clsid));
            Marshal.ThrowExceptionForHR(GetActiveObject(ref clsid, IntPtr.Zero, out object obj));
            return obj;
        }
    }
}
