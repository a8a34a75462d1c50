/*
 * The servers the game talks to (match and account service, update check, news page) are named in the
 * code with placeholder hosts. When the environment variable THRTS_SERVER holds a base URL such as
 * http://127.0.0.1:18080/, Resolve puts its scheme and host (and port) in place of the placeholder's and
 * keeps the path; when it is not set, the URL stays as written.
 */
using System;

namespace thrts.Network
{
    public static class ServerAddress
    {
        public const string EnvironmentVariable = "THRTS_SERVER";

        public static string Resolve(string url)
        {
            string server = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }
            Uri baseUri = new Uri(server);
            Uri original = new Uri(url);
            UriBuilder builder = new UriBuilder(original);
            builder.Scheme = baseUri.Scheme;
            builder.Host = baseUri.Host;
            builder.Port = baseUri.Port;
            return builder.Uri.AbsoluteUri;
        }
    }
}
