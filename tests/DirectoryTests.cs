using System;
using System.Collections.Generic;
using System.Linq;
using C2Common.AD;
using MAPIConfigurationSupport;
using PRINELOR.Exchange;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Runs the directory queries against the contoso.test directory and checks both the returned
    /// structs and the messages logged along the way.
    /// </summary>
    public class DirectoryTests
    {
        private const string Servers = "CN=Servers,CN=Exchange Administrative Group,CN=Administrative Groups,CN=Contoso,CN=Microsoft Exchange,CN=Services,CN=Configuration,DC=contoso,DC=test";

        /// <summary>
        /// The handler is attached before Init, so messages raised during Init are also captured.
        /// In the list, Item2 is true for errors and false for progress, as the assertions here
        /// read it. MapiConfigTests reuses this method.
        /// </summary>
        internal static CMAPIConfigurationDiscover Discover(List<Tuple<string, bool>> messages)
        {
            var discover = new CMAPIConfigurationDiscover();
            discover.OnMessage += (m, e) => messages.Add(Tuple.Create(m, e));
            discover.Init();
            return discover;
        }

        [Fact]
        public void GetUserData_FillsMailboxFromTheDirectory()
        {
            var messages = new List<Tuple<string, bool>>();
            SExchUserData user;
            Discover(messages).GetUserData("CN=Bob Hidden,CN=Users,DC=contoso,DC=test", out user);

            Assert.Equal("bob@contoso.test", user.MailboxAddress);
            // Host-based values from the directory alone carry the suffix "(none)" in these
            // expectations, both here and in the server FQDNs below.
            Assert.Equal("11111111-2222-4333-8444-555555555555@(none)", user.MailboxGuid);
            Assert.EndsWith("/cn=Servers/cn=EX2010", user.HomeServerLegacyExchangeDn);
            Assert.Equal("EX2010.(none)", user.HomeServerFQDN);
            Assert.True(user.HiddenFromMailboxList);
            Assert.Contains(messages, m => m.Item1.StartsWith("Successfully collected user data") && !m.Item2);
        }

        [Fact]
        public void GetUserData_DnWithFilterCharactersAndPathPrefix()
        {
            SExchUserData user;
            Discover(new List<Tuple<string, bool>>()).GetUserData("LDAP://127.0.0.1/CN=Carol (Sales) * Jones,CN=Users,DC=contoso,DC=test", out user);
            Assert.Equal("carol@contoso.test", user.MailboxAddress);
            Assert.False(user.HiddenFromMailboxList);
        }

        [Fact]
        public void GetUserData_UserWithoutMailOrUnknownLogsErrors()
        {
            var messages = new List<Tuple<string, bool>>();
            var discover = Discover(messages);
            SExchUserData user;
            // A user without a mail attribute leaves MailboxAddress null and logs an error instead
            // of throwing. GetMapiConfigData throws in the same case.
            discover.GetUserData("CN=Erin Nomail,CN=Users,DC=contoso,DC=test", out user);
            Assert.Null(user.MailboxAddress);
            Assert.Contains(Tuple.Create("User object found but couldn't find mail attribute", true), messages);

            // The same instance is reused, so messages from both calls collect in one list.
            discover.GetUserData("CN=Nobody,CN=Users,DC=contoso,DC=test", out user);
            Assert.Contains(Tuple.Create("Couldn't find user object in AD.", true), messages);
        }

        [Fact]
        public void EnumExchangeServers_ListsServersAndCasArray()
        {
            SExchServerData[] servers;
            Discover(new List<Tuple<string, bool>>()).EnumExchangeServers(out servers);
            // ToDictionary throws on a repeated FQDN, so this also checks that names are unique.
            var byName = servers.ToDictionary(s => s.FQDN, s => s.Version);
            Assert.Equal(4, byName.Count);
            Assert.Equal(2010, byName["EX2010.(none)"]);
            Assert.Equal(2013, byName["EX2013.(none)"]);
            Assert.Equal(2007, byName["EX2007.(none)"]);
            // The CAS array is listed as a server of its own, with version 2010.
            Assert.Equal(2010, byName["casarray01.(none)"]);
            Assert.Contains(servers, s => s.Dn.StartsWith("CN=EX2013,CN=Servers", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void EnumMAPIAccessServers_ChoosesPerFamily()
        {
            SExchServerData[] servers;
            Discover(new List<Tuple<string, bool>>()).EnumMAPIAccessServers(out servers);
            // Only one server is picked per family: casarray01 stands for 2010 and EX2010 is left
            // out. Ordinal sorting keeps the comparison independent of enumeration order.
            Assert.Equal(new[] { "EX2007.(none)", "EX2013.(none)", "casarray01.(none)" }, servers.Select(s => s.FQDN).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void GetPublicFoldersMailboxData_ReadsTheDirectory()
        {
            SPublicFoldersData data;
            Discover(new List<Tuple<string, bool>>()).GetPublicFoldersMailboxData("CN=Alice Admin,CN=Users,DC=contoso,DC=test", out data);
            Assert.Equal("publicfolders@contoso.test", data.PFMailboxAddress);
            Assert.Equal("admin@contoso.test", data.UserMailboxAddress);
            Assert.EndsWith("/cn=Recipients/cn=admin", data.UserDn);
            Assert.EndsWith("/cn=Servers/cn=33333333-4444-4555-8666-777777777777@contoso.test", data.InternalMailboxServerDn);
            Assert.Equal("33333333-4444-4555-8666-777777777777@contoso.test", data.InternalRpcClientServer);
            Assert.Equal("mail.contoso.test", data.InternalRpcHttpServer);
            Assert.True(data.InternalRpcHttpConnectivityRequiresSsl);
        }

        [Fact]
        public void ExchangeVersionReader_FindsServerByName()
        {
            // The name match ignores case ("ex2010"). A domain that doesn't match gives 0.0.0
            // rather than throwing, and EX2007 gives 0.0.0 as well.
            Assert.Equal("15.0.1497", new CExchangeVersionReader("EX2013").Value.ToString());
            Assert.Equal("14.3.123", new CExchangeVersionReader("ex2010", "contoso.test").Value.ToString());
            Assert.Equal("0.0.0", new CExchangeVersionReader("EX2010", "other.test").Value.ToString());
            Assert.Equal("0.0.0", new CExchangeVersionReader("EX2007").Value.ToString());
        }

        [Fact]
        public void UserFinder_GivesTheLogonName()
        {
            using (var finder = new CUserFinder())
            {
                finder.CreateFromEmailAddress("admin@contoso.test");
                Assert.Equal("alice.admin@corp.contoso.test", finder.UserLogon);
                finder.CreateFromEmailAddress("nobody@contoso.test");
                // An unknown address gives an empty string, not null.
                Assert.Equal("", finder.UserLogon);
            }
        }

        [Fact]
        public void Exchange2003Directory_ReadsVersionFromSerialNumberAndHasNoPublicFolders()
        {
            // In this directory the version is read from the serial number text, "Version 6.5"
            // becoming 6.5.7638, and only the back end counts as a MAPI access server.
            StandIns.WithExchange2003Directory(() =>
            {
                var messages = new List<Tuple<string, bool>>();
                var discover = Discover(messages);
                SExchServerData[] servers;
                discover.EnumMAPIAccessServers(out servers);
                Assert.Equal(new[] { "EX2003BE.(none)" }, servers.Select(s => s.FQDN));
                Assert.Contains(messages, m => m.Item1.Contains("serialNo: Version 6.5") && m.Item1.EndsWith("Version: 6.5.7638"));

                SPublicFoldersData data;
                discover.GetPublicFoldersMailboxData("CN=Frank Legacy,DC=contoso,DC=test", out data);
                // Without a public folders mailbox the address stays null and an error message is
                // logged.
                Assert.Null(data.PFMailboxAddress);
                Assert.Contains(Tuple.Create("Public Folders mailbox not found", true), messages);
            });
        }
    }
}
