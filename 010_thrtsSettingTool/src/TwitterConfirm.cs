/*
 * Runs a PIN-style OAuth sign-in dialog. On load it fetches a request token with the given
 * consumer key and secret and opens the authorization page in the default browser; only if that
 * succeeds are the PIN box and OK button enabled. OK trades the request token and the typed PIN
 * for an access token, stores its token, secret and user id through SaveTwitterConfirm, and closes
 * with DialogResult.OK. Any failure only shows the exception message and leaves the dialog open,
 * while Cancel closes it through the button's own DialogResult.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Twitterizer;

namespace thrtsSettingTool
{
    /// <summary>
    /// Twitter認証 (PIN方式). リクエストトークンを取り、認証ページを開き、表示されたPINでアクセストークンを受け取って
    /// SaveTwitterConfirm に保存します. 取得できたときだけ DialogResult.OK で閉じます.
    /// </summary>
    public class TwitterConfirm : Form
    {
        String consumerKey;
        String consumerSecret;
        /// <summary>
        /// Set only by a successful load; the OK handler reads its Token, which is why OK stays
        /// disabled until this has a value.
        /// </summary>
        OAuthTokenResponse requestToken;

        private Label lbl_message;
        private TextBox tb_pin;
        private Button btn_ok;
        private Button btn_cancel;

        public TwitterConfirm(String consumerKey, String consumerSecret)
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            InitializeComponent();
        }

        private void TwitterConfirm_Load(object sender, EventArgs e)
        {
            try
            {
                // PIN方式なのでコールバックは oob
                requestToken = OAuthUtility.GetRequestToken(consumerKey, consumerSecret, "oob");
            }
            catch (Exception ex)
            {
                lbl_message.Text = "Twitterに接続できませんでした。\n" + ex.Message;
                return;
            }
            lbl_message.Text = "ブラウザで認証し、表示されたPINを入力してください。";
            tb_pin.Enabled = true;
            btn_ok.Enabled = true;
            Process.Start(OAuthUtility.BuildAuthorizationUri(requestToken.Token).AbsoluteUri);
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            OAuthTokenResponse accessToken;
            try
            {
                accessToken = OAuthUtility.GetAccessToken(consumerKey, consumerSecret, requestToken.Token, tb_pin.Text);
            }
            catch (Exception ex)
            {
                lbl_message.Text = "認証に失敗しました。\n" + ex.Message;
                return;
            }
            SaveTwitterConfirm.accessKey = accessToken.Token;
            SaveTwitterConfirm.accessSecret = accessToken.TokenSecret;
            SaveTwitterConfirm.ID = accessToken.UserId.ToString();
            SaveTwitterConfirm.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.lbl_message = new Label();
            this.tb_pin = new TextBox();
            this.btn_ok = new Button();
            this.btn_cancel = new Button();
            this.SuspendLayout();
            // 
            // lbl_message
            // 
            this.lbl_message.Location = new Point(12, 12);
            this.lbl_message.Name = "lbl_message";
            this.lbl_message.Size = new Size(320, 48);
            this.lbl_message.TabIndex = 0;
            this.lbl_message.Text = "Twitterに接続しています…";
            // 
            // tb_pin
            // 
            this.tb_pin.Enabled = false;
            this.tb_pin.Location = new Point(12, 66);
            this.tb_pin.Name = "tb_pin";
            this.tb_pin.Size = new Size(150, 19);
            this.tb_pin.TabIndex = 1;
            // 
            // btn_ok
            // 
            this.btn_ok.Enabled = false;
            this.btn_ok.Location = new Point(176, 64);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new Size(75, 23);
            this.btn_ok.TabIndex = 2;
            this.btn_ok.Text = "認証";
            this.btn_ok.Click += new EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            this.btn_cancel.DialogResult = DialogResult.Cancel;
            this.btn_cancel.Location = new Point(257, 64);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(75, 23);
            this.btn_cancel.TabIndex = 3;
            this.btn_cancel.Text = "キャンセル";
            // 
            // TwitterConfirm
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new Size(344, 100);
            this.Controls.Add(this.lbl_message);
            this.Controls.Add(this.tb_pin);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TwitterConfirm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Twitter認証";
            this.Load += new EventHandler(this.TwitterConfirm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
