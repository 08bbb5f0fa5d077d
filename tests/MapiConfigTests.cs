using System;
using System.Collections.Generic;
using System.Linq;
using MAPIConfigurationSupport;
using Xunit;

namespace Backend.Tests
{
    public class MapiConfigTests
    {
        /// <summary>
        /// Fields rather than properties, so they can be passed as out arguments.
        /// </summary>
        private class Result
        {
            public SExchUserData User;
            public SExchServerData[] Access, All;
            public SPublicFoldersData PublicFolders;
            public string Url;
            public readonly List<Tuple<string, bool>> Messages = new List<Tuple<string, bool>>();
        }

        private static Result Get(string dn)
        {
            var r = new Result();
            // Uses DirectoryTests.Discover, so every message lands in r.Messages.
            DirectoryTests.Discover(r.Messages).GetMapiConfigData(dn, out r.User, out r.Access, out r.PublicFolders, out r.All, out r.Url);
            return r;
        }

        [Fact]
        public void GetMapiConfigData_AutodiscoverBranch()
        {
            Result r = Get("CN=Alice Admin,CN=Users,DC=contoso,DC=test");
            // The autodiscover URL points at the same local server as the EWS tests.
            Assert.Equal("http://" + ExchangeTests.Server + "/autodiscover/autodiscover.svc", r.Url);
            Assert.Equal(4, r.All.Length);
            // With an autodiscover answer, Access holds that single server with its domain FQDN.
            // Its DN ends in the mailbox GUID at the domain, which also becomes MailboxGuid.
            SExchServerData published = r.Access.Single();
            Assert.Equal("EX2013.contoso.test", published.FQDN);
            Assert.EndsWith("/cn=6f1d2a3b-4c5d-4e6f-8a9b-0c1d2e3f4a5b@contoso.test", published.Dn);
            Assert.Equal(2013, published.Version);
            Assert.Equal("6f1d2a3b-4c5d-4e6f-8a9b-0c1d2e3f4a5b@contoso.test", r.User.MailboxGuid);

            Assert.Equal("publicfolders@contoso.test", r.PublicFolders.PFMailboxAddress);
            Assert.Equal("admin@contoso.test", r.PublicFolders.UserMailboxAddress);
            Assert.EndsWith("/cn=Recipients/cn=admin", r.PublicFolders.UserDn);
            Assert.Equal("33333333-4444-4555-8666-777777777777@contoso.test", r.PublicFolders.InternalRpcClientServer);
            Assert.Equal("mail.contoso.test", r.PublicFolders.InternalRpcHttpServer);
            Assert.True(r.PublicFolders.InternalRpcHttpConnectivityRequiresSsl);
            Assert.Contains(Tuple.Create("Received valid response from Autodiscover:", false), r.Messages);
        }

        [Fact]
        public void GetMapiConfigData_VersionAndPublicFolderSettingsFromAutodiscover()
        {
            Result bob = Get("CN=Bob Hidden,CN=Users,DC=contoso,DC=test");
            Assert.Equal(new SExchServerData("EX2010.contoso.test", bob.Access[0].Dn, 2010), bob.Access.Single());
            // No public folders mailbox is given for Bob, yet his own mailbox address is still
            // filled.
            Assert.Null(bob.PublicFolders.PFMailboxAddress);
            Assert.Equal("bob@contoso.test", bob.PublicFolders.UserMailboxAddress);

            Result carol = Get("CN=Carol (Sales) * Jones,CN=Users,DC=contoso,DC=test");
            // The version comes from the autodiscover answer, not the server name: EX2013 is
            // reported as 2007 for Carol.
            Assert.Equal(2007, carol.Access.Single().Version);
            Assert.Equal("EX2013.contoso.test", carol.Access.Single().FQDN);
            Assert.Equal("carol@contoso.test", carol.PublicFolders.PFMailboxAddress);
            Assert.False(carol.PublicFolders.InternalRpcHttpConnectivityRequiresSsl);
            // A missing SSL setting defaults to false and logs an error naming the mailbox.
            Assert.Contains(Tuple.Create("Failed to get InternalRpcHttpConnectivityRequiresSsl from autodiscover response for carol@contoso.test", true), carol.Messages);

            Assert.Equal(2019, Get("CN=Public Folder Mailbox,CN=Users,DC=contoso,DC=test").Access.Single().Version);
        }

        [Fact]
        public void GetMapiConfigData_FallsBackWhenAutodiscoverHasNoAnswer()
        {
            // Without an autodiscover answer, Url is empty and Access falls back to the
            // directory's per-family choice.
            Result r = Get("CN=Dave Elsewhere,CN=Users,DC=contoso,DC=test");
            Assert.Equal("", r.Url);
            Assert.Equal(new[] { "EX2007.(none)", "EX2013.(none)", "casarray01.(none)" }, r.Access.Select(s => s.FQDN).OrderBy(s => s, StringComparer.Ordinal));
            Assert.Contains(Tuple.Create("No response received from Autodiscover.", true), r.Messages);
        }

        [Fact]
        public void GetMapiConfigData_EmptyDnOrNoMailThrows()
        {
            // Unlike GetUserData, an empty DN or a missing mail attribute throws here.
            Assert.Contains("cannot be empty", Assert.Throws<Exception>(() => Get("")).Message);
            Assert.Contains("\"mail\" attribute not found", Assert.Throws<Exception>(() => Get("CN=Erin Nomail,CN=Users,DC=contoso,DC=test")).Message);
        }

        [Fact]
        public void GetMapiConfigData_Exchange2003OnlyPicksTheHomeBackEnd()
        {
            StandIns.WithExchange2003Directory(() =>
            {
                Result r = Get("CN=Frank Legacy,DC=contoso,DC=test");
                Assert.Equal("", r.Url);
                // Both servers appear in All, but only the home back end is chosen for access.
                Assert.Equal(2, r.All.Length);
                Assert.Equal(new SExchServerData("EX2003BE.(none)", r.Access[0].Dn, 2003), r.Access.Single());
                Assert.Contains(Tuple.Create("Selected MAPI access server: EX2003BE.(none)", false), r.Messages);
            });
        }
    }
}
