/*
 * Holds the serializable settings for reaching Exchange: an administrator descriptor for
 * on-premises use, another for hosted use, an on-premises EWS endpoint, a flag that chooses
 * between the two, and the EWS schema version. AdminUser reads the flag to return the matching
 * descriptor, so set the flag before callers ask for it.
 */
using System;

using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR
{
    [Serializable]
    public class CSettingsExchangeConnection
    {
        /// <summary>
        /// Each descriptor and the endpoint start as fresh instances. A constructor that fills only
        /// one side therefore leaves the other as a default object rather than null.
        /// </summary>
        private CExternalUserDesc m_adminUserDescOnPremises = new CExternalUserDesc();
        private CExternalUserDesc m_adminUserDescHosted = new CExternalUserDesc();
        private CEwsEndpointDesc m_ewsEndpointOnPremises = new CEwsEndpointDesc();

        private bool m_bUseOnPremisesExchange = true;
        /// <summary>
        /// This default applies when no version is passed. Apart from the property setter, only the
        /// endpoint constructor can change it.
        /// </summary>
        private ExchangeVersion m_versionExchange = ExchangeVersion.Exchange2010_SP1;

        public bool UseOnPremisesExchange
        {
            get { return m_bUseOnPremisesExchange; }
            set { m_bUseOnPremisesExchange = value; }
        }

        public ExchangeVersion ExchangeVersion
        {
            get { return m_versionExchange; }
            set { m_versionExchange = value; }
        }

        public CSettingsExchangeConnection()
        {
            m_bUseOnPremisesExchange = true;
        }

        public CSettingsExchangeConnection(CEwsEndpointDesc ewsEndpointOnPremises, CExternalUserDesc adminUserDescOnPremises, ExchangeVersion exchangeVersion = ExchangeVersion.Exchange2010_SP1)
        {
            m_bUseOnPremisesExchange = true;
            m_ewsEndpointOnPremises = ewsEndpointOnPremises;
            m_adminUserDescOnPremises = adminUserDescOnPremises;

            m_versionExchange = exchangeVersion;
        }

        /// <summary>
        /// Stores adminUserDesc only in the slot the flag picks. For example, false puts it in the
        /// hosted slot and leaves the on-premises one at its default.
        /// </summary>
        public CSettingsExchangeConnection(bool bOnPremises, CExternalUserDesc adminUserDesc)
        {
            m_bUseOnPremisesExchange = bOnPremises;
            if (m_bUseOnPremisesExchange)
            {
                m_adminUserDescOnPremises = adminUserDesc;
            }
            else
            {
                m_adminUserDescHosted = adminUserDesc;
            }
        }

        public CExternalUserDesc AdminUserDescOnPremises
        {
            get { return m_adminUserDescOnPremises; }
            set { m_adminUserDescOnPremises = value; }
        }

        public CExternalUserDesc AdminUserDescHosted
        {
            get { return m_adminUserDescHosted; }
            set { m_adminUserDescHosted = value; }
        }

        public CEwsEndpointDesc EwsEndpointOnPremises
        {
            get { return m_ewsEndpointOnPremises; }
            set { m_ewsEndpointOnPremises = value; }
        }

        public CExternalUserDesc AdminUser
        {
            get { return m_bUseOnPremisesExchange ? m_adminUserDescOnPremises : m_adminUserDescHosted; }
        }

        /// <summary>
        /// True only when both descriptors report Empty, whichever one the flag currently selects.
        /// </summary>
        public bool Empty { get { return m_adminUserDescHosted.Empty && m_adminUserDescOnPremises.Empty; } }
    }
}
