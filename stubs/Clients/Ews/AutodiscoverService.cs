// Stand-in for the EWS Managed API's autodiscover client (Microsoft.Exchange.WebServices.Autodiscover):
// only the members that this project calls. GetUserSettings asks the Exchange stand-in at Url, or, with
// no Url, at the mailbox domain's autodiscover address (a hosted address, see StubTransport); a user the
// service does not know comes back as the response's ErrorCode, not as an exception.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;
using Stubs;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public enum UserSettingName
    {
        ExternalEwsUrl,
        InternalMailboxServer,
        InternalRpcClientServer,
        InternalMailboxServerDN,
        CasVersion,
        PublicFolderInformation,
        UserDN,
        InternalRpcHttpServer,
        InternalRpcHttpConnectivityRequiresSsl
    }

    public enum AutodiscoverErrorCode
    {
        NoError,
        InvalidUser
    }

    public class AutodiscoverRemoteException : Exception
    {
        public AutodiscoverRemoteException(string strMessage) : base(strMessage)
        {
        }
    }

    public class GetUserSettingsResponse
    {
        internal GetUserSettingsResponse()
        {
            Settings = new Dictionary<UserSettingName, object>();
        }

        public IDictionary<UserSettingName, object> Settings { get; private set; }
        public AutodiscoverErrorCode ErrorCode { get; internal set; }
        public string ErrorMessage { get; internal set; }

        public bool TryGetSettingValue<T>(UserSettingName setting, out T value)
        {
            object objValue;
            if (Settings.TryGetValue(setting, out objValue))
            {
                value = (T)objValue;
                return true;
            }
            value = default(T);
            return false;
        }
    }

    public class AutodiscoverService
    {
        public AutodiscoverService()
        {
        }

        /// <summary>
        /// The requested version is dropped here; the real client sends it with each request.
        /// </summary>
        public AutodiscoverService(Uri url, ExchangeVersion requestedServerVersion)
        {
            Url = url;
        }

        public Uri Url { get; set; }
        public bool TraceEnabled { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public bool EnableScpLookup { get; set; }
        public AutodiscoverRedirectionUrlValidationCallback RedirectionUrlValidationCallback { get; set; }

        public GetUserSettingsResponse GetUserSettings(string strUserSmtpAddress, params UserSettingName[] userSettingNames)
        {
            // Only one address is tried and Credentials goes unused; the real client tries more
            // and authenticates.
            Uri url = Url ?? new Uri(string.Format("https://autodiscover.{0}/autodiscover/autodiscover.svc",
                strUserSmtpAddress.Substring(strUserSmtpAddress.IndexOf('@') + 1)));
            XElement request = new XElement("GetUserSettings", new XAttribute("Mailbox", strUserSmtpAddress),
                userSettingNames.Select(n => new XElement("Setting", n)));
            XElement answer = XElement.Parse(StubTransport.Post(url, request.ToString(), m => new AutodiscoverRemoteException(m)));

            GetUserSettingsResponse response = new GetUserSettingsResponse();
            response.ErrorCode = (AutodiscoverErrorCode)Enum.Parse(typeof(AutodiscoverErrorCode), (string)answer.Attribute("ErrorCode") ?? "NoError");
            response.ErrorMessage = (string)answer.Attribute("ErrorMessage") ?? "";
            foreach (XElement setting in answer.Elements("Setting"))
            {
                response.Settings[(UserSettingName)Enum.Parse(typeof(UserSettingName), (string)setting.Attribute("Name"))] = setting.Value;
            }
            return response;
        }
    }
}
