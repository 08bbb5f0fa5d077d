using System;
using System.Collections.Generic;
using System.Linq;
using C2Common.LogFile;
using Microsoft.Exchange.WebServices.Data;
using PRINELOR;
using PRINELOR.Exchange;
using PRINELOR.Exchange.Autodiscover;
using PRINELOR.PowerShell;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Runs EWS, autodiscover and remote shell calls against the local Exchange endpoint and
    /// against the hosted URL.
    /// </summary>
    public class ExchangeTests
    {
        internal static readonly string Server = "127.0.0.1:" + (Environment.GetEnvironmentVariable("STUBS_EXCHANGE_PORT") ?? "10080");
        private static readonly string Ews = "http://" + Server + "/EWS/Exchange.asmx";
        /// <summary>
        /// The hosted endpoint is https at a fixed host, unlike the local http one, so URL checks
        /// show which path was taken.
        /// </summary>
        private const string HostedEws = "https://mail.contoso.test/EWS/Exchange.asmx";

        /// <summary>
        /// Collects trace lines so tests can count and inspect them.
        /// </summary>
        private class Log : IC2LogFile
        {
            public readonly List<string> Lines = new List<string>();
            public void LogInfoMessage(string message) { Lines.Add(message); }
        }

        /// <summary>
        /// Gives the tests a public way to call ConnectToExchange.
        /// </summary>
        private class ConnectedObject : CEwsConnectedObject
        {
            public ConnectedObject(CSettingsExchangeConnection settings) : base(settings) { }
            public CExchangeService Connect(string mailbox) { return ConnectToExchange(mailbox); }
        }

        [Fact]
        public void ConnectionTesterOnPremises_ReadsOwnerOwaOptions()
        {
            string options = null;
            // The first pair is the sign-in and the third argument is the mailbox whose OWA
            // options are read.
            new CConnectionTesterOnPremises("admin@contoso.test", "pass", "admin@contoso.test")
                .Proceed(p => options = p.ExchangeService.GetOwaConfiguration().GetConfigXml());
            Assert.Contains("<TimeZone>W. Europe Standard Time</TimeZone>", options);
        }

        [Fact]
        public void ConnectionTesterHosted_ConnectsThroughHostedAutodiscover()
        {
            CConnectionTesterHostedParams tested = null;
            // Bob's credentials lead through hosted autodiscover to the hosted URL.
            new CConnectionTesterHosted("bob@contoso.test", "pass", "admin@contoso.test").Proceed(p => tested = p);
            Assert.Equal(HostedEws, tested.ExchangeService.Service.Url.ToString());
            Assert.Contains("<Signature>Alice</Signature>", tested.ExchangeService.GetOwaConfiguration().GetConfigXml());
        }

        [Fact]
        public void ConnectionTesterOnPremises_MailboxWithoutOwaOptions()
        {
            COwaUserConfiguration2010 config = null;
            new CConnectionTesterOnPremises("admin@contoso.test", "pass", "bob@contoso.test")
                .Proceed(p => config = p.ExchangeService.GetOwaConfiguration());
            // A mailbox without OWA options gives a null configuration, not an empty one.
            Assert.Null(config);
        }

        [Fact]
        public void EnumEwsMailboxes_EachConstructorFilterAndResultSize()
        {
            // Covers each constructor: server plus credentials here, server alone (signed-in user)
            // below, and credentials alone (hosted) last. Proceed(null) applies no filter.
            var onServer = new CEnumEwsMailboxes(Server, "alice.admin@corp.contoso.test", "pass");
            onServer.Proceed(null);
            Assert.Equal(new[] { "Alice Admin", "Bob Hidden", "Carol Jones" }, onServer.Select(m => m.ToString()));
            CEwsMailbox alice = onServer.First();
            Assert.Equal("admin@contoso.test", alice.PrimarySmtpAddress.ToString());
            Assert.True(alice.Languages.IsMultiValue);
            // Multi-valued properties keep their values in order in InnerValue.
            Assert.Equal(new object[] { "en-US", "fr-FR" }, alice.Languages.InnerValue);
            Assert.Equal("contoso.test/Users/Alice Admin", alice.Identity.ToString());
            // A serialize and deserialize round trip must keep property values readable by name.
            CEwsMailbox saved = SettingsTests.Deserialize<CEnumEwsMailboxes>(SettingsTests.Serialize(onServer)).First();
            Assert.Equal("Alice Admin", saved.GetPropertyValue("Name").ToString());

            var signedIn = new CEnumEwsMailboxes(Server);
            // The filter is passed on unchanged in shell filter syntax. '*hidden' matches only
            // Bob.
            signedIn.Proceed("RecipientTypeDetails -eq 'UserMailbox' -and Name -like '*hidden'");
            Assert.Equal(new[] { "Bob Hidden" }, signedIn.Select(m => m.ToString()));

            // ResultSize caps the list: 2 of the 3 mailboxes are returned.
            var hosted = new CEnumEwsMailboxes("admin@contoso.test", "pass") { ResultSize = 2 };
            hosted.Proceed(null);
            Assert.Equal(2, hosted.Count());
        }

        [Fact]
        public void EnumEwsMailboxes_BadFilterThrowsTheShellError()
        {
            var mailboxes = new CEnumEwsMailboxes(Server);
            // A rejected filter surfaces as CPowerShellException carrying the shell's own text.
            var error = Assert.Throws<CPowerShellException>(() => mailboxes.Proceed("Colour -eq 'red'"));
            Assert.Contains("'Colour' is not a recognized filterable property", error.Message);
        }

        [Fact]
        public void ManagementRolesEnum_ListsRoleAssignments()
        {
            using (var roles = new CManagementRolesEnum(Server, "alice.admin@corp.contoso.test", "pass"))
            {
                roles.Proceed();
                Assert.Equal(new[] { "Organization Management", "Mail Recipients", "MyBaseOptions" }, roles.Result.Select(r => r.Role.ToString()));
                // Enabled holds the shell text "False", not a bool.
                Assert.Equal("False", roles.Result[2].Enabled.Value);
            }
            using (var hosted = new CManagementRolesEnum("admin@contoso.test", "pass"))
            {
                hosted.Proceed();
                Assert.Equal(3, hosted.Result.Count);
            }
        }

        [Fact]
        public void PowerShellExecutor_RunsCommandsAndScripts()
        {
            using (var executor = new CPowerShellExecutor(Server))
            {
                CPowerShellExecutorResultset rows = executor.Proceed("Get-Mailbox -ResultSize 1 -Filter \"Alias -eq 'admin'\"", true);
                Assert.Equal("Alice Admin", rows.Single().FindValue("name").ToString());
                // Asking for a column that doesn't exist gives an empty value instead of throwing.
                Assert.True(rows.FindValue("Colour").IsEmpty);

                var unknown = Assert.Throws<CPowerShellException>(() => executor.Proceed("Get-Weather", false));
                Assert.StartsWith("The term 'Get-Weather' is not recognized", unknown.Message);
                var badParameter = Assert.Throws<CPowerShellException>(() => executor.Proceed("Get-ManagementRoleAssignment -Role x", true));
                Assert.Contains("parameter name 'Role'", badParameter.Message);
            }
        }

        [Fact]
        public void EwsUrlCache_DiscoversCachesAndSaves()
        {
            // FindUrl only reads the cache. The GetUrl methods discover on a miss, raising begin
            // and end around it and running AutoSaveAction once per new entry.
            var cache = new CEwsUrlCache();
            var events = new List<string>();
            int saves = 0;
            cache.OnDiscoverBegin += () => events.Add("begin");
            cache.OnDiscoverEnd += url => events.Add(url);
            cache.AutoSaveAction = c => saves++;

            Assert.Null(cache.FindUrl("admin@contoso.test"));
            Assert.Equal(Ews, cache.GetUrlOnPremises("admin@contoso.test"));
            Assert.Equal(HostedEws, cache.GetUrlHosted("bob@contoso.test", "pass"));
            // Lookup ignores the case of the address: no third "begin" event fires and saves stays
            // at 2.
            Assert.Equal(Ews, cache.GetUrlOnPremises("ADMIN@contoso.test"));
            Assert.Equal(new[] { "begin", Ews, "begin", HostedEws }, events);
            Assert.Equal(2, saves);

            cache.Clear();
            Assert.Null(cache.FindUrl("admin@contoso.test"));
            // Clear also counts as a change, so saves goes from 2 to 3.
            Assert.Equal(3, saves);
        }

        [Fact]
        public void ExchangeService_ConnectForms()
        {
            // Address plus password goes to the hosted URL without impersonation. Address plus
            // credentials also goes there but impersonates the address. A bare Uri uses default
            // credentials, and Uri plus credentials connects directly.
            var credentials = new WebCredentials("admin@contoso.test", "pass");
            var hosted = new CExchangeService(ExchangeVersion.Exchange2010_SP1);
            hosted.Connect("admin@contoso.test", "pass");
            Assert.Equal(HostedEws, hosted.Service.Url.ToString());
            Assert.Null(hosted.Service.ImpersonatedUserId);

            var impersonating = new CExchangeService(ExchangeVersion.Exchange2010_SP1);
            impersonating.Connect("bob@contoso.test", credentials);
            Assert.Equal(HostedEws, impersonating.Service.Url.ToString());
            Assert.Equal("bob@contoso.test", impersonating.Service.ImpersonatedUserId.Id);

            var signedIn = new CExchangeService(ExchangeVersion.Exchange2013);
            signedIn.Connect(new Uri(Ews));
            Assert.True(signedIn.Service.UseDefaultCredentials);

            var direct = new CExchangeService(ExchangeVersion.Exchange2013);
            direct.Connect(new Uri(Ews), credentials);
            Assert.Equal("Top of Information Store", Folder.Bind(direct.Service, WellKnownFolderName.Root).DisplayName);
        }

        [Fact]
        public void ExchangeService_TracesToTheLogAndWritesOwaOptions()
        {
            var log = new Log();
            var service = new CExchangeService(ExchangeVersion.Exchange2013);
            service.EnableTrace(log);
            service.Connect(new Uri(Ews), "admin@contoso.test", new WebCredentials("admin@contoso.test", "pass"));
            COwaUserConfiguration2010 config = service.GetOwaConfiguration();
            string original = config.GetConfigXml();
            // While tracing, every request and response reaches the log, prefixed "EwsRequest" or
            // "EwsResponse".
            Assert.Contains(log.Lines, l => l.StartsWith("EwsRequest <FindItems"));
            Assert.Contains(log.Lines, l => l.StartsWith("EwsResponse"));

            service.DisableTrace();
            // After DisableTrace, later requests must not add lines, which the count compared
            // below checks.
            int lines = log.Lines.Count;
            // The finally block restores the original XML because other tests read the same
            // mailbox's options, for example the W. Europe time zone.
            try
            {
                config.SetConfigXml("<UserOptions><TimeZone>UTC</TimeZone></UserOptions>");
                Assert.Equal("<UserOptions><TimeZone>UTC</TimeZone></UserOptions>", service.GetOwaConfiguration().GetConfigXml());
                Assert.Equal(lines, log.Lines.Count);
            }
            finally
            {
                config.SetConfigXml(original);
            }
        }

        [Fact]
        public void ExchangeFolder_ChildrenOverSeveralPages()
        {
            var service = new CExchangeService(ExchangeVersion.Exchange2013);
            service.Connect(new Uri(Ews), "admin@contoso.test", new WebCredentials("admin@contoso.test", "pass"));
            var root = new CExchangeFolder(Folder.Bind(service.Service, WellKnownFolderName.Root));
            // The 12 children come back over several pages. Paging has to continue to the last
            // page for "Archive" to appear.
            List<string> names = root.Children.Select(c => c.EwsObject.DisplayName).ToList();
            Assert.Equal(12, names.Count);
            Assert.Equal("Archive", names.Last());
            Assert.Equal(new[] { "Projects" }, root.Children.First().Children.Select(c => c.EwsObject.DisplayName));
        }

        [Fact]
        public void EwsConnectedObject_ConnectsFromSavedSettings()
        {
            var admin = new CExternalUserDesc("admin@contoso.test", "alice.admin@corp.contoso.test", "pass");
            // An empty endpoint means autodiscover. The result impersonates the mailbox passed to
            // Connect, and tracing is off.
            CExchangeService autodiscovered = new ConnectedObject(new CSettingsExchangeConnection(new CEwsEndpointDesc(), admin)).Connect("bob@contoso.test");
            Assert.Equal(Ews, autodiscovered.Service.Url.ToString());
            Assert.Equal("bob@contoso.test", autodiscovered.Service.ImpersonatedUserId.Id);
            Assert.False(autodiscovered.Service.TraceEnabled);

            CExchangeService manual = new ConnectedObject(new CSettingsExchangeConnection(new CEwsEndpointDesc(Server, Ews), admin)).Connect("admin@contoso.test");
            Assert.NotNull(manual.GetOwaConfiguration());

            // Built with the bool constructor, this connection goes to the hosted URL.
            CExchangeService hosted = new ConnectedObject(new CSettingsExchangeConnection(false, admin)).Connect("admin@contoso.test");
            Assert.Equal(HostedEws, hosted.Service.Url.ToString());
        }

        [Fact]
        public void AutodiscoverLocal_EwsUrlAndServerVersion()
        {
            Assert.Equal(Ews, new CAutodiscoverLocal().Proceed("bob@contoso.test"));
            Assert.Equal(ExchangeVersion.Exchange2013, CAutodiscoverLocal.DetectServerVersion("admin@contoso.test"));
            Assert.Equal(ExchangeVersion.Exchange2010, CAutodiscoverLocal.DetectServerVersion("bob@contoso.test"));
            // A version is still detected for Dave even though finding his EWS URL throws.
            // MapiConfigTests relies on this failure for its fallback case.
            Assert.Equal(ExchangeVersion.Exchange2007_SP1, CAutodiscoverLocal.DetectServerVersion("dave@contoso.test"));
            Assert.ThrowsAny<Exception>(() => new CAutodiscoverLocal().Proceed("dave@contoso.test"));
        }

        [Fact]
        public void HostedAutodiscover_UnknownDomainFails()
        {
            // A domain that hosted autodiscover doesn't know ends in an exception, not a null URL.
            Assert.ThrowsAny<Exception>(() => new CAutodiscoverRemote().Proceed("someone@elsewhere.test", new WebCredentials("a", "b")));
        }
    }
}
