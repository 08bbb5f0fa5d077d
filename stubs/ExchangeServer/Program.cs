// Stand-in for an Exchange organization: serves one organization from a data file (sample-organization.xml
// by default) on http://127.0.0.1:$STUBS_EXCHANGE_PORT (default 10080): the plain-XML autodiscover answer,
// the autodiscover service's user settings, mailbox folders and items, and the management shell's
// get-mailbox and Get-ManagementRoleAssignment. The client stand-ins in stubs/Clients speak to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ExchangeServer
{
    /// <summary>An answer with an error status; its message goes back as the body.</summary>
    class ExchangeError : Exception
    {
        public ExchangeError(HttpStatusCode status, string strMessage) : base(strMessage) { Status = status; }
        public HttpStatusCode Status { get; private set; }
    }

    class Program
    {
        static readonly XNamespace AutodiscoverNs = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";
        static readonly XNamespace OutlookNs = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";

        static XElement s_organization;

        static void Main(string[] args)
        {
            string strPort = Environment.GetEnvironmentVariable("STUBS_EXCHANGE_PORT") ?? "10080";
            string strData = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-organization.xml");
            string strBase = "http://127.0.0.1:" + strPort;
            s_organization = XElement.Parse(File.ReadAllText(strData).Replace("{base}", strBase));
            int iId = 0;
            foreach (XElement element in s_organization.Descendants().Where(e => e.Name == "Folder" || e.Name == "Item"))
            {
                element.SetAttributeValue("Id", element.Name.LocalName[0].ToString() + (++iId));
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(strBase + "/");
            listener.Start();
            Console.WriteLine("Exchange stand-in listening on " + strBase);
            while (true)
            {
                Handle(listener.GetContext());
            }
        }

        static void Handle(HttpListenerContext context)
        {
            string strAnswer;
            HttpStatusCode status = HttpStatusCode.OK;
            try
            {
                XElement request;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    request = XElement.Parse(reader.ReadToEnd());
                }
                CheckHost(context.Request.Headers["X-Stubs-Original-Host"]);
                lock (s_organization)
                {
                    strAnswer = Answer(context.Request.Url.AbsolutePath.ToLowerInvariant(), request).ToString();
                }
            }
            catch (ExchangeError ex)
            {
                status = ex.Status;
                strAnswer = ex.Message;
            }
            catch (Exception ex)
            {
                status = HttpStatusCode.BadRequest;
                strAnswer = ex.Message;
            }
            byte[] body = Encoding.UTF8.GetBytes(strAnswer);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>A hosted address must name the organization's domain, one of its hosts, or a host the data lists.</summary>
        static void CheckHost(string strHost)
        {
            string strDomain = (string)s_organization.Attribute("Domain");
            if (strHost != null && !strHost.Equals(strDomain, StringComparison.OrdinalIgnoreCase) &&
                !strHost.EndsWith("." + strDomain, StringComparison.OrdinalIgnoreCase) &&
                !((string)s_organization.Attribute("Hosts") ?? "").Split(' ').Contains(strHost, StringComparer.OrdinalIgnoreCase))
            {
                throw new ExchangeError(HttpStatusCode.NotFound, "The remote name could not be resolved: '" + strHost + "'");
            }
        }

        static XElement Answer(string strPath, XElement request)
        {
            switch (strPath)
            {
                case "/autodiscover/autodiscover.xml":
                    return OutlookAutodiscover(Mailbox(request.Descendants().First(e => e.Name.LocalName == "EMailAddress").Value));
                case "/autodiscover/autodiscover.svc":
                    XElement mailbox;
                    try
                    {
                        mailbox = Mailbox((string)request.Attribute("Mailbox"));
                    }
                    catch (ExchangeError ex)
                    {
                        return new XElement("UserSettings", new XAttribute("ErrorCode", "InvalidUser"), new XAttribute("ErrorMessage", ex.Message));
                    }
                    List<string> names = request.Elements("Setting").Select(s => s.Value).ToList();
                    return new XElement("UserSettings", mailbox.Elements("Setting").Where(s => names.Contains((string)s.Attribute("Name"))));
                case "/ews/exchange.asmx":
                    return Ews(Mailbox((string)request.Attribute("Mailbox")), request);
                case "/powershell":
                case "/powershell-liveid":
                    return Shell(request);
            }
            throw new ExchangeError(HttpStatusCode.NotFound, "No service at " + strPath);
        }

        /// <summary>The mailbox with this SMTP address or logon name.</summary>
        static XElement Mailbox(string strName)
        {
            XElement mailbox = s_organization.Elements("Mailbox").FirstOrDefault(m =>
                string.Equals((string)m.Attribute("Address"), strName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals((string)m.Attribute("Logon"), strName, StringComparison.OrdinalIgnoreCase));
            if (mailbox == null)
            {
                throw new ExchangeError(HttpStatusCode.InternalServerError, "The SMTP address has no mailbox associated with it: " + strName);
            }
            return mailbox;
        }

        static XElement OutlookAutodiscover(XElement mailbox)
        {
            return new XElement(AutodiscoverNs + "Autodiscover", new XElement(OutlookNs + "Response", new XElement(OutlookNs + "Account",
                mailbox.Elements("Protocol").Select(p => new XElement(OutlookNs + "Protocol",
                    p.Attributes().Select(a => new XElement(OutlookNs + a.Name.LocalName, a.Value)))))));
        }

        static XElement Ews(XElement mailbox, XElement request)
        {
            int iOffset = (int?)request.Attribute("Offset") ?? 0;
            int iMax = (int?)request.Attribute("MaxEntries") ?? int.MaxValue;
            List<string> tags = request.Elements("Property").Select(p => (string)p.Attribute("Tag")).ToList();
            switch (request.Name.LocalName)
            {
                case "GetFolder":
                    string strWellKnown = (string)request.Attribute("WellKnown");
                    XElement folder = strWellKnown == null
                        ? Find(mailbox, "Folder", (string)request.Attribute("FolderId"))
                        : mailbox.Descendants("Folder").FirstOrDefault(f => (string)f.Attribute("WellKnown") == strWellKnown);
                    return FolderXml(folder ?? Find(mailbox, "Folder", null));
                case "FindFolders":
                    List<XElement> children = Find(mailbox, "Folder", (string)request.Attribute("FolderId")).Elements("Folder").ToList();
                    List<XElement> page = children.Skip(iOffset).Take(iMax).ToList();
                    bool bMore = iOffset + page.Count < children.Count;
                    return new XElement("Folders", new XAttribute("MoreAvailable", bMore),
                        bMore ? new XAttribute("NextPageOffset", iOffset + page.Count) : null, page.Select(FolderXml));
                case "FindItems":
                    bool bAssociated = (string)request.Attribute("Traversal") == "Associated";
                    XElement filter = request.Element("IsEqualTo");
                    return new XElement("Items", Find(mailbox, "Folder", (string)request.Attribute("FolderId")).Elements("Item")
                        .Where(i => ((bool?)i.Attribute("Associated") ?? false) == bAssociated)
                        .Where(i => filter == null || i.Elements("Property").Any(p =>
                            (string)p.Attribute("Tag") == (string)filter.Attribute("Tag") && p.Value == filter.Value))
                        .Take(iMax).Select(i => ItemXml(i, tags)));
                case "GetItem":
                    return ItemXml(Find(mailbox, "Item", (string)request.Attribute("ItemId")), tags);
                case "UpdateItem":
                    XElement item = Find(mailbox, "Item", (string)request.Attribute("ItemId"));
                    foreach (XElement property in request.Elements("Property"))
                    {
                        item.Elements("Property").Where(p => (string)p.Attribute("Tag") == (string)property.Attribute("Tag")).Remove();
                        item.Add(new XElement(property));
                    }
                    return new XElement("Updated");
            }
            throw new ExchangeError(HttpStatusCode.BadRequest, "Unknown EWS operation " + request.Name.LocalName);
        }

        static XElement Find(XElement mailbox, string strKind, string strId)
        {
            XElement found = mailbox.Descendants(strKind).FirstOrDefault(e => (string)e.Attribute("Id") == strId);
            if (found == null)
            {
                throw new ExchangeError(HttpStatusCode.InternalServerError, "The specified object was not found in the store.");
            }
            return found;
        }

        static XElement FolderXml(XElement folder)
        {
            XElement parent = folder.Parent.Name == "Folder" ? folder.Parent : null;
            return new XElement("Folder", new XAttribute("Id", (string)folder.Attribute("Id")),
                new XAttribute("DisplayName", (string)folder.Attribute("Name")),
                parent == null ? null : new XAttribute("ParentFolderId", (string)parent.Attribute("Id")));
        }

        static XElement ItemXml(XElement item, List<string> tags)
        {
            return new XElement("Item", new XAttribute("Id", (string)item.Attribute("Id")),
                item.Elements("Property").Where(p => tags.Contains((string)p.Attribute("Tag"))));
        }

        static XElement Shell(XElement request)
        {
            XElement result = new XElement("Result");
            foreach (XElement command in request.Elements("Command"))
            {
                string strName = (string)command.Attribute("Name");
                Dictionary<string, string> parameters = command.Elements("Parameter").ToDictionary(
                    p => (string)p.Attribute("Name"), p => p.Value, StringComparer.OrdinalIgnoreCase);
                if ((bool)command.Attribute("IsScript"))
                {
                    strName = ParseScript(strName, parameters);
                }
                try
                {
                    result.Add(RunCmdlet(strName, parameters));
                }
                catch (ExchangeError ex)
                {
                    result.Add(new XElement("Error", ex.Message));
                }
            }
            return result;
        }

        /// <summary>Reads a script of one cmdlet line, "Cmdlet -Name value ...", into its name and parameters.</summary>
        static string ParseScript(string strScript, Dictionary<string, string> parameters)
        {
            MatchCollection tokens = Regex.Matches(strScript.Trim(), "'([^']*)'|\"([^\"]*)\"|(\\S+)");
            string strParameter = null;
            foreach (Match token in tokens.Cast<Match>().Skip(1))
            {
                string strText = token.Groups[3].Success ? token.Groups[3].Value : token.Groups[1].Success ? token.Groups[1].Value : token.Groups[2].Value;
                if (token.Groups[3].Success && strText.StartsWith("-"))
                {
                    strParameter = strText.Substring(1);
                    parameters[strParameter] = "True";
                }
                else if (strParameter != null)
                {
                    parameters[strParameter] = strText;
                    strParameter = null;
                }
                else
                {
                    throw new ExchangeError(HttpStatusCode.OK, "A positional parameter cannot be found that accepts argument '" + strText + "'.");
                }
            }
            return tokens.Count > 0 ? tokens[0].Value : "";
        }

        static IEnumerable<XElement> RunCmdlet(string strName, Dictionary<string, string> parameters)
        {
            string[] allowed;
            IEnumerable<XElement> rows;
            if (strName.Equals("get-mailbox", StringComparison.OrdinalIgnoreCase))
            {
                allowed = new[] { "ResultSize", "Filter" };
                rows = s_organization.Elements("Mailbox").Select(m => m.Element("Shell")).Where(s => s != null);
            }
            else if (strName.Equals("Get-ManagementRoleAssignment", StringComparison.OrdinalIgnoreCase))
            {
                allowed = new string[0];
                rows = s_organization.Elements("RoleAssignment");
            }
            else
            {
                throw new ExchangeError(HttpStatusCode.OK, "The term '" + strName + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
            }

            string strUnknown = parameters.Keys.FirstOrDefault(k => !allowed.Contains(k, StringComparer.OrdinalIgnoreCase));
            if (strUnknown != null)
            {
                throw new ExchangeError(HttpStatusCode.OK, "A parameter cannot be found that matches parameter name '" + strUnknown + "'.");
            }
            string strFilter;
            if (parameters.TryGetValue("Filter", out strFilter))
            {
                rows = Filter(rows.ToList(), strFilter);
            }
            string strResultSize;
            if (parameters.TryGetValue("ResultSize", out strResultSize) && !strResultSize.Equals("Unlimited", StringComparison.OrdinalIgnoreCase))
            {
                rows = rows.Take(int.Parse(strResultSize));
            }
            return rows.Select(r => new XElement("Object",
                r.Attributes().Select(a => new XElement("Property", new XAttribute("Name", a.Name.LocalName), a.Value)),
                r.Elements("Property")));
        }

        /// <summary>Keeps the rows that meet every "Property -eq|-like 'value'" condition joined by -and.</summary>
        static IEnumerable<XElement> Filter(List<XElement> rows, string strFilter)
        {
            List<XElement> all = rows;
            foreach (string strCondition in Regex.Split(strFilter.Trim(), @"\s+-and\s+", RegexOptions.IgnoreCase))
            {
                Match match = Regex.Match(strCondition.Trim(), @"^(\w+)\s+-(eq|like)\s+(?:'([^']*)'|""([^""]*)""|(\S+))$", RegexOptions.IgnoreCase);
                if (!match.Success)
                {
                    throw new ExchangeError(HttpStatusCode.OK, "Cannot bind parameter 'Filter' to the target: invalid filter syntax \"" + strCondition + "\".");
                }
                string strProperty = match.Groups[1].Value;
                string strValue = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Success ? match.Groups[4].Value : match.Groups[5].Value;
                Regex pattern = new Regex("^" + (match.Groups[2].Value.Equals("like", StringComparison.OrdinalIgnoreCase)
                    ? Regex.Escape(strValue).Replace("\\*", ".*").Replace("\\?", ".") : Regex.Escape(strValue)) + "$", RegexOptions.IgnoreCase);
                if (!all.Any(r => r.Attribute(strProperty) != null))
                {
                    throw new ExchangeError(HttpStatusCode.OK, "Cannot bind parameter 'Filter': '" + strProperty + "' is not a recognized filterable property.");
                }
                rows = rows.Where(r => r.Attribute(strProperty) != null && pattern.IsMatch((string)r.Attribute(strProperty))).ToList();
            }
            return rows;
        }
    }
}
