// Stand-in for the Twitterizer library: the answer to a request, and the way a request travels.
// Twitter cannot be reached from this machine, so no request leaves it: each one ends as a request
// to an unreachable service does, with RequestResult.ConnectionFailure and no ResponseObject.
namespace Twitterizer
{
    public enum RequestResult
    {
        Success,
        ConnectionFailure,
    }

    public class TwitterResponse<T> where T : class
    {
        public RequestResult Result { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public T ResponseObject { get; internal set; }
    }

    internal static class Connection
    {
        internal const string Unreachable = "api.twitter.com に届きません";

        /// <summary>
        /// Sends a request for a T. Nothing answers here, so the response carries the connection
        /// failure and no object.
        /// </summary>
        internal static TwitterResponse<T> Send<T>(OAuthTokens tokens, string resource) where T : class
        {
            return new TwitterResponse<T> { Result = RequestResult.ConnectionFailure, ErrorMessage = Unreachable };
        }
    }
}
