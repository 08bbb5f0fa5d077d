/*
 * Reads Exchange configuration from Active Directory over LDAP: the Exchange servers and CAS
 * arrays of the forest, the mailbox data of one user, and the data needed to reach the public
 * folders mailbox. Each public method first asks RootDSE for a naming context through
 * GetConfigurationPath, binds a DirectoryEntry to it and runs a subtree DirectorySearcher. User
 * objects are searched under the default naming context, while servers and RPC over HTTP virtual
 * directories are searched under the configuration naming context. Attribute values are read
 * through small helpers that yield an empty string or zero when an attribute is missing. Most
 * failures are logged rather than thrown, which leaves the returned data partly filled. Server
 * host names are built by appending the local machine's DNS domain name to the AD name attribute.
 */
using C2Common.LogFile;
using PRINELOR.Exchange;
using PRINELOR.Exchange.LogFile;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace MAPIConfigurationSupport
{
    public class CADSearcher
    {
        /// <summary>
        /// With a nonzero PageSize the searcher requests results in pages of this many entries, so
        /// result sets larger than the server's size limit are still returned in full.
        /// </summary>
        protected const int m_iPageSize = 100; //exchange default ad result page size
        #region public Methods
        /// <summary>
        /// Lists the Exchange server objects under the configuration naming context. The list holds
        /// one entry per object that LocalizeServers could turn into a descriptor, so it is empty
        /// rather than null when none are usable.
        /// </summary>
        public static List<CExchServerBase> EnumExchangeServers()
        {
            string strConfigurationContext = GetConfigurationPath("configurationNamingContext");
            using DirectoryEntry domain = new DirectoryEntry("LDAP://" + strConfigurationContext);
            List<CExchServerBase> result = new List<CExchServerBase>();
            result.AddRange(LocalizeServers(domain));
            return result;
        }

        /// <summary>
        /// Looks up the user by userData.Dn and fills its mailbox address, mailbox GUID, home
        /// server legacy DN and FQDN, and hidden flag. Each field is overwritten only when its
        /// attribute is present, so on a failed lookup the caller's values stay as they were. The
        /// one exception is HiddenFromMailboxList, which is reset to false once the user is found.
        /// </summary>
        public static void GetUserData(ref SExchUserData userData)
        {
            CLogFile.Instance.LogInfo(string.Format("Getting user dependent data from AD for {0}.", userData.Dn));



            string strContext = GetConfigurationPath("defaultNamingContext");
            using (DirectoryEntry domain = new DirectoryEntry("LDAP://" + strContext))
            using (DirectorySearcher searcher = new DirectorySearcher(domain))
            {
                searcher.SearchScope = SearchScope.Subtree;

                //Need to change that to false, otherwise the searchresult proerpties hold special value types and cause issues when
                //they are used later (such as a mailbox guid byte[]).
                //the searchresult collection seems to be cached and so there is no problem if it is false. 
                //Only a few thread and performance loss can be expected.
                searcher.CacheResults = false;

                searcher.PropertiesToLoad.Add("msExchMailboxGuid");
                searcher.PropertiesToLoad.Add("msExchHomeServerName");
                searcher.PropertiesToLoad.Add("mail");
                searcher.PropertiesToLoad.Add("msExchHideFromAddressLists");

                searcher.PageSize = m_iPageSize;

                string strQuery = userData.Dn;

                int iPos = strQuery.IndexOf("//");
                if (iPos >= 0)
                {
                    strQuery = strQuery.Substring(iPos + 2);

                    iPos = strQuery.IndexOf('/');
                    if (iPos >= 0)
                    {
                        strQuery = strQuery.Substring(iPos + 1);
                    }
                }

                // The DN is escaped before it is placed in the filter, so parentheses or asterisks
                // inside it, such as a CN containing "(x)", are matched literally instead of
                // changing the filter's structure.
                string strFilter = string.Format("(&(objectCategory=person)(distinguishedName={0})(objectClass=user))", EscapeLdapFilterValue(strQuery));
                searcher.Filter = strFilter;

                SearchResult result = searcher.FindOne();

                if (result == null)
                {
                    CLogFile.Instance.LogError("Couldn't find user object in AD.");
                    return;
                }
                if (string.IsNullOrEmpty(result.Path))
                {
                    CLogFile.Instance.LogError("Couldn't find user object in AD. DNPath is empty.");
                    return;
                }

                ResultPropertyValueCollection propertyCollection = result.Properties["mail"];
                if (propertyCollection.Count > 0)
                    userData.MailboxAddress = propertyCollection[0] as string;
                else
                    CLogFile.Instance.LogError("User object found but couldn't find mail attribute");

                propertyCollection = result.Properties["msExchMailboxGuid"];
                if (propertyCollection.Count > 0)
                {
                    byte[] mailboxGUID = propertyCollection[0] as byte[];

                    // The attribute holds the 16 raw GUID bytes. The Guid is formatted in its
                    // default dashed form and suffixed with the local machine's DNS domain, giving
                    // for example "<guid>@corp.example".
                    Guid guidMailboxGUID = new Guid(mailboxGUID);
                    userData.MailboxGuid = guidMailboxGUID.ToString();
                    userData.MailboxGuid += string.Format("@{0}", IPGlobalProperties.GetIPGlobalProperties().DomainName);
                }
                else
                {
                    CLogFile.Instance.LogError("User object found but couldn't find msExchMailboxGuid attribute");
                }

                propertyCollection = result.Properties["msExchHomeServerName"];
                if (propertyCollection.Count > 0)
                {
                    userData.HomeServerLegacyExchangeDn = propertyCollection[0] as string;
                    Trace.WriteLine(string.Format("homeServer legacyExchangeDn {0}", userData.HomeServerLegacyExchangeDn));

                    // HomeServerName returns an empty string on any lookup failure, so in that
                    // case HomeServerFQDN keeps its previous value.
                    string strHomeServerFQDN = HomeServerName(userData.HomeServerLegacyExchangeDn);
                    if (!string.IsNullOrEmpty(strHomeServerFQDN))
                        userData.HomeServerFQDN = strHomeServerFQDN;
                }
                else
                    CLogFile.Instance.LogError("User object found but couldn't find msExchHomeServerName attribute");

                // The flag is reset before reading because an absent msExchHideFromAddressLists
                // attribute means the user is shown. A present value is expected to be a boolean,
                // as the cast below requires.
                userData.HiddenFromMailboxList = false;
                propertyCollection = result.Properties["msExchHideFromAddressLists"];
                if (propertyCollection.Count > 0)
                {
                    bool hidden = (bool)propertyCollection[0];
                    userData.HiddenFromMailboxList = hidden;
                }
                CLogFile.Instance.LogInfo(string.Format("Successfully collected user data\r\n\tMailbox guid: {0} \r\n\tHome Server FQDN: {1} \r\n\tHome Server LegacyExchangeDn: {2}",
                    userData.MailboxGuid, userData.HomeServerFQDN, userData.HomeServerLegacyExchangeDn));
            }
        }
        #endregion

        #region privateMethods
        /// <summary>
        /// Resolves a server's legacyExchangeDN to a host name by searching msExchExchangeServer
        /// objects in the configuration naming context for that exact value, then appending the
        /// local DNS domain to the name attribute. For example, name "EX01" gives
        /// "EX01.corp.example". Returns an empty string when the server or its name is not found.
        /// </summary>
        private static string HomeServerName(string strLegacyExchangeDn)
        {

            CLogFile.Instance.LogInfo(string.Format("Trying to open Home Server from AD based on legacyExchangeDn: {0}", strLegacyExchangeDn));
            string strHomeServer = "";
            string strContext = GetConfigurationPath("configurationNamingContext");
            using (DirectoryEntry domain = new DirectoryEntry("LDAP://" + strContext))
            using (DirectorySearcher searcher = new DirectorySearcher(domain))
            {
                searcher.SearchScope = SearchScope.Subtree;
                searcher.CacheResults = false; //Need to change that to false, otherwise the searchresult proerpties hold special value types and cause issues when
                //they are used later (such as a mailbox guid byte[]). the searchresult collection seems to be cached and so there is no problem if it is false. Only a few thread and performance loss can be expected.
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("name");

                string strFilter = string.Format("(&(objectClass=msExchExchangeServer)(legacyExchangeDN={0}))", EscapeLdapFilterValue(strLegacyExchangeDn));
                searcher.Filter = strFilter;

                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    CLogFile.Instance.LogError("Home server not found");
                    return strHomeServer;
                }
                ResultPropertyValueCollection collection = result.Properties["name"];
                if (collection.Count < 1)
                {
                    CLogFile.Instance.LogError("Home server found, but does not contain name attribute.");
                    return strHomeServer;
                }
                strHomeServer = collection[0] as string;
                strHomeServer += string.Format(".{0}", IPGlobalProperties.GetIPGlobalProperties().DomainName);
            }
            CLogFile.Instance.LogInfo("Home Server name succesfully read");
            return strHomeServer;
        }

        /// <summary>
        /// Runs one paged FindAll for msExchExchangeServer objects below domainEntry and turns each
        /// hit into a CExchCASArray or a CExchServer. Each result is handled in its own try block,
        /// so an entry whose attributes cannot be read or converted is logged and skipped while the
        /// rest are still collected.
        /// </summary>
        private static List<CExchServerBase> LocalizeServers(DirectoryEntry domainEntry)
        {
            List<CExchServerBase> servers = new List<CExchServerBase>();

            using (DirectorySearcher searcher = new DirectorySearcher(domainEntry))
            {
                searcher.SearchScope = SearchScope.Subtree;
                searcher.CacheResults = false; //Need to change that to false, otherwise the searchresult proerpties hold special value types and cause issues when
                //they are used later (such as a mailbox guid byte[]). the searchresult collection seems to be cached and so there is no problem if it is false. Only a few thread and performance loss can be expected.
                searcher.PropertiesToLoad.Add("name");
                searcher.PropertiesToLoad.Add("distinguishedName");
                searcher.PropertiesToLoad.Add("versionNumber");
                searcher.PropertiesToLoad.Add("msExchCurrentServerRoles");
                searcher.PropertiesToLoad.Add("objectClass");
                searcher.PropertiesToLoad.Add("serialNumber");
                searcher.PropertiesToLoad.Add("serverRole");
                searcher.PageSize = m_iPageSize;
                string strFilter = "(&(objectClass=msExchExchangeServer))";
                searcher.Filter = strFilter;
                using (SearchResultCollection results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        try
                        {
                            CLogFile.Instance.LogInfo("Trying to create a server descriptor from object found by SearchDirectory...");
                            if (string.IsNullOrEmpty(result.Path))
                            {
                                CLogFile.Instance.LogError("Couldn't create a server descriptor. DNPath is empty.");
                                continue;
                            }
                            string strName = GetStringValueFromSearchResult(result, "name");
                            // The host name is the AD name plus the local machine's DNS domain,
                            // e.g. "EX01" becomes "EX01.corp.example". A missing name attribute
                            // gives just ".corp.example".
                            strName = strName + "." + IPGlobalProperties.GetIPGlobalProperties().DomainName;
                            string strDn = GetStringValueFromSearchResult(result, "distinguishedName");

                            // Objects that also carry the msExchClientAccessArray class are
                            // treated as CAS arrays. They get a fixed version value and no role
                            // lookup.
                            if (result.Properties["objectClass"].Contains("msExchClientAccessArray"))
                            {
                                //found a CAS Array
                                CLogFile.Instance.LogInfo(string.Format("Creating CAS Array descriptor from object:\r\n\tFQDN: {0} \r\n\tdn: {1}", strName, strDn));
                                servers.Add(new CExchCASArray(strName, strDn, 1937997947L));
                            }
                            else
                            {
                                long lVersionNumber = GetLongValueFromSearchResult(result, "versionNumber");
                                string strSerialNumber = GetStringValueFromSearchResult(result, "serialNumber");
                                CServerVersion version = ResolveVersion(lVersionNumber, strSerialNumber);
                                int iRoles = 0;
                                // Servers whose resolved major version is 6 keep their roles in
                                // serverRole, and all others are read from
                                // msExchCurrentServerRoles. A missing attribute gives 0 roles.
                                if (version.MajorVersion == 6)
                                    iRoles = (int)GetLongValueFromSearchResult(result, "serverRole");
                                else
                                    iRoles = (int)GetLongValueFromSearchResult(result, "msExchCurrentServerRoles");
                                CLogFile.Instance.LogInfo(string.Format("Creating Exchange Server descriptor from object:\r\n\tFQDN: {0} \r\n\tdn: {1} \r\n\tserialNo: {2} \r\n\tversionNumber: {3} \r\n\troles: {4} \r\n\tVersion: {5}",
                                    strName, strDn, strSerialNumber, lVersionNumber, iRoles, version.ToString()));
                                servers.Add(new CExchServer(strName, strDn, version, iRoles));
                            }
                        }
                        catch (Exception ex)
                        {
                            CLogFile.Instance.LogError(string.Format("!!Failed to build descriptor for server. {0}", ex.Message));
                        }
                    }
                }
            }
            CLogFile.Instance.LogInfo(string.Format("Collect {0} exchange servers in environment", servers.Count));
            return servers;
        }

        /// <summary>
        /// Collects the data needed to open the public folders mailbox for the user with DN
        /// strUserDn. It does this in two searches that reuse one searcher rooted at the default
        /// naming context: first the user's mail and legacyExchangeDn, then the first user object
        /// matching the recipient type value in the filter. The struct's fields are assigned only
        /// after every required attribute has been read, so any early return yields a default
        /// SPublicFoldersData. The RPC over HTTP fields are added afterwards by a separate
        /// configuration search.
        /// </summary>
        public static SPublicFoldersData GetPublicFoldersMailboxData(string strUserDn)
        {
            var data = new SPublicFoldersData();
            CLogFile.Instance.LogInfo("Trying to get public folders mailbox data");
            //User DN
            string strContext = GetConfigurationPath("defaultNamingContext");
            using (DirectoryEntry domain = new DirectoryEntry("LDAP://" + strContext))
            using (DirectorySearcher searcher = new DirectorySearcher(domain))
            {
                searcher.SearchScope = SearchScope.Subtree;
                searcher.CacheResults = false;
                //Need to change that to false, otherwise the searchresult proerpties hold special value types and cause issues when they are used later (such as a mailbox guid byte[]). the searchresult collection seems to be cached and so there is no problem if it is false. Only a few thread and performance loss can be expected.
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("mail");
                searcher.PropertiesToLoad.Add("legacyExchangeDn");
                var filter = string.Format("(&(objectCategory=person)(distinguishedName={0})(objectClass=user))", EscapeLdapFilterValue(strUserDn));
                searcher.Filter = filter;
                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    CLogFile.Instance.LogError(string.Format("Failed to collect Public Folders mailbox data. User {0} not found in AD.", strUserDn));
                    return data;
                }

                string strUserMailboxAddress = GetStringValueFromSearchResult(result, "mail");
                if (string.IsNullOrEmpty(strUserMailboxAddress))
                {
                    CLogFile.Instance.LogError(string.Format("Failed to collect Public Folders mailbox data. User mailbox address is an empty.", strUserDn));
                    return data;
                }
                string strLegacyExchangeDn = GetStringValueFromSearchResult(result, "legacyExchangeDn");
                if (string.IsNullOrEmpty(strLegacyExchangeDn))
                {
                    CLogFile.Instance.LogError(string.Format("Failed to collect Public Folders mailbox data. User 'legacyExchangeDn' is an empty.", strUserDn));
                    return data;
                }

                // PropertiesToLoad is cleared and the filter replaced so the same searcher and
                // search root serve the second lookup. FindOne returns only the first match.
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("mail");
                searcher.PropertiesToLoad.Add("msExchMailboxGuid");
                searcher.PropertiesToLoad.Add("msExchHomeServerName");
                searcher.Filter = "(&(objectClass=user)(msExchRecipientTypeDetails=68719476736))";
                result = searcher.FindOne();  //There should be only one PF DB with 68719476736 type
                if (result == null)
                {
                    CLogFile.Instance.LogError("Public Folders mailbox not found");
                    return data;
                }

                string strMailboxGuid = string.Empty;
                ResultPropertyValueCollection collection = result.Properties["msExchMailboxGuid"];
                if (collection.Count > 0)
                {
                    // The GUID is formatted here without a domain suffix, because the SMTP domain
                    // of the public folders mailbox is appended further down.
                    byte[] mailboxGUID = collection[0] as byte[];

                    Guid guidMailboxGUID = new Guid(mailboxGUID);
                    strMailboxGuid = guidMailboxGUID.ToString();
                }

                if (string.IsNullOrEmpty(strMailboxGuid))
                {
                    CLogFile.Instance.LogError("'msExchMailboxGuid' attribute not found in Public Folders mailbox object");
                    return data;
                }

                string strMailboxServer = GetStringValueFromSearchResult(result, "msExchHomeServerName");


                string strPFMailboxAddress = GetStringValueFromSearchResult(result, "mail");
                if (string.IsNullOrEmpty(strPFMailboxAddress))
                {
                    CLogFile.Instance.LogError("'mail' attribute not found in Public Folders mailbox object");
                    return data;
                }

                if (string.IsNullOrEmpty(strMailboxServer))
                {
                    CLogFile.Instance.LogError("'msExchHomeServerName' attribute not found in Public Folders mailbox object");
                    return data;
                }

                var iSeparator = strPFMailboxAddress.IndexOf('@');
                string strDomain = strPFMailboxAddress.Substring(iSeparator + 1);

                data.PFMailboxAddress = strPFMailboxAddress;
                data.UserMailboxAddress = strUserMailboxAddress;
                data.UserDn = strLegacyExchangeDn;

                string strServerDnPrefix = strMailboxServer.Substring(0, strMailboxServer.LastIndexOf('='));
                data.InternalMailboxServerDn = string.Format("{0}={1}@{2}", strServerDnPrefix, strMailboxGuid, strDomain);
                data.InternalRpcClientServer = string.Format("{0}@{1}", strMailboxGuid, strDomain);
            }

            // This runs after the user searches have released their directory objects. If no RPC
            // over HTTP host is found, the struct is returned with the mailbox fields set but the
            // two RPC over HTTP fields left at their defaults.
            Uri uriRpcHttpInternalHostName = GetRpcHttpInternalHostName();
            if (uriRpcHttpInternalHostName == null)
            {
                CLogFile.Instance.LogError("Failed to determine InternalRpcHttpServer.");
                return data;
            }
            data.InternalRpcHttpConnectivityRequiresSsl = uriRpcHttpInternalHostName.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            data.InternalRpcHttpServer = uriRpcHttpInternalHostName.Host;
            CLogFile.Instance.LogInfo("Public Folders mailbox data:");
            CLogFile.Instance.LogInfo(string.Format("\tPFMailboxAddress: {0}", data.PFMailboxAddress));
            CLogFile.Instance.LogInfo(string.Format("\tUserMailboxAddress: {0}", data.UserMailboxAddress));
            CLogFile.Instance.LogInfo(string.Format("\tUserDn: {0}", data.UserDn));
            CLogFile.Instance.LogInfo(string.Format("\tInternalMailboxServerDn: {0}", data.InternalMailboxServerDn));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcClientServer: {0}", data.InternalRpcClientServer));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcHttpConnectivityRequiresSsl: {0}", data.InternalRpcHttpConnectivityRequiresSsl));
            CLogFile.Instance.LogInfo(string.Format("\tInternalRpcHttpServer: {0}", data.InternalRpcHttpServer));
            return data;
        }

        /// <summary>
        /// Reads msExchInternalHostName from the first msExchRpcHttpVirtualDirectory object in the
        /// configuration naming context and parses it as a Uri. Returns null when no such object or
        /// value exists. The value must be an absolute URI: the Uri constructor throws on a bare
        /// host name, and nothing here catches it.
        /// </summary>
        private static Uri GetRpcHttpInternalHostName()
        {
            string strConfigurationContext = GetConfigurationPath("configurationNamingContext");
            using (DirectoryEntry domain = new DirectoryEntry("LDAP://" + strConfigurationContext))
            using (DirectorySearcher searcher = new DirectorySearcher(domain))
            {
                searcher.SearchScope = SearchScope.Subtree;
                searcher.CacheResults = false;

                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("msExchInternalHostName");
                searcher.Filter = "(&(objectClass=msExchRpcHttpVirtualDirectory))";

                SearchResult result = searcher.FindOne();
                if (result == null)
                {
                    CLogFile.Instance.LogError("Failed to find msExchRpcHttpVirtualDirectory object in Active Directory.");
                    return null;
                }

                string strHttpServer = GetStringValueFromSearchResult(result, "msExchInternalHostName");
                if (string.IsNullOrEmpty(strHttpServer))
                {
                    CLogFile.Instance.LogError("Failed to get RpcHttpInternalHostName. Property 'msExchInternalHostName' is an empty.");
                    return null;
                }

                return new Uri(strHttpServer);
            }
        }

        /// <summary>
        /// Reads a naming context attribute, such as defaultNamingContext or
        /// configurationNamingContext, from a serverless RootDSE binding. Gives null when the
        /// attribute value is not a string.
        /// </summary>
        private static string GetConfigurationPath(string strContext)
        {
            using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
            {
                return rootDSE.Properties[strContext].Value as String;
            }
        }

        /// <summary>
        /// Returns the attribute's first value as a string. Gives an empty string when the
        /// attribute is absent and null when the value is not a string, such as a byte array.
        /// </summary>
        private static string GetStringValueFromSearchResult(SearchResult searchResult, string strValueName)
        {
            ResultPropertyValueCollection collection = searchResult.Properties[strValueName];
            if (collection.Count > 0)
            {
                return collection[0] as string;
            }
            return "";
        }

        /// <summary>
        /// Returns the first value converted with Convert.ToInt64, or 0 when the attribute is
        /// absent. A value that cannot be converted throws; LocalizeServers catches that for each
        /// entry.
        /// </summary>
        private static long GetLongValueFromSearchResult(SearchResult searchResult, string strValueName)
        {
            long result = 0;
            ResultPropertyValueCollection collection = searchResult.Properties[strValueName];
            if (collection.Count > 0)
            {
                result = Convert.ToInt64(collection[0]);
            }
            return result;
        }

        /// <summary>
        /// Escapes the characters that have meaning inside an LDAP filter value as a backslash plus
        /// two hex digits. For example, "a(b)*" becomes "a\28b\29\2a". All other characters are
        /// copied unchanged, and null or empty input is returned as is.
        /// </summary>
        private static string EscapeLdapFilterValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return strValue;

            StringBuilder builder = new StringBuilder();
            foreach (char c in strValue)
            {
                switch (c)
                {
                    // The backslash itself is escaped too; otherwise a backslash already in the
                    // value would be read as the start of an escape sequence.
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds a CServerVersion from the numeric versionNumber attribute, passed in as an
        /// uppercase hex string (e.g. 1234 gives "4D2"). If that constructor throws, it falls back
        /// to parsing the serialNumber text. If that also fails, the default CServerVersion is
        /// returned.
        /// </summary>
        private static CServerVersion ResolveVersion(long lVersionNumber, string strSerialNumber)
        {
            CServerVersion result = new CServerVersion();
            try
            {
                CLogFile.Instance.LogInfo(string.Format("Trying to resolve server version from versionNumber attribute {0}", lVersionNumber));
                result = new CServerVersion(lVersionNumber.ToString("X"));
            }
            catch
            {
                CLogFile.Instance.LogInfo(string.Format("Resolving from versionNumber failed. Trying to resolve server version from serialNumber attribute {0}", strSerialNumber));
                // Matches text such as "Version 8.3 (Build 83.6)", giving major 8, minor 3 and
                // build 83. The '.' between the first two numbers matches any single character.
                Regex exp = new Regex(@"Version (?<major>\d+).(?<minor>\d+)\s*?\(Build (?<build>\d+)");
                Match match = exp.Match(strSerialNumber);
                if (match.Success)
                {
                    int major = 0;
                    int minor = 0;
                    int build = 0;

                    // The groups hold only digits, so TryParse fails only on overflow, which
                    // leaves the value at 0.
                    int.TryParse(match.Groups["major"].Value, out major);
                    int.TryParse(match.Groups["minor"].Value, out minor);
                    int.TryParse(match.Groups["build"].Value, out build);

                    result = new CServerVersion(major, minor, build);
                }
                else
                {
                    CLogFile.Instance.LogError("Failed to resolve server version.");
                }
            }
            return result;
        }
        #endregion
    }
}
