// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), which NuGet does not serve:
// only the members that this project calls. Each call goes to the Exchange stand-in at the service's Url.
using System;
using System.Xml.Linq;
using Stubs;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2013 }

    public enum ConnectingIdType { SmtpAddress }

    public abstract class ExchangeCredentials
    {
    }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string strUserName, string strPassword)
        {
            UserName = strUserName;
        }

        internal string UserName { get; private set; }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string strId)
        {
            Id = strId;
        }

        public string Id { get; set; }
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string strMessage) : base(strMessage)
        {
        }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public bool TraceEnabled { get; set; }
        public ITraceListener TraceListener { get; set; }
        public string UserAgent { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>The mailbox a call acts on: the impersonated address, else the signed-in user.</summary>
        internal string Mailbox
        {
            get
            {
                if (ImpersonatedUserId != null)
                {
                    return ImpersonatedUserId.Id;
                }
                WebCredentials credentials = Credentials as WebCredentials;
                return credentials != null && !UseDefaultCredentials ? credentials.UserName : Environment.UserName;
            }
        }

        internal XElement Send(XElement request)
        {
            if (Url == null)
            {
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            }
            request.SetAttributeValue("Mailbox", Mailbox);
            Trace("EwsRequest", request.ToString());
            string strAnswer = StubTransport.Post(Url, request.ToString(), m => new ServiceResponseException(m));
            Trace("EwsResponse", strAnswer);
            return XElement.Parse(strAnswer);
        }

        private void Trace(string strType, string strMessage)
        {
            if (TraceEnabled && TraceListener != null)
            {
                TraceListener.Trace(strType, strMessage);
            }
        }
    }
}
