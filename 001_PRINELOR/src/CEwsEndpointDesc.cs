using System;

namespace PRINELOR
{
    /// <summary>
    /// Represents the endpoint connection to on premises Exchange. It either is given by user manually or teh endpoiint
    /// can be identified automatically. If user chose manual, the object will look like this:
    ///     UseAutodiscover = false, ManualEwsUrl = some url
    /// In case user checks automatic detection option, then endpoint looks like:
    ///     UseAutodiscover = true, EwsUrl = "", ServerName = "" - because we do not know physical server name
    /// </summary>
    [Serializable]
    public class CEwsEndpointDesc
    {
        /// <summary>
        /// The defaults match the automatic case: autodiscover on, with empty server name and URL.
        /// </summary>
        private bool m_bUseAutodiscover = true;
        private string m_strServerName = "";
        private string m_strManualEwsUrl = "";

        public CEwsEndpointDesc()
        {}

        /// <summary>
        /// Initializes a new instance of the CEwsEndpointDesc class with Autodiscover = false and server specified. 
        /// </summary>
        public CEwsEndpointDesc(
            string strServerName)
        {
            m_bUseAutodiscover = false;
            m_strServerName = strServerName;
            m_strManualEwsUrl = string.Format("https://{0}/EWS/exchange.asmx", strServerName);
        }

        /// <summary>
        /// Initializes a new instance of the CEwsEndpointDesc class with Autodiscover = false and server specified. 
        /// </summary>
        public CEwsEndpointDesc(
            string strServerName, string strEwsUrl)
        {
            // The URL is stored as given and is not checked against the server name.
            m_bUseAutodiscover = false;
            m_strServerName = strServerName;
            m_strManualEwsUrl = strEwsUrl;
        }

        /// <summary>
        /// Name of the server to which we have logged on
        /// </summary>
        public string ServerName
        {
            get
            {
                return m_strServerName;
            }
            set
            {
                m_strServerName = value;
            }
        }

        /// <summary>
        /// The setters are independent. Turning autodiscover on keeps ManualEwsUrl, and consumers
        /// ignore it while this is true.
        /// </summary>
        public bool UseAutodiscover
        {
            get
            {
                return m_bUseAutodiscover;
            }
            set
            {
                m_bUseAutodiscover = value;
            }
        }

        public string ManualEwsUrl
        {
            get
            {
                return m_strManualEwsUrl;
            }
            set
            {
                m_strManualEwsUrl = value;
            }
        }
    }
}
