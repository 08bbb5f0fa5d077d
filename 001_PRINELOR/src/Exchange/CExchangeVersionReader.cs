/*
 * Finds the Exchange server object with a given name in an Active Directory configuration
 * partition and turns its versionNumber into a CServerVersion. Every constructor fills the server
 * and domain names and then calls Proceed at once, so Value is final as soon as construction ends.
 * Proceed starts at rootDSE, reads the configuration naming context, lists all
 * msExchExchangeServer objects and stops at the first one whose name matches. When no object
 * matches, or the lookup throws, Value keeps the default CServerVersion.
 */
using System;
using PRINELOR.Exchange;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;

namespace PRINELOR.Exchange
{
    public class CExchangeVersionReader
    {
        /// <summary>
        /// Uses the local host name as the server to look for. Domain.GetCurrentDomain runs outside
        /// Proceed's try block, so on a machine with no current domain its exception reaches the
        /// caller.
        /// </summary>
        public CExchangeVersionReader()
        {
            m_strServerName = System.Net.Dns.GetHostName();
            m_strDomainName = Domain.GetCurrentDomain().ToString();

            Proceed();
        }

        public CExchangeVersionReader(string strServerName)
        {
            m_strServerName = strServerName;
            m_strDomainName = Domain.GetCurrentDomain().ToString();

            Proceed();
        }
        public CExchangeVersionReader(string strServerName, string strDomainName)
        {
            m_strServerName = strServerName;
            m_strDomainName = strDomainName;

            Proceed();
        }
        public CServerVersion Value { get { return (m_result); } }

        /// <summary>
        /// Each using declaration disposes its directory object when the method exits, including on
        /// the early return inside the loop.
        /// </summary>
        protected void Proceed()
        {
            try
            {
                // get a reference to the root of the ldap tree 
                using DirectoryEntry rootDSE = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", m_strDomainName));

                // get a reference to the configuration section 
                using DirectoryEntry configRoot = new DirectoryEntry(string.Format("LDAP://{0}/{1}", m_strDomainName, rootDSE.Properties["configurationNamingContext"].Value.ToString()));

                // set our search scope to just look from the root down 
                using DirectorySearcher searcher = new DirectorySearcher(configRoot, "(&(objectClass=msExchExchangeServer))");

                // get all results returned 
                using SearchResultCollection results = searcher.FindAll();

                // loop through the results 
                foreach (SearchResult result in results)
                {
                    // get a reference to the server entry 
                    using DirectoryEntry de = result.GetDirectoryEntry();
                    string strServerName = de.Properties["name"].Value.ToString();

                    // Names are compared ignoring case, so "MAIL01" matches "mail01". Only the
                    // first match is used.
                    if (string.Equals(strServerName, m_strServerName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        System.Object oPropVal = de.Properties["versionNumber"].Value;
                        // The attribute value is converted to Int64 and written as uppercase hex
                        // without a prefix. For example, 0x1A2B becomes "1A2B" before it is passed
                        // to CServerVersion.
                        Int64 iPropVal = Convert.ToInt64(oPropVal);

                        m_result = new CServerVersion(iPropVal.ToString("X"));
                        return;
                    }
                }

            }
            catch (Exception e)
            {
                // Errors are only written to the console, and m_result keeps its default. A caller
                // cannot tell a failed lookup from a server that was not found.
                System.Console.WriteLine("\nError : " + e.Message);
            }

        }
        // Private members
        private string m_strDomainName;
        private string m_strServerName;

        /// <summary>
        /// Field initializers run before the constructor body, so this default is already in place
        /// when Proceed runs. Proceed replaces it only on a match.
        /// </summary>
        private CServerVersion m_result = new CServerVersion();
    }
}
