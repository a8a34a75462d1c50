/*
 * btn_register_Click is the only path through this form. It joins random bytes, the packed name,
 * the serial's SHA-256, the version fields, the purpose and the time into one string. It passes
 * that string through RsaEncrypt_b64 and posts it to the URL built by GetUrl. The XML reply then
 * decides whether serial.xml is written.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace thrtsSettingTool
{
    /// <summary>
    /// シリアルの登録. 入力したシリアルでライセンスサーバーのアカウント認証 (auth_account.php、ゲームと同じ送り方) を行い、
    /// アカウントが返ったときだけ serial.xml (&lt;serial&gt;&lt;key/&gt;&lt;name/&gt;&lt;/serial&gt;) を書いて設定画面に移ります.
    /// 拒否されたときや応答がないときはそう表示し、何も書きません.
    /// </summary>
    public class Serial : Form
    {
        const string baseurl = "http://match.example/php/match/";
        const string serialFilePath = "serial.xml";
        // サーバーの公開鍵とゲームの版 (ゲームの Core と同じもの)
        const string publicKeyXml = "<RSAKeyValue><Modulus>nnptV0RUvF4nm0iRqUAXUgCAh9yp0Y0sKjD4d9ogsdCvPAMKjzggDFSF+Coyn4y1eVfYJ6G1k++EgbNBlR05Nd+2OjQ0+TpMK10Y54ZxOL3Jz2heqUjqyXD1GcQRs4tj8gIr5qOymgA5nxVlAzRcb/B+YvmZUmxbDn8px0qZrX7dRWseLNUCmoXHplPGfoblDhWV+FwdsbdAclft5vo05XBepug9SpbLrBBMykUJoFiCGMJhGQdwCgB9GEMU0UswgyHL/LlHGBpQhR/0wJ5nQqb39HWRQt0JnLSV9pW+8gzuM6MHC5kDehYo2LvosQGpJGQEkIg66PSKo0aOQePoxw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// The request writes this as exactly four digits, through the D4 format.
        /// </summary>
        const int versionKey = 5223;
        const string version = "2.23";

        static Encoding utf8Encoding = Encoding.UTF8;

        private Label label1;
        private TextBox tb_serial;
        private Button btn_register;
        private Label lbl_message;

        public Serial()
        {
            InitializeComponent();
        }

        /// <summary>
        /// サーバーのURL. 環境変数 THRTS_SERVER があれば、その scheme+host に置き換える (パスはそのまま).
        /// </summary>
        static string GetUrl(string page)
        {
            var url = new Uri(baseurl + page);
            var server = Environment.GetEnvironmentVariable("THRTS_SERVER");
            if (string.IsNullOrEmpty(server)) return url.AbsoluteUri;
            // PathAndQuery starts with a slash, so any path in THRTS_SERVER is dropped: a base
            // with path /x/ still gives /php/match/auth_account.php on the new host.
            return new Uri(new Uri(server), url.PathAndQuery).AbsoluteUri;
        }

        /// <summary>
        /// 2桁のバイト長 + 文字列 (maxLength バイトまでに切り詰める)
        /// </summary>
        static string packString_D2(string s, int maxLength)
        {
            // Drops one character at a time until the UTF-8 size fits. For example "あいう" is 9
            // bytes, so with maxLength 6 it becomes "あい" and is packed as "06あい".
            while (utf8Encoding.GetByteCount(s) > maxLength)
            {
                s = s.Substring(0, s.Length - 1);
            }
            return utf8Encoding.GetByteCount(s).ToString("D2") + s;
        }

        /// <summary>
        /// 公開鍵で暗号化する. 鍵長に収まるブロックごとに暗号化してつなげる
        /// </summary>
        static string RsaEncrypt_b64(byte[] plain)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                // PKCS#1 v1.5 padding (fOAEP false) takes 11 bytes, so a 256-byte key takes 245
                // plain bytes per block, and each block gives 256 cipher bytes.
                int blockSize = rsa.KeySize / 8 - 11;
                MemoryStream encrypted = new MemoryStream();
                // The offset == 0 test makes an empty input still produce one encrypted block.
                for (int offset = 0; offset < plain.Length || offset == 0; offset += blockSize)
                {
                    int length = Math.Min(blockSize, plain.Length - offset);
                    byte[] block = new byte[length];
                    Array.Copy(plain, offset, block, 0, length);
                    byte[] cipher = rsa.Encrypt(block, false);
                    encrypted.Write(cipher, 0, cipher.Length);
                }
                return Convert.ToBase64String(encrypted.ToArray());
            }
        }

        private void btn_register_Click(object sender, EventArgs e)
        {
            string serial = tb_serial.Text.Trim();
            string nick = string.Empty;

            //送信データを構築: 乱数 + 名前 + シリアルのハッシュ + 版 + 目的 + 時刻
            byte[] rand = new byte[33];
            new RNGCryptoServiceProvider().GetBytes(rand);
            // 33 is a multiple of 3, so the Base64 text of the random bytes is exactly 44
            // characters with no padding.
            string sendString = Convert.ToBase64String(rand);
            // With nick empty, this adds just "00".
            sendString += packString_D2(nick, 32);
            using (SHA256 sha = SHA256.Create())
            {
                // The serial goes out only as its SHA-256: 32 bytes, which make 44 Base64
                // characters ending in one '='.
                sendString += Convert.ToBase64String(sha.ComputeHash(utf8Encoding.GetBytes(serial)));
            }
            sendString += versionKey.ToString("D4") + packString_D2(version, 16);
            sendString += packString_D2("register", 32);
            // Whole seconds since the Unix epoch in UTC, written as 16 lowercase hex digits.
            sendString += ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString("x16");

            string url = GetUrl("auth_account.php");
            string resultString;
            using (WebClient client = new WebClient())
            {
                try
                {
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(url), "Basic", new NetworkCredential("anonymous", string.Empty));
                    client.Credentials = credentials;
                    client.Headers.Add("user-agent", "LotusCraftMyUseragent/authAccount");
                    // UploadData posts the UTF-8 bytes of the Base64 cipher text, and the reply
                    // body is decoded as UTF-8.
                    byte[] response = client.UploadData(url, utf8Encoding.GetBytes(RsaEncrypt_b64(utf8Encoding.GetBytes(sendString))));
                    resultString = utf8Encoding.GetString(response);
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    // No HTTP response means the server was not reached. 401 and 403 are shown as
                    // a refusal, and other codes are shown with their number and description.
                    if (response == null)
                        lbl_message.Text = "認証に失敗しました : サーバーからの応答がありません";
                    else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                        lbl_message.Text = "認証に失敗しました : 情報を確認できません (" + (int)response.StatusCode + ")";
                    else
                        lbl_message.Text = "認証に失敗しました : " + (int)response.StatusCode + " " + response.StatusDescription;
                    return;
                }
            }

            // アカウント (id を持つ要素) が返ったときだけ登録する
            XElement account = null;
            try
            {
                // A reply that is not XML leaves account null. It then falls through to the same
                // message as a reply without an id element.
                account = XElement.Parse(resultString);
            }
            catch (Exception)
            {
            }
            if (account == null || account.Element("id") == null)
            {
                lbl_message.Text = "認証に失敗しました : 情報を確認できません";
                return;
            }
            // The trimmed serial is stored as typed, not hashed, with an empty name.
            new XDocument(new XElement("serial",
                new XElement("key", serial),
                new XElement("name", nick))).Save(serialFilePath);
            // The new main form is set and shown before this window closes.
            Program.Context.MainForm = new ConfigForm();
            Program.Context.MainForm.Show();
            Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.tb_serial = new TextBox();
            this.btn_register = new Button();
            this.lbl_message = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "シリアル番号を入力してください";
            // 
            // tb_serial
            // 
            this.tb_serial.Location = new Point(14, 36);
            this.tb_serial.Name = "tb_serial";
            this.tb_serial.Size = new Size(260, 19);
            this.tb_serial.TabIndex = 1;
            // 
            // btn_register
            // 
            this.btn_register.Location = new Point(284, 34);
            this.btn_register.Name = "btn_register";
            this.btn_register.Size = new Size(75, 23);
            this.btn_register.TabIndex = 2;
            this.btn_register.Text = "登録";
            this.btn_register.Click += new EventHandler(this.btn_register_Click);
            // 
            // lbl_message
            // 
            this.lbl_message.Location = new Point(12, 66);
            this.lbl_message.Name = "lbl_message";
            this.lbl_message.Size = new Size(347, 36);
            this.lbl_message.TabIndex = 3;
            // 
            // Serial
            // 
            this.AcceptButton = this.btn_register;
            this.ClientSize = new Size(371, 110);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tb_serial);
            this.Controls.Add(this.btn_register);
            this.Controls.Add(this.lbl_message);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Serial";
            this.Text = "シリアル登録";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
