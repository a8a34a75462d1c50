// Stand-in for the Twitterizer library: a Twitter user and the users/show request.
namespace Twitterizer
{
    public class TwitterUser
    {
        public string ScreenName { get; internal set; }
        public string ProfileImageLocation { get; internal set; }

        /// <summary>
        /// Looks up the user with this numeric ID (users/show).
        /// </summary>
        public static TwitterResponse<TwitterUser> Show(OAuthTokens tokens, decimal id)
        {
            return Connection.Send<TwitterUser>(tokens, "users/show.json?user_id=" + id);
        }
    }
}
