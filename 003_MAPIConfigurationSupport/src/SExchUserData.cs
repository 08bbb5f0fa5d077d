/*
 * User record exchanged with COM. CADSearcher fills it from Active Directory, starting from the Dn
 * field.
 */
using System;
using System.Runtime.InteropServices;

namespace MAPIConfigurationSupport
{
    [ComVisible(true)]
    [Guid("0CE4463C-2955-361D-9938-DE97E115A1E0")]
    [StructLayout(LayoutKind.Sequential)]
    public struct SExchUserData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Dn;
        [MarshalAs(UnmanagedType.BStr)]
        public string MailboxAddress;
        [MarshalAs(UnmanagedType.BStr)]
        public string MailboxGuid;

        [MarshalAs(UnmanagedType.BStr)]
        public string HomeServerLegacyExchangeDn;
        [MarshalAs(UnmanagedType.BStr)]
        public string HomeServerFQDN;

        /// <summary>
        /// Marshalled as a one-byte value, unlike the four-byte BOOL used in SPublicFoldersData.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool HiddenFromMailboxList;
    }
}
