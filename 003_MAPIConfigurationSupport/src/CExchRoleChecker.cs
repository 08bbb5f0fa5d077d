/*
 * Tests a server's role bit mask, with the layout chosen by major version. Versions up to 14 check
 * one named bit; higher versions require a multi-bit mask to be fully set.
 */
namespace MAPIConfigurationSupport
{
    // http://msdn.microsoft.com/en-us/library/office/ff631771(v=exchg.80).aspx
    public class CExchRoleChecker
    {
        // Server role
        const int SERVER_ROLE_CLIENTACCESS = 0x00000004;
        const int SERVER_ROLE_MAILBOX = 0x00000002;

        public static bool CASRoleInstalled(int nMajorVersion, int nRoles)
        {
            // Exchange 2003 or 2007 or 2010
            if (nMajorVersion <= 14)
            {
                return SERVER_ROLE_CLIENTACCESS == (nRoles & SERVER_ROLE_CLIENTACCESS);
            }
                // 2013 or 2016
            else
            {
                // Every bit of the mask must be present: roles 0x4001 or 0x4005 pass, while 0x4000
                // or 0x0001 alone fail.
                return 0x4001 == (nRoles & 0x4001);
            }
        }


        public static bool MailboxRoleInstalled(int nMajorVersion, int nRoles)
        {
            // Exchange 2003 or 2007 or 2010
            if (nMajorVersion <= 14)
            {
                return SERVER_ROLE_MAILBOX == (nRoles & SERVER_ROLE_MAILBOX);
            }
            // 2013 or 2016
            else
            {
                // A partial match fails as well: 0x32 & 0x36 is 0x32, not 0x36, so this returns
                // false.
                return 0x36 == (nRoles & 0x36); // All Mailbox roles
            }
        }
    }
}
