using System;
using C2Common.LogFile;

namespace PRINELOR.Exchange.LogFile
{
    /// <summary>
    /// The program's log: each message goes to the subscribers handed to Init as (message, bIsError).
    /// Init takes a Delegate so that callers can hand in a delegate type of their own.
    /// </summary>
    public class CLogFile : IC2LogFile
    {
        private static readonly CLogFile s_instance = new CLogFile();
        private Delegate m_subscribers;

        private CLogFile()
        {
        }

        public static CLogFile Instance
        {
            get { return s_instance; }
        }

        /// <summary>Replaces the subscribers; null leaves none.</summary>
        public void Init(Delegate subscribers)
        {
            m_subscribers = subscribers;
        }

        public void LogInfo(string strMessage)
        {
            Write(strMessage, false);
        }

        public void LogError(string strMessage)
        {
            Write(strMessage, true);
        }

        public void LogErrorMessage(string strMessage)
        {
            Write(strMessage, true);
        }

        public void LogInfoMessage(string strMessage)
        {
            Write(strMessage, false);
        }

        private void Write(string strMessage, bool bIsError)
        {
            Delegate subscribers = m_subscribers;
            if (subscribers != null)
            {
                subscribers.DynamicInvoke(strMessage, bIsError);
            }
        }
    }
}
