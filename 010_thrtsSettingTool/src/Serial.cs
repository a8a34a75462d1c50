using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace thrtsSettingTool
{
    /// <summary>
    /// シリアルの登録. 入力したシリアルをライセンスサーバーに送り、認められたときだけサーバーの返した内容を
    /// serial.xml に書き、設定画面に移ります. 拒否されたときや応答がないときはそう表示し、何も書きません.
    /// </summary>
    public class Serial : Form
    {
        const string baseurl = "http://match.example/php/match/";
        const string serialFilePath = "serial.xml";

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
            return new Uri(new Uri(server), url.PathAndQuery).AbsoluteUri;
        }

        private void btn_register_Click(object sender, EventArgs e)
        {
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
                    byte[] response = client.UploadData(url, Encoding.UTF8.GetBytes(tb_serial.Text));
                    resultString = Encoding.UTF8.GetString(response);
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    lbl_message.Text = response != null
                        ? "認証に失敗しました : " + (int)response.StatusCode + " " + response.StatusDescription
                        : "認証に失敗しました : サーバーからの応答がありません";
                    return;
                }
            }
            File.WriteAllText(serialFilePath, resultString);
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
