/*
 * Runs Get-ManagementRoleAssignment through a CPowerShellExecutor and turns each returned object
 * into a CManagementRole in Result. The executor connects either to a named server with a user
 * name or to the hosted endpoint with an email address. Call Proceed after construction, read
 * Result, then Dispose to release the executor and its runspace.
 */
using System;
using System.Collections.Generic;

using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;


namespace PRINELOR.PowerShell
{
    public class CManagementRolesEnum : IDisposable
    {
        private CPowerShellExecutor m_executor;
        private List<CManagementRole> m_roles = new List<CManagementRole>();

        public CManagementRolesEnum(string strServerName, string strUserName, string strPassword)
        {
            m_executor = new CPowerShellExecutor(strServerName, strUserName, strPassword);
        }

        public CManagementRolesEnum(string strUserEmailAddress, string strPassword)
        {
            m_executor = new CPowerShellExecutor(strUserEmailAddress, strPassword);
        }

        public List<CManagementRole> Result { get { return m_roles; } }

        public void Proceed()
        {
            // Clearing first makes each call replace Result instead of appending to it. If the
            // command throws, Result is left empty.
            m_roles.Clear();

            Command cmd = new Command("Get-ManagementRoleAssignment");
            CPowerShellExecutorResultset result = m_executor.Proceed(cmd);
            foreach (CPowerShellExecutorResult res in result)
            {
                CManagementRole role = new CManagementRole();
                foreach (KeyValuePair<string, CPowerShellExecutorResultValue> pair in res)
                {
                    // A property that cannot be set is skipped silently, so one bad value never
                    // drops the whole role.
                    try
                    {
                        role.SetPropertyValue(pair.Key, pair.Value);
                    }
                    catch
                    {
                    }
                }
                m_roles.Add(role);
            }
        }

        /// <summary>
        /// Nulling the executor makes a second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_executor != null)
            {
                m_executor.Dispose();
                m_executor = null;
            }
        }
    }
}
