/*
 * LabelText and TextboxText read and write the inner label and textbox directly, while KeywordText
 * is only a stored string. The 4-pixel right padding keeps both inner controls off the right edge.
 */
using System.Drawing;
using System.Windows.Forms;

namespace thrtsSettingTool
{
    /// <summary>
    /// 上に名前のラベル、下にキー名を書くテキストボックスを並べたコントロール (ラベルは残りの高さを使う).
    /// KeywordText はショートカットのキーワードを持つだけで表示しません.
    /// </summary>
    public class LabelTextbox : UserControl
    {
        private Label label;
        private TextBox textBox;

        public LabelTextbox()
        {
            InitializeComponent();
        }

        public string LabelText
        {
            get { return this.label.Text; }
            set { this.label.Text = value; }
        }

        public string TextboxText
        {
            get { return this.textBox.Text; }
            set { this.textBox.Text = value; }
        }

        public string KeywordText { get; set; }

        private void InitializeComponent()
        {
            this.label = new Label();
            this.textBox = new TextBox();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.Dock = DockStyle.Fill;
            this.label.Name = "label";
            this.label.Size = new Size(89, 16);
            this.label.TabIndex = 0;
            // 
            // textBox
            // 
            this.textBox.Dock = DockStyle.Bottom;
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(89, 19);
            this.textBox.TabIndex = 1;
            // 
            // LabelTextbox
            // 
            this.Controls.Add(this.label);
            this.Controls.Add(this.textBox);
            this.Name = "LabelTextbox";
            this.Padding = new Padding(0, 0, 4, 0);
            this.Size = new Size(89, 36);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
