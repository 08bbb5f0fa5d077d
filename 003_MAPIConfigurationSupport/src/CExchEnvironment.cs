/*
 * Builds, once per process, a map from Exchange product family to the servers found in Active
 * Directory, and answers queries over it. The first read of Instance runs the constructor, which
 * clears the map and files each server from CADSearcher.EnumExchangeServers under the family
 * derived from its version string. GetAllServers flattens every family, while GetMAPIAccessServers
 * asks each family for its own choice of access servers and joins the results. The map is filled
 * only in the constructor, so every later read sees the servers found on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINELOR.Exchange;
using PRINELOR.Exchange.LogFile;

namespace MAPIConfigurationSupport
{
    public class CExchEnvironment : Dictionary<ExchangeServerVersion , CExchFamily>
    {
        private CExchEnvironment()
        {
            Investigate();
        }

        private static CExchEnvironment m_instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Double-checked lock: once the instance exists, the outer null test skips the lock, and
        /// the inner test keeps two threads that both saw null from each running discovery.
        /// </summary>
        public static CExchEnvironment Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (padlock)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new CExchEnvironment();
                        }
                    }
                }
                return m_instance;
            }
            private set
            {
                m_instance = value;
            }
        }

        private void Investigate()
        {
            //Investigate environment
            CLogFile.Instance.LogInfo("Start investigating the Exchange environment");
            Clear();
            foreach (CExchServerBase srv in CADSearcher.EnumExchangeServers())
            {
                Add(srv);
            }
            // The logged number is the count of families (dictionary keys), not of servers.
            CLogFile.Instance.LogInfo(string.Format("Discovered {0} Exchange families in environment.", this.Count));
        }



        /// <summary>
        /// Families come in dictionary enumeration order, and each family's servers in the order
        /// Add appended them.
        /// </summary>
        public List<CExchServerBase> GetAllServers()
        {
            List<CExchServerBase> lstAllServers = new List<CExchServerBase>();
            foreach (CExchFamily family in m_instance.Values)
            {
                lstAllServers.AddRange(family);
            }
            return lstAllServers;
        }

        /// <summary>
        /// Servers with a null Version are dropped and appear in no query. A family list is created
        /// the first time a server maps to that family: the first 2010 server creates the 2010
        /// entry, and later 2010 servers are appended to it.
        /// </summary>
        private void Add(CExchServerBase server)
        {
            if (server.Version == null) return;

            ExchangeServerVersion family = ExchangeServerVersionMapper.GetExchangeVersion(server.Version.ToString());
            if (!this.Keys.Contains(family))
            {
                this[family] = new CExchFamily(family);
            }
            this[family].Add(server);
        }



        /// <summary>
        /// Each family applies its own rule, so a mixed environment can return 2007 mailbox servers
        /// and 2013 CAS servers together in one list.
        /// </summary>
        public List<CExchServerBase> GetMAPIAccessServers()
        {
            List<CExchServerBase> allMAPIServers = new List<CExchServerBase>();
            // For every Exchange family generate list of suitable servers (MAPI access servers)
            foreach (CExchFamily f in m_instance.Values)
            {
                // Generate list of suitable servers
                List<CExchServerBase> mapiServers = f.GetMAPIAccessServers();
                // Add the list to existing MAPI servers
                allMAPIServers.AddRange(mapiServers);
            }
            return allMAPIServers;
        }
    }
}
