using System;
using System.Diagnostics;
using C2Common.LogFile;
using Microsoft.Exchange.WebServices.Data;
using PRINELOR.Exchange.Autodiscover;
using System.Net;

namespace PRINELOR.Exchange
{
    /// <summary>
    /// The underlying ExchangeService is created on the first Connect. Until then, Service is null.
    /// </summary>
    public class CExchangeService
    {
        private ExchangeService m_service = null;
        private IC2LogFile m_logFile = null;
        private ExchangeVersion m_exchangeVersion;
        /// <summary>
        /// Tracing is on by default, but a listener is attached only when a log file was given.
        /// </summary>
        private bool m_bTraceEnabled = true;
        private string m_strUserAgent = "";

        public CExchangeService(
            ExchangeVersion version)
        {
            m_exchangeVersion = version;
        }

        /// <summary>
        /// Called before Connect, the setting is stored and applied when the service is created.
        /// Called after Connect, it applies at once.
        /// </summary>
        public void EnableTrace(
            IC2LogFile logFile)
        {
            m_bTraceEnabled = true;
            m_logFile = logFile;

            if (m_service != null)
            {
                CExchangeTraceListener listener = new CExchangeTraceListener(m_logFile);
                m_service.TraceListener = listener;
                m_service.TraceEnabled = true;
            }
        }

        public void DisableTrace()
        {
            m_bTraceEnabled = false;

            if (m_service != null)
            {
                m_service.TraceEnabled = false;
            }
        }

        public ExchangeService Service
        {
            get
            {
                return m_service;
            }
        }

        public string UserAgent
        {
            get
            {
                return m_strUserAgent;
            }
            set
            {
                m_strUserAgent = value;
            }
        }

        /// <summary>
        /// Trace and UserAgent are applied only when the service is created. Setting UserAgent
        /// after the first Connect has no effect.
        /// </summary>
        private void EnsureExchangeServiceExists()
        {
            if (m_service == null)
            {
                m_service = new ExchangeService(m_exchangeVersion);

                m_service.TraceEnabled = m_bTraceEnabled;

                if (m_bTraceEnabled && m_logFile != null)
                {
                    CExchangeTraceListener listener = new CExchangeTraceListener(m_logFile);
                    m_service.TraceListener = listener;
                }

                // An empty user agent leaves the library default.
                if (!string.IsNullOrEmpty(m_strUserAgent))
                {
                    m_service.UserAgent = m_strUserAgent;
                }
            }
        }

        /// <summary>
        /// Uses autodiscover to get connect to your server - you do not need to know explicitly connection points.
        /// Autodiscover must be configured properly to work. "The underlying connection was closed: Could not establish trust relationship for the SSL/TLS secure channel. "
        /// Probably, your certificate is wrong.
        /// "Unhandled Exception: Microsoft.Exchange.WebServices.Data.ServiceRemoteException: The SMTP address has no mailbox associated with it."
        /// Autodiscover EWS cannot work with old Exchange mailboxes
        /// "The request failed. Cannot create SSL/TLS secure channel."
        /// Proper CA certificate is not installed.
        /// </summary>
        public void Connect(
            string strEmailAddress,
            string strPassword)
        {
            CAutodiscoverRemote autodiscover = new CAutodiscoverRemote();
            CAutodiscoverRemoteResponse response =
                autodiscover.Proceed(strEmailAddress, new WebCredentials(strEmailAddress, strPassword));

            // Repeated Connect calls reuse the same service and keep any ImpersonatedUserId set by
            // an earlier call.
            EnsureExchangeServiceExists();
            // These are the same credentials built above. There is no impersonation here.
            m_service.Credentials = response.Credentials;
            m_service.Url = response.ServerUrl;
        }

