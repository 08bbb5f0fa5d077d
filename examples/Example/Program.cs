using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MAPIConfigurationSupport;
using PRINELOR;
using SolraBex.Controls.ViewModels;

namespace Example
{
    /// <summary>Uses each part as its callers do, against the stand-ins' sample data.</summary>
    class Program
    {
        class Fruits : CtrlItemsPickerViewModel.IDataSource
        {
            public Task<IList> GetItemsAsync(string filter, CancellationToken cancellationToken)
            {
                // Case-sensitive substring match; a null or empty filter keeps all three, "an"
                // keeps only banana.
                IList items = new[] { "apple", "banana", "cherry" }.Where(f => string.IsNullOrEmpty(filter) || f.Contains(filter)).ToList();
                return Task.FromResult(items);
            }
        }

        static void Main()
        {
            // 003, as its COM client calls it.
            var discover = new CMAPIConfigurationDiscover();
            // Only errors are printed; other messages are dropped.
            discover.OnMessage += (message, isError) => { if (isError) Console.WriteLine("  log error: " + message); };
            discover.Init();
            SExchUserData user;
            SExchServerData[] accessServers, allServers;
            SPublicFoldersData publicFolders;
            string autodiscoverUrl;
            discover.GetMapiConfigData("CN=Alice Admin,CN=Users,DC=contoso,DC=test", out user, out accessServers, out publicFolders, out allServers, out autodiscoverUrl);
            Console.WriteLine("MAPI configuration of {0} (autodiscover {1}):", user.MailboxAddress, autodiscoverUrl);
            // Index 0 assumes at least one access server; an empty array throws here.
            Console.WriteLine("  access server {0} ({1}), public folders {2} via {3}", accessServers[0].FQDN, accessServers[0].Version, publicFolders.PFMailboxAddress, publicFolders.InternalRpcHttpServer);
            // Replaces the access servers read above with the enumerated list.
            discover.EnumMAPIAccessServers(out accessServers);
            Console.WriteLine("MAPI access servers: " + string.Join(", ", accessServers.Select(s => s.FQDN + " (" + s.Version + ")")));

            // 001: an on-premises connection test, then the mailboxes listed through the shell.
            new CConnectionTesterOnPremises("admin@contoso.test", "pass", "admin@contoso.test")
                .Proceed(p => Console.WriteLine("OWA options of {0}: {1}", p.MailboxOwnerEmailAddress, p.ExchangeService.GetOwaConfiguration().GetConfigXml()));
            // The port is read from STUBS_EXCHANGE_PORT, 10080 when unset.
            var mailboxes = new CEnumEwsMailboxes("127.0.0.1:" + (Environment.GetEnvironmentVariable("STUBS_EXCHANGE_PORT") ?? "10080"));
            mailboxes.Proceed(null);
            Console.WriteLine("Mailboxes: " + string.Join(", ", mailboxes.Select(m => m + " <" + m.PrimarySmtpAddress + ">")));

            // 002: the items picker view model, searched once.
            var picker = new CtrlItemsPickerViewModel(new Fruits()) { FilterText = "an" };
            // The poll below checks IsLoaded every 10 ms with no time limit, so a search that
            // never finishes hangs the program.
            picker.CommandSearch.Execute(null);
            while (!picker.IsLoaded) Thread.Sleep(10);
            Console.WriteLine("Items picker, search \"an\": " + string.Join(", ", picker.Items.Cast<object>()));
        }
    }
}
