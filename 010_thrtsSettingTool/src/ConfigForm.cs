/*
 * Edits the game's settings in a Windows Forms window built around a SettingRoot model. The model
 * is filled with defaults, overlaid from config.xml, and copied into the controls by
 * SaveModelToView. Saving runs the reverse, SaveViewToModel, before the model is written back as
 * XML. Shortcut commands become LabelTextbox controls split across generated tab pages. The
 * graphics checkboxes and combos are kept in step with a preset combo through the changingGraphics
 * guard. A Twitter link is read and cleared through SaveTwitterConfirm, the screen name is fetched
 * with Twitterizer, and both save buttons refuse while the player-name check has failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Setting_ReaderWriter;
using umw;
using System.Xml.Linq;
using Twitterizer;
using System.Diagnostics;

namespace thrtsSettingTool
{
    public partial class ConfigForm : Form
    {
        /// <summary>
        /// Application credentials handed to TwitterConfirm when linking and placed in the OAuth
        /// tokens that getTwitterName builds.
        /// </summary>
        String consumerKey = "YOUR_CONSUMER_KEY";
        String consumerSecret = "YOUR_CONSUMER_SECRET";
        /// <summary>
        /// Per-user access token and secret copied from SaveTwitterConfirm; getTwitterName reads
        /// these fields, so they must be assigned before it is called.
        /// </summary>
        String accessKey = "";
        String accessSecret = "";
        String ID = "";
        /// <summary>
        /// A relative path, so the file is read and written in the process's current working
        /// directory.
        /// </summary>
        private static readonly string configFilePath = "config.xml";
        SettingRoot settingRoot = new SettingRoot();
        /// <summary>
        /// Set by ValidatePlayerName and checked by both save buttons; it starts true, so saving
        /// works if the name box is never validated.
        /// </summary>
        bool canExit = true;
        /// <summary>
        /// Shared guard between the preset handler and GraphicsChanged: while one of them writes
        /// controls, the change events it raises into the other return at once, so neither undoes
        /// what the other just set.
        /// </summary>
        bool changingGraphics = false;
        #region 初期化関係
        public ConfigForm()
        {
            InitializeComponent();

            //ツイッター認証
            SaveTwitterConfirm.Load();
            // An empty ID means no account is linked, and the label and button keep their designer
            // text.
            if (SaveTwitterConfirm.ID != "") {
                ID = SaveTwitterConfirm.ID;
                accessKey = SaveTwitterConfirm.accessKey;
                accessSecret = SaveTwitterConfirm.accessSecret;
                // The access fields are assigned just above because getTwitterName builds its
                // tokens from them.
                lbl_twittername.Text = getTwitterName();
                btn_confirm.Text = "認証解除";
            }
            // Hooked before the model is pushed into the view, so a loaded scroll setting that
            // changes the box also enables or disables the speed inputs in panel3.
            checkBox6.CheckedChanged += (_, __) => panel3.Enabled = checkBox6.Checked;
            // The list has to be filled before SaveModelToView sets cb_icons.Text, since a
            // drop-down-list combo can only show a name that is among its items.
            cb_icons.Items.AddRange(new string[] { "阿求", "アリス", "文", "チルノ", "永琳", "聖", "一輪", "華扇", "こいし", "リリカ", "魔理沙", "神子", "穣子", "妹紅", "ミスティア", "にとり", "パチュリー", "霊夢", "レミリア", "お燐", "咲夜", "早苗", "青娥", "萃香", "天子", "お空", "ヤマメ", "幽香", "紫", "幽々子", "神奈子" });
            // Order matters: the model must hold defaults plus file values before SaveModelToView
            // copies it into the controls.
            LoadModelData();
            SaveModelToView();
        }

        /// <summary>
        /// Splits commands into pages of controls. Each command becomes a LabelTextbox a quarter of
        /// the page wide, placed in a four-column grid by its index: column i % 4, row i / 4. A new
        /// page starts when a control's bottom edge, measured from the top of the current page,
        /// reaches the page height. Example: a 560x100 page with controls 30 high gives 140-wide
        /// boxes, and index 5 sits at (140, 30). Index 12 has y 90, and 90 + 30 &gt;= 100, so it
        /// opens the second page, leaving twelve controls on the first.
        /// </summary>
        private IEnumerable<IEnumerable<Control>> GetShortcutUI(IEnumerable<Command> enumObjects, Size pageSize)
        {

            Point basePosition = new Point();
            var result = new List<List<Control>>();
            var childResult = new List<Control>();
            enumObjects
                .Select((obj) => new LabelTextbox() { LabelText = obj.Name, TextboxText = obj.Key.ToString(), KeywordText = obj.Keyword })
                .Select((v, i) => Tuple.Create(v, i))
                .Do((control) => control.Item1.TabIndex = control.Item2)
                .Do((control) => control.Item1.Size = new Size(pageSize.Width / 4, control.Item1.Height))
                .Do((control) => control.Item1.Location = new Point(control.Item1.Width * (control.Item2 % 4), control.Item1.Height * (control.Item2 / 4)))
                .Select((tpl) => tpl.Item1)
                .ForEach((lbltxt) =>
                {
                    // basePosition.Y is the row at which the current page began, so the test
                    // measures from that page's top rather than from the first page's.
                    if (pageSize.Height <= lbltxt.Location.Y + lbltxt.Size.Height - basePosition.Y)
                    {
                        basePosition = new Point(0, lbltxt.Location.Y);
                        result.Add(childResult);
                        childResult = new List<Control>();
                        childResult.Add(lbltxt);
                    }
                    else
                    {
                        childResult.Add(lbltxt);
                    }
                    lbltxt.Location = new Point(lbltxt.Location.X, lbltxt.Location.Y - basePosition.Y);
                });
            // The last page is added after the loop; with no commands the result is one empty
            // list, so one empty tab page is created.
            result.Add(childResult);
            return result;
        }

        /// <summary>
        /// Rebuilds the shortcut tab pages from scratch. Clearing first lets reload and reset call
        /// it again without stacking old pages. Pages are titled 設定1, 設定2 and so on by
        /// pre-incrementing the counter.
        /// </summary>
        public void SetShortcutUI(IEnumerable<Command> enumObjects, Size pageSize)
        {
            this.tabControl2.Controls.Clear();
            int i = 0;
            foreach (var controls in this.GetShortcutUI(enumObjects, pageSize))
            {
                var Page = new TabPage() { Text = "設定" + ++i};
                this.tabControl2.Controls.Add(Page);
                controls.ForEach(Page.Controls.Add);
            }
        }

        /// <summary>
        /// Resets the model to defaults, then overlays config.xml if it exists; without a file the
        /// defaults stand.
        /// </summary>
        private void LoadModelData()
        {
            this.settingRoot.SetDefaultSetting();
            if (File.Exists(configFilePath))
            {
                //ファイルを最新化する処理が入るので、一度初期設定する必要あり.
                this.ReadXML(configFilePath);
            }
        }
        
        #endregion



        #region wpfから流用

        /// <summary>
        /// XDocumentからモデルを構築します
        /// </summary>
        /// <param name="path"></param>
        public void ReadXML(string path)
        {
            // Loads the whole file into an XElement and lets SettingRoot take its values from it;
            // a missing or malformed file makes XElement.Load throw.
            settingRoot.SetValue(XElement.Load(path));
        }

        /// <summary>
        /// Viewに記述された値をModelに設定します.
        /// 描画系設定なども行われます.
        /// </summary>
        public void SaveViewToModel()
        {
            settingRoot.BasicSetting.WholeSetting.PlayerName = textBox2.Text;
            // The icon name is stored behind a fixed folder prefix; SaveModelToView strips it off
            // again by keeping the last path segment.
            settingRoot.BasicSetting.WholeSetting.IconPath = @"LotusCraft\Image\DefaultChatIcon\" + cb_icons.Text;
            settingRoot.BasicSetting.WholeSetting.UseTwitterIcon = cb_twitterIcon.Checked;
            // The XOR is false when both or neither of the window-mode buttons are checked, and
            // the method then throws before the display settings are written.
            if (!(radioButton1.Checked ^ radioButton2.Checked))
            {
                throw new Exception();
            }
            settingRoot.BasicSetting.DisplaySetting.WindowMode = radioButton1.Checked
                ? WindowMode.Window
                : WindowMode.FullScreen;

            if (!(radioButton3.Checked ^ radioButton4.Checked))
            {
                throw new Exception();
            }
            settingRoot.BasicSetting.DisplaySetting.Resolution = radioButton3.Checked
                ? Resolution.r_800x600
                : Resolution.r_1296x730;

            settingRoot.BasicSetting.GraphicSetting.UseNormalMap = cb_normal.Checked;
            settingRoot.BasicSetting.GraphicSetting.UseSpecura = cb_specular.Checked;
            settingRoot.BasicSetting.GraphicSetting.UseGlare = cb_glare.Checked;
            settingRoot.BasicSetting.GraphicSetting.UseHDR = cb_hdr.Checked;
            settingRoot.BasicSetting.GraphicSetting.UseFrameSkip = cb_frameskip.Checked;
            // SelectedIndex is -1 when a combo has nothing selected, and that value is stored as
            // the quality unchanged.
            settingRoot.BasicSetting.GraphicSetting.ShadowQuality = cb_shadow.SelectedIndex;
            settingRoot.BasicSetting.GraphicSetting.SSAOQuality = cb_ssao.SelectedIndex;
            settingRoot.BasicSetting.GraphicSetting.FogOfWarQuality = cb_fogOfWar.SelectedIndex;
            settingRoot.BasicSetting.GraphicSetting.FastestRendering = cb_fr.Checked;
            settingRoot.BasicSetting.GraphicSetting.EffectQuality = cb_effect.SelectedIndex;

            //Music setting
            settingRoot.BasicSetting.MusicSetting.MainVolume = trackBar1.Value;
            settingRoot.BasicSetting.MusicSetting.PlayBGM = checkBox1.Checked;
            settingRoot.BasicSetting.MusicSetting.BGMVolume = trackBar2.Value;
            settingRoot.BasicSetting.MusicSetting.PlayGameMusic = checkBox3.Checked;
            settingRoot.BasicSetting.MusicSetting.SEVolume = trackBar3.Value;


            //GamePlay setting
            settingRoot.BasicSetting.GamePlaySetting.WithinWindows = checkBox2.Checked;
            settingRoot.BasicSetting.GamePlaySetting.IMEAutoON = checkBox5.Checked;
            settingRoot.BasicSetting.GamePlaySetting.ShowDetailResources = cb_resource.Checked;

            //スクロール
            settingRoot.BasicSetting.ScreenScrollSetting.EnableScroll = checkBox6.Checked;
            settingRoot.BasicSetting.ScreenScrollSetting.MouseScrollSpeed = (int)numericUpDown2.Value;
            settingRoot.BasicSetting.ScreenScrollSetting.KeyboardScrollSpeed = (int)numericUpDown1.Value;

            //グルーピング設定
            KeyCode key;
            // TryParse sets key to the default KeyCode value when the text is not a KeyCode name,
            // so an unparsable box stores that default rather than the old binding. The key
            // variable is reused for every box below.
            Enum.TryParse(labelTextbox1.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey0 = key;
            Enum.TryParse(labelTextbox2.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey1 = key;
            Enum.TryParse(labelTextbox3.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey2 = key;
            Enum.TryParse(labelTextbox4.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey3 = key;
            Enum.TryParse(labelTextbox5.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey4 = key;
            Enum.TryParse(labelTextbox6.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey5 = key;
            Enum.TryParse(labelTextbox7.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey6 = key;
            Enum.TryParse(labelTextbox8.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey7 = key;
            Enum.TryParse(labelTextbox9.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey8 = key;
            Enum.TryParse(labelTextbox10.TextboxText, out key);
            settingRoot.BasicSetting.GroupingSetting.GroupingKey9 = key;

            //特定選択設定
            Enum.TryParse(labelTextbox16.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey0 = key;
            Enum.TryParse(labelTextbox15.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey1 = key;
            Enum.TryParse(labelTextbox14.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey2 = key;
            Enum.TryParse(labelTextbox21.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey3 = key;
            Enum.TryParse(labelTextbox18.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey4 = key;
            Enum.TryParse(labelTextbox17.TextboxText, out key);
            settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey5 = key;

            //特定選択設定
            Enum.TryParse(labelTextbox19.TextboxText, out key);
            settingRoot.BasicSetting.EtceterShortcutSetting.SelectNeetFarmerKey = key;
            Enum.TryParse(labelTextbox20.TextboxText, out key);
            settingRoot.BasicSetting.EtceterShortcutSetting.SelectNeetSoldireKey = key;
            Enum.TryParse(bomb1.TextboxText, out key);
            settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb0 = key;
            Enum.TryParse(bomb2.TextboxText, out key);
            settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb1 = key;
            Enum.TryParse(bomb3.TextboxText, out key);
            settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb2 = key;
            
            // Unlike the fixed boxes above, Enum.Parse throws when a generated box's text is not a
            // KeyCode name. Every control on each page is cast to LabelTextbox, as GetShortcutUI
            // creates them.
            settingRoot.ObjectAndCommandHolder.CommandSequence = (from e in tabControl2.Controls.Cast<TabPage>()
                                                                  from obj in e.Controls.Cast<LabelTextbox>()
                                                                  select new Command()
                                                                  {
                                                                      Name = obj.LabelText,
                                                                      Key = (KeyCode)Enum.Parse(typeof(KeyCode), obj.TextboxText),
                                                                      Keyword = obj.KeywordText
                                                                  });
        }

        /// <summary>
        /// Modelに記述された値をViewに設定します.
        /// 描画系設定なども行われます.
        /// </summary>
        public void SaveModelToView()
        {
            textBox2.Text = settingRoot.BasicSetting.WholeSetting.PlayerName;
            // Splits on both slash kinds and keeps the last segment, so
            // "LotusCraft\Image\DefaultChatIcon\文" shows as 文.
            cb_icons.Text = settingRoot.BasicSetting.WholeSetting.IconPath.Split("\\/".ToCharArray()).Last();
            cb_twitterIcon.Checked = settingRoot.BasicSetting.WholeSetting.UseTwitterIcon;
            // Each button is set from its own comparison, so a mode matching neither enum value
            // leaves both unchecked, and SaveViewToModel would then throw.
            radioButton1.Checked = settingRoot.BasicSetting.DisplaySetting.WindowMode == WindowMode.Window ? true : false;
            radioButton2.Checked = settingRoot.BasicSetting.DisplaySetting.WindowMode == WindowMode.FullScreen;
            radioButton3.Checked = settingRoot.BasicSetting.DisplaySetting.Resolution == Resolution.r_800x600 ? true : false;
            radioButton4.Checked = settingRoot.BasicSetting.DisplaySetting.Resolution == Resolution.r_1296x730;
            cb_normal.Checked = settingRoot.BasicSetting.GraphicSetting.UseNormalMap;
            cb_specular.Checked = settingRoot.BasicSetting.GraphicSetting.UseSpecura;
            cb_glare.Checked = settingRoot.BasicSetting.GraphicSetting.UseGlare;
            cb_hdr.Checked = settingRoot.BasicSetting.GraphicSetting.UseHDR;
            cb_frameskip.Checked = settingRoot.BasicSetting.GraphicSetting.UseFrameSkip;
            // Each of these combos has two items, so assigning a stored quality outside -1 to 1
            // throws.
            cb_shadow.SelectedIndex = settingRoot.BasicSetting.GraphicSetting.ShadowQuality;
            cb_ssao.SelectedIndex = settingRoot.BasicSetting.GraphicSetting.SSAOQuality;
            cb_fogOfWar.SelectedIndex = settingRoot.BasicSetting.GraphicSetting.FogOfWarQuality;
            cb_fr.Checked = settingRoot.BasicSetting.GraphicSetting.FastestRendering;
            cb_effect.SelectedIndex = settingRoot.BasicSetting.GraphicSetting.EffectQuality;

            //Music setting
            trackBar1.Value = settingRoot.BasicSetting.MusicSetting.MainVolume;
            checkBox1.Checked = settingRoot.BasicSetting.MusicSetting.PlayBGM;
            trackBar2.Value = settingRoot.BasicSetting.MusicSetting.BGMVolume;
            checkBox3.Checked = settingRoot.BasicSetting.MusicSetting.PlayGameMusic;
            trackBar3.Value = settingRoot.BasicSetting.MusicSetting.SEVolume;


            //GamePlay setting
            checkBox5.Checked = settingRoot.BasicSetting.GamePlaySetting.IMEAutoON;
            checkBox2.Checked = settingRoot.BasicSetting.GamePlaySetting.WithinWindows;
            cb_resource.Checked = settingRoot.BasicSetting.GamePlaySetting.ShowDetailResources;

            //スクロール
            checkBox6.Checked = settingRoot.BasicSetting.ScreenScrollSetting.EnableScroll;
            // The up-down controls have a minimum of 1 and the default maximum of 100; a stored
            // speed outside that range throws when assigned.
            numericUpDown2.Value = (decimal)settingRoot.BasicSetting.ScreenScrollSetting.MouseScrollSpeed;
            numericUpDown1.Value = (decimal)settingRoot.BasicSetting.ScreenScrollSetting.KeyboardScrollSpeed;

            //グルーピング
            labelTextbox1.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey0.ToString();
            labelTextbox2.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey1.ToString();
            labelTextbox3.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey2.ToString();
            labelTextbox4.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey3.ToString();
            labelTextbox5.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey4.ToString();
            labelTextbox6.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey5.ToString();
            labelTextbox7.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey6.ToString();
            labelTextbox8.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey7.ToString();
            labelTextbox9.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey8.ToString();
            labelTextbox10.TextboxText = settingRoot.BasicSetting.GroupingSetting.GroupingKey9.ToString();

            //特定設定
            labelTextbox16.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey0.ToString();
            labelTextbox15.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey1.ToString();
            labelTextbox14.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey2.ToString();
            labelTextbox21.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey3.ToString();
            labelTextbox18.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey4.ToString();
            labelTextbox17.TextboxText = settingRoot.BasicSetting.SelectSpecificObjectSetting.SelectUniqueUnitKey5.ToString();
            labelTextbox19.TextboxText = settingRoot.BasicSetting.EtceterShortcutSetting.SelectNeetFarmerKey.ToString();
            labelTextbox20.TextboxText = settingRoot.BasicSetting.EtceterShortcutSetting.SelectNeetSoldireKey.ToString();

            bomb1.TextboxText = settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb0.ToString();
            bomb2.TextboxText = settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb1.ToString();
            bomb3.TextboxText = settingRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.Bomb2.ToString();
            
            // The page size is the inner area of tabControl2, so the number of generated pages
            // depends on the form's layout at this moment.
            SetShortcutUI(settingRoot.ObjectAndCommandHolder.CommandSequence, tabControl2.DisplayRectangle.Size);

            // Setting Checked above already triggers GraphicsChanged for five checkboxes. The
            // quality combos and cb_fr have no handler, so this final call re-evaluates the preset
            // with every control in place.
            GraphicsChanged();
        }

        /// <summary>
        /// XDocumentを構築します.
        /// </summary>
        /// <param name="path"></param>
        public void SaveXML(string path)
        {
            // The controls are copied into the model first, so the file matches what is on screen;
            // an exception from that copy stops the write.
            SaveViewToModel();
            this.settingRoot.GetXElement().Save(path);
        }
        #endregion

        #region イベント

        //終了時保存
        private void button3_Click(object sender, EventArgs e)
        {
            // Clicking the button takes focus from the name box first, which runs
            // ValidatePlayerName, so canExit matches the current text here.
            if (canExit)
            {
                SaveXML(configFilePath);
                Close();
            }
            else
            {
                MessageBox.Show("プレイヤー名が8文字を超えています", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //終了時ゲームの開始
        private void button5_Click(object sender, EventArgs e)
        {
            if (canExit)
            {
                SaveXML(configFilePath);
                // The file is written before the game is started, so the game reads the new
                // settings.
                Process.Start("thrts.exe");
                Close();
            }
            else
            {
                MessageBox.Show("プレイヤー名が8文字を超えています", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //終了
        private void button4_Click(object sender, EventArgs e)
        {
            // Closes without copying the controls into the model, so edits are dropped.
            Close();
        }
        
        //再読込
        private void button1_Click(object sender, EventArgs e)
        {
            // Rebuilding from defaults plus the file discards any unsaved edits in the controls.
            LoadModelData();
            SaveModelToView();
        }

        //初期設定
        private void btn_reset_Click(object sender, EventArgs e)
        {
            // Only the in-memory model is reset; config.xml is not touched until a save button is
            // used.
            settingRoot.SetDefaultSetting();
            SaveModelToView();
            this.GraphicsChanged();
        }

        //プレイヤー名が規定文字以上である場合は警告を出す
        private void ValidatePlayerName(object sender, CancelEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            // Example: a 9-character name shows the error icon and clears canExit. e.Cancel is
            // never set, so focus can still move and only saving is blocked.
            if (8 < textBox.Text.Length)
            {
                errorProvider1.SetError(textBox, "8文字を超えています");
                canExit = false;
            }
            else
            {
                errorProvider1.SetError(textBox, "");
                canExit = true;
            }
        }

        /// <summary>
        /// Fixed graphics presets, indexed 0 to 4 in cb_graphicsPreset from lowest to highest. Each
        /// Set method writes every field, so one instance can be reused to test the presets in
        /// turn. Lower and Low differ only in FrameSkip, and SSAO is on only in Higher, so no two
        /// presets share the same values.
        /// </summary>
        private class GraphicsSetting
        {
            public bool Normal;
            public bool Specular;
            public bool Glare;
            public bool HDR;
            public bool FrameSkip;
            public int ShadowQuality;
            public int SSAOQuality;
            public int FogOfWarQuality;
            public bool FastestRendering;
            public int EffectQuality;
            public void SetLower()
            {
                Normal = false;
                Specular = false;
                Glare = false;
                HDR = false;
                FrameSkip = true;
                FastestRendering = true;
                ShadowQuality = 0;
                SSAOQuality = 0;
                FogOfWarQuality = 0;
                EffectQuality = 0;

            }
            public void SetLow()
            {
                Normal = false;
                Specular = false;
                Glare = false;
                HDR = false;
                FrameSkip = false;
                FastestRendering = true;
                ShadowQuality = 0;
                SSAOQuality = 0;
                FogOfWarQuality = 0;
                EffectQuality = 0;

            }
            public void SetMiddle()
            {
                Normal = true;
                Specular = true;
                Glare = false;
                HDR = false;
                FrameSkip = false;
                FastestRendering = false;
                ShadowQuality = 0;
                SSAOQuality = 0;
                FogOfWarQuality = 1;
                EffectQuality = 0;
            }
            public void SetHigh()
            {
                Normal = true;
                Specular = true;
                Glare = true;
                HDR = true;
                FrameSkip = false;
                FastestRendering = false;
                ShadowQuality = 1;
                SSAOQuality = 0;
                FogOfWarQuality = 1;
                EffectQuality = 1;
            }
            public void SetHigher()
            {
                Normal = true;
                Specular = true;
                Glare = true;
                HDR = true;
                FrameSkip = false;
                FastestRendering = false;
                ShadowQuality = 1;
                SSAOQuality = 1;
                FogOfWarQuality = 1;
                EffectQuality = 1;
            }
        }

        //プリセットが変更されたとき
        private void cb_graphicsPreset_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns while GraphicsChanged is setting the preset index, so matching a preset
            // never rewrites the controls.
            if (changingGraphics)
                return;
            changingGraphics = true;
            var gs = new GraphicsSetting();

            // Index 5 is the custom entry and leaves the controls as they are. An index outside 0
            // to 5, such as -1, keeps setter true and applies the fields' default values, all
            // false and 0.
            bool setter = true;
            if (cb_graphicsPreset.SelectedIndex == 0)
                gs.SetLower();
            else if (cb_graphicsPreset.SelectedIndex == 1)
                gs.SetLow();
            else if (cb_graphicsPreset.SelectedIndex == 2)
                gs.SetMiddle();
            else if (cb_graphicsPreset.SelectedIndex == 3)
                gs.SetHigh();
            else if (cb_graphicsPreset.SelectedIndex == 4)
                gs.SetHigher();
            else if (cb_graphicsPreset.SelectedIndex == 5)
                setter = false;
            if (setter)
            {
                // Each assignment raises graphics_CheckedChanged where it is wired, but
                // GraphicsChanged returns at once because changingGraphics is set.
                cb_normal.Checked = gs.Normal;
                cb_specular.Checked = gs.Specular;
                cb_glare.Checked = gs.Glare;
                cb_hdr.Checked = gs.HDR;
                cb_frameskip.Checked = gs.FrameSkip;
                cb_shadow.SelectedIndex = gs.ShadowQuality;
                cb_ssao.SelectedIndex = gs.SSAOQuality;
                cb_fogOfWar.SelectedIndex = gs.FogOfWarQuality;
                cb_fr.Checked = gs.FastestRendering;
                cb_effect.SelectedIndex = gs.EffectQuality;
            }
            changingGraphics = false;
        }

        //グラフィックプリセットを手動設定した場合は「カスタム」表示に切り替える
        private void GraphicsChanged()
        {
            if (changingGraphics)
                return;
            changingGraphics = true;
            // Starts from the custom entry and moves to a preset only if every control matches it;
            // the change event from this assignment returns early because of the guard.
            cb_graphicsPreset.SelectedIndex = 5;
            var gs = new GraphicsSetting();

            // The lambda reads gs each time it runs, so calling a Set method on gs before each
            // chk() tests a different preset. Example: normal map and specular on, fog 1, and
            // everything else off or 0 matches only SetMiddle, giving index 2.
            Func<bool> chk = () =>
            cb_normal.Checked == gs.Normal &&
                cb_specular.Checked == gs.Specular &&
                cb_glare.Checked == gs.Glare &&
                cb_hdr.Checked == gs.HDR &&
                cb_frameskip.Checked == gs.FrameSkip &&
                cb_shadow.SelectedIndex == gs.ShadowQuality &&
                cb_ssao.SelectedIndex == gs.SSAOQuality &&
                cb_fogOfWar.SelectedIndex == gs.FogOfWarQuality &&
                cb_fr.Checked == gs.FastestRendering &&
                cb_effect.SelectedIndex == gs.EffectQuality;
            
            gs.SetLower();
            if (chk())
                { cb_graphicsPreset.SelectedIndex = 0; }
            gs.SetLow();
            if (chk())
                { cb_graphicsPreset.SelectedIndex = 1; }
            gs.SetMiddle();
            if (chk())
                { cb_graphicsPreset.SelectedIndex = 2; }
            gs.SetHigh();
            if (chk())
                { cb_graphicsPreset.SelectedIndex = 3; }
            gs.SetHigher();
            if (chk())
                { cb_graphicsPreset.SelectedIndex = 4; }
            changingGraphics = false;
        }

        /// <summary>
        /// Wired to the normal-map, specular, glare, HDR and frame-skip checkboxes.
        /// </summary>
        private void graphics_CheckedChanged(object sender, EventArgs e)
        {
            GraphicsChanged();
        }

        #endregion

        private void ConfigForm_Load(object sender, System.EventArgs e)
        {

        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }
        private void btn_confirm_Click(object sender, EventArgs e)
        {
            // The button's text serves as the state: 認証 means no link, and any other text means an
            // account is linked.
            if (btn_confirm.Text == "認証")
            {
                TwitterConfirm twiConfirm = new TwitterConfirm(this.consumerKey, this.consumerSecret);
                if (twiConfirm.ShowDialog() == DialogResult.OK)
                {
                    // Reloads what the dialog stored, since this form learns of the link only
                    // through SaveTwitterConfirm.
                    SaveTwitterConfirm.Load();
                    ID = SaveTwitterConfirm.ID;
                    accessKey = SaveTwitterConfirm.accessKey;
                    accessSecret = SaveTwitterConfirm.accessSecret;
                    lbl_twittername.Text = getTwitterName();
                    btn_confirm.Text = "認証解除";
                }
            }
            else
            {
                // Clears and saves the empty link, so the next start of the form shows the
                // unlinked state.
                SaveTwitterConfirm.ID = "";
                SaveTwitterConfirm.accessKey = "";
                SaveTwitterConfirm.accessSecret = "";
                SaveTwitterConfirm.Save();

                lbl_twittername.Text = "認証されてません";
                btn_confirm.Text = "認証";
            }
        }
        private string getTwitterName()
        {
            // Without a linked ID no request is made, and the failure text is shown in the label
            // in place of a name.
            if (SaveTwitterConfirm.ID == "") return "ユーザー名の取得失敗";
            var token = new Twitterizer.OAuthTokens();
            token.ConsumerKey = this.consumerKey;
            token.ConsumerSecret = this.consumerSecret;
            token.AccessToken = this.accessKey;
            token.AccessTokenSecret = this.accessSecret;

            // Asks the Twitter API for the user with this ID; long.Parse requires the stored ID to
            // be all digits and throws otherwise.
            var auth = Twitterizer.TwitterUser.Show(token, long.Parse(SaveTwitterConfirm.ID));
            if (auth == null) return "ユーザー名の取得失敗";

            var auth2 = auth.ResponseObject;
            if (auth2 == null) return "ユーザー名の取得失敗";

            // Example: a user whose screen name is abc is shown as @abc.
            return "@" + auth2.ScreenName;
        }
    }
}
