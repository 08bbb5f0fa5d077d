using System;
using System.Collections.Generic;
using System.Linq;
using MAPIConfigurationSupport;
using Xunit;

namespace Backend.Tests
{
    public class DirectoryTests
    {
        [Fact]
        public void GetUserData_FillsMailboxFromTheDirectory()
        {
            var messages = new List<string>();
            var discover = new CMAPIConfigurationDiscover();
            discover.OnMessage += (m, e) => messages.Add(m);
            discover.Init();

            SExchUserData user;
            discover.GetUserData("CN=Bob Hidden,CN=Users,DC=contoso,DC=test", out user);

            Assert.Equal("bob@contoso.test", user.MailboxAddress);
            Assert.Equal("11111111-2222-4333-8444-555555555555@(none)", user.MailboxGuid);
            Assert.EndsWith("/cn=EX2010", user.HomeServerLegacyExchangeDn);
            Assert.Equal("EX2010.(none)", user.HomeServerFQDN);
            Assert.True(user.HiddenFromMailboxList);
            Assert.Contains(messages, m => m.StartsWith("Successfully collected user data"));
        }
    }
}
