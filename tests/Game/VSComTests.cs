using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Playing against the computer from the Title: "VS COM", the VS mission, VSComSelect's start, BattleOffline,
    /// the surrender in the pause menu, the result, the right click that leaves, back to the Title; the replay is
    /// written.</summary>
    [Collection("Game")]
    public class VSComTests
    {
        [Fact]
        public void VSComFromTheTitleSurrenderedLeavesToTheTitleAndWritesTheReplay()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            BehindTheLicenceCheck.ButtonArt(folder, 100, 40, "System/BattleSetting/SelectWorkforce/800/button_start", "System/BattleSetting/SelectWorkforce/800/button_start_onmouse");
            // BattleOffline lets the player leave a judged battle after Core.TargetFPS frames (one second).
            var trace = BehindTheLicenceCheck.Run(folder, 1700, 1000, () => { },
                "100 click left 460 392",   // Title: VS COM (450, 382)
                "150 click left 305 85",    // the VS mission list (300, 80)
                "400 click left 400 65",    // VSComSelect: start (400, 65)
                "500 click left 700 20",    // battle: menu button (799 - 137, 6)
                "520 click left 400 300",   // pause menu: surrender (the screen's centre)
                "1600 click right 400 300"); // leave, once the winner is judged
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
