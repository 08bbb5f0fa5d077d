using System;
using System.DirectoryServices;

namespace C2Common.AD
{
    /// <summary>Finds a user of the default naming context by e-mail address.</summary>
    public class CUserFinder : IDisposable
    {
        private string m_strUserLogon = "";

        /// <summary>The user's logon name as the directory holds it (userPrincipalName); empty when not found.</summary>
        public string UserLogon
        {
            get { return m_strUserLogon; }
        }

        /// <summary>
        /// Cleared first, so a miss or a directory exception leaves UserLogon empty, not the
        /// previous result.
        /// </summary>
        public void CreateFromEmailAddress(string strEmailAddress)
        {
            m_strUserLogon = "";
            string strContext;
            using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
            {
                strContext = rootDSE.Properties["defaultNamingContext"].Value as string;
            }
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + strContext))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.PropertiesToLoad.Add("userPrincipalName");
                // Escaped so that *, parentheses, backslashes and NULs in the address match
                // literally instead of acting as filter syntax.
                searcher.Filter = string.Format("(&(objectClass=user)(mail={0}))", EscapeFilterValue(strEmailAddress));
                SearchResult result = searcher.FindOne();
                if (result != null && result.Properties["userPrincipalName"].Count > 0)
                {
                    m_strUserLogon = result.Properties["userPrincipalName"][0] as string;
                }
            }
        }

        private static string EscapeFilterValue(string strValue)
        {
            // Backslash goes first; replaced last, it would hit the added escapes too, turning "*"
            // into "\5c2a" rather than "\2a".
            return strValue.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        public void Dispose()
        {
        }
    }
}
