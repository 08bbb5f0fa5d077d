/*
 * Splits a server version given as a hex string into major, minor and build numbers, or takes the
 * three numbers directly. ToString joins them as major.minor.build.
 */
using System;

namespace PRINELOR.Exchange
{
    public class CServerVersion
    {
        public CServerVersion()
        {
        }

        public CServerVersion(string strServerVersionHex)
        {
            m_strServerVersionHex = strServerVersionHex;
            Proceed();
        }

        public CServerVersion(int nMajor, int nMinor, int nBuild)
        {
            m_iMajorVersion = nMajor;
            m_iMinorVersion = nMinor;
            m_iBuildNumber = nBuild;
        }

        public int MajorVersion
        {
            get
            {
                return m_iMajorVersion;
            }
        }

        public int MinorVersion
        {
            get
            {
                return m_iMinorVersion;
            }
        }

        public int BuildNumber
        {
            get
            {
                return m_iBuildNumber;
            }
        }

        #region Protected
        /// <summary>
        /// Reads the hex as a 32-bit integer and treats its binary digits as fields: bits 4–9 are
        /// major, 10–15 minor, bit 16 is skipped and 17–31 are build. A 31-digit string gets one
        /// leading zero so the offsets line up. For example, "80420003" gives 1000 000001 000010 0
        /// 000000000000011, which is 1.2.3. "40420003" has 31 digits, is padded, and also gives
        /// 1.2.3.
        /// </summary>
        protected void Proceed()
        {
            // An empty string falls back to a fixed default value before parsing.
            if (m_strServerVersionHex == "")
            {
                m_strServerVersionHex = "738180DA";
            }

            string strBin = Convert.ToString(Convert.ToInt32(m_strServerVersionHex, 16), 2);
            if (strBin.Length == 31)
            {
                strBin = "0" + strBin;
            }

            m_iMajorVersion = Convert.ToInt32(strBin.Substring(4, 6), 2);
            m_iMinorVersion = Convert.ToInt32(strBin.Substring(10, 6), 2);
            m_iBuildNumber = Convert.ToInt32(strBin.Substring(17, 15), 2);
        }
        #endregion


        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, BuildNumber);
        }

        private string m_strServerVersionHex = null;
        private int m_iMajorVersion = 0;
        private int m_iMinorVersion = 0;
        private int m_iBuildNumber = 0;
    }
}
