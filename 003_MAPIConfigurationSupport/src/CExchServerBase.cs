/*
 * Common FQDN, DN and version of every discovered server, plus conversion to the flat struct
 * returned across COM.
 */
using System;
using PRINELOR.Exchange;

namespace MAPIConfigurationSupport
{
    public abstract class CExchServerBase
    {
        public string FQDN { get; set; }
        public string Dn { get; set; }
        public CServerVersion Version { get; set; }

        public SExchServerData GetCOMSimple()
        {
            // The struct's Version is the family enum as an int (for example 2010), not the raw
            // server version. A null Version throws here.
            return new SExchServerData(this.FQDN, this.Dn, (int)ExchangeServerVersionMapper.GetExchangeVersion(this.Version.ToString()));
        }

    }
}
