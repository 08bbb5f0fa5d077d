using System;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR.Exchange.Autodiscover
{
    /// <summary>
    /// On-premises autodiscover: the service's address comes from the directory's service connection
    /// point, and the plain-XML autodiscover answer gives the EWS URL and the server version.
    /// </summary>
    public class CAutodiscoverLocal
    {
        private const string AutodiscoverKeyword = "77378F46-2C66-4aa9-A6A6-3E7A48B19596";
        private const string RequestSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
        private const string ResponseSchema = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";

        private readonly ExchangeVersion m_version;
        private readonly ExchangeCredentials m_credentials;

        /// <summary>
        /// Request always authenticates as the process's Windows user; the version and credentials
        /// given here reach only GetUserSettings.
        /// </summary>
        public CAutodiscoverLocal()
            : this(ExchangeVersion.Exchange2010_SP1, null)
        {
        }

        public CAutodiscoverLocal(ExchangeVersion version, ExchangeCredentials credentials)
        {
            m_version = version;
            m_credentials = credentials;
        }

        /// <summary>The autodiscover URL that answered GetUserSettings.</summary>
        public string AutodiscoverUrl { get; private set; }

        /// <summary>Returns the EWS URL of the mailbox.</summary>
        public string Proceed(string strEmailAddress)
        {
            // Throws when no connection point is found, the POST fails or the answer is not
            // readable XML.
            return new CAutodiscoverResponseXmlReader(Request(strEmailAddress)).EwsUrl;
        }

        /// <summary>Maps the major version of the mailbox's server to the EWS version; 2007 SP1 when no answer comes.</summary>
        public static ExchangeVersion DetectServerVersion(string strEmailAddress)
        {
            // Any failure leaves 0 and falls to 2007 SP1; a major of 14 gives 2010, 15 or above
            // gives 2013.
            int iMajor = 0;
            try
            {
                iMajor = new CAutodiscoverResponseXmlReader(new CAutodiscoverLocal().Request(strEmailAddress)).ServerVersion;
            }
            catch (Exception)
            {
            }

            if (iMajor >= 15)
            {
                return ExchangeVersion.Exchange2013;
            }
            if (iMajor == 14)
            {
                return ExchangeVersion.Exchange2010;
            }
            return ExchangeVersion.Exchange2007_SP1;
        }

        /// <summary>Asks the autodiscover service for the settings that the callers read; null when no answer or an error comes.</summary>
        public GetUserSettingsResponse GetUserSettings(string strEmailAddress)
        {
            try
            {
                // The SOAP endpoint is the connection point's address with its extension swapped,
                // e.g. .../autodiscover/autodiscover.xml becomes
                // .../autodiscover/autodiscover.svc.
                string strUrl = Path.ChangeExtension(FindAutodiscoverUrl(), ".svc");
                AutodiscoverService service = new AutodiscoverService(new Uri(strUrl), m_version);
                service.Credentials = m_credentials;
                GetUserSettingsResponse response = service.GetUserSettings(strEmailAddress,
                    UserSettingName.InternalMailboxServer, UserSettingName.InternalRpcClientServer,
                    UserSettingName.InternalMailboxServerDN, UserSettingName.CasVersion,
                    UserSettingName.PublicFolderInformation, UserSettingName.UserDN,
                    UserSettingName.InternalRpcHttpServer, UserSettingName.InternalRpcHttpConnectivityRequiresSsl);
                if (response.ErrorCode != AutodiscoverErrorCode.NoError)
                {
                    return null;
                }
                // Set only on success, so a failed call keeps the address of the last successful
                // one.
                AutodiscoverUrl = strUrl;
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The autodiscover address published by the directory's service connection point.</summary>
        private static string FindAutodiscoverUrl()
        {
            string strContext;
            using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
            {
                // Exchange publishes its service connection points in the configuration naming
                // context, not the default one that user searches use.
                strContext = rootDSE.Properties["configurationNamingContext"].Value as string;
            }
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + strContext))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.PropertiesToLoad.Add("serviceBindingInformation");
                searcher.Filter = string.Format("(&(objectClass=serviceConnectionPoint)(keywords={0}))", AutodiscoverKeyword);
                // Only the first connection point found is used; with several, which comes first
                // is up to the directory.
                SearchResult result = searcher.FindOne();
                if (result == null || result.Properties["serviceBindingInformation"].Count < 1)
                {
                    throw new InvalidOperationException("No autodiscover service connection point found in the directory.");
                }
                return (string)result.Properties["serviceBindingInformation"][0];
            }
        }

        private AutodiscoverResponseXml Request(string strEmailAddress)
        {
            string strRequest = string.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Autodiscover xmlns=\"{0}\"><Request><EMailAddress>{1}</EMailAddress>" +
                "<AcceptableResponseSchema>{2}</AcceptableResponseSchema></Request></Autodiscover>",
                RequestSchema, System.Security.SecurityElement.Escape(strEmailAddress), ResponseSchema);

            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.UseDefaultCredentials = true;
                // Each request repeats the directory search for the connection point.
                byte[] answer = client.UploadData(FindAutodiscoverUrl(), "POST", Encoding.UTF8.GetBytes(strRequest));
                using (MemoryStream stream = new MemoryStream(answer))
                {
                    return (AutodiscoverResponseXml)new XmlSerializer(typeof(AutodiscoverResponseXml)).Deserialize(stream);
                }
            }
        }

        /// <summary>
        /// The root is in the namespace without "outlook/", while Response and its children use
        /// ResponseSchema; XmlSerializer matches namespaces exactly, so a wrong one leaves
        /// OutlookData null.
        /// </summary>
        [XmlRoot("Autodiscover", Namespace = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006")]
        public class AutodiscoverResponseXml
        {
            [XmlElement("Response", Namespace = ResponseSchema)]
            public OutlookDataXml OutlookData { get; set; }
        }

        /// <summary>
        /// Member elements are matched in the namespace declared here, so each response class names
        /// ResponseSchema.
        /// </summary>
        [XmlType(Namespace = ResponseSchema)]
        public class OutlookDataXml
        {
            public AccountXml Account { get; set; }
        }

        [XmlType(Namespace = ResponseSchema)]
        public class AccountXml
        {
            /// <summary>
            /// Repeated Protocol elements sit straight under Account, with no wrapping array
            /// element.
            /// </summary>
            [XmlElement("Protocol")]
            public ProtocolXml[] Protocol { get; set; }
        }

        [XmlType(Namespace = ResponseSchema)]
        public class ProtocolXml
        {
            public string Type { get; set; }
            public string Server { get; set; }
            public string ServerVersion { get; set; }
            public string ASUrl { get; set; }
        }
    }
}
