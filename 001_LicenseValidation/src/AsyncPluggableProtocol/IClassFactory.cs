using System;
using System.Runtime.InteropServices;

namespace AsyncPluggableProtocol
{
    /// <summary>
    /// COM class factory that urlmon asks for protocol objects. Methods stay in vtable order.
    /// </summary>
    [ComImport]
    [Guid("00000001-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        void CreateInstance(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
            [In] ref Guid riid,
            [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);

        void LockServer([In] bool fLock);
    }
}
