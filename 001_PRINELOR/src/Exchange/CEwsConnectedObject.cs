using System;
using Microsoft.Exchange.WebServices.Data;
using PRINELOR.Exchange;
using PRINELOR.Exchange.Autodiscover;

namespace PRINELOR.Exchange
{
    public class CEwsConnectedObject
    {
        protected CSettingsExchangeConnection m_settings;

        public CEwsConnectedObject(
            CSettingsExchangeConnection settings)
        {
            m_settings = settings;
        }

        /// <summary>
        /// Builds a new service on every call, with tracing off.
        /// </summary>
        protected CExchangeService ConnectToExchange(string strMailboxEmailAddress)
        {
            CExchangeService service = new CExchangeService(m_settings.ExchangeVersion);
            service.DisableTrace();

            if (m_settings.UseOnPremisesExchange)
            {
                Uri ewsUrl = null;
                if (m_settings.EwsEndpointOnPremises.UseAutodiscover)
                {
                    CAutodiscoverLocal autodiscover = new PRINELOR.Exchange.Autodiscover.CAutodiscoverLocal();
                    // Autodiscover uses the admin's address, not the mailbox being opened.
                    ewsUrl = new Uri(autodiscover.Proceed(m_settings.AdminUser.Email));
                }
                else
                {
                    ewsUrl = new Uri(m_settings.EwsEndpointOnPremises.ManualEwsUrl);
                }

                // On premises, the admin authenticates with the logon name and impersonates the
                // target mailbox.
                service.Connect(ewsUrl, strMailboxEmailAddress,
                    new WebCredentials(m_settings.AdminUser.LogonName, m_settings.AdminUser.Password));
            }
            else
            {
                // Hosted, the connection autodiscovers and authenticates with the admin's own
                // address and password.
                service.Connect(m_settings.AdminUser.Email, m_settings.AdminUser.Password);

            }
            return service;
        }

    }
}