        /// <summary>
        /// Autodiscovers with the given credentials, then impersonates the address. The
        /// credential's account acts as that mailbox.
        /// </summary>
        public void Connect(
            string strEmailAddress,
            ExchangeCredentials credentials)
        {
            CAutodiscoverRemote autodiscover = new CAutodiscoverRemote();
            CAutodiscoverRemoteResponse response =
                autodiscover.Proceed(strEmailAddress, credentials);

            EnsureExchangeServiceExists();
            m_service.Credentials = credentials;
            m_service.Url = response.ServerUrl;
            m_service.ImpersonatedUserId = new ImpersonatedUserId(
                ConnectingIdType.SmtpAddress, strEmailAddress);
        }

        public void Connect(Uri ewsUrl)
        {
            EnsureExchangeServiceExists();
            m_service.Url = ewsUrl;
            // Uses the credentials of the running process instead of explicit ones.
            m_service.UseDefaultCredentials = true;
        }

        /// <summary>
        /// Does not touch ImpersonatedUserId, so an earlier impersonating Connect stays in effect.
        /// </summary>
        public void Connect(Uri ewsUrl, ExchangeCredentials credentials)
        {
            EnsureExchangeServiceExists();
            m_service.Credentials = credentials;
            m_service.Url = ewsUrl;
        }

        public void Connect(
            Uri ewsUrl,
            string strEmailAddress,
            ExchangeCredentials credentials)
        {
            EnsureExchangeServiceExists();
            m_service.Credentials = credentials;
            m_service.Url = ewsUrl;
            m_service.ImpersonatedUserId = new ImpersonatedUserId(
                ConnectingIdType.SmtpAddress, strEmailAddress);
        }

        /// <summary>
        /// Requires a prior Connect. Looks in the associated items of the Root folder's parent for
        /// the OWA user options item. Returns null when none is found among the first 10 matches.
        /// </summary>
        public COwaUserConfiguration2010 GetOwaConfiguration()
        {
            Folder folder = Folder.Bind(m_service, WellKnownFolderName.Root);
            FolderId parentId = folder.ParentFolderId;
            Folder parentFolder = Folder.Bind(m_service, parentId);

            ItemView view = new ItemView(10);
            PropertySet propSet = new PropertySet(BasePropertySet.IdOnly);
            propSet.Add(CPropDefs.SubjectProperty);
            propSet.Add(CPropDefs.ItemClassProperty);
            propSet.Add(CPropDefs.OwaSettingsProperty);
            view.PropertySet = propSet;

            SearchFilter filter = new SearchFilter.IsEqualTo(
                CPropDefs.ItemClassProperty, "IPM.Configuration.OWA.UserOptions");

            // Associated traversal searches the folder's hidden associated items instead of its
            // normal items.
            view.Traversal = ItemTraversal.Associated;

            FindItemsResults<Item> itemResults = parentFolder.FindItems(filter, view);
            foreach (Item item in itemResults)
            {
                ExtendedPropertyCollection extendedProperties = item.ExtendedProperties;
                foreach (ExtendedProperty extendedProperty in extendedProperties)
                {
                    if (extendedProperty.PropertyDefinition.Tag == CPropDefs.OwaSettingsProperty.Tag)
                    {
                        // Binds the item again with the same property set. The result is built
                        // from the property on this bound copy, and the first match wins.
                        Item item2 = Item.Bind(m_service, item.Id, propSet);
                        foreach (ExtendedProperty extendedProperty2 in item2.ExtendedProperties)
                        {
                            if (extendedProperty2.PropertyDefinition.Tag == CPropDefs.OwaSettingsProperty.Tag)
                            {
                                return new COwaUserConfiguration2010(item2, extendedProperty2);
                            }
                        }
                    }
                }
            }
            return null;
        }
    }

    class CExchangeTraceListener : ITraceListener
    {
        private IC2LogFile m_logFile;

        public CExchangeTraceListener(
            C2Common.LogFile.IC2LogFile logFile)
        {
            m_logFile = logFile;
        }

        #region ITraceListener Members

        public void Trace(string traceType, string traceMessage)
        {
            // Each line is written as "type message".
            m_logFile.LogInfoMessage(string.Format("{0} {1}", traceType, traceMessage));
        }
        #endregion
    }
}
