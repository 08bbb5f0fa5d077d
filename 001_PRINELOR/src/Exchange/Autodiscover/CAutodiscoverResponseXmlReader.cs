
namespace PRINELOR.Exchange.Autodiscover
{
    /// <summary>
    /// Takes the first non-empty value of each field across protocol entries. Each field is picked
    /// independently, so the fields can come from different entries.
    /// </summary>
    public class CAutodiscoverResponseXmlReader 
    {
        private int m_iServerVersion;
        private string m_strServerName = "";
        private string m_strEwsUrl = "";

        public CAutodiscoverResponseXmlReader(
            CAutodiscoverLocal.AutodiscoverResponseXml xml)
        {
            if (xml == null)
            {
                // A null document leaves version 0 and empty strings.
                return;
            }

            string strServerVersion;
            CServerVersion serverVersion;
            // OutlookData, Account and Protocol must be non-null, or this throws.
            foreach (CAutodiscoverLocal.ProtocolXml protocol in xml.OutlookData.Account.Protocol)
            {
                strServerVersion = protocol.ServerVersion;
                // Zero means "not yet set", so a parsed major version of 0 lets a later entry
                // overwrite it.
                if (m_iServerVersion == 0 && !string.IsNullOrEmpty(strServerVersion))
                {
                    serverVersion = new CServerVersion(strServerVersion);
                    m_iServerVersion = serverVersion.MajorVersion;
                }

                if (string.IsNullOrEmpty(m_strEwsUrl) && !string.IsNullOrEmpty(protocol.ASUrl))
                {
                    // ASUrl is what this reader exposes as EwsUrl.
                    m_strEwsUrl = protocol.ASUrl;
                }

                if (string.IsNullOrEmpty(m_strServerName) && !string.IsNullOrEmpty(protocol.Server))
                {
                    m_strServerName = protocol.Server;
                }
            }
        }

        public string ServerName
        {
            get
            {
                return m_strServerName;
            }
        }

        public int ServerVersion
        {
            get
            {
                return m_iServerVersion;
            }
        }

        public string EwsUrl
        {
            get
            {
                return m_strEwsUrl;
            }
        }

    }
}
