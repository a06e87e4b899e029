/*
 * Provides the P/Invoke entry for getting the urlmon internet session, plus sequential layouts
 * that mirror native structures passed across the COM boundary.
 */
using System;
using System.Runtime.InteropServices;

namespace AsyncPluggableProtocol
{
    public static class NativeMethods
    {
        /// <summary>
        /// The HRESULT comes back as the int result instead of being thrown, so a failure shows
        /// only by checking the returned value.
        /// </summary>
        [DllImport("urlmon.dll", EntryPoint = "CoInternetGetSession")]
        internal static extern int CoInternetGetSession(
            int dwSessionMode,
            out IInternetSession ppIInternetSession,
            int dwReserved);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct LARGE_INTEGER
	{
		public long QuadPart;
	}

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct ULARGE_INTEGER
	{
		public ulong QuadPart;
	}

    public struct PROTOCOLDATA
    {
        private readonly uint grfFlags;
        private readonly uint dwState;
        private readonly IntPtr pData;
        private readonly uint cbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    [ComConversionLoss]
    public struct SECURITY_ATTRIBUTES
    {
        public uint nLength;
        [ComConversionLoss]
        public IntPtr lpSecurityDescriptor;
        public int bInheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STGMEDIUM
    {
        public uint tymed;

        /// <summary>
        /// One pointer-sized field covers the native union; tymed tells how to read it.
        /// </summary>
        public IntPtr unionmember;

        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnkForRelease;
    }
}
