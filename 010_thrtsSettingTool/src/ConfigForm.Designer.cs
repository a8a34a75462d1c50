namespace thrtsSettingTool
{
    partial class ConfigForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
            this.panel5 = new System.Windows.Forms.Panel();
            this.button5 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.btn_reset = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.panel7 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox12 = new System.Windows.Forms.GroupBox();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.panel6 = new System.Windows.Forms.Panel();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.panel16 = new System.Windows.Forms.Panel();
            this.bomb3 = new thrtsSettingTool.LabelTextbox();
            this.bomb2 = new thrtsSettingTool.LabelTextbox();
            this.bomb1 = new thrtsSettingTool.LabelTextbox();
            this.panel12 = new System.Windows.Forms.Panel();
            this.labelTextbox20 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox19 = new thrtsSettingTool.LabelTextbox();
            this.groupBox14 = new System.Windows.Forms.GroupBox();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.panel14 = new System.Windows.Forms.Panel();
            this.labelTextbox17 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox18 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox21 = new thrtsSettingTool.LabelTextbox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel13 = new System.Windows.Forms.Panel();
            this.labelTextbox14 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox15 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox16 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox13 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox12 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox11 = new thrtsSettingTool.LabelTextbox();
            this.groupBox13 = new System.Windows.Forms.GroupBox();
            this.panel9 = new System.Windows.Forms.Panel();
            this.labelTextbox10 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox9 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox8 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox7 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox6 = new thrtsSettingTool.LabelTextbox();
            this.panel8 = new System.Windows.Forms.Panel();
            this.labelTextbox5 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox4 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox3 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox2 = new thrtsSettingTool.LabelTextbox();
            this.labelTextbox1 = new thrtsSettingTool.LabelTextbox();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.gb_graphics = new System.Windows.Forms.GroupBox();
            this.cb_effect = new System.Windows.Forms.ComboBox();
            this.cb_fogOfWar = new System.Windows.Forms.ComboBox();
            this.cb_ssao = new System.Windows.Forms.ComboBox();
            this.cb_shadow = new System.Windows.Forms.ComboBox();
            this.cb_hdr = new System.Windows.Forms.CheckBox();
            this.cb_glare = new System.Windows.Forms.CheckBox();
            this.cb_specular = new System.Windows.Forms.CheckBox();
            this.cb_normal = new System.Windows.Forms.CheckBox();
            this.cb_fr = new System.Windows.Forms.CheckBox();
            this.cb_frameskip = new System.Windows.Forms.CheckBox();
            this.cb_graphicsPreset = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cb_resource = new System.Windows.Forms.CheckBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.panel11 = new System.Windows.Forms.Panel();
            this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.checkBox6 = new System.Windows.Forms.CheckBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox5 = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.cb_twitterIcon = new System.Windows.Forms.CheckBox();
            this.lbl_twittername = new System.Windows.Forms.Label();
            this.btn_confirm = new System.Windows.Forms.Button();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.trackBar3 = new System.Windows.Forms.TrackBar();
            this.label4 = new System.Windows.Forms.Label();
            this.checkBox3 = new System.Windows.Forms.CheckBox();
            this.trackBar2 = new System.Windows.Forms.TrackBar();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButton4 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cb_icons = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.panel15 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.panel7.SuspendLayout();
            this.groupBox12.SuspendLayout();
            this.panel6.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.panel16.SuspendLayout();
            this.panel12.SuspendLayout();
            this.groupBox14.SuspendLayout();
            this.groupBox15.SuspendLayout();
            this.panel14.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel13.SuspendLayout();
            this.groupBox13.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel8.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.gb_graphics.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.panel11.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.groupBox5.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel15.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.button5);
            this.panel5.Controls.Add(this.button4);
            this.panel5.Controls.Add(this.button3);
            this.panel5.Controls.Add(this.btn_reset);
            this.panel5.Controls.Add(this.button1);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 562);
            this.panel5.Name = "panel5";
            this.panel5.Padding = new System.Windows.Forms.Padding(10);
            this.panel5.Size = new System.Drawing.Size(894, 43);
            this.panel5.TabIndex = 1;
            // 
            // button5
            // 
            this.button5.Dock = System.Windows.Forms.DockStyle.Left;
            this.button5.Location = new System.Drawing.Point(522, 10);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(255, 23);
            this.button5.TabIndex = 4;
            this.button5.Text = "保存してゲームを起動";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button4
            // 
            this.button4.Dock = System.Windows.Forms.DockStyle.Left;
            this.button4.Location = new System.Drawing.Point(394, 10);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(128, 23);
            this.button4.TabIndex = 3;
            this.button4.Text = "保存しないで終了";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button3
            // 
            this.button3.Dock = System.Windows.Forms.DockStyle.Left;
            this.button3.Location = new System.Drawing.Point(266, 10);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(128, 23);
            this.button3.TabIndex = 2;
            this.button3.Text = "保存して終了";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // btn_reset
            // 
            this.btn_reset.Dock = System.Windows.Forms.DockStyle.Left;
            this.btn_reset.Location = new System.Drawing.Point(138, 10);
            this.btn_reset.Name = "btn_reset";
            this.btn_reset.Size = new System.Drawing.Size(128, 23);
            this.btn_reset.TabIndex = 1;
            this.btn_reset.Text = "初期設定に戻す";
            this.btn_reset.UseVisualStyleBackColor = true;
            this.btn_reset.Click += new System.EventHandler(this.btn_reset_Click);
            // 
            // button1
            // 
            this.button1.Dock = System.Windows.Forms.DockStyle.Left;
            this.button1.Location = new System.Drawing.Point(10, 10);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(128, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "再読み込み";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage3.Controls.Add(this.panel7);
            this.tabPage3.Controls.Add(this.panel6);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(886, 530);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "ショートカット";
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.label5);
            this.panel7.Controls.Add(this.groupBox12);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel7.Location = new System.Drawing.Point(309, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(577, 530);
            this.panel7.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Top;
            this.label5.Location = new System.Drawing.Point(0, 512);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(287, 12);
            this.label5.TabIndex = 1;
            this.label5.Text = "※選択ショートカットキーは ctrl と同時押しで有効になります";
            // 
            // groupBox12
            // 
            this.groupBox12.Controls.Add(this.tabControl2);
            this.groupBox12.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox12.Location = new System.Drawing.Point(0, 0);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(577, 512);
            this.groupBox12.TabIndex = 0;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "ショートカットキー(初期設定に戻すと、ショートカットキーの項目が増えるケースがあります。)";
            // 
            // tabControl2
            // 
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(3, 15);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(571, 494);
            this.tabControl2.TabIndex = 0;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.groupBox10);
            this.panel6.Controls.Add(this.groupBox14);
            this.panel6.Controls.Add(this.groupBox13);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(303, 530);
            this.panel6.TabIndex = 0;
            // 
            // groupBox10
            // 
            this.groupBox10.Controls.Add(this.groupBox6);
            this.groupBox10.Controls.Add(this.panel12);
            this.groupBox10.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox10.Location = new System.Drawing.Point(0, 313);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(303, 141);
            this.groupBox10.TabIndex = 4;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "その他ショートカット";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.panel16);
            this.groupBox6.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox6.Location = new System.Drawing.Point(3, 66);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(297, 72);
            this.groupBox6.TabIndex = 3;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "ボムボタン";
            // 
            // panel16
            // 
            this.panel16.Controls.Add(this.bomb3);
            this.panel16.Controls.Add(this.bomb2);
            this.panel16.Controls.Add(this.bomb1);
            this.panel16.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel16.Location = new System.Drawing.Point(3, 15);
            this.panel16.Name = "panel16";
            this.panel16.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.panel16.Size = new System.Drawing.Size(291, 54);
            this.panel16.TabIndex = 2;
            // 
            // bomb3
            // 
            this.bomb3.Dock = System.Windows.Forms.DockStyle.Left;
            this.bomb3.KeywordText = null;
            this.bomb3.LabelText = "ボム3";
            this.bomb3.Location = new System.Drawing.Point(198, 10);
            this.bomb3.Name = "bomb3";
            this.bomb3.Size = new System.Drawing.Size(89, 34);
            this.bomb3.TabIndex = 2;
            this.bomb3.TextboxText = "";
            // 
            // bomb2
            // 
            this.bomb2.Dock = System.Windows.Forms.DockStyle.Left;
            this.bomb2.KeywordText = null;
            this.bomb2.LabelText = "ボム2";
            this.bomb2.Location = new System.Drawing.Point(109, 10);
            this.bomb2.Name = "bomb2";
            this.bomb2.Size = new System.Drawing.Size(89, 34);
            this.bomb2.TabIndex = 1;
            this.bomb2.TextboxText = "";
            // 
            // bomb1
            // 
            this.bomb1.Dock = System.Windows.Forms.DockStyle.Left;
            this.bomb1.KeywordText = null;
            this.bomb1.LabelText = "ボム1";
            this.bomb1.Location = new System.Drawing.Point(20, 10);
            this.bomb1.Name = "bomb1";
            this.bomb1.Size = new System.Drawing.Size(89, 34);
            this.bomb1.TabIndex = 0;
            this.bomb1.TextboxText = "";
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.labelTextbox20);
            this.panel12.Controls.Add(this.labelTextbox19);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel12.Location = new System.Drawing.Point(3, 15);
            this.panel12.Name = "panel12";
            this.panel12.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.panel12.Size = new System.Drawing.Size(297, 51);
            this.panel12.TabIndex = 1;
            // 
            // labelTextbox20
            // 
            this.labelTextbox20.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox20.KeywordText = null;
            this.labelTextbox20.LabelText = "待機兵士検索";
            this.labelTextbox20.Location = new System.Drawing.Point(153, 10);
            this.labelTextbox20.Name = "labelTextbox20";
            this.labelTextbox20.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox20.TabIndex = 2;
            this.labelTextbox20.TextboxText = "";
            // 
            // labelTextbox19
            // 
            this.labelTextbox19.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox19.KeywordText = null;
            this.labelTextbox19.LabelText = "待機農民検索";
            this.labelTextbox19.Location = new System.Drawing.Point(20, 10);
            this.labelTextbox19.Name = "labelTextbox19";
            this.labelTextbox19.Size = new System.Drawing.Size(133, 31);
            this.labelTextbox19.TabIndex = 1;
            this.labelTextbox19.TextboxText = "";
            // 
            // groupBox14
            // 
            this.groupBox14.Controls.Add(this.groupBox15);
            this.groupBox14.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox14.Location = new System.Drawing.Point(0, 183);
            this.groupBox14.Name = "groupBox14";
            this.groupBox14.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox14.Size = new System.Drawing.Size(303, 130);
            this.groupBox14.TabIndex = 3;
            this.groupBox14.TabStop = false;
            this.groupBox14.Text = "特定種類選択キー";
            // 
            // groupBox15
            // 
            this.groupBox15.Controls.Add(this.panel14);
            this.groupBox15.Controls.Add(this.panel4);
            this.groupBox15.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox15.Location = new System.Drawing.Point(20, 22);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(273, 95);
            this.groupBox15.TabIndex = 0;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "ユニークユニット選択キー";
            // 
            // panel14
            // 
            this.panel14.Controls.Add(this.labelTextbox17);
            this.panel14.Controls.Add(this.labelTextbox18);
            this.panel14.Controls.Add(this.labelTextbox21);
            this.panel14.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel14.Location = new System.Drawing.Point(3, 52);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(267, 40);
            this.panel14.TabIndex = 6;
            // 
            // labelTextbox17
            // 
            this.labelTextbox17.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox17.KeywordText = null;
            this.labelTextbox17.LabelText = "ユニークユニット6";
            this.labelTextbox17.Location = new System.Drawing.Point(178, 0);
            this.labelTextbox17.Name = "labelTextbox17";
            this.labelTextbox17.Size = new System.Drawing.Size(89, 40);
            this.labelTextbox17.TabIndex = 4;
            this.labelTextbox17.TextboxText = "";
            // 
            // labelTextbox18
            // 
            this.labelTextbox18.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox18.KeywordText = null;
            this.labelTextbox18.LabelText = "ユニークユニット5";
            this.labelTextbox18.Location = new System.Drawing.Point(89, 0);
            this.labelTextbox18.Name = "labelTextbox18";
            this.labelTextbox18.Size = new System.Drawing.Size(89, 40);
            this.labelTextbox18.TabIndex = 3;
            this.labelTextbox18.TextboxText = "";
            // 
            // labelTextbox21
            // 
            this.labelTextbox21.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox21.KeywordText = null;
            this.labelTextbox21.LabelText = "ユニークユニット4";
            this.labelTextbox21.Location = new System.Drawing.Point(0, 0);
            this.labelTextbox21.Name = "labelTextbox21";
            this.labelTextbox21.Size = new System.Drawing.Size(89, 40);
            this.labelTextbox21.TabIndex = 0;
            this.labelTextbox21.TextboxText = "";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.panel13);
            this.panel4.Controls.Add(this.labelTextbox13);
            this.panel4.Controls.Add(this.labelTextbox12);
            this.panel4.Controls.Add(this.labelTextbox11);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(3, 15);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(267, 37);
            this.panel4.TabIndex = 3;
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.labelTextbox14);
            this.panel13.Controls.Add(this.labelTextbox15);
            this.panel13.Controls.Add(this.labelTextbox16);
            this.panel13.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel13.Location = new System.Drawing.Point(0, 0);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(267, 37);
            this.panel13.TabIndex = 5;
            // 
            // labelTextbox14
            // 
            this.labelTextbox14.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox14.KeywordText = null;
            this.labelTextbox14.LabelText = "ユニークユニット3";
            this.labelTextbox14.Location = new System.Drawing.Point(178, 0);
            this.labelTextbox14.Name = "labelTextbox14";
            this.labelTextbox14.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox14.TabIndex = 4;
            this.labelTextbox14.TextboxText = "";
            // 
            // labelTextbox15
            // 
            this.labelTextbox15.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox15.KeywordText = null;
            this.labelTextbox15.LabelText = "ユニークユニット2";
            this.labelTextbox15.Location = new System.Drawing.Point(89, 0);
            this.labelTextbox15.Name = "labelTextbox15";
            this.labelTextbox15.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox15.TabIndex = 3;
            this.labelTextbox15.TextboxText = "";
            // 
            // labelTextbox16
            // 
            this.labelTextbox16.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox16.KeywordText = null;
            this.labelTextbox16.LabelText = "ユニークユニット1";
            this.labelTextbox16.Location = new System.Drawing.Point(0, 0);
            this.labelTextbox16.Name = "labelTextbox16";
            this.labelTextbox16.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox16.TabIndex = 0;
            this.labelTextbox16.TextboxText = "";
            // 
            // labelTextbox13
            // 
            this.labelTextbox13.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox13.KeywordText = null;
            this.labelTextbox13.LabelText = "ユニークユニット3";
            this.labelTextbox13.Location = new System.Drawing.Point(178, 0);
            this.labelTextbox13.Name = "labelTextbox13";
            this.labelTextbox13.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox13.TabIndex = 4;
            this.labelTextbox13.TextboxText = "";
            // 
            // labelTextbox12
            // 
            this.labelTextbox12.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox12.KeywordText = null;
            this.labelTextbox12.LabelText = "ユニークユニット2";
            this.labelTextbox12.Location = new System.Drawing.Point(89, 0);
            this.labelTextbox12.Name = "labelTextbox12";
            this.labelTextbox12.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox12.TabIndex = 3;
            this.labelTextbox12.TextboxText = "";
            // 
            // labelTextbox11
            // 
            this.labelTextbox11.Dock = System.Windows.Forms.DockStyle.Left;
            this.labelTextbox11.KeywordText = null;
            this.labelTextbox11.LabelText = "ユニークユニット1";
            this.labelTextbox11.Location = new System.Drawing.Point(0, 0);
            this.labelTextbox11.Name = "labelTextbox11";
            this.labelTextbox11.Size = new System.Drawing.Size(89, 37);
            this.labelTextbox11.TabIndex = 0;
            this.labelTextbox11.TextboxText = "";
            // 
            // groupBox13
            // 
            this.groupBox13.Controls.Add(this.panel9);
            this.groupBox13.Controls.Add(this.panel8);
            this.groupBox13.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox13.Location = new System.Drawing.Point(0, 0);
            this.groupBox13.Margin = new System.Windows.Forms.Padding(30);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox13.Size = new System.Drawing.Size(303, 183);
            this.groupBox13.TabIndex = 2;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "グルーピング設定";
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.labelTextbox10);
            this.panel9.Controls.Add(this.labelTextbox9);
            this.panel9.Controls.Add(this.labelTextbox8);
            this.panel9.Controls.Add(this.labelTextbox7);
            this.panel9.Controls.Add(this.labelTextbox6);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel9.Location = new System.Drawing.Point(159, 22);
            this.panel9.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(134, 151);
            this.panel9.TabIndex = 4;
            // 
            // labelTextbox10
            // 
            this.labelTextbox10.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox10.KeywordText = null;
            this.labelTextbox10.LabelText = "グループ設定10";
            this.labelTextbox10.Location = new System.Drawing.Point(0, 124);
            this.labelTextbox10.Name = "labelTextbox10";
            this.labelTextbox10.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox10.TabIndex = 4;
            this.labelTextbox10.TextboxText = "";
            // 
            // labelTextbox9
            // 
            this.labelTextbox9.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox9.KeywordText = null;
            this.labelTextbox9.LabelText = "グループ設定9";
            this.labelTextbox9.Location = new System.Drawing.Point(0, 93);
            this.labelTextbox9.Name = "labelTextbox9";
            this.labelTextbox9.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox9.TabIndex = 3;
            this.labelTextbox9.TextboxText = "";
            // 
            // labelTextbox8
            // 
            this.labelTextbox8.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox8.KeywordText = null;
            this.labelTextbox8.LabelText = "グループ設定8";
            this.labelTextbox8.Location = new System.Drawing.Point(0, 62);
            this.labelTextbox8.Name = "labelTextbox8";
            this.labelTextbox8.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox8.TabIndex = 2;
            this.labelTextbox8.TextboxText = "";
            // 
            // labelTextbox7
            // 
            this.labelTextbox7.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox7.KeywordText = null;
            this.labelTextbox7.LabelText = "グループ設定7";
            this.labelTextbox7.Location = new System.Drawing.Point(0, 31);
            this.labelTextbox7.Name = "labelTextbox7";
            this.labelTextbox7.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox7.TabIndex = 1;
            this.labelTextbox7.TextboxText = "";
            // 
            // labelTextbox6
            // 
            this.labelTextbox6.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox6.KeywordText = null;
            this.labelTextbox6.LabelText = "グループ設定6";
            this.labelTextbox6.Location = new System.Drawing.Point(0, 0);
            this.labelTextbox6.Name = "labelTextbox6";
            this.labelTextbox6.Size = new System.Drawing.Size(134, 31);
            this.labelTextbox6.TabIndex = 0;
            this.labelTextbox6.TextboxText = "";
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.labelTextbox5);
            this.panel8.Controls.Add(this.labelTextbox4);
            this.panel8.Controls.Add(this.labelTextbox3);
            this.panel8.Controls.Add(this.labelTextbox2);
            this.panel8.Controls.Add(this.labelTextbox1);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel8.Location = new System.Drawing.Point(20, 22);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(126, 151);
            this.panel8.TabIndex = 3;
            // 
            // labelTextbox5
            // 
            this.labelTextbox5.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox5.KeywordText = null;
            this.labelTextbox5.LabelText = "グループ設定5";
            this.labelTextbox5.Location = new System.Drawing.Point(0, 124);
            this.labelTextbox5.Name = "labelTextbox5";
            this.labelTextbox5.Size = new System.Drawing.Size(126, 31);
            this.labelTextbox5.TabIndex = 4;
            this.labelTextbox5.TextboxText = "";
            // 
            // labelTextbox4
            // 
            this.labelTextbox4.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox4.KeywordText = null;
            this.labelTextbox4.LabelText = "グループ設定4";
            this.labelTextbox4.Location = new System.Drawing.Point(0, 93);
            this.labelTextbox4.Name = "labelTextbox4";
            this.labelTextbox4.Size = new System.Drawing.Size(126, 31);
            this.labelTextbox4.TabIndex = 3;
            this.labelTextbox4.TextboxText = "";
            // 
            // labelTextbox3
            // 
            this.labelTextbox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox3.KeywordText = null;
            this.labelTextbox3.LabelText = "グループ設定3";
            this.labelTextbox3.Location = new System.Drawing.Point(0, 62);
            this.labelTextbox3.Name = "labelTextbox3";
            this.labelTextbox3.Size = new System.Drawing.Size(126, 31);
            this.labelTextbox3.TabIndex = 2;
            this.labelTextbox3.TextboxText = "";
            // 
            // labelTextbox2
            // 
            this.labelTextbox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox2.KeywordText = null;
            this.labelTextbox2.LabelText = "グループ設定2";
            this.labelTextbox2.Location = new System.Drawing.Point(0, 31);
            this.labelTextbox2.Name = "labelTextbox2";
            this.labelTextbox2.Size = new System.Drawing.Size(126, 31);
            this.labelTextbox2.TabIndex = 1;
            this.labelTextbox2.TextboxText = "";
            // 
            // labelTextbox1
            // 
            this.labelTextbox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTextbox1.KeywordText = null;
            this.labelTextbox1.LabelText = "グループ設定1";
            this.labelTextbox1.Location = new System.Drawing.Point(0, 0);
            this.labelTextbox1.Name = "labelTextbox1";
            this.labelTextbox1.Size = new System.Drawing.Size(126, 31);
            this.labelTextbox1.TabIndex = 0;
            this.labelTextbox1.TextboxText = "";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel2);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(886, 530);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "基本設定１";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.gb_graphics);
            this.panel2.Controls.Add(this.groupBox3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(501, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(382, 524);
            this.panel2.TabIndex = 5;
            // 
            // gb_graphics
            // 
            this.gb_graphics.Controls.Add(this.cb_effect);
            this.gb_graphics.Controls.Add(this.cb_fogOfWar);
            this.gb_graphics.Controls.Add(this.cb_ssao);
            this.gb_graphics.Controls.Add(this.cb_shadow);
            this.gb_graphics.Controls.Add(this.cb_hdr);
            this.gb_graphics.Controls.Add(this.cb_glare);
            this.gb_graphics.Controls.Add(this.cb_specular);
            this.gb_graphics.Controls.Add(this.cb_normal);
            this.gb_graphics.Controls.Add(this.cb_fr);
            this.gb_graphics.Controls.Add(this.cb_frameskip);
            this.gb_graphics.Controls.Add(this.cb_graphicsPreset);
            this.gb_graphics.Dock = System.Windows.Forms.DockStyle.Top;
            this.gb_graphics.Location = new System.Drawing.Point(0, 182);
            this.gb_graphics.Name = "gb_graphics";
            this.gb_graphics.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.gb_graphics.Size = new System.Drawing.Size(382, 294);
            this.gb_graphics.TabIndex = 2;
            this.gb_graphics.TabStop = false;
            this.gb_graphics.Text = "描画";
            // 
            // cb_effect
            // 
            this.cb_effect.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_effect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_effect.FormattingEnabled = true;
            this.cb_effect.Items.AddRange(new object[] {
            "エフェクト：簡易",
            "エフェクト：普通"});
            this.cb_effect.Location = new System.Drawing.Point(20, 198);
            this.cb_effect.Name = "cb_effect";
            this.cb_effect.Size = new System.Drawing.Size(352, 20);
            this.cb_effect.TabIndex = 10;
            // 
            // cb_fogOfWar
            // 
            this.cb_fogOfWar.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_fogOfWar.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_fogOfWar.FormattingEnabled = true;
            this.cb_fogOfWar.Items.AddRange(new object[] {
            "霧の品質：低",
            "霧の品質：普通"});
            this.cb_fogOfWar.Location = new System.Drawing.Point(20, 178);
            this.cb_fogOfWar.Name = "cb_fogOfWar";
            this.cb_fogOfWar.Size = new System.Drawing.Size(352, 20);
            this.cb_fogOfWar.TabIndex = 8;
            // 
            // cb_ssao
            // 
            this.cb_ssao.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_ssao.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_ssao.FormattingEnabled = true;
            this.cb_ssao.Items.AddRange(new object[] {
            "SSAOの品質：なし",
            "SSAOの品質：あり"});
            this.cb_ssao.Location = new System.Drawing.Point(20, 158);
            this.cb_ssao.Name = "cb_ssao";
            this.cb_ssao.Size = new System.Drawing.Size(352, 20);
            this.cb_ssao.TabIndex = 7;
            // 
            // cb_shadow
            // 
            this.cb_shadow.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_shadow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_shadow.FormattingEnabled = true;
            this.cb_shadow.Items.AddRange(new object[] {
            "影の品質：なし",
            "影の品質：あり"});
            this.cb_shadow.Location = new System.Drawing.Point(20, 138);
            this.cb_shadow.Name = "cb_shadow";
            this.cb_shadow.Size = new System.Drawing.Size(352, 20);
            this.cb_shadow.TabIndex = 6;
            // 
            // cb_hdr
            // 
            this.cb_hdr.AutoSize = true;
            this.cb_hdr.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_hdr.Location = new System.Drawing.Point(20, 122);
            this.cb_hdr.Name = "cb_hdr";
            this.cb_hdr.Size = new System.Drawing.Size(352, 16);
            this.cb_hdr.TabIndex = 3;
            this.cb_hdr.Text = "HDRを使用する";
            this.cb_hdr.UseVisualStyleBackColor = true;
            this.cb_hdr.CheckedChanged += new System.EventHandler(this.graphics_CheckedChanged);
            // 
            // cb_glare
            // 
            this.cb_glare.AutoSize = true;
            this.cb_glare.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_glare.Location = new System.Drawing.Point(20, 106);
            this.cb_glare.Name = "cb_glare";
            this.cb_glare.Size = new System.Drawing.Size(352, 16);
            this.cb_glare.TabIndex = 2;
            this.cb_glare.Text = "グレアを使用する";
            this.cb_glare.UseVisualStyleBackColor = true;
            this.cb_glare.CheckedChanged += new System.EventHandler(this.graphics_CheckedChanged);
            // 
            // cb_specular
            // 
            this.cb_specular.AutoSize = true;
            this.cb_specular.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_specular.Location = new System.Drawing.Point(20, 90);
            this.cb_specular.Name = "cb_specular";
            this.cb_specular.Size = new System.Drawing.Size(352, 16);
            this.cb_specular.TabIndex = 1;
            this.cb_specular.Text = "スペキュラを使用する";
            this.cb_specular.UseVisualStyleBackColor = true;
            this.cb_specular.CheckedChanged += new System.EventHandler(this.graphics_CheckedChanged);
            // 
            // cb_normal
            // 
            this.cb_normal.AutoSize = true;
            this.cb_normal.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_normal.Location = new System.Drawing.Point(20, 74);
            this.cb_normal.Name = "cb_normal";
            this.cb_normal.Size = new System.Drawing.Size(352, 16);
            this.cb_normal.TabIndex = 0;
            this.cb_normal.Text = "法線マップを使用する";
            this.cb_normal.UseVisualStyleBackColor = true;
            this.cb_normal.CheckedChanged += new System.EventHandler(this.graphics_CheckedChanged);
            // 
            // cb_fr
            // 
            this.cb_fr.AutoSize = true;
            this.cb_fr.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_fr.Location = new System.Drawing.Point(20, 58);
            this.cb_fr.Name = "cb_fr";
            this.cb_fr.Size = new System.Drawing.Size(352, 16);
            this.cb_fr.TabIndex = 9;
            this.cb_fr.Text = "特殊な軽量描画を行う\u3000(フレームスキップ以外の設定は無視されます)";
            this.cb_fr.UseVisualStyleBackColor = true;
            // 
            // cb_frameskip
            // 
            this.cb_frameskip.AutoSize = true;
            this.cb_frameskip.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_frameskip.Location = new System.Drawing.Point(20, 42);
            this.cb_frameskip.Name = "cb_frameskip";
            this.cb_frameskip.Size = new System.Drawing.Size(352, 16);
            this.cb_frameskip.TabIndex = 4;
            this.cb_frameskip.Text = "フレームスキップを行う\u3000(描画回数を減らし、高速化する)";
            this.cb_frameskip.UseVisualStyleBackColor = true;
            this.cb_frameskip.CheckedChanged += new System.EventHandler(this.graphics_CheckedChanged);
            // 
            // cb_graphicsPreset
            // 
            this.cb_graphicsPreset.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_graphicsPreset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_graphicsPreset.FormattingEnabled = true;
            this.cb_graphicsPreset.Items.AddRange(new object[] {
            "描画設定：最低",
            "描画設定：低",
            "描画設定：普通",
            "描画設定：高",
            "描画設定：最高",
            "描画設定：カスタム"});
            this.cb_graphicsPreset.Location = new System.Drawing.Point(20, 22);
            this.cb_graphicsPreset.MaximumSize = new System.Drawing.Size(200, 0);
            this.cb_graphicsPreset.Name = "cb_graphicsPreset";
            this.cb_graphicsPreset.Size = new System.Drawing.Size(200, 20);
            this.cb_graphicsPreset.TabIndex = 5;
            this.cb_graphicsPreset.SelectedIndexChanged += new System.EventHandler(this.cb_graphicsPreset_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cb_resource);
            this.groupBox3.Controls.Add(this.groupBox9);
            this.groupBox3.Controls.Add(this.checkBox2);
            this.groupBox3.Controls.Add(this.checkBox5);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox3.Size = new System.Drawing.Size(382, 182);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "戦闘時設定";
            // 
            // cb_resource
            // 
            this.cb_resource.AutoSize = true;
            this.cb_resource.Dock = System.Windows.Forms.DockStyle.Top;
            this.cb_resource.Location = new System.Drawing.Point(20, 153);
            this.cb_resource.Name = "cb_resource";
            this.cb_resource.Size = new System.Drawing.Size(352, 16);
            this.cb_resource.TabIndex = 6;
            this.cb_resource.Text = "資源収集の詳細な数値の表示";
            this.cb_resource.UseVisualStyleBackColor = true;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.panel3);
            this.groupBox9.Controls.Add(this.checkBox6);
            this.groupBox9.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox9.Location = new System.Drawing.Point(20, 54);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox9.Size = new System.Drawing.Size(352, 99);
            this.groupBox9.TabIndex = 5;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "画面スクロール";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panel10);
            this.panel3.Controls.Add(this.panel11);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(20, 38);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(322, 51);
            this.panel3.TabIndex = 8;
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.numericUpDown1);
            this.panel10.Controls.Add(this.label7);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel10.Location = new System.Drawing.Point(161, 0);
            this.panel10.Name = "panel10";
            this.panel10.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.panel10.Size = new System.Drawing.Size(161, 51);
            this.panel10.TabIndex = 12;
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Dock = System.Windows.Forms.DockStyle.Top;
            this.numericUpDown1.Location = new System.Drawing.Point(20, 22);
            this.numericUpDown1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(131, 19);
            this.numericUpDown1.TabIndex = 9;
            this.numericUpDown1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Dock = System.Windows.Forms.DockStyle.Top;
            this.label7.Location = new System.Drawing.Point(20, 10);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(124, 12);
            this.label7.TabIndex = 3;
            this.label7.Text = "キーボードスクロール速度";
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.numericUpDown2);
            this.panel11.Controls.Add(this.label6);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.panel11.Size = new System.Drawing.Size(161, 51);
            this.panel11.TabIndex = 11;
            // 
            // numericUpDown2
            // 
            this.numericUpDown2.Dock = System.Windows.Forms.DockStyle.Top;
            this.numericUpDown2.Location = new System.Drawing.Point(20, 22);
            this.numericUpDown2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new System.Drawing.Size(131, 19);
            this.numericUpDown2.TabIndex = 8;
            this.numericUpDown2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Dock = System.Windows.Forms.DockStyle.Top;
            this.label6.Location = new System.Drawing.Point(20, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(102, 12);
            this.label6.TabIndex = 1;
            this.label6.Text = "マウススクロール速度";
            // 
            // checkBox6
            // 
            this.checkBox6.AutoSize = true;
            this.checkBox6.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBox6.Location = new System.Drawing.Point(20, 22);
            this.checkBox6.Name = "checkBox6";
            this.checkBox6.Size = new System.Drawing.Size(322, 16);
            this.checkBox6.TabIndex = 0;
            this.checkBox6.Text = "スクロールを有効";
            this.checkBox6.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBox2.Location = new System.Drawing.Point(20, 38);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new System.Drawing.Size(352, 16);
            this.checkBox2.TabIndex = 2;
            this.checkBox2.Text = "カーソルをウィンドウに制限";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBox5.Location = new System.Drawing.Point(20, 22);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new System.Drawing.Size(352, 16);
            this.checkBox5.TabIndex = 1;
            this.checkBox5.Text = "チャット時、IME自動ON";
            this.checkBox5.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox7);
            this.panel1.Controls.Add(this.groupBox8);
            this.panel1.Controls.Add(this.groupBox5);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(460, 524);
            this.panel1.TabIndex = 4;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.cb_twitterIcon);
            this.groupBox7.Controls.Add(this.lbl_twittername);
            this.groupBox7.Controls.Add(this.btn_confirm);
            this.groupBox7.Location = new System.Drawing.Point(287, 0);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(158, 92);
            this.groupBox7.TabIndex = 5;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Twitter認証";
            // 
            // cb_twitterIcon
            // 
            this.cb_twitterIcon.AutoSize = true;
            this.cb_twitterIcon.Checked = true;
            this.cb_twitterIcon.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cb_twitterIcon.Location = new System.Drawing.Point(8, 69);
            this.cb_twitterIcon.Name = "cb_twitterIcon";
            this.cb_twitterIcon.Size = new System.Drawing.Size(147, 16);
            this.cb_twitterIcon.TabIndex = 2;
            this.cb_twitterIcon.Text = "アイコンにTwitterのを使用";
            this.cb_twitterIcon.UseVisualStyleBackColor = true;
            // 
            // lbl_twittername
            // 
            this.lbl_twittername.AutoSize = true;
            this.lbl_twittername.Location = new System.Drawing.Point(6, 15);
            this.lbl_twittername.Name = "lbl_twittername";
            this.lbl_twittername.Size = new System.Drawing.Size(86, 12);
            this.lbl_twittername.TabIndex = 1;
            this.lbl_twittername.Text = "認証されてません";
            // 
            // btn_confirm
            // 
            this.btn_confirm.Location = new System.Drawing.Point(8, 32);
            this.btn_confirm.Name = "btn_confirm";
            this.btn_confirm.Size = new System.Drawing.Size(65, 23);
            this.btn_confirm.TabIndex = 0;
            this.btn_confirm.Text = "認証";
            this.btn_confirm.UseVisualStyleBackColor = true;
            this.btn_confirm.Click += new System.EventHandler(this.btn_confirm_Click);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.trackBar3);
            this.groupBox8.Controls.Add(this.label4);
            this.groupBox8.Controls.Add(this.checkBox3);
            this.groupBox8.Controls.Add(this.trackBar2);
            this.groupBox8.Controls.Add(this.label3);
            this.groupBox8.Controls.Add(this.checkBox1);
            this.groupBox8.Controls.Add(this.trackBar1);
            this.groupBox8.Controls.Add(this.label1);
            this.groupBox8.Location = new System.Drawing.Point(0, 204);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox8.Size = new System.Drawing.Size(445, 277);
            this.groupBox8.TabIndex = 4;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "音声";
            // 
            // trackBar3
            // 
            this.trackBar3.Dock = System.Windows.Forms.DockStyle.Top;
            this.trackBar3.LargeChange = 2;
            this.trackBar3.Location = new System.Drawing.Point(20, 180);
            this.trackBar3.Name = "trackBar3";
            this.trackBar3.Size = new System.Drawing.Size(415, 45);
            this.trackBar3.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Top;
            this.label4.Location = new System.Drawing.Point(20, 168);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(43, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "SE音量";
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBox3.Location = new System.Drawing.Point(20, 152);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new System.Drawing.Size(415, 16);
            this.checkBox3.TabIndex = 6;
            this.checkBox3.Text = "ゲーム音を再生";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // trackBar2
            // 
            this.trackBar2.Dock = System.Windows.Forms.DockStyle.Top;
            this.trackBar2.LargeChange = 2;
            this.trackBar2.Location = new System.Drawing.Point(20, 107);
            this.trackBar2.Name = "trackBar2";
            this.trackBar2.Size = new System.Drawing.Size(415, 45);
            this.trackBar2.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Location = new System.Drawing.Point(20, 95);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 12);
            this.label3.TabIndex = 3;
            this.label3.Text = "BGM音量";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.checkBox1.Location = new System.Drawing.Point(20, 79);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(415, 16);
            this.checkBox1.TabIndex = 2;
            this.checkBox1.Text = "BGM再生";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // trackBar1
            // 
            this.trackBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.trackBar1.LargeChange = 2;
            this.trackBar1.Location = new System.Drawing.Point(20, 34);
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(415, 45);
            this.trackBar1.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(20, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "主音量";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.groupBox4);
            this.groupBox5.Controls.Add(this.groupBox1);
            this.groupBox5.Location = new System.Drawing.Point(0, 94);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox5.Size = new System.Drawing.Size(445, 110);
            this.groupBox5.TabIndex = 1;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "ディスプレイ";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButton4);
            this.groupBox4.Controls.Add(this.radioButton3);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Right;
            this.groupBox4.Location = new System.Drawing.Point(256, 22);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox4.Size = new System.Drawing.Size(179, 78);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "解像度";
            // 
            // radioButton4
            // 
            this.radioButton4.AutoSize = true;
            this.radioButton4.Dock = System.Windows.Forms.DockStyle.Top;
            this.radioButton4.Location = new System.Drawing.Point(20, 38);
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.Size = new System.Drawing.Size(149, 16);
            this.radioButton4.TabIndex = 1;
            this.radioButton4.TabStop = true;
            this.radioButton4.Text = "1280x720";
            this.radioButton4.UseVisualStyleBackColor = true;
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Dock = System.Windows.Forms.DockStyle.Top;
            this.radioButton3.Location = new System.Drawing.Point(20, 22);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(149, 16);
            this.radioButton3.TabIndex = 0;
            this.radioButton3.TabStop = true;
            this.radioButton3.Text = "800x600";
            this.radioButton3.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(20, 22);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox1.Size = new System.Drawing.Size(176, 78);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "画面モード";
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Dock = System.Windows.Forms.DockStyle.Top;
            this.radioButton2.Location = new System.Drawing.Point(20, 38);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(146, 16);
            this.radioButton2.TabIndex = 1;
            this.radioButton2.TabStop = true;
            this.radioButton2.Text = "FullScreen";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Dock = System.Windows.Forms.DockStyle.Top;
            this.radioButton1.Location = new System.Drawing.Point(20, 22);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(146, 16);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Window";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cb_icons);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.panel15);
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(20, 10, 10, 10);
            this.groupBox2.Size = new System.Drawing.Size(281, 94);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "全般設定";
            this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
            // 
            // cb_icons
            // 
            this.cb_icons.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_icons.FormattingEnabled = true;
            this.cb_icons.Location = new System.Drawing.Point(5, 65);
            this.cb_icons.Name = "cb_icons";
            this.cb_icons.Size = new System.Drawing.Size(239, 20);
            this.cb_icons.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 51);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(72, 12);
            this.label8.TabIndex = 7;
            this.label8.Text = "チャットアイコン";
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.label2);
            this.panel15.Controls.Add(this.textBox2);
            this.panel15.Location = new System.Drawing.Point(5, 15);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(265, 32);
            this.panel15.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(133, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "プレイヤー名（８文字まで）：";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(139, 7);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(113, 19);
            this.textBox2.TabIndex = 4;
            this.textBox2.Validating += new System.ComponentModel.CancelEventHandler(this.ValidatePlayerName);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(894, 556);
            this.tabControl1.TabIndex = 0;
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(894, 605);
            this.ControlBox = false;
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigForm";
            this.Text = "コンフィグツール";
            this.Load += new System.EventHandler(this.ConfigForm_Load);
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.panel7.PerformLayout();
            this.groupBox12.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.groupBox10.ResumeLayout(false);
            this.groupBox6.ResumeLayout(false);
            this.panel16.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.groupBox14.ResumeLayout(false);
            this.groupBox15.ResumeLayout(false);
            this.panel14.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.groupBox13.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.gb_graphics.ResumeLayout(false);
            this.gb_graphics.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel10.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.panel11.ResumeLayout(false);
            this.panel11.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).EndInit();
            this.panel1.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel15.ResumeLayout(false);
            this.panel15.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button btn_reset;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox9;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.NumericUpDown numericUpDown2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkBox6;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.TrackBar trackBar3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.TrackBar trackBar2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox checkBox5;
        private System.Windows.Forms.GroupBox gb_graphics;
        private System.Windows.Forms.CheckBox cb_hdr;
        private System.Windows.Forms.CheckBox cb_glare;
        private System.Windows.Forms.CheckBox cb_specular;
        private System.Windows.Forms.CheckBox cb_normal;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.GroupBox groupBox12;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.GroupBox groupBox14;
        private System.Windows.Forms.GroupBox groupBox15;
        private LabelTextbox labelTextbox11;
        private System.Windows.Forms.GroupBox groupBox13;
        private System.Windows.Forms.Panel panel9;
        private LabelTextbox labelTextbox10;
        private LabelTextbox labelTextbox9;
        private LabelTextbox labelTextbox8;
        private LabelTextbox labelTextbox7;
        private LabelTextbox labelTextbox6;
        private System.Windows.Forms.Panel panel8;
        private LabelTextbox labelTextbox5;
        private LabelTextbox labelTextbox4;
        private LabelTextbox labelTextbox3;
        private LabelTextbox labelTextbox2;
        private LabelTextbox labelTextbox1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.GroupBox groupBox10;
        private System.Windows.Forms.Panel panel12;
        private LabelTextbox labelTextbox20;
        private LabelTextbox labelTextbox19;
        private System.Windows.Forms.CheckBox cb_frameskip;
        private System.Windows.Forms.ComboBox cb_graphicsPreset;
        private System.Windows.Forms.Panel panel14;
        private LabelTextbox labelTextbox18;
        private LabelTextbox labelTextbox21;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel13;
        private LabelTextbox labelTextbox14;
        private LabelTextbox labelTextbox15;
        private LabelTextbox labelTextbox16;
        private LabelTextbox labelTextbox13;
        private LabelTextbox labelTextbox12;
        private System.Windows.Forms.ComboBox cb_shadow;
        private System.Windows.Forms.ComboBox cb_ssao;
        private System.Windows.Forms.ComboBox cb_fogOfWar;
        private System.Windows.Forms.CheckBox cb_fr;
        private System.Windows.Forms.CheckBox cb_resource;
        private System.Windows.Forms.ComboBox cb_icons;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.Panel panel16;
        private LabelTextbox bomb3;
        private LabelTextbox bomb2;
        private LabelTextbox bomb1;
        private LabelTextbox labelTextbox17;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cb_effect;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.Label lbl_twittername;
        private System.Windows.Forms.Button btn_confirm;
        private System.Windows.Forms.CheckBox cb_twitterIcon;
    }
}
