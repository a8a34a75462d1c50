/*
 * Starts the game client. Main chooses between a bare run and an error-reporting run. Exec checks
 * required files, settings and the runtime; Exec_ then authenticates, checks for updates,
 * initializes the engine and drives the frame loop until the window closes. Outside a debugger,
 * errors are written through ErrorLog to a timestamped file, and message boxes tell the user where
 * it is; the file name is shared state that is set on the first error. RefreshRateController
 * supplies the per-frame target rate, which drops back to normal each frame unless TurboMode is
 * set during Core.Update.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using thrts.Network;
using thrts.Network.Laura;
using umw;
using thrts.GameCommon;
using Setting_ReaderWriter;
using Account = thrts.Network.Hasse.Account;
using HasseCore = thrts.Network.Hasse.Core;
using Match = thrts.Network.Hasse.Match;

namespace thrts
{
    public static class Program
    {
        /// <summary>
        /// Last-resort handler for exceptions that escape every catch, on any thread. It builds the
        /// log file name on first use and then reuses it, so all reports of one run go to the same
        /// file name.
        /// </summary>
        private static UnhandledExceptionEventHandler exceptionAction =
            (sender, e) =>
            {
                MessageBox.Show("通常では取得できないエラーが発生しました。ログを書き込み中です。");

                if (errorLogPath == String.Empty)
                {
                    System.DateTime now = System.DateTime.Now;
                    // The name pattern is error_yyyy_MM_dd_HH_mm_ss.txt, with zero-padded fields
                    // taken from local time.
                    errorLogPath = "error_" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + "_" + now.Minute.ToString("00") + "_" + now.Second.ToString("00") + ".txt";
                }

                try
                {
                    ErrorLog.WriteLine("Unhandeled exception is caused.");
                    // ExceptionObject is not always an Exception, so the fallback logs the event
                    // args and the raw object as text.
                    var exception = e.ExceptionObject as Exception;
                    if (exception != null)
                    {
                        ErrorLog.WriteLine(exception.ToString());
                    }
                    else
                    {
                        ErrorLog.WriteLine(e.ToString());
                        ErrorLog.WriteLine(e.ExceptionObject.ToString());
                    }
                    ErrorLog.WriteLine();
                   
                    ErrorLog.Save(errorLogPath, true);
                    MessageBox.Show(errorLogPath + " にログを書き込みました。Neetpiaの掲示板かメールに送信お願いします。");
                }
                catch
                {
                    // Any failure while logging or saving only shows this message, and the handler
                    // then returns.
                    MessageBox.Show(errorLogPath + " にエラーログをに書き込むことができません。");
                }
            };
        
        /// <summary>
        /// Fills in the outer window rectangle in screen coordinates, including borders and title
        /// bar, for the cursor clipping in the frame loop.
        /// </summary>
        [DllImport("User32.Dll")]
        private static extern Int32 GetWindowRect(IntPtr hWnd, out Win32Rect rect);

        /// <summary>
        /// Read every frame together with the active, non-moving window state and the WithinWindows
        /// setting to decide whether the cursor is confined.
        /// </summary>
        public static bool IsWindowClipping = false;
        /// <summary>
        /// Empty until the first error, then fixed for the rest of the run.
        /// </summary>
        private static string errorLogPath = String.Empty;

        [HandleProcessCorruptedStateExceptions]
        [STAThread]
        [SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.ControlAppDomain)]
        public static void Main(string[] args)
        {
            Cursors.Load();
            // Under a debugger, Exec runs without the catch-all wrappers, so exceptions stop in
            // the debugger instead of being logged.
            if (Debugger.IsAttached)
            {
                Exec(args);
            }
            else
            {
                ExecWithShowingError(args);
            }
            // Exec creates this folder only after every startup check passes, so the existence
            // check covers the early returns.
            if (Directory.Exists("__temp_toust"))
            {
                Directory.Delete("__temp_toust", true);
            }
            Cursors.Destroy();
        }

        private static void CheckValidScript()
        {
            
        }

        /// <summary>
        /// Does the same logging as ExecWithShowingError, without the log upload, the crash dump
        /// and the shutdown steps that follow it.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void ExecReplay(string[] args)
        {
            ErrorLog.WriteLine("2.23");
            ErrorLog.WriteLine();

            AppDomain domain = AppDomain.CurrentDomain;
            domain.UnhandledException += exceptionAction;
            
            try
            {
                Exec(args);
            }
            catch (TargetInvocationException ex)
            {
                // Reached when code invoked through reflection throws. InnerException holds the
                // exception from the invoked code, and that is what gets logged.
                if (errorLogPath == String.Empty)
                {
                    System.DateTime now = System.DateTime.Now;
                    errorLogPath = "error_" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + "_" + now.Minute.ToString("00") + "_" + now.Second.ToString("00") + ".txt";
                }

                try
                {
                    ErrorLog.WriteLine(ex.InnerException.ToString());
                    ErrorLog.WriteLine();
                    
                    ErrorLog.Save(errorLogPath, true);
                    MessageBox.Show("スクリプト内でエラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " にログを書き込みました。Neetpiaの掲示板かメールに送信お願いします。");
                }
                catch
                {
                    MessageBox.Show("スクリプト内でエラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " に書き込むことができません。");
                }
            }
            catch (Exception e)
            {
                if (errorLogPath == String.Empty)
                {
                    System.DateTime now = System.DateTime.Now;
                    errorLogPath = "error_" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + "_" + now.Minute.ToString("00") + "_" + now.Second.ToString("00") + ".txt";
                }

                try
                {
                    ErrorLog.WriteLine(e.ToString());
                    ErrorLog.WriteLine();

                    ErrorLog.Save(errorLogPath, true);
                    MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " にログを書き込みました。Neetpiaの掲示板かメールに送信お願いします。");
                }
                catch
                {
                    MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " に書き込むことができません。");
                }
            }
        }

        /// <summary>
        /// Runs Exec with logging of any exception. After a normal return or a logged failure, it
        /// closes the match and stops network and input, because neither catch rethrows.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void ExecWithShowingError(string[] args)
        {
            ErrorLog.WriteLine("2.23");
            ErrorLog.WriteLine();

            AppDomain domain = AppDomain.CurrentDomain;
            // Registered before Exec so that exceptions on other threads, which the catches below
            // cannot see, are still logged.
            domain.UnhandledException += exceptionAction;
            
            try
            {
                Exec(args);
            }
            catch (TargetInvocationException ex)
            {
                if (errorLogPath == String.Empty)
                {
                    System.DateTime now = System.DateTime.Now;
                    errorLogPath = "error_" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + "_" + now.Minute.ToString("00") + "_" + now.Second.ToString("00") + ".txt";
                }

                try
                {
                    ErrorLog.WriteLine(ex.InnerException.ToString());
                    ErrorLog.WriteLine();

                    ErrorLog.Save(errorLogPath, true);
                    MessageBox.Show("スクリプト内でエラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " にログを書き込みました。Neetpiaの掲示板かメールに送信お願いします。");
                }
                catch
                {
                    MessageBox.Show("スクリプト内でエラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " に書き込むことができません。");
                }
            }
            catch (Exception e)
            {
                if (errorLogPath == String.Empty)
                {
                    System.DateTime now = System.DateTime.Now;
                    errorLogPath = "error_" + now.Year.ToString("0000") + "_" + now.Month.ToString("00") + "_" + now.Day.ToString("00") + "_" + now.Hour.ToString("00") + "_" + now.Minute.ToString("00") + "_" + now.Second.ToString("00") + ".txt";
                }

                
                try
                {
                    ErrorLog.WriteLine(e.ToString());
                    ErrorLog.WriteLine();

                    ErrorLog.Save(errorLogPath, true);
                    MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " にログを書き込みました。Neetpiaの掲示板かメールに送信お願いします。");
                    // After the local log is saved, the network log is flushed and client.log is
                    // uploaded. A failure here shows the same cannot-write message as a failed
                    // save.
                    GameNetwork.Instance.FlushLog();
                    Match.Instance.uploadErr("client.log");
                }
                catch
                {
                    MessageBox.Show("エラーが発生しました。ログを書き込み中です。");
                    MessageBox.Show(errorLogPath + " に書き込むことができません。");
                }


                // Out of memory also offers a full memory dump for upload.
                if (e is OutOfMemoryException)
                {
                    string timestamp = System.DateTime.Now.Year.ToString("0000") + "_" + System.DateTime.Now.Month.ToString("00") + "_" + System.DateTime.Now.Day.ToString("00") + "_" + System.DateTime.Now.Hour.ToString("00") + "_" + System.DateTime.Now.Minute.ToString("00") + "_" + System.DateTime.Now.Second.ToString("00");
                    // Example: timestamp T and SelfUID 42 give T_42_Minidump.dmp in the working
                    // directory. The file is created before the dialog is asked.
                    string dumpFileName = string.Format("{0}_{1}_{2}", timestamp, GameNetwork.Instance.SelfUID, "Minidump.dmp");
                    using (FileStream fs = File.Create(dumpFileName))
                    {
                        CancellationTokenSource ct = new CancellationTokenSource();
                        UploadDumpDialog.UploadingDialog dialog = new UploadDumpDialog.UploadingDialog(() => ct.Cancel());            

                        try
                        {
                            // The dump is written and uploaded only when IsCooperator returns
                            // true; otherwise the created file stays empty.
                            if (dialog.IsCooperator())
                            {
                                // Runs on a worker so the dialog's cancel callback can cancel ct,
                                // which makes t.Wait throw OperationCanceledException into the
                                // catch below. The worker closes fs before uploading, so the dump
                                // is complete and released when uploadErr reads it.
                                Task t = Task.Factory.StartNew(() =>
                                {
                                    Game.MiniDump.Write(fs.SafeFileHandle, Game.MiniDump.Option.WithFullMemory);
                                    fs.Close();
                                    Match.Instance.uploadErr(dumpFileName);
                                });
                                t.Wait(ct.Token);
                                dialog.EndUpload();
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // Closes the file when the task never ran; a second Close on a
                            // FileStream that is already closed has no effect.
                            fs.Close();
                            ct.Dispose();
                        }
                    }
                    
                }
            }
            // A MatchID above zero marks an open match, which is closed on the server only while
            // the network is ready.
            if (GameNetwork.Instance.IsReady && Match.Instance.MatchID > 0)
            {
                Match.Instance.CloseMatch();
            }
            GameNetwork.Instance.Stop();
            AsyncInput.End();
        }

        [HandleProcessCorruptedStateExceptions]
        private static void Exec(string[] args)
        {
            // The startup checks run in this order. Each failure shows a message and returns
            // before config is loaded, and the two missing-settings cases also launch the settings
            // tool.
            if (!File.Exists("updater/PrivoRix.exe"))
            {
                MessageBox.Show("ディレクトリ構成が異常です。違う解凍ソフトで解凍してみてください。");
                return;
            }

            if (!File.Exists("config.xml"))
            {
                MessageBox.Show("「config.xml」が見つかりません。\n「thrtsSettingTool.exe」を起動し、設定を行ってください。");
                Process.Start("thrtsSettingTool.exe");
                return;
            }

            if (!File.Exists("serial.xml"))
            {
                MessageBox.Show("「serial.xml」が見つかりません。\n「thrtsSettingTool.exe」を起動し、シリアルの登録を行ってください。");
                Process.Start("thrtsSettingTool.exe");
                return;
            }

            
            
            if (!CheckDotNetFramework40.IsInstalled())
            {
                MessageBox.Show(".NetFramework4.0がインストールされていません。\n.NetFrameworkの最新版をインストールするようお願いします。");
                return;
            }
            
            CheckValidScript();
            
            // Config must be loaded here because both Exec_ and ExecTest read Config.Instance.
            Config.Instance.Load("config.xml");
            Directory.CreateDirectory("__temp_toust");

            // --statistictest runs the calculation test instead of the game, and it still has to
            // pass every check above.
            if(args.Contains("--statistictest"))
            {
                ExecTest(args);
                return;
            }

            Exec_(args);
        }
        [HandleProcessCorruptedStateExceptions]
        private static void Exec_(string[] args)
        {
            // Any Resolution other than the two below leaves both sizes at 0 and skips
            // ScreenConfiguration initialization.
            int windowWidth = 0;
            int windowHeight = 0;
            if (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Resolution.Resolution800x600)
            {
                windowWidth = 800;
                windowHeight = 600;
                Game.ScreenConfiguration.InitializeAs800();
            }
            else if (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution == Resolution.Resolution1280x720)
            {
                windowWidth = 1280;
                windowHeight = 720;
                Game.ScreenConfiguration.InitializeAs1280();
            }

            // Version and serial are set on the core ahead of AuthAccount.
            HasseCore.Instance.SetVersion(Version.VersionKey, "2.23");
            HasseCore.Instance.ReadSerialFile("serial.xml");

            if (Account.Instance.AuthAccount("test")) 
            {
                var accountInfo = Account.Instance.GetAccountInfo();
                if (accountInfo == null)
                {
                    MessageBox.Show("Neetpiaのサーバーが過負荷か、ネットワークに接続されていない可能性があります。\n再度、起動してみてください。");
                    return;
                }

                Account.Instance.SetName(Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName);
                // The serial file is rewritten only after authentication succeeds and account info
                // is present.
                HasseCore.Instance.WriteSeraialFile("serial.xml");
            }
            else
            {
                string message = "認証に失敗しました";

                // States not listed keep the generic failure message.
                switch (HasseCore.Instance.state)
                {
                    case HasseCore.ServerState.Unauthorized:
                        message += " : 情報を確認できません";
                        break;
                    case HasseCore.ServerState.Conflict:
                        message += " : serial.xml が壊れています";
                        break;
                    case HasseCore.ServerState.TimeOut:
                        message += " : サーバーからの応答がありません";
                        break;
                }

                MessageBox.Show(message);
                return;
            }
           
            // Returns only when the version is outdated or could not be verified and the updater
            // actually started. If the updater files are missing or the launch fails, the game
            // starts on the current version. A copy failure throws out of Exec_.
            if (!UpdateChecker.CheckVersion() && UpdateChecker.StartUpdater())
            {
                return;
            }

            Directory.CreateDirectory("MOD/");
            Directory.CreateDirectory("MOD/Map/");
            Directory.CreateDirectory("replay/");

            // A false return and a TypeInitializationException both end startup before anything
            // else touches the engine.
            try
            {
                if (!Core.Initialize("とうほう☆ストラテジー ～LotusCraft～ SecondSeason！　2.23", new umw.Point2D(windowWidth, windowHeight), false))
                {
                    MessageBox.Show("初期化に失敗しました。コンポーネントが揃ってるか、動作環境を満たしているかチェックをお願いします。\n最新のDirectXがインストールされていないケースが非常に多いです。DirectX EndUserRuntimeのインストールをお願いします。");
                    return;
                }
            }
            catch (TypeInitializationException)
            {
                MessageBox.Show("初期化に失敗しました。\n最新のDirectXがインストールされていないケースが非常に多いです。DirectX EndUserRuntimeのインストールをお願いします。\nまた、コンポーネントが揃ってるか、動作環境を満たしているかチェックをお願いします。");
                return;
            }

            bool shaderLevel3 = GraphicsManager.IsSupportVertexShader3();
            bool shaderLevel3ForPixel = GraphicsManager.IsSupportPixelShader3();
            if (!(shaderLevel3 && shaderLevel3ForPixel))
            {
                MessageBox.Show("ShaderModel3.0がサポートされていません。\n更に高性能なPCで起動するようお願いします。");
                // Core is already initialized at this point, so it is finalized before returning.
                Core.FinalizeCore();
                return;
            }
            // Initial rate only; the loop overwrites it every frame from RefreshRateController.
            Core.TargetFPS = 30;
            if (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.WindowMode == WindowMode.Render)
            {
                Core.ChangeScreenMode();
            }

            VersionDefault.LoadDefault();

            // Logs each file's presence and size, building a file inventory in the error log
            // before any error occurs.
            Action<String> action = (s) =>
                                        {
                                            if (File.Exists(s))
                                            {
                                                FileInfo fileInfo = new FileInfo(s);
                                                ErrorLog.WriteLine(Path.GetFileName(s)  + " is found. FileSize = " + fileInfo.Length + ".");
                                            }
                                            else
                                            {
                                                ErrorLog.WriteLine(Path.GetFileName(s) + " is not found.");
                                            }
                                        };

            Assembly assembly = Assembly.GetEntryAssembly();
            string location = assembly.Location;

            // These paths are relative to the directory of the entry executable, not the working
            // directory that the checks in Exec use.
            string thrts = Path.GetDirectoryName(location) + "/thrts.exe";
            string setting = Path.GetDirectoryName(location) + "/thrtsSettingTool.exe";
            string config = Path.GetDirectoryName(location) + "/config.xml";

            string umw = Path.GetDirectoryName(location) + "/umw.dll";
            string umwUnmanaged = Path.GetDirectoryName(location) + "/umw_unmanaged.dll";

            string data00 = Path.GetDirectoryName(location) + "/Data00.pack";
            string data01 = Path.GetDirectoryName(location) + "/Data01.pack";
            string data02 = Path.GetDirectoryName(location) + "/Data02.pack";
            string data03 = Path.GetDirectoryName(location) + "/Data03.pack";

            string ogg = Path.GetDirectoryName(location) + "/Plugin/Sound/OggVorbis.dll";
            string wave = Path.GetDirectoryName(location) + "/Plugin/Sound/Wave.dll";


            action(thrts); 
            action(setting);
            action(config);

            action(umw);
            action(umwUnmanaged);

            action(data00);
            action(data01);
            action(data02);
            action(data03);

            action(ogg);
            action(wave);



            ErrorLog.WriteLine();
            ErrorLog.WriteLine(Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName);
            ErrorLog.WriteLine("VertexShader3.0 : " + shaderLevel3);
            ErrorLog.WriteLine("PixelShader3.0 : " + shaderLevel3ForPixel);

            ExportEnvironment();

            // Starts with the logo scene. When DoEvent returns false the loop ends and the
            // shutdown below runs.
            Core.AddScene(new Scene.Logo());
            while (Core.DoEvent())
            {
                // Cleared before Update, so turbo applies only to frames in which something sets
                // it during Update; the rate is applied at the end of the loop.
                RefreshRateController.TurboMode = false;

                if (Config.Instance.ConfigRoot.BasicSetting.GraphicSetting.UseFrameSkip)
                {
                    // Toggles rendering each frame, so with frame skip on only every other frame
                    // is drawn.
                    Core.IsRendering ^= true;
                }

                // The timing brackets only Core.Update, not the cursor handling that follows.
                GameNetwork.CollectSpentTime.Start();
                Core.Update();
                GameNetwork.CollectSpentTime.End();

                if (Core.IsWindowActive && !Core.IsWindowMoving && IsWindowClipping && Config.Instance.ConfigRoot.BasicSetting.GamePlaySetting.WithinWindows)
                {
                    Win32Rect rect = new Win32Rect();
                    GetWindowRect(Core.WindowHandle, out rect);
                    // Half the width difference between the outer rectangle and the display is
                    // taken as the side border. The top offset assumes the bottom border is the
                    // same size and the title bar takes the rest. Example: outer 816x639 with a
                    // display of 800x600 gives a border of 8 and a top offset of 639 - 8 - 600 =
                    // 31.
                    int borderSize = ( rect.right - rect.left - Core.DisplaySize.X ) / 2;
                    Cursor.Clip = new Rectangle(rect.left + borderSize, rect.top + (rect.bottom - rect.top - borderSize - Core.DisplaySize.Y), Core.DisplaySize.X, Core.DisplaySize.Y);
                }
                else
                {
                    // An empty rectangle releases the clip, so the cursor can leave the window.
                    Cursor.Clip = new Rectangle(0, 0, 0, 0);
                }

                Core.TargetFPS = RefreshRateController.ActuallyTargetRate;
            }

            // Shutdown after the window closes; ExecWithShowingError later ends input and stops
            // the network a second time.
            BGM.Release();
            AsyncInput.End();
            Core.FinalizeCore();
            Scene.Information.EndGettingInformation();
            GameNetwork.Instance.Stop();
        }

        /// <summary>
        /// Writes OS and bitness, processor, GPU and memory to the error log. Each WMI query that
        /// fails logs Unknown instead of stopping startup.
        /// </summary>
        private static void ExportEnvironment()
        {

            string osVersion = Environment.OSVersion.ToString();

            if (Environment.Is64BitOperatingSystem)
            {
                osVersion += "(64)";
            }
            else
            {
                osVersion += "(32)";
            }

            ErrorLog.WriteLine("OS : " + osVersion);
            try
            {
                // Every processor entry is logged, one line each.
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                using (var results = mos.Get())
                foreach (ManagementObject managementObject in results)
                {
                    var obj = managementObject;
                    ErrorLog.WriteLine("Processeor : " + obj.Properties["Name"].Value.ToString());
                }
            }
	catch
            {
                ErrorLog.WriteLine("Processeor : Unknown");
            }

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                using (var results = mos.Get())
                foreach (ManagementObject managementObject in results)
                {
                    var obj = managementObject;

                    foreach (var property in obj.Properties)
                    {
                        if (property.Name == "Caption")
                        {
                            ErrorLog.WriteLine("GPU : " + property.Value.ToString());
                            break;
                        }
                    }
                    // Only the first video controller is reported.
                    break;
                }
            }
            catch
            {
                ErrorLog.WriteLine("GPU : Unknown");
            }

            try
            {
                using (var mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (var results = mos.Get())
                foreach (ManagementObject managementObject in results)
                {
                    var obj = managementObject;
                    // TotalVisibleMemorySize is in kilobytes, so dividing by 1000 gives an
                    // approximate size in megabytes; for example, 16000000 becomes 16000.
                    var buffer = obj.Properties["TotalVisibleMemorySize"].Value;
                    var remainingMemory = int.Parse(buffer.ToString());
                    ErrorLog.WriteLine("Memory : " + (remainingMemory / 1000));
                    break;
                }
            }
            catch
            {
                ErrorLog.WriteLine("Memory : Unknown");
            }
            
            ErrorLog.WriteLine();
        }

        /// <summary>
        /// Stops without calculating when Initialize returns false.
        /// </summary>
        private static void ExecTest(string[] args)
        {
            var test = new Test();
            if (!test.Initialize())
            {
                return;
            }

            test.Calculate();
        }
        
        /// <summary>
        /// The field order matches the Win32 RECT layout that GetWindowRect fills, and the cursor
        /// clip depends on it.
        /// </summary>
        struct Win32Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
    }
    
    /// <summary>
    /// Shared static state: the frame loop resets TurboMode each frame and reads ActuallyTargetRate
    /// after Update.
    /// </summary>
    internal class RefreshRateController
    {
        public static bool TurboMode = false;

        public static int TargetRate = 30;

        public static int ActuallyTargetRate
        {
            get
            {
                if(TurboMode)
                {
                    // Turbo returns 1200 without changing TargetRate, so the normal rate comes
                    // back once TurboMode is cleared.
                    return 1200;
                }
                else
                {
                    return TargetRate;
                }
            }
        }

        /// <summary>
        /// Restores the default rate of 30 and turns turbo off.
        /// </summary>
        public static void Reset()
        {
            TargetRate = 30;
            TurboMode = false;
        }
    }

    internal class CheckDotNetFramework40
    {
        /// <summary>
        /// Probes the runtime by constructing an XDocument from System.Xml.Linq; any exception
        /// counts as not installed.
        /// </summary>
        public static bool IsInstalled()
        {
            try
            {
                new System.Xml.Linq.XDocument();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
