/*
 * Declares the managed view of the urlmon internet session COM interface, which
 * NativeMethods.CoInternetGetSession returns and through which a class factory can be registered
 * to handle a URL protocol name.
 */
using System;
using System.Runtime.InteropServices;

namespace AsyncPluggableProtocol
{
    /// <summary>
    /// The interface derives directly from IUnknown, so the order of the methods below must match
    /// the native vtable; reordering or removing one sends calls to the wrong slot.
    /// </summary>
    [ComImport]
    [Guid("79eac9e7-baf9-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSession
    {
        /// <summary>
        /// The patterns argument is a single string passed by reference, so at most one pattern
        /// reaches the native array.
        /// </summary>
        void RegisterNameSpace(
            [In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
            [In] ref Guid rclsid,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol,
            int cPatterns,
            [In, MarshalAs(UnmanagedType.LPWStr)] ref string ppwzPatterns,
            int dwReserved);

        void UnregisterNameSpace(
            [In, MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszProtocol);

        void RegisterMimeFilter(
            [In] IntPtr pCF,
            [In] ref Guid rclsid,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwzType);

        void UnregisterMimeFilter(
            [In] IntPtr pCF,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pwzType);

        void CreateBinding(
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPWStr)] string szUrl,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
            [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppunk,
            [Out] out IInternetProtocol ppOInetProt,
            [In] int dwOption);

        void SetSessionOption(
            [In] int dwOption,
            [In] IntPtr pBuffer,
            [In] int dwBufferLength,
            [In] int dwReserved);

        void GetSessionOption(
            [In] int dwOption,
            IntPtr pBuffer,
            [In, Out] ref int pdwBufferLength,
            [In] int dwReserved);
    }
}
