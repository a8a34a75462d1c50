using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The Title's mission list (SceneSelectSingle, behind the Title's MOD button): the content's single
    /// mission (LotusCraft.Single.Skirmish) starts an offline battle, and the battle's menu ("戻る", the single
    /// player's menu) escapes it back to the Title. The Title's MOD button and the battle's menu button are the
    /// content's blank pictures.</summary>
    [Collection("Game")]
    public class SingleMissionTests
    {
        [Fact]
        public void TheMissionListStartsTheSingleMissionAndItsMenuReturnsToTitle()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var trace = BehindTheLicenceCheck.Run(folder, 3000,
                "300 click left 150 560",
                "400 click left 305 85",
                "1000 click left 730 21",   // battle: the menu button's middle (662, 6; 137x30)
                "1100 click left 400 300");
            var scenes = BehindTheLicenceCheck.Scenes(trace);
            int list = Array.FindIndex(scenes, s => s.Contains("SceneSelectSingle"));
            int battle = Array.FindIndex(scenes, s => s.Contains("BattleOffline"));
            int title = Array.FindIndex(scenes, battle + 1, s => s.Contains("Title"));
            Assert.True(list > 0);
            Assert.Contains(trace, f => f[1] == "text" && f[2] == "小競り合い");
            Assert.True(battle > list);
            Assert.True(title > battle);
            Assert.DoesNotContain("BattleOffline", scenes.Last());
        }
    }
}
