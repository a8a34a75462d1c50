/*
 * Drives the setting tool's WinForms windows in a temporary working directory and checks what they
 * leave on disk. The constructor gives each test a fresh directory and makes it current, so the
 * files the tool reads and writes land there. Dispose restores the previous directory and deletes
 * the temporary one. Tests that seed config.xml build it from the default settings tree, open
 * ConfigForm, change controls looked up by name through Find, click button3, and read the file
 * back through ReadConfig. The serial and Twitter tests check that a failed network step leaves no
 * file behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Setting_ReaderWriter;
using thrtsSettingTool;
using umw;
using Xunit;

namespace Tests.SettingTool
{
    // The tool reads and writes config.xml, serial.xml and twitterConfirm.xml in the working
    // directory, and WinForms wants one thread at a time: these tests run alone.
    [CollectionDefinition("SettingTool", DisableParallelization = true)]
    public class SettingToolCollection { }

    /// <summary>
    /// Joining the collection defined above keeps these tests from running in parallel with any
    /// other collection.
    /// </summary>
    [Collection("SettingTool")]
    public class ConfigFormTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test its own
        /// directory.
        /// </summary>
        readonly string directory = Path.Combine(Path.GetTempPath(), "settingtool_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory in
        /// use before the switch, for Dispose to put back.
        /// </summary>
        readonly string previousDirectory = Environment.CurrentDirectory;

        public ConfigFormTest()
        {
            Directory.CreateDirectory(directory);
            // From here on, the forms' files resolve into the temporary directory, and a
            // config.xml from another test can never be seen.
            Environment.CurrentDirectory = directory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            // The recursive delete also removes whatever files the forms wrote.
            Directory.Delete(directory, true);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested containers too. Single throws on zero or several matches, so a
            // renamed or duplicated control fails the test at the lookup.
            return (T)form.Controls.Find(name, true).Single();
        }

        static SettingRoot ReadConfig()
        {
            var root = new SettingRoot();
            // The tree fills itself from the loaded element, so each call rereads the file as it
            // is now.
            root.SetValue(XElement.Load("config.xml"));
            return root;
        }

        [Fact]
        public void SaveWritesTheEditedFieldsThatReadBackThroughTheSettingsTree()
        {
            // Starting from the defaults means only the command list differs from a freshly
            // defaulted file.
            var written = SettingRoot.GetDefaultSetting();
            // The first command keeps its key Q, which is only checked when the form opens; the
            // second has its box changed to E, so both directions are tested.
            written.ObjectAndCommandHolder.CommandSequence = new[]
            {
                new Command { Name = "農民", Key = KeyCode.Q, Keyword = "Farmer" },
                new Command { Name = "兵士", Key = KeyCode.W, Keyword = "Soldier" },
            };
            written.GetXElement().Save("config.xml");

            using (var form = new ConfigForm())
            {
                form.Show();
                // Opens with the file's values, commands included.
                Assert.Equal("Q", form.Controls.Find("tabControl2", true).Single().Controls[0].Controls.Cast<LabelTextbox>().First().TextboxText);

                Find<TextBox>(form, "textBox2").Text = "Marisa";
                Find<ComboBox>(form, "cb_icons").Text = "魔理沙";
                // Each edit here is matched by an assertion after the save, which pins which
                // control feeds which setting: radioButton2 gives FullScreen and radioButton4
                // gives 1280x720.
                Find<RadioButton>(form, "radioButton2").Checked = true;
                Find<RadioButton>(form, "radioButton4").Checked = true;
                Find<CheckBox>(form, "cb_hdr").Checked = true;
                Find<ComboBox>(form, "cb_shadow").SelectedIndex = 1;
                Find<TrackBar>(form, "trackBar2").Value = 3;
                Find<CheckBox>(form, "checkBox2").Checked = true;
                Find<NumericUpDown>(form, "numericUpDown2").Value = 42;
                Find<LabelTextbox>(form, "labelTextbox1").TextboxText = "Z";
                Find<LabelTextbox>(form, "labelTextbox16").TextboxText = "A";
                // The box named bomb3 is read back as Bomb2 in the tree.
                Find<LabelTextbox>(form, "bomb3").TextboxText = "B";
                form.Controls.Find("tabControl2", true).Single().Controls[0].Controls.Cast<LabelTextbox>().Last().TextboxText = "E";

                // The assertions after the using block read the file written by this click.
                Find<Button>(form, "button3").PerformClick();
            }

            var read = ReadConfig().BasicSetting;
            Assert.Equal("Marisa", read.WholeSetting.PlayerName);
            // Only the last path segment is compared because the stored icon path carries a folder
            // prefix.
            Assert.Equal("魔理沙", read.WholeSetting.IconPath.Split('\\').Last());
            Assert.Equal(WindowMode.FullScreen, read.DisplaySetting.WindowMode);
            Assert.Equal(Resolution._1280x720, read.DisplaySetting.Resolution);
            Assert.True(read.GraphicSetting.UseHDR);
            Assert.Equal(1, read.GraphicSetting.ShadowQuality);
            Assert.Equal(3, read.MusicSetting.BGMVolume);
            Assert.True(read.GamePlaySetting.WithinWindows);
            Assert.Equal(42, read.ScreenScrollSetting.MouseScrollSpeed);
            Assert.Equal(KeyCode.Z, read.GroupingSetting.GroupingKey0);
            Assert.Equal(KeyCode.A, read.SelectSpecificObjectSetting.SelectUniqueUnitKey0);
            Assert.Equal(KeyCode.B, read.EtceterShortcutSetting.BombShortcutSetting.Bomb2);
            // Commands are looked up by keyword: Farmer keeps Q, and Soldier gets the E typed into
            // the last box in place of W.
            var commands = ReadConfig().ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey;
            Assert.Equal(KeyCode.Q, commands["Farmer"].Key);
            Assert.Equal(KeyCode.E, commands["Soldier"].Key);
            // A field left alone keeps the file's value.
            Assert.Equal(written.BasicSetting.MusicSetting.SEVolume, read.MusicSetting.SEVolume);
        }

        [Fact]
        public void WithoutConfigXmlTheFormShowsTheDefaultsAndSavesThemUnchanged()
        {
            using (var form = new ConfigForm())
            {
                form.Show();
                // With no config.xml present, the click must still create one from the values the
                // form shows.
                Find<Button>(form, "button3").PerformClick();
            }

            var defaults = SettingRoot.GetDefaultSetting();
            var read = ReadConfig();
            // The form stores the chat icon under its image folder.
            Assert.Equal(defaults.BasicSetting.WholeSetting.IconPath, read.BasicSetting.WholeSetting.IconPath.Split('\\').Last());
            // Copying the default icon path back lets the deep comparison cover every other field,
            // since the prefix was already checked above.
            read.BasicSetting.WholeSetting.IconPath = defaults.BasicSetting.WholeSetting.IconPath;
            // XNode.DeepEquals compares names, attributes and content, so any default the form
            // altered on the way through fails here.
            Assert.True(XNode.DeepEquals(defaults.GetXElement(), read.GetXElement()));
        }

        [Fact]
        public void ShortcutCommandsThatNeedSeveralPagesLieEachInItsOwnPlaceOnItsPage()
        {
            var written = SettingRoot.GetDefaultSetting();
            // Two hundred commands are more than one page can hold, so the form must spread them
            // over at least three tab pages.
            written.ObjectAndCommandHolder.CommandSequence = Enumerable.Range(0, 200)
                .Select(i => new Command { Name = "命令" + i, Key = KeyCode.Q, Keyword = "Command" + i }).ToArray();
            written.GetXElement().Save("config.xml");

            using (var form = new ConfigForm())
            {
                form.Show();
                var tabs = Find<TabControl>(form, "tabControl2");
                var pages = tabs.Controls.Cast<TabPage>().ToList();
                Assert.True(pages.Count >= 3, pages.Count.ToString());
                // The pages together hold exactly one control per command.
                Assert.Equal(200, pages.Sum(page => page.Controls.Count));
                foreach (var page in pages)
                {
                    var boxes = page.Controls.Cast<LabelTextbox>().ToList();
                    // Each box must lie vertically within the tab's display area, so none is cut
                    // off below the visible part of its page.
                    Assert.All(boxes, box => Assert.True(box.Top >= 0 && box.Bottom <= tabs.DisplayRectangle.Height, page.Text + ": " + box.Bounds));
                    // Distinct locations mean that no two boxes on a page sit on the same spot.
                    Assert.Equal(boxes.Count, boxes.Select(box => box.Location).Distinct().Count());
                }
            }
        }

        [Fact]
        public void SerialRegistrationThatTheServerRefusesOrCannotReachWritesNoSerial()
        {
            // Saved so the finally block can restore it for whatever runs next in the process.
            var previousServer = Environment.GetEnvironmentVariable("THRTS_SERVER");
            // Port 0 lets the system pick a free port, and LocalEndpoint then reports which one it
            // picked.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // A server that refuses the registration with 403.
                var refusing = new Thread(() =>
                {
                    // A SocketException from accepting on a listener that was already stopped ends
                    // the thread quietly.
                    try
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var buffer = new byte[65536];
                            stream.ReadTimeout = 5000;
                            // The reply does not depend on the request, so one read is enough; the
                            // 5000 ms timeout bounds the wait.
                            stream.Read(buffer, 0, buffer.Length);
                            // Content-Length 0 with Connection: close gives the client a complete
                            // response with an empty body.
                            var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                    catch (SocketException) { }
                });
                refusing.Start();
                // The registration request goes to this address, so it reaches the thread above.
                Environment.SetEnvironmentVariable("THRTS_SERVER", "http://127.0.0.1:" + port + "/");
                using (var serial = new Serial())
                {
                    serial.Show();
                    Find<TextBox>(serial, "tb_serial").Text = "0000-0000";
                    Find<Button>(serial, "btn_register").PerformClick();
                    // The message label must carry the server's status code.
                    Assert.Contains("403", Find<Label>(serial, "lbl_message").Text);
                }
                // Joining before Stop ensures the refusing exchange is over, so the second attempt
                // finds nothing listening.
                refusing.Join();
                listener.Stop();

                // Nothing listens on the port any more.
                using (var serial = new Serial())
                {
                    serial.Show();
                    Find<TextBox>(serial, "tb_serial").Text = "0000-0000";
                    Find<Button>(serial, "btn_register").PerformClick();
                    // With the listener stopped the connection fails, and the label must show the
                    // corresponding message.
                    Assert.Contains("応答がありません", Find<Label>(serial, "lbl_message").Text);
                }
                // Neither failed registration may leave serial.xml behind.
                Assert.False(File.Exists("serial.xml"));
            }
            finally
            {
                // Repeated here so the port is released even when an assertion fails before the
                // first Stop.
                listener.Stop();
                Environment.SetEnvironmentVariable("THRTS_SERVER", previousServer);
            }
        }

        [Fact]
        public void TwitterSignInSaysTheServiceIsUnreachableAndWritesNothing()
        {
            using (var confirm = new TwitterConfirm("key", "secret"))
            {
                confirm.Show();
                Assert.Contains("接続できません", Find<Label>(confirm, "lbl_message").Text);
                Assert.False(Find<Button>(confirm, "btn_ok").Enabled);
                Assert.NotEqual(DialogResult.OK, confirm.DialogResult);
            }
            Assert.False(File.Exists("twitterConfirm.xml"));
        }
    }
}
