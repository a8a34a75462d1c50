using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace Tests.Game
{
    /// <summary>Playing against the computer from the Title: "VS COM", the VS mission, VSComSelect's choices by clicks
    /// (another faction, a bomb, the COM level), its start, BattleOffline with those choices, the surrender in the
    /// pause menu, the result, the right click that leaves, back to the Title; the replay is written. In both layouts.</summary>
    [Collection("Game")]
    public class VSComTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VSComFromTheTitleSurrenderedLeavesToTheTitleAndWritesTheReplay(bool at1280)
        {
            var folder = BehindTheLicenceCheck.NewGameFolder(at1280);
            // the point clicked in this layout: 800x600's or 1280x720's
            Func<int, int, int, int, string> at = (x, y, x1280, y1280) => at1280 ? x1280 + " " + y1280 : x + " " + y;
            thrts.Game.InitializeParameter chosen = null;
            // BattleOffline lets the player leave a judged battle after Core.TargetFPS frames (one second).
            var trace = BehindTheLicenceCheck.Run(folder, 1800, 1000, () =>
            {
                var battle = TitleScreensTests.Alive<thrts.Game.BattleOffline>();
                if (chosen == null && battle != null && battle.World != null) chosen = battle.World.InitializeParameter;
            },
                "100 click left " + at(460, 392, 817, 486),   // Title: VS COM (450, 382 | 705, 462; 140x40 | 224x48)
                "150 click left " + at(305, 85, 505, 125),    // the VS mission list (300, 80 | 500, 120)
                "300 click left " + at(90, 168, 244, 194),    // VSComSelect: own faction (31, 139 | 172, 165; 118x58 | 144x58)
                "330 click left " + at(326, 197, 551, 236),   // the factions: Red, second of the top row (centred)
                "360 click left " + at(167, 146, 336, 171),   // the first bomb slot (153, 132 | 318, 153; 58x58 at 0.5 | 0.65)
                "390 click left " + at(310, 295, 510, 325),   // the bombs: Attack, fourth of the column (centred)
                "420 click left " + at(380, 222, 575, 265),   // the COM level (371, 217 | 566, 259)
                "450 click left " + at(310, 225, 510, 255),   // the levels: Hard, fourth (centred)
                "480 click left " + at(400, 65, 630, 80),     // start (centred; 140x40 | 224x48)
                "580 click left " + at(700, 20, 1200, 20),    // battle: menu button (799 - 137, 6 | 1279 - 160, 8)
                "600 click left " + at(400, 300, 640, 360),   // pause menu: surrender (the screen's centre)
                "1680 click right " + at(400, 300, 640, 360)); // leave, once the winner is judged
            var scenes = BehindTheLicenceCheck.Scenes(trace).Select(s => s[0]).ToList();

            int vsCom = scenes.IndexOf("VSComSelect");
            int battleAt = scenes.IndexOf("BattleOffline");
            int title = scenes.FindIndex(battleAt, s => s == "Title");
            Assert.True(vsCom > scenes.IndexOf("Title"));
            Assert.True(battleAt > vsCom);
            Assert.True(title > battleAt);
            var player = chosen.Players.Single(p => p.IsEnable && !p.IsCom);
            Assert.Equal("LotusCraft.Faction.Red", player.Faction);
            Assert.Equal("LotusCraft.Bomb.Attack", player.Bomb[0]);
            Assert.Equal(thrts.COMDifficulty.Hard, chosen.Players.Single(p => p.IsEnable && p.IsCom).COMDifficulty);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "replay"), "offline_vs_*.rpy"));
        }

        /// <summary>Thirty maps in MOD/Map (their headers) for the VS missions beside the mission's own: the map choice
        /// opened by the map button and scrolled down twice offers the maps of its third page, and a click chooses one.</summary>
        [Fact]
        public void TheMapChoiceScrolledDownAPageStillOffersTheMapsBelow()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var mapFolder = Directory.CreateDirectory(Path.Combine(folder, "MOD", "Map")).FullName;
            for (int i = 0; i < 30; i++)
            {
                using (var writer = new BinaryWriter(File.Create(Path.Combine(mapFolder, "map" + i + ".map"))))
                {
                    writer.Write(4);
                    foreach (var text in new[] { "Map " + i, "", "LotusCraft.LotusCraft1v1MissionForMultiplayer\nLotusCraft.LotusCraft2v2MissionForMultiplayer\nLotusCraft.Skirmish", "key" + i })
                    {
                        var bytes = Encoding.Unicode.GetBytes(text);
                        writer.Write(bytes.Length);
                        writer.Write(bytes);
                    }
                }
            }
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            thrts.Script.MapInformation[] maps = null;
            thrts.Game.InitializeParameter chosen = null;
            bool downShown = false;
            int frame = 0;
            BehindTheLicenceCheck.Run(folder, 500, 1000, () =>
            {
                // the down button (the lower of the map choice's two) a page down, before the second click
                var choice = OnlinePeer.AliveScenes().OfType<umw.Scene2D>().FirstOrDefault(scene => scene.GetType().Name == "SelectMap");
                if (++frame == 345 && choice != null) downShown = choice.AllActors.OfType<thrts.Actor.ImageButtonActor>().OrderBy(b => b.Position.Y).Last().IsShown;
                var select = TitleScreensTests.Alive<thrts.Scene.VSComSelect>();
                if (select == null) return;
                maps = (thrts.Script.MapInformation[])typeof(thrts.Scene.VSSelect).GetField("selectableMaps", flags).GetValue(select);
                chosen = (thrts.Game.InitializeParameter)typeof(thrts.Scene.VSSelect).GetField("initParam", flags).GetValue(select);
            },
                "100 click left 460 392",   // Title: VS COM
                "150 click left 305 85",    // the VS mission list
                "300 click left 420 170",   // VSComSelect: the map button (ランダム at 396, 162)
                "330 click left 530 225",   // the map choice's down button: a page (550) down
                "360 click left 530 225",   // and another
                "390 click left 310 95");   // the 29th map (75 + 40 * 28 - 1100)
            Assert.True(downShown);
            Assert.Equal(31, maps.Length);
            Assert.True(chosen.IsMapExternal);
            Assert.Equal(maps[28].Key, chosen.MapString);
        }

        /// <summary>A battleConfig.xml without a ComDifficulty element (the others as the game saves them): the COM level
        /// starts at Easy, the default the load writes for it.</summary>
        [Fact]
        public void ABattleConfigWithoutTheCOMLevelStartsTheCOMAtEasy()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            File.WriteAllText(Path.Combine(folder, "battleConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><Config>"
                + "<ServerAddress>127.0.0.1</ServerAddress><ServerPort>37564</ServerPort><Port>37564</Port><Delay>3</Delay><Map /><Faction />"
                + "<StoryDifficulty>Normal</StoryDifficulty><Bomb1 /><Bomb2 /><Bomb3 /><Mission /><Cheat>False</Cheat><SaveReplay>True</SaveReplay></Config>");
            thrts.Game.InitializeParameter chosen = null;
            BehindTheLicenceCheck.Run(folder, 700, 1000, () =>
            {
                var battle = TitleScreensTests.Alive<thrts.Game.BattleOffline>();
                if (chosen == null && battle != null && battle.World != null) chosen = battle.World.InitializeParameter;
            },
                "100 click left 460 392",   // Title: VS COM
                "150 click left 305 85",    // the VS mission list
                "480 click left 400 65");   // VSComSelect: start
            Assert.NotNull(chosen);
            Assert.Equal(thrts.COMDifficulty.Easy, chosen.Players.Single(p => p.IsEnable && p.IsCom).COMDifficulty);
        }
    }
}
