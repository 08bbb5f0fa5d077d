/*
 * Public folder and RPC connection details returned to COM. They are filled by Autodiscover or by
 * CADSearcher.GetPublicFoldersMailboxData, and stay at default values when GetMapiConfigData takes
 * the 2003 path.
 */
using System;
using System.Runtime.InteropServices;

namespace MAPIConfigurationSupport
{
    [ComVisible(true)]
    [Guid("4CCB5BF8-B64A-479C-A5DD-FAAAFC2E0FA6")]
    [StructLayout(LayoutKind.Sequential)]
    public struct SPublicFoldersData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string PFMailboxAddress;
        [MarshalAs(UnmanagedType.BStr)]
        public string UserMailboxAddress;
        [MarshalAs(UnmanagedType.BStr)]
        public string InternalMailboxServerDn;
        [MarshalAs(UnmanagedType.BStr)]
        public string InternalRpcClientServer;
        [MarshalAs(UnmanagedType.BStr)]
        public string InternalRpcHttpServer;
        [MarshalAs(UnmanagedType.BStr)]
        public string UserDn;
        /// <summary>
        /// UnmanagedType.Bool is the four-byte Win32 BOOL, so native readers need a 32-bit field
        /// here.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool InternalRpcHttpConnectivityRequiresSsl;
    }
}
