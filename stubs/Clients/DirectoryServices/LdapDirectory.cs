// Stand-in plumbing for System.DirectoryServices: talks to the directory server named by the settings
// STUBS_LDAP_HOST (default 127.0.0.1) and STUBS_LDAP_PORT (default 10389) through Mono's
// Novell.Directory.Ldap, and types each value by the server's schema as ADSI does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    internal static class LdapDirectory
    {
        private static Dictionary<string, string> s_syntaxes;
        private static string s_domainName;

        private static string Host { get { return Environment.GetEnvironmentVariable("STUBS_LDAP_HOST") ?? "127.0.0.1"; } }
        private static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("STUBS_LDAP_PORT") ?? "10389"); } }

        /// <summary>The DNS name of the domain whose default naming context the server holds.</summary>
        public static string DomainName
        {
            get
            {
                if (s_domainName == null)
                {
                    object context = Search("", SearchScope.Base, "(objectClass=*)", null, 0).Single().Value["defaultNamingContext"][0];
                    s_domainName = string.Join(".", context.ToString().Split(',').Select(p => p.Substring(p.IndexOf('=') + 1)));
                }
                return s_domainName;
            }
        }

        /// <summary>Splits "LDAP://[server/]dn" into the DN; a server that is neither this machine nor the domain is not reached.</summary>
        public static string DnFromPath(string strPath)
        {
            string strRest = strPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? strPath.Substring(7) : strPath;
            int iSlash = strRest.IndexOf('/');
            if (iSlash >= 0)
            {
                string strServer = strRest.Substring(0, iSlash).Split(':')[0];
                if (strServer != "127.0.0.1" && !strServer.Equals("localhost", StringComparison.OrdinalIgnoreCase) &&
                    !strServer.Equals(DomainName, StringComparison.OrdinalIgnoreCase))
                {
                    // Another host is never tried in this stub; ADSI would bind to the named
                    // server.
                    throw new COMException("The server is not operational.");
                }
                strRest = strRest.Substring(iSlash + 1);
            }
            return strRest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase) ? "" : strRest;
        }

        public static List<KeyValuePair<string, Dictionary<string, object[]>>> Search(string strBase, SearchScope scope, string strFilter, string[] properties, int iPageSize)
        {
            LdapConnection connection = new LdapConnection();
            connection.Connect(Host, Port);
            try
            {
                if (s_syntaxes == null)
                {
                    s_syntaxes = ReadSyntaxes(connection);
                }
                LdapSearchConstraints constraints = new LdapSearchConstraints();
                constraints.MaxResults = 0;
                if (iPageSize > 0)
                {
                    constraints.BatchSize = iPageSize;
                }
                string[] attributes = properties != null && properties.Length > 0 ? properties : new[] { "*", "+" };
                int iScope = scope == SearchScope.Base ? LdapConnection.SCOPE_BASE : LdapConnection.SCOPE_SUB;
                LdapSearchResults results = connection.Search(strBase, iScope, strFilter, attributes, false, constraints);

                var entries = new List<KeyValuePair<string, Dictionary<string, object[]>>>();
                while (results.hasMore())
                {
                    LdapEntry entry;
                    try
                    {
                        entry = results.next();
                    }
                    catch (LdapReferralException)
                    {
                        continue;
                    }
                    var values = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (LdapAttribute attribute in entry.getAttributeSet())
                    {
                        values[attribute.Name] = attribute.ByteValueArray.Select(v => Typed(attribute.Name, v)).ToArray();
                    }
                    entries.Add(new KeyValuePair<string, Dictionary<string, object[]>>(entry.DN, values));
                }
                return entries;
            }
            catch (LdapException ex)
            {
                if (ex.ResultCode == LdapException.NO_SUCH_OBJECT)
                {
                    throw new COMException("There is no such object on the server.");
                }
                throw;
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>Boolean, integer and octet string values come back as bool, int (long when larger) and byte[]; the rest as strings.</summary>
        private static object Typed(string strName, sbyte[] value)
        {
            byte[] bytes = new byte[value.Length];
            Buffer.BlockCopy(value, 0, bytes, 0, value.Length);
            string strSyntax;
            s_syntaxes.TryGetValue(strName, out strSyntax);
            // Syntaxes not listed come back as strings, unlike ADSI, which gives DateTime for
            // generalized time, for instance.
            switch (strSyntax)
            {
                case "1.3.6.1.4.1.1466.115.121.1.7":
                    return Encoding.UTF8.GetString(bytes) == "TRUE";
                case "1.3.6.1.4.1.1466.115.121.1.27":
                    long lValue = long.Parse(Encoding.UTF8.GetString(bytes));
                    return lValue >= int.MinValue && lValue <= int.MaxValue ? (object)(int)lValue : lValue;
                case "1.3.6.1.4.1.1466.115.121.1.40":
                    return bytes;
                default:
                    return Encoding.UTF8.GetString(bytes);
            }
        }

        /// <summary>Each attribute name of the schema with its syntax OID, taken from its superior where it names none.</summary>
        private static Dictionary<string, string> ReadSyntaxes(LdapConnection connection)
        {
            LdapSchema schema = connection.FetchSchema(connection.GetSchemaDN());
            var syntaxes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var enumerator = schema.AttributeSchemas;
            while (enumerator.MoveNext())
            {
                LdapAttributeSchema attribute = (LdapAttributeSchema)enumerator.Current;
                LdapAttributeSchema typed = attribute;
                while (typed != null && typed.SyntaxString == null && typed.Superior != null)
                {
                    typed = schema.getAttributeSchema(typed.Superior);
                }
                string strSyntax = typed == null || typed.SyntaxString == null ? "" : typed.SyntaxString.Split('{')[0];
                foreach (string strName in attribute.Names)
                {
                    syntaxes[strName] = strSyntax;
                }
            }
            return syntaxes;
        }
    }
}
