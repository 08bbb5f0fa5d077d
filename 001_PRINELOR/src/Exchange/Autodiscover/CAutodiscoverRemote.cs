using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Security.Cryptography.X509Certificates;

namespace PRINELOR.Exchange.Autodiscover
{
    // wrapper around microsoft AS classes
    public class CAutodiscoverRemote
    {
        /// <summary>
        /// Requests only ExternalEwsUrl. A non-NoError response becomes a plain Exception carrying
        /// the server's message.
        /// </summary>
        public CAutodiscoverRemoteResponse Proceed(
            string strAddress,
            ExchangeCredentials credentials)
        {
            AutodiscoverService autodiscoverService = new AutodiscoverService();
            autodiscoverService.TraceEnabled = true;
            autodiscoverService.Credentials = credentials;
            // SCP lookup is off, so autodiscover does not query the Active Directory service
            // connection point.
            autodiscoverService.EnableScpLookup = false;
            // redirectUrlValidationCallback is a delegate that returns true if the URL that AutoDiscover will use to 
            // resolve the call is valid. If the callback returns false, the redirect won't be followed.
            autodiscoverService.RedirectionUrlValidationCallback = AutodiscoverRedirectionUrlValidationCallback;

            GetUserSettingsResponse response = autodiscoverService.GetUserSettings(
                strAddress,
                UserSettingName.ExternalEwsUrl);
            if (response.ErrorCode != AutodiscoverErrorCode.NoError)
            {
                throw new Exception(response.ErrorMessage);
            }

            // The indexer throws if the response has no ExternalEwsUrl, and new Uri throws on a
            // malformed value.
            string strEwsUrl = response.Settings[UserSettingName.ExternalEwsUrl].ToString();
            System.Uri ewsUrl = new Uri(strEwsUrl);
            // The credentials returned are the same object that was passed in.
            return new CAutodiscoverRemoteResponse(ewsUrl, autodiscoverService.Credentials);
        }

        protected bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            // An unparsable redirect URL throws here instead of returning false. Uri.Scheme is
            // lowercase, so "HTTPS" redirects also match.
            Uri redirectionUri = new Uri(redirectionUrl);
            // Validate the contents of the redirection URL. In this simple validation callback, the redirection 
            // URL is considered valid if it is using HTTPS to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }
    }

    public class CAutodiscoverRemoteResponse
    {
        private Uri m_serverUrl;
        private ExchangeCredentials m_credentials;

        public CAutodiscoverRemoteResponse(Uri serverUrl, ExchangeCredentials credentials)
        {
            m_serverUrl = serverUrl;
            m_credentials = credentials;
        }

        public Uri ServerUrl
        {
            get
            {
                return m_serverUrl;
            }
        }

        public ExchangeCredentials Credentials
        {
            get
            {
                return m_credentials;
            }
        }

    }
}
