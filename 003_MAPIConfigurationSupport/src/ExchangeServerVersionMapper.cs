/*
 * Maps a dotted server version string to the Exchange product family enum. The enum values equal
 * the product year, and GetCOMSimple sends that number across COM as an int.
 */
using System;

namespace MAPIConfigurationSupport
{
    public enum ExchangeServerVersion
    {
        EX_VERSION_UNKNOWN = 0,
        EX_VERSION_2003 = 2003,
        EX_VERSION_2007 = 2007,
        EX_VERSION_2010 = 2010,
        EX_VERSION_2013 = 2013,
        EX_VERSION_2016 = 2016
    }

    class ExchangeServerVersionMapper
    {
        public static ExchangeServerVersion GetExchangeVersion(string strServerVersion)
        {
            // Null or empty text maps to 2007, not to UNKNOWN.
            if (string.IsNullOrEmpty(strServerVersion))
            {
                return ExchangeServerVersion.EX_VERSION_2007;
            }

            // Only the first two dot-separated parts are read: "14.3.123" gives 14 and 3, which
            // map to 2010. Text without a dot, or with a non-numeric part, throws.
            int nHi = int.Parse(strServerVersion.Split('.')[0]);
            int nLo = int.Parse(strServerVersion.Split('.')[1]);

            // Must run before the switch, because 15.1 would otherwise match case 15 and map to
            // 2013.
            if (nHi == 15 && nLo == 1)
                return ExchangeServerVersion.EX_VERSION_2016;

            switch (nHi)
            {
                case 6:
                    return ExchangeServerVersion.EX_VERSION_2003;
                case 8:
                    return ExchangeServerVersion.EX_VERSION_2007;
                case 14:
                    return ExchangeServerVersion.EX_VERSION_2010;
                case 15:
                    return ExchangeServerVersion.EX_VERSION_2013;
            }

            // Any other major number, such as 9 or 16, gives UNKNOWN, which CExchFamily treats
            // like the newer families.
            return ExchangeServerVersion.EX_VERSION_UNKNOWN;
        }
    }
}
