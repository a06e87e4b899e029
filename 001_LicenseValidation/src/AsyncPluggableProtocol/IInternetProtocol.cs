/*
 * Lets managed code implement or call urlmon's protocol object through COM interop, with each
 * parameter marshalled to its native shape.
 */
using System;
using System.Runtime.InteropServices;

namespace AsyncPluggableProtocol
{
    /// <summary>
    /// urlmon protocol object. The first six methods are those of IInternetProtocolRoot, which it
    /// extends; methods stay in vtable order.
    /// </summary>
    [ComImport]
    [Guid("79eac9e4-baf9-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocol
    {
        /// <summary>
        /// The sink and bind-info arrive as raw IntPtr pointers, so no COM wrapper objects are
        /// created for them.
        /// </summary>
        void Start([In, MarshalAs(UnmanagedType.LPWStr)] string szUrl, [In] IntPtr pOIProtSink, [In] IntPtr pOIBindInfo, [In] uint grfPI, [In] IntPtr dwReserved);

        void Continue([In] ref PROTOCOLDATA pProtocolData);

        void Abort([In] int hrReason, [In] uint dwOptions);

        void Terminate([In] uint dwOptions);

        void Suspend();

        void Resume();

        /// <summary>
        /// PreserveSig hands back Read's HRESULT as an int instead of throwing, so non-error status
        /// codes reach the caller.
        /// </summary>
        [PreserveSig]
        int Read([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pv, [In] uint cb, [Out] out uint pcbRead);

        void Seek([In] LARGE_INTEGER dlibMove, [In] uint dwOrigin, [Out] out ULARGE_INTEGER plibNewPosition);

        void LockRequest([In] uint dwOptions);

        void UnlockRequest();
    }
}
