using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests.Game
{
    /// <summary>Playing against the computer from the Title: "VS COM", the VS mission, VSComSelect's start, BattleOffline,
    /// the surrender in the pause menu, the result, the right click that leaves, back to the Title; the replay is
    /// written.</summary>
    [Collection("Game")]
    public class VSComTests
    {
        /// <summary>The pack has no System art, and a missing image loads 1x1 (no button can be hit): a blank PNG
        /// header of the size given stands in for the buttons the run clicks.</summary>
        static void ButtonArt(string folder, int width, int height, params string[] names)
        {
            foreach (var name in names)
            {
                var path = Path.Combine(folder, "Data.pack", name + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
                    0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height };
                File.WriteAllBytes(path, png);
            }
        }

        /// <summary>BattleOffline lets the player leave a judged battle after Core.TargetFPS frames (one second); once
        /// the run's loop has begun (the trace has its first frame), the target is set to the rate given.</summary>
        static Thread TargetFPSOnceRunning(string folder, int fps)
        {
            var thread = new Thread(() =>
            {
                var trace = Path.Combine(folder, "trace.txt");
                while (!File.Exists(trace) || new FileInfo(trace).Length == 0) Thread.Sleep(5);
                umw.Core.TargetFPS = fps;
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        [Fact]
        public void VSComFromTheTitleSurrenderedLeavesToTheTitleAndWritesTheReplay()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            ButtonArt(folder, 100, 40, "System/Title/800/vscom", "System/Title/800/vscom_onmouse",
                "System/BattleSetting/SelectWorkforce/800/button_start", "System/BattleSetting/SelectWorkforce/800/button_start_onmouse");
            ButtonArt(folder, 130, 30, "System/UI/800x600/button_menu_800", "System/UI/800x600/button_menu_onmouse_800");
            var fps = TargetFPSOnceRunning(folder, 1000);
            var trace = BehindTheLicenceCheck.Run(folder, 1700,
                "100 click left 460 392",   // Title: VS COM (450, 382)
                "150 click left 305 85",    // the VS mission list (300, 80)
                "400 click left 400 65",    // VSComSelect: start (400, 65)
                "500 click left 700 20",    // battle: menu button (799 - 137, 6)
                "520 click left 400 300",   // pause menu: surrender (the screen's centre)
                "1600 click right 400 300"); // leave, once the winner is judged
            fps.Join();
            var scenes = BehindTheLicenceCheck.Scenes(trace).Select(s => s[0]).ToList();

            int vsCom = scenes.IndexOf("VSComSelect");
            int battle = scenes.IndexOf("BattleOffline");
            int title = scenes.FindIndex(battle, s => s == "Title");
            Assert.True(vsCom > scenes.IndexOf("Title"));
            Assert.True(battle > vsCom);
            Assert.True(title > battle);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "replay"), "offline_vs_*.rpy"));
        }
    }
}
