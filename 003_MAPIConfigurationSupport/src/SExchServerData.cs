/*
 * Flat server record returned to COM clients in SAFEARRAYs, with its strings marshalled as BSTRs
 * in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace MAPIConfigurationSupport
{
    [ComVisible(true)]
    [Guid("93F42ADE-9D43-381D-AEED-99610AC7BF80")]
    [StructLayout(LayoutKind.Sequential)]
    public struct SExchServerData
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string FQDN;
        [MarshalAs(UnmanagedType.BStr)]
        public string Dn;
        /// <summary>
        /// Holds the family year from ExchangeServerVersion (for example 2013), or 0 for an unknown
        /// version.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int Version;
        public SExchServerData(string strName, string strDn, int nMajorVer)
        {
            FQDN = strName;
            Dn = strDn;
            Version = nMajorVer;
        }
    }
}
