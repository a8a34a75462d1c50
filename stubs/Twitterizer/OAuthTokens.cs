// Stand-in for the Twitterizer library: the OAuth token set that every request is signed with.
namespace Twitterizer
{
    public class OAuthTokens
    {
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string AccessToken { get; set; }
        public string AccessTokenSecret { get; set; }
    }
}
