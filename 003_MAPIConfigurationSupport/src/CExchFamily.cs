/*
 * Holds the servers of one Exchange product family and picks which of them clients should use for
 * MAPI access. The family value set at construction selects the rule in GetMAPIAccessServers. The
 * private helpers filter the list by type, then by role tests on CExchServer, which defer to
 * CExchRoleChecker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINELOR.Exchange;

namespace MAPIConfigurationSupport
{
    public class CExchFamily : List<CExchServerBase>
    {
        //Generic list containing CExchServer objects.
        public ExchangeServerVersion ExchMajorVersion { get; private set; }
        public CExchFamily(ExchangeServerVersion nExchMajorVersion)
        {
            this.ExchMajorVersion = nExchMajorVersion;
        }

        public List<CExchServerBase> GetMAPIAccessServers()
        {
            // For 2007 the mailbox-role servers are chosen. For 2010, CAS array entries are
            // preferred and CAS servers are used only when the family has no array.
            switch (ExchMajorVersion)
            {
                case ExchangeServerVersion.EX_VERSION_2003://Backend servers are MAPI access servers
                    return BackendServers();
                case ExchangeServerVersion.EX_VERSION_2007:
                    return MBXServers();
                case ExchangeServerVersion.EX_VERSION_2010://CAS-Array or CAS Servers
                    if (CASArrays().Count() > 0)
                    {
                        return CASArrays();
                    }
                    else
                    {
                        return CASServers();
                    }
                // EX_VERSION_UNKNOWN also lands here, so servers with an unrecognised version are
                // judged by the CAS test.
                default: //2013 and 2016
                    return CASServers();
            }
        }

        private List<CExchServerBase> CASServers()
        {
            List<CExchServerBase> lstRet = new List<CExchServerBase>();
            // The type filter keeps the foreach cast from throwing on CExchCASArray entries. Those
            // entries have no role mask and never appear in role-based results.
            foreach (CExchServer srv in this.Where(s => s is CExchServer))
            {
                if (srv.IsCASServer()) lstRet.Add(srv);
            }
            return lstRet;
        }
        private List<CExchServerBase> MBXServers()
        {
            List<CExchServerBase> lstRet = new List<CExchServerBase>();
            foreach (CExchServer srv in this.Where(s => s is CExchServer))
            {
                if (srv.IsMBXServer()) lstRet.Add(srv);
            }
            return lstRet;
        }
        private List<CExchServerBase> CASArrays()
        {
            // Only CAS array entries are returned. A 2010 family with one array and three CAS
            // servers yields just the array from GetMAPIAccessServers.
            return this.Where(s => s is CExchCASArray).ToList<CExchServerBase>();
        }
        private List<CExchServerBase> BackendServers()
        {
            List<CExchServerBase>  lstRet = new List<CExchServerBase>();
            foreach (CExchServer srv in this.Where(s => s is CExchServer))
            {
                if (srv.IsBackendServer()) lstRet.Add(srv);
            }
            return lstRet;
        }
    }
}
