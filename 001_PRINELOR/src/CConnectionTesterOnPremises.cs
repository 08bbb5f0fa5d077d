using System;
using System.Linq;
using PRINELOR.Exchange;
using PRINELOR.Exchange.Autodiscover;
using C2Common.AD;
using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR
{
    public class CConnectionTesterOnPremisesParams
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

        public CConnectionTesterOnPremisesParams(
            CExchangeService exchangeService,
            string mailboxOwnerEmailAddress)
        {
            ExchangeService = exchangeService;
            MailboxOwnerEmailAddress = mailboxOwnerEmailAddress;
        }
    }

    public class CConnectionTesterOnPremises
    {
        protected string m_strAdminEmailAddress;
        protected string m_strAdminPassword;
        protected string m_strMailboxOwnerEmailAddress;

        public CConnectionTesterOnPremises(
            string strAdminEmailAddress,
            string strAdminPassword,
            string strMailboxOwnerEmailAddress)
        {
            m_strAdminEmailAddress = strAdminEmailAddress;
            m_strAdminPassword = strAdminPassword;
            m_strMailboxOwnerEmailAddress = strMailboxOwnerEmailAddress;
        }

        /// <summary>
        /// Resolves the admin's AD logon name, autodiscovers the owner's EWS URL locally, then
        /// connects as the admin impersonating the owner.
        /// </summary>
        public void Proceed(Action<CConnectionTesterOnPremisesParams> actionTester)
        {
            // The email address is the fallback logon name when the AD lookup gives no logon.
            string strAdminName = m_strAdminEmailAddress;
            
            // We could just try m_strAdminEmailAddress with domain name as user name, but if mail and domain name do
            // not match, we will fail. Thus, we retrieve domain name from AD and will use it as name
            using (CUserFinder userFinder = new CUserFinder())
            {
                // The finder is disposed on leaving the block, so only the logon string is kept.
                userFinder.CreateFromEmailAddress(m_strAdminEmailAddress);
                if (!string.IsNullOrEmpty(userFinder.UserLogon))
                {
                    strAdminName = userFinder.UserLogon;
                }
            }

            CAutodiscoverLocal autodiscover = new CAutodiscoverLocal();
            // Only the owner address is passed here, not the admin credentials.
            string strExchangeUrl = autodiscover.Proceed(m_strMailboxOwnerEmailAddress);

            CExchangeService service = new CExchangeService(ExchangeVersion.Exchange2010_SP1);
            // new Uri throws if autodiscover returns an empty or relative string.
            service.Connect(new Uri(strExchangeUrl), m_strMailboxOwnerEmailAddress, new WebCredentials(strAdminName, m_strAdminPassword));
            actionTester(new CConnectionTesterOnPremisesParams(service, m_strMailboxOwnerEmailAddress));
        }
    }
}
