// Stand-in for the Twitterizer library: the OAuth sign-in steps (request token, authorize page,
// access token). Twitter cannot be reached from this machine, so a step that needs the service
// throws TwitterizerException, as the library does when the service does not answer.
using System;

namespace Twitterizer
{
    public class OAuthTokenResponse
    {
        public string Token { get; internal set; }
        public string TokenSecret { get; internal set; }
        public decimal UserId { get; internal set; }
    }

    public class TwitterizerException : Exception
    {
        public TwitterizerException(string message) : base(message) { }
    }

    public static class OAuthUtility
    {
        /// <summary>
        /// Asks the service for a request token; "oob" as the callback gives the PIN flow.
        /// </summary>
        public static OAuthTokenResponse GetRequestToken(string consumerKey, string consumerSecret, string callbackAddress)
        {
            return Answer(Connection.Send<OAuthTokenResponse>(new OAuthTokens { ConsumerKey = consumerKey, ConsumerSecret = consumerSecret }, "oauth/request_token"));
        }

        /// <summary>
        /// The page where the user signs in and is shown the PIN for this request token.
        /// </summary>
        public static Uri BuildAuthorizationUri(string requestToken)
        {
            return new Uri("https://api.twitter.com/oauth/authorize?oauth_token=" + Uri.EscapeDataString(requestToken));
        }

        /// <summary>
        /// Trades the request token and the PIN (verifier) for the user's access token.
        /// </summary>
        public static OAuthTokenResponse GetAccessToken(string consumerKey, string consumerSecret, string requestToken, string verifier)
        {
            return Answer(Connection.Send<OAuthTokenResponse>(new OAuthTokens { ConsumerKey = consumerKey, ConsumerSecret = consumerSecret, AccessToken = requestToken }, "oauth/access_token?oauth_verifier=" + verifier));
        }

        static OAuthTokenResponse Answer(TwitterResponse<OAuthTokenResponse> response)
        {
            if (response.Result != RequestResult.Success)
                throw new TwitterizerException(response.ErrorMessage);
            return response.ResponseObject;
        }
    }
}
