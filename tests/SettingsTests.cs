using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using MAPIConfigurationSupport;
using Microsoft.Exchange.WebServices.Data;
using PRINELOR;
using PRINELOR.Exchange;
using PRINELOR.PowerShell;
using Xunit;

namespace Backend.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DynamicProperties_SetAndGetByName()
        {
            var mailbox = new CEwsMailbox();
            var name = new CPowerShellExecutorResultValue("Alice Admin");
            mailbox.SetPropertyValue("Name", name);
            Assert.Same(name, mailbox.GetPropertyValue("Name"));
            Assert.Equal("Alice Admin", mailbox.ToString());
            Assert.Contains("WindowsLiveID", mailbox.PropertyNames);

            var role = new CManagementRole();
            role.SetPropertyValue("Role", new CPowerShellExecutorResultValue("Mail Recipients"));
            Assert.Equal("Mail Recipients", role.Role.ToString());
            // Role exposes exactly 31 dynamic property names, so adding or removing one breaks
            // this count.
            Assert.Equal(31, role.PropertyNames.Length);
        }

        [Fact]
        public void DynamicProperties_UnknownNameOrWrongTypeThrows()
        {
            var mailbox = new CEwsMailbox();
            // "Alias" is not among the mailbox's property names, so setting it must fail.
            Assert.ThrowsAny<Exception>(() => mailbox.SetPropertyValue("Alias", new CPowerShellExecutorResultValue("x")));
            // Name lookup is case-sensitive: "name" does not find "Name".
            Assert.ThrowsAny<Exception>(() => mailbox.GetPropertyValue("name"));
            // Values must be CPowerShellExecutorResultValue; a plain string is rejected even for a
            // known name.
            Assert.ThrowsAny<Exception>(() => mailbox.SetPropertyValue("Name", "plain string"));
        }

        /// <summary>
        /// Round-trips through BinaryFormatter so each type's own serialization code runs as
        /// written.
        /// </summary>
        internal static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        internal static T Deserialize<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data)) return (T)new BinaryFormatter().Deserialize(stream);
        }

        [Fact]
        public void Settings_RoundTripWithCredentialsEncrypted()
        {
            var settings = new CSettingsExchangeConnection(new CEwsEndpointDesc("ex2013.contoso.test"),
                new CExternalUserDesc("admin@contoso.test", "CONTOSO\\alice", "S3cret-Pass"), ExchangeVersion.Exchange2013);
            byte[] data = Serialize(settings);

            // Searches the serialized bytes, read as UTF-8, for each credential; any plain-text
            // copy fails the test.
            foreach (string clearText in new[] { "S3cret-Pass", "admin@contoso.test", "CONTOSO\\alice" })
            {
                Assert.DoesNotContain(clearText, Encoding.UTF8.GetString(data));
            }
            var read = Deserialize<CSettingsExchangeConnection>(data);
            Assert.Equal("S3cret-Pass", read.AdminUser.Password);
            Assert.Equal("CONTOSO\\alice", read.AdminUser.LogonName);
            Assert.Equal("admin@contoso.test", read.AdminUser.Email);
            // A bare host name expands to the full HTTPS EWS URL.
            Assert.Equal("https://ex2013.contoso.test/EWS/exchange.asmx", read.EwsEndpointOnPremises.ManualEwsUrl);
            Assert.Equal(ExchangeVersion.Exchange2013, read.ExchangeVersion);
            // Only the on-premises admin was given, so the hosted descriptor stays empty.
            Assert.True(read.AdminUserDescHosted.Empty);
            Assert.False(read.Empty);
            Assert.True(new CSettingsExchangeConnection().Empty);
        }

        [Serializable]
        private class OldUserDesc : ISerializable
        {
            /// <summary>
            /// SetType makes the stream claim to be CExternalUserDesc, so reading it runs that
            /// type's deserialization with only a "PasswordClearText" entry present.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(CExternalUserDesc));
                info.AddValue("PasswordClearText", "old-pass");
            }
        }

        [Fact]
        public void ExternalUserDesc_ReadsTheClearTextFallback()
        {
            var read = Deserialize<CExternalUserDesc>(Serialize(new OldUserDesc()));
            Assert.Equal("old-pass", read.Password);
            // An email missing from the stream reads back as "" rather than null, and a password
            // alone makes the descriptor non-empty.
            Assert.Equal("", read.Email);
            Assert.False(read.Empty);
        }

        [Fact]
        public void ServerVersion_DecodesThePackedHex()
        {
            Assert.Equal("14.1.218", new CServerVersion("738180DA").ToString());
            Assert.Equal("15.0.1497", new CServerVersion("73C085D9").ToString());
            Assert.Equal("14.1.218", new CServerVersion("").ToString());
        }

        [Fact]
        public void ServerFamilies_MapVersionsAndRoles()
        {
            // Goes through GetCOMSimple so Version is the product year, not the major number.
            Func<int, int, int, int, SExchServerData> server = (major, minor, build, roles) =>
                new CExchServer("s", "dn", new CServerVersion(major, minor, build), roles).GetCOMSimple();
            Assert.Equal(2003, server(6, 5, 7638, 0).Version);
            Assert.Equal(2007, server(8, 3, 83, 2).Version);
            Assert.Equal(2010, server(14, 3, 123, 4).Version);
            Assert.Equal(2013, server(15, 0, 1497, 0).Version);
            Assert.Equal(2016, server(15, 1, 225, 0).Version);
            // A major number outside the known families maps to 0.
            Assert.Equal(0, server(16, 0, 1, 0).Version);
            // A CAS array always reports 2010, with no version of its own.
            Assert.Equal(2010, new CExchCASArray("a", "dn").GetCOMSimple().Version);

            // The CAS check depends on the major number: role value 4 passes on 14 but not on 15.
            Assert.True(CExchRoleChecker.CASRoleInstalled(14, 4));
            Assert.False(CExchRoleChecker.CASRoleInstalled(15, 4));
            Assert.True(CExchRoleChecker.CASRoleInstalled(15, 0x4001));
            Assert.True(CExchRoleChecker.MailboxRoleInstalled(8, 2));
            Assert.False(CExchRoleChecker.MailboxRoleInstalled(15, 0x32));
            Assert.True(CExchRoleChecker.MailboxRoleInstalled(15, 0x36));
        }

        [Fact]
        public void Family_ChoosesMapiAccessServersByVersion()
        {
            var v2003 = new CServerVersion(6, 5, 1);
            var family2003 = new CExchFamily(ExchangeServerVersion.EX_VERSION_2003) { new CExchServer("back", "d", v2003, 0), new CExchServer("front", "d", v2003, 1) };
            // For 2003 only the server with role value 0 is chosen.
            Assert.Equal(new[] { "back" }, family2003.GetMAPIAccessServers().Select(s => s.FQDN));

            var v2007 = new CServerVersion(8, 3, 83);
            var family2007 = new CExchFamily(ExchangeServerVersion.EX_VERSION_2007) { new CExchServer("mbx", "d", v2007, 2), new CExchServer("cas", "d", v2007, 4) };
            Assert.Equal(new[] { "mbx" }, family2007.GetMAPIAccessServers().Select(s => s.FQDN));

            var v2010 = new CServerVersion(14, 3, 123);
            var family2010 = new CExchFamily(ExchangeServerVersion.EX_VERSION_2010) { new CExchServer("cas", "d", v2010, 4) };
            Assert.Equal(new[] { "cas" }, family2010.GetMAPIAccessServers().Select(s => s.FQDN));
            family2010.Add(new CExchCASArray("array", "d"));
            // Once a CAS array joins the 2010 family it replaces the single CAS server.
            Assert.Equal(new[] { "array" }, family2010.GetMAPIAccessServers().Select(s => s.FQDN));

            var v2013 = new CServerVersion(15, 0, 1497);
            var family2013 = new CExchFamily(ExchangeServerVersion.EX_VERSION_2013) { new CExchServer("both", "d", v2013, 0x4037), new CExchServer("mbx", "d", v2013, 0x36) };
            // "mbx" passes MailboxRoleInstalled, yet only "both" is chosen.
            Assert.Equal(new[] { "both" }, family2013.GetMAPIAccessServers().Select(s => s.FQDN));
        }
    }
}
