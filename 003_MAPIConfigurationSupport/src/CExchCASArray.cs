/*
 * A server entry with no role mask; its constructor stores the FQDN and DN and passes the numeric
 * version to CServerVersion as uppercase hexadecimal text.
 */
using System;
using PRINELOR.Exchange;

namespace MAPIConfigurationSupport
{
    public class CExchCASArray : CExchServerBase
    {
        public CExchCASArray()
        {
        }
        public CExchCASArray(string strFQDN, string strDn, Int64 lVersion = 0x7383807B)
        {
            FQDN = strFQDN;
            Dn = strDn;
            Version = new CServerVersion(lVersion.ToString("X"));
        }
    }
}
