using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The Title's mission list (SceneSelectSingle, behind the Title's MOD button): the content's single
    /// mission (LotusCraft.Single.Skirmish) starts an offline battle, and the battle's menu ("戻る", the single
    /// player's menu) escapes it back to the Title. The art is missing here; the buttons clicked get a size
    /// (a PNG header in the game folder's ./ root) so that they can be hit.</summary>
    [Collection("Game")]
    public class SingleMissionTests
    {
        /// <summary>A PNG's header giving the engine stand-in the size of a picture the content lacks.</summary>
        internal static void Art(string folder, string path, int width, int height)
        {
            var file = Path.Combine(folder, path + ".png");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var header = new byte[24];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(header, 0);
            BitConverter.GetBytes(width).Reverse().ToArray().CopyTo(header, 16);
            BitConverter.GetBytes(height).Reverse().ToArray().CopyTo(header, 20);
            File.WriteAllBytes(file, header);
        }

        [Fact]
        public void TheMissionListStartsTheSingleMissionAndItsMenuReturnsToTitle()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            Art(folder, "System/Title/800/mod", 120, 40);
            Art(folder, "System/Title/800/mod_onmouse", 120, 40);
            var trace = BehindTheLicenceCheck.Run(folder, 3000,
                "300 click left 150 560",
                "400 click left 305 85",
                "1000 click left 662 6",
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
