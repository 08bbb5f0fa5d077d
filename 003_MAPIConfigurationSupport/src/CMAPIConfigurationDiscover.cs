/*
 * Exposes Exchange discovery to COM clients: user lookup in Active Directory, server enumeration,
 * and choice of the servers and Autodiscover details a MAPI profile needs. Log messages reach COM
 * subscribers through the OnMessage event, which Init hands to CLogFile. Server data comes from
 * the CExchEnvironment singleton, so the first call that touches it runs discovery and later calls
 * share that result. GetMapiConfigData resolves an environment made only of 2003 servers from
 * directory data. Any other environment tries Autodiscover first and falls back to each family's
 * access servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using PRINELOR.Exchange;
using PRINELOR.Exchange.LogFile;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using System.DirectoryServices;
using System.Security.Principal;
using System.Net.Sockets;

namespace MAPIConfigurationSupport
{
    /// <summary>
    /// Shared signature of the OnMessage event and the IComEvents sink method, so each log line
    /// reaches COM clients with an error flag.
    /// </summary>
    [ComVisible(true)]
    public delegate void OnMessageDelegate(string strMsg, bool bIsError);

    /// <summary>
    /// ComSourceInterfaces binds the OnMessage event to the IComEvents method of the same name, and
    /// that is how COM sinks receive it.
    /// </summary>
    [ComSourceInterfaces(typeof(IComEvents))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AF50169D-D3F4-30B6-AFEC-3E057A2FC521")]
    [ComVisible(true)]
    public class CMAPIConfigurationDiscover
    {
        public event OnMessageDelegate OnMessage;


        public CMAPIConfigurationDiscover()
        {
        }

        [ComVisible(true)]
        public void Init()
        {
            // The event's current delegate is passed as a value, and delegates are immutable, so
            // handlers added after Init are not part of what CLogFile receives. Subscribe before
            // calling Init.
            CLogFile.Instance.Init(OnMessage);
        }
        
        [ComVisible(true)]
        public void GetUserData(string strUserDn, out SExchUserData userData)
        {
            // Only Dn is set before the lookup; CADSearcher gets the struct by ref to fill the
            // rest.
            userData = new SExchUserData();
            userData.Dn = strUserDn;
            CADSearcher.GetUserData(ref userData);
        }
        
        [ComVisible(true)]
        public void GetMapiConfigData(string strUserDn, out SExchUserData userData, [MarshalAs(UnmanagedType.SafeArray)] out SExchServerData[] accessServers, out SPublicFoldersData sPFData, [MarshalAs(UnmanagedType.SafeArray)] out SExchServerData[] allServers, out string strAutodiscoverUrl)
        {
            strAutodiscoverUrl = "";
            // A null or empty DN is logged and thrown as a plain Exception before any directory or
            // server work.
            if (String.IsNullOrEmpty(strUserDn))
            {
                string strError = string.Format("User's distinguished name cannot be empty {0}.", strUserDn);
                CLogFile.Instance.LogError(strError);
                throw new Exception(strError);
            }

            // Callers get these defaults for any value a branch leaves unset. sPFData stays empty
            // on the 2003 path, and strAutodiscoverUrl stays empty unless Autodiscover succeeds.
            accessServers = new SExchServerData[] { };
            allServers = new SExchServerData[] { };
            sPFData = new SPublicFoldersData();

            userData = new SExchUserData();
            userData.Dn = strUserDn;
            CADSearcher.GetUserData(ref userData);

            // A user with no mail address in Active Directory stops here, after the lookup but
            // before any server enumeration.
            if (string.IsNullOrEmpty(userData.MailboxAddress))
            {
                string strError = string.Format("\"mail\" attribute not found in AD for user {0}.", strUserDn);
                CLogFile.Instance.LogError(strError);
                throw new Exception(strError);
            }

            // Enumerate all Exchange servers in environment
            List<CExchServerBase> allServersList = CExchEnvironment.Instance.GetAllServers();
            // allServers is filled the same way on every branch, whichever access-server rule is
            // used afterwards.
            List<SExchServerData> svrs = new List<SExchServerData>();
            foreach (var srv in allServersList)
            {
                svrs.Add(srv.GetCOMSimple());
            }
            allServers = svrs.ToArray();

            // The check needs exactly one family key, and it must be 2003. A mix of 2003 with any
            // newer family, or an environment with no families, takes the Autodiscover branch.
            if (CExchEnvironment.Instance.Keys.Count == 1 && 
                CExchEnvironment.Instance.Keys.First() == ExchangeServerVersion.EX_VERSION_2003)
            {
                CLogFile.Instance.LogInfo("Exchange environment is homogenic Exchange Server 2003. Trying to choose MAPI access server...");

                List<CExchServerBase> backendServers = CExchEnvironment.Instance.GetMAPIAccessServers();
                List<SExchServerData> backendSvrs = new List<SExchServerData>();
                foreach (var srv in backendServers)
                {
                    backendSvrs.Add(srv.GetCOMSimple());
                }

                // Trying to select the server in user's home location
                string strHomeServer = userData.HomeServerFQDN;
                // The FQDN comparison is ordinary case-sensitive string equality. A miss falls
                // through to returning every back-end server.
                CExchServerBase selectedServer = backendServers.Where(s => s.FQDN == strHomeServer).FirstOrDefault();
                if (selectedServer != null)
                {
                    CLogFile.Instance.LogInfo(string.Format("Selected MAPI access server: {0}", selectedServer.FQDN));
                    accessServers = new SExchServerData[]{ selectedServer.GetCOMSimple()};
                }
                else
                {
                    CLogFile.Instance.LogInfo("None of back-end servers fit to user's homeServer");
                    accessServers = backendSvrs.ToArray(); // Return all back-end servers
                }
            }
            else // Either mixed Exchange 2007/2010/2013 or homogenic Exchange 2007/2010/2013/2016
            {
                CAutodiscover autodiscover = new CAutodiscover();
                SExchServerData publishedServer = new SExchServerData();

                CLogFile.Instance.LogInfo("Trying to get MAPI access server from Autodiscover");
                // Discover receives userData, publishedServer and sPFData by reference. Its
                // boolean result decides whether the published server or the environment-wide list
                // is returned.
                if (autodiscover.Discover(ref userData, ref publishedServer, ref sPFData) == false)
                {
                    CLogFile.Instance.LogInfo("Locating all MAPI access servers in environment...");

                    // This fallback uses the same selection as EnumMAPIAccessServers: one entry
                    // per access server of each family, each one logged.
                    List<CExchServerBase> mapiServers = CExchEnvironment.Instance.GetMAPIAccessServers();
                    List<SExchServerData> svrs2 = new List<SExchServerData>();
                    foreach (var srv in mapiServers)
                    {
                        svrs2.Add(srv.GetCOMSimple());
                        CLogFile.Instance.LogInfo(string.Format("\tFQDN: {0}, \r\n\tdn: {1} \r\n\tVersion: {2}", srv.FQDN, srv.Dn, srv.Version));
                    }

                    accessServers = svrs2.ToArray();
                }
                else
                {
                    List<SExchServerData> svrs2 = new List<SExchServerData>();
                    LogAutodiscoverResponse(sPFData, publishedServer);
                    // On success the caller gets exactly one access server, plus the Autodiscover
                    // URL, which is set only on this path.
                    svrs2.Add(publishedServer);
                    accessServers = svrs2.ToArray();

                    strAutodiscoverUrl = autodiscover.AutodiscoverUrl;
                }
            }
        }

        [ComVisible(true)]
        public void EnumExchangeServers([MarshalAs(UnmanagedType.SafeArray)] out SExchServerData[] servers)
        {
            // Reading Instance here runs discovery if no earlier call has done so.
            List<CExchServerBase> allServersList = CExchEnvironment.Instance.GetAllServers();
            List<SExchServerData> svrs = new List<SExchServerData>();
            foreach (var srv in allServersList)
            {
                svrs.Add(srv.GetCOMSimple());
            }
            servers = svrs.ToArray();
        }


        [ComVisible(true)]
        public void GetPublicFoldersMailboxData(string strUserDn, out SPublicFoldersData data)
        {
            // The DN is passed straight through; an empty value is not rejected here as it is in
            // GetMapiConfigData.
            data = CADSearcher.GetPublicFoldersMailboxData(strUserDn);
        }

        /// <summary>
        /// Logging only; it runs on the Autodiscover success path before the published server is
        /// returned.
        /// </summary>
        private void LogAutodiscoverResponse(SPublicFoldersData PFData, SExchServerData serverData)
        {
            CLogFile.Instance.LogInfo("Received valid response from Autodiscover:");
            CLogFile.Instance.LogInfo(string.Format("\tFQDN: {0}", serverData.FQDN));
            CLogFile.Instance.LogInfo(string.Format("\tDn: {0}", serverData.Dn));
            CLogFile.Instance.LogInfo(string.Format("\tFamily: {0}", serverData.Version));

            CLogFile.Instance.LogInfo("Public Folders data:");
            CLogFile.Instance.LogInfo(string.Format("\tPublicFolderInformation: {0}", PFData.PFMailboxAddress));
            CLogFile.Instance.LogInfo(string.Format("\tUser mailbox address: {0}", PFData.UserMailboxAddress));
            CLogFile.Instance.LogInfo(string.Format("\tUser DN: {0}", PFData.UserDn));
            CLogFile.Instance.LogInfo(string.Format("\tInternalMailboxServerDn: {0}", PFData.InternalMailboxServerDn));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcClientServer: {0}", PFData.InternalRpcClientServer));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcHttpConnectivityRequiresSsl: {0}", PFData.InternalRpcHttpConnectivityRequiresSsl));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcHttpServer: {0}", PFData.InternalRpcHttpServer));
        }


        [ComVisible(true)]
        public void EnumMAPIAccessServers([MarshalAs(UnmanagedType.SafeArray)] out SExchServerData[] servers)
        {
            CLogFile.Instance.LogInfo("Locating all MAPI access servers in environment...");
            // Same selection as the Autodiscover fallback in GetMapiConfigData, but with no user
            // lookup first.
            List<CExchServerBase> mapiServers = CExchEnvironment.Instance.GetMAPIAccessServers();
            List<SExchServerData> svrs = new List<SExchServerData>();
            foreach (var srv in mapiServers)
            {
                svrs.Add(srv.GetCOMSimple());
                CLogFile.Instance.LogInfo(string.Format("\tFQDN: {0}, \r\n\tdn: {1} \r\n\tVersion: {2}", srv.FQDN, srv.Dn, srv.Version));
            }
            servers = svrs.ToArray();
        }
    }
}
