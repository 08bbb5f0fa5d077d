using System;
using System.Collections.Generic;
using PRINELOR.Exchange;
using PRINELOR.PowerShell;
using System.Management.Automation.Runspaces;

namespace PRINELOR
{
    /// <summary>
    /// Holds the result of the last Proceed call. Enumeration reads this list and does not query
    /// the server again.
    /// </summary>
    [Serializable]
    public class CEnumEwsMailboxes : System.Collections.Generic.IEnumerable<CEwsMailbox>
    {
        protected System.Collections.Generic.List<CEwsMailbox> m_mailboxes =
            new System.Collections.Generic.List<CEwsMailbox>();

        protected string m_strAdminUserName = "";
        protected string m_strAdminPassword = "";
        protected string m_strServerName = "";

        /// <summary>
        /// int.MaxValue is a sentinel that is sent as "Unlimited" rather than as a number.
        /// </summary>
        private int m_iResultSize = int.MaxValue;

        public CEnumEwsMailboxes(string strAdminEmail, string strAdminPassword)
        {
            m_strAdminUserName = strAdminEmail;
            m_strAdminPassword = strAdminPassword;
        }

        public CEnumEwsMailboxes(
            string strServerName,
            string strAdminUserPrincipalName,
            string strAdminPassword)
        {
            m_strServerName = strServerName;
            m_strAdminUserName = strAdminUserPrincipalName;
            m_strAdminPassword = strAdminPassword;
        }

        /// <summary>
        /// With no admin user, Proceed builds the executor from the server name alone, without
        /// explicit credentials.
        /// </summary>
        public CEnumEwsMailboxes(string strServerName)
        {
            m_strServerName = strServerName;
        }

        public int ResultSize
        {
            get
            {
                return m_iResultSize;
            }
            set
            {
                m_iResultSize = value;
            }
        }


        /// <summary>
        /// Gets all accessible mailboxes
        /// </summary>
        public void Proceed(
            string strFilter)
        {
            // Cleared first so repeated calls do not add up. If the command throws, the list stays
            // empty.
            m_mailboxes.Clear();

            CPowerShellExecutor executor = null;
            // With a server and a user, the server-plus-credentials executor is used. With a
            // server only, the server-only executor is used. With no server, the credentials-only
            // executor is used.
            if (!string.IsNullOrEmpty(m_strServerName))
            {
                if (!string.IsNullOrEmpty(m_strAdminUserName))
                {
                    executor = new CPowerShellExecutor(m_strServerName, m_strAdminUserName, m_strAdminPassword);
                }
                else
                {
                    executor = new CPowerShellExecutor(m_strServerName);
                }
            }
            else
            {
                executor = new CPowerShellExecutor(m_strAdminUserName, m_strAdminPassword);
            }
            

            using (executor)
            {
                Command command = new Command("get-mailbox");

                if (m_iResultSize == int.MaxValue)
                {
                    command.Parameters.Add("ResultSize", "Unlimited");
                }
                else
                {
                    // For example, ResultSize 500 is sent as "500". Other values, including zero
                    // or negative, go through unchecked.
                    command.Parameters.Add("ResultSize", m_iResultSize.ToString());
                }

                if (!string.IsNullOrEmpty(strFilter))
                {
                    // The filter string is passed through unchanged. Null or empty means no
                    // filter.
                    command.Parameters.Add("Filter", strFilter);
                }

                CPowerShellExecutorResultset resultset = executor.Proceed(command);

                CEwsMailbox mailbox;
                foreach (CPowerShellExecutorResult collection in resultset)
                {
                    mailbox = new CEwsMailbox();
                    foreach (KeyValuePair<string, CPowerShellExecutorResultValue> pair in collection)
                    {
                        // Any exception from SetPropertyValue is swallowed, so a mailbox can be
                        // added with only some properties set.
                        try
                        {
                            mailbox.SetPropertyValue(pair.Key, pair.Value);
                        }
                        catch
                        {
                            // cannot find key for this enum, continue
                        }
                    }
                    m_mailboxes.Add(mailbox);
                }
            }
        }

        #region IEnumerable
        public IEnumerator<CEwsMailbox> GetEnumerator()
        {
            return m_mailboxes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
