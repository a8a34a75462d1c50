/*
 * Looks up a Twitter user by numeric ID through Twitterizer and returns the screen name or the
 * profile image location. It can also start a background download of an image to a local file.
 * Each call builds fresh OAuth tokens from the consumer pair and from the access pair that the
 * constructor loaded, then blocks on TwitterUser.Show. TimeoutWebClient applies its Timeout to
 * every request it creates.
 */
using System;
using System.Net;

using Twitterizer;

namespace thrts
{
	class TwitterInformation
	{
		private readonly string consumerKey = "YOUR_CONSUMER_KEY";
		private readonly string consumerSecret = "YOUR_CONSUMER_SECRET";
		private string accessKey = "";
		private string accessSecret = "";

		public TwitterInformation()
		{
			// Load must run first, because accessKey and accessSecret are copied from
			// LoadTwitterConfirm's static fields once, here.
			LoadTwitterConfirm.Load();
			this.accessKey = LoadTwitterConfirm.accessKey;
			this.accessSecret = LoadTwitterConfirm.accessSecret;
		}

		public string getName(long ID)
		{
			{
                var tokens = new OAuthTokens
                {
                    ConsumerKey = this.consumerKey,
                    ConsumerSecret = this.consumerSecret,
                    AccessToken = this.accessKey,
                    AccessTokenSecret = this.accessSecret
                };

                var show = TwitterUser.Show(tokens, ID);
				// A missing response and a missing user both give an empty string rather than
				// null.
				if (show == null)
				{
					return "";
				}
				var user = show.ResponseObject;
				if (user == null)
				{
					return "";
				}
				var str = user.ScreenName;
				return str;
			}
		}
		public string getProfileImage(long ID)
		{
			{
                var tokens = new OAuthTokens
                {
                    ConsumerKey = this.consumerKey,
                    ConsumerSecret = this.consumerSecret,
                    AccessToken = this.accessKey,
                    AccessTokenSecret = this.accessSecret
                };

                var show = TwitterUser.Show(tokens, ID);
				if (show == null)
				{
					return "";
				}
				var user = show.ResponseObject;
				if (user == null)
				{
					return string.Empty;
				}
				var str = user.ProfileImageLocation;
				return str;
			}
		}
        public void downloadProfileImage(string ID, string imgloc)
        {
            // long.Parse throws FormatException for a non-numeric ID and OverflowException for one
            // outside the long range.
            downloadProfileImage(long.Parse(ID), imgloc);
        }
		public void downloadProfileImage(long ID, string imgloc)
		{
			{
                var tokens = new OAuthTokens
                {
                    ConsumerKey = this.consumerKey,
                    ConsumerSecret = this.consumerSecret,
                    AccessToken = this.accessKey,
                    AccessTokenSecret = this.accessSecret
                };

                var show = TwitterUser.Show(tokens, ID);
				if (show == null)
				{
					return;
				}
				var user = show.ResponseObject;
				// The file goes under the relative __temp_toust folder, named after the ID: 12345
				// gives __temp_toust/12345.png. The image is fetched from imgloc, not from the
				// looked-up user.
				string path = "__temp_toust/" + ID + ".png";
                var webclient = new TimeoutWebClient();
				webclient.DownloadFileCompleted += (sender, e) => webclient.Dispose();

				// DownloadFileAsync returns at once and the completion handler only disposes the
				// client, so the caller cannot tell from here when or whether the file was written.
				webclient.DownloadFileAsync(new System.Uri(imgloc), path);
			}
		}
	}

    /// <summary>
    /// タイムアウト時間を変更できるWebClient。
    /// </summary>
    public class TimeoutWebClient : System.Net.WebClient
    {
        /// <summary>ミリ秒単位での『タイムアウト（接続失敗）』時間を取得・設定する。</summary>
        public int Timeout { get; set; }

        /// <summary>タイムアウト時間を1800ミリ秒に設定して初期化する。</summary>
        public TimeoutWebClient()
        {
            Timeout = 1800;
        }

        /// <summary>指定したミリ秒を『タイムアウト（接続失敗）』時間として設定して初期化する。</summary>
        /// <param name="timeout">ミリ秒単位での『タイムアウト（接続失敗）』時間。</param>
        public TimeoutWebClient(int timeout)
        {
            Timeout = timeout;
        }

        /// <summary>リクエストを返却する。</summary>
        /// <param name="address">リソースのURI。</param>
        /// <returns>Timeoutプロパティに(ミリ秒単位で)時間を設定したリクエスト。</returns>
        protected override System.Net.WebRequest GetWebRequest(System.Uri address)
        {
            // Every request this WebClient makes passes through here, so the Timeout in
            // milliseconds, 1800 by default, applies to each one.
            var request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }

    }


}
