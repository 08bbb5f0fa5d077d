/*
 * A discovered server that carries a role bit mask; its role queries pass the major version with
 * the mask to CExchRoleChecker so the matching bit layout is used.
 */
using System;
using PRINELOR.Exchange;

namespace MAPIConfigurationSupport
{
    public class CExchServer : CExchServerBase
    {
        
        public CExchServer()
        {
        }
        
        public CExchServer(string strFQDN, string strDn, CServerVersion version, int nRoles)
        {
            FQDN = strFQDN;
            Dn = strDn;
            Version = version;
            Roles = nRoles;
        }
        public int Roles { get; set; }

        
        public bool IsMBXServer()
        {
            return CExchRoleChecker.MailboxRoleInstalled(Version.MajorVersion, Roles);
        }
        public bool IsCASServer()
        {
            return CExchRoleChecker.CASRoleInstalled(Version.MajorVersion, Roles);
        }
        public bool IsBackendServer()
        {
            // Only a mask of exactly zero counts; this is the test the 2003 family uses to choose
            // its access servers.
            return (Roles == 0);
        }
    }
}
