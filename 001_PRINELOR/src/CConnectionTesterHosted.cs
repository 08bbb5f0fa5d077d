using System;
using PRINELOR.Exchange;
using PRINELOR.Exchange.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR
{
    public class CConnectionTesterHostedParams
    {
        public CExchangeService ExchangeService
        {
            get;
            private set;
        }

        public string MailboxOwnerEmailAddress
        {
            get;
            private set;
        }

        public CConnectionTesterHostedParams(
            CExchangeService exchangeService,
            string mailboxOwnerEmailAddress)
        {
            ExchangeService = exchangeService;
            MailboxOwnerEmailAddress = mailboxOwnerEmailAddress;
        }
    }

    public class CConnectionTesterHosted
    {
        protected string m_strAdminEmailAddress;
        protected string m_strAdminPassword;
        protected string m_strMailboxOwnerAddress;

        public CConnectionTesterHosted(
            string strAdminEmailAddress,
            string strAdminPassword,
            string strMailboxOwnerAddress)
        {
            m_strAdminEmailAddress = strAdminEmailAddress;
            m_strAdminPassword = strAdminPassword;
            m_strMailboxOwnerAddress = strMailboxOwnerAddress;
        }

        /// <summary>
        /// Autodiscovers the owner's mailbox with the admin credentials, then connects as the admin
        /// while impersonating the owner. If autodiscover or connect throws, the tester is never
        /// called.
        /// </summary>
        public void Proceed(Action<CConnectionTesterHostedParams> actionTester)
        {
            CAutodiscoverRemote autodiscover = new CAutodiscoverRemote();
            CAutodiscoverRemoteResponse response = autodiscover.Proceed(
                m_strMailboxOwnerAddress,
                new WebCredentials(m_strAdminEmailAddress, m_strAdminPassword));

            // The version is fixed to Exchange2010_SP1 whatever the server runs.
            CExchangeService service = new CExchangeService(ExchangeVersion.Exchange2010_SP1);
            // This overload sets ImpersonatedUserId to the owner's SMTP address, so the admin
            // account must be allowed to act as that mailbox.
            service.Connect(
                response.ServerUrl,
                m_strMailboxOwnerAddress,
                new WebCredentials(m_strAdminEmailAddress, m_strAdminPassword));
            actionTester(new CConnectionTesterHostedParams(service, m_strMailboxOwnerAddress));
        }
    }
}
