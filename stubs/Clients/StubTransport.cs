// Stand-in plumbing: sends the client stand-ins' calls to the Exchange stand-in (stubs/ExchangeServer).
// Addresses on this machine are used as the caller gave them; any other host (a hosted address) goes
// to STUBS_HOSTED_URL (default http://127.0.0.1:STUBS_EXCHANGE_PORT), the original host travelling in a header.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Stubs
{
    internal static class StubTransport
    {
        public const string OriginalHostHeader = "X-Stubs-Original-Host";

        public static string ExchangePort
        {
            get { return Environment.GetEnvironmentVariable("STUBS_EXCHANGE_PORT") ?? "10080"; }
        }

        public static Uri Route(Uri url, out string strOriginalHost)
        {
            strOriginalHost = null;
            if (url.IsLoopback)
            {
                return url;
            }
            strOriginalHost = url.Host;
            string strHosted = Environment.GetEnvironmentVariable("STUBS_HOSTED_URL") ?? ("http://127.0.0.1:" + ExchangePort);
            return new Uri(new Uri(strHosted), url.PathAndQuery);
        }

        /// <summary>Posts the body; returns the answer, or throws the factory's exception with the server's message.</summary>
        public static string Post(Uri url, string strBody, Func<string, Exception> errorFactory)
        {
            string strOriginalHost;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Route(url, out strOriginalHost));
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            if (strOriginalHost != null)
            {
                request.Headers[OriginalHostHeader] = strOriginalHost;
            }
            byte[] body = Encoding.UTF8.GetBytes(strBody);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    throw errorFactory(ex.Message);
                }
                using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    throw errorFactory(reader.ReadToEnd());
                }
            }
        }
    }
}
