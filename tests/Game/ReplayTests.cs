using System;
using System.IO;
using System.Linq;
using thrts.Game;
using Xunit;

namespace Tests.Game
{
    /// <summary>A VS battle against the computer recorded by BattleOffline (as VSComSelect builds it, replay saved when the
    /// battle ends) and played back by BattleReplay from the replay folder: a worker ordered to move, then the player
    /// gives up; when the winner is judged the played-back World holds the same state (ExportAllState) and winner.
    /// Then from the Title: SelectReplay's second page, the playback's keys (player, camera, turbo), the return to SelectReplay.</summary>
    [Collection("Game")]
    public class ReplayTests
    {
        static InitializeParameter.PlayerInformation Player(string faction, int team, bool isCom)
        {
            var player = new InitializeParameter.PlayerInformation { IsEnable = true, IsCom = isCom, Team = team, Name = isCom ? "com00" : "player", Faction = faction };
            player.Bomb[0] = "LotusCraft.Bomb.Reinforce"; player.Bomb[1] = "LotusCraft.Bomb.Fast"; player.Bomb[2] = "LotusCraft.Bomb.Increase";
            return player;
        }

        static bool FixedSite(BattleReplay replay)
        {
            return (bool)typeof(BattleReplay).GetField("fixedSite", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(replay);
        }

        [Fact]
        public void AReplayWithADamagedVersionIsRefusedAsABadFile()
        {
            // saved as a battle saves it, then the first character of the version key (the header's first string:
            // its byte count at 12, UTF-16 from 16) damaged
            var path = Path.Combine(Path.GetTempPath(), "thrts_" + Guid.NewGuid().ToString("N") + ".rpy");
            var initParam = new InitializeParameter();
            initParam.Players.Add(Player("LotusCraft.Faction.White", 0, false));
            new Replay { Data = new byte[0] }.Save(path, initParam);
            var bytes = File.ReadAllBytes(path);
            bytes[16] = (byte)'?';
            File.WriteAllBytes(path, bytes);
            Assert.False(new Replay().LoadHeader(path));
            Assert.False(new Replay().Load(path));
            File.Delete(path);
        }

        [Fact]
        public void ARecordedBattlePlaysBackToTheSameStateAndWinner()
        {
            var folder = BehindTheLicenceCheck.NewGameFolder();
            var previous = Environment.CurrentDirectory;
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", "100000");
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
                umw.Core.TargetFPS = 100000;
                thrts.VersionDefault.LoadDefault();
                var mission = thrts.Script.Cache.MissionInstance.Single(m => m.FullName == "LotusCraft.LotusCraft1v1MissionForMultiplayer").Create();
                var initParam = new InitializeParameter();
                initParam.Players.Add(Player("LotusCraft.Faction.White", 0, false));
                initParam.Players.Add(Player("LotusCraft.Faction.Red", 1, true));
                var battle = new BattleOffline(mission, initParam, true, BattleOffline.ReturnTarget.Title);
                umw.Core.AddScene(battle);

                bool ordered = false;
                while (umw.Core.DoEvent() && !battle.World.HasJudgedWinner())
                {
                    umw.Core.Update();
                    if (!ordered && battle.World.State == WorldState.Playing && battle.World.CurrentTime > 300)
                    {
                        var worker = battle.World.UnitManager_.GetUnits(u => u.Faction.Index == 0).First();
                        battle.World.UIScene.CommandQueue.Enqueue(new thrts.Network.UnitSelectPositionCommand(
                            new[] { worker.UniqueID }, new System.Collections.Generic.List<int>(), new umw.Vector2D(worker.Pos.X + 200, worker.Pos.Y + 100), 0, false));
                        ordered = true;
                    }
                    if (battle.World.CurrentTime == 400)
                    {
                        battle.World.UIScene.CommandQueue.Enqueue(new thrts.Network.GiveUpCommand(0)); // as the battle menu gives up
                    }
                }
                battle.World.ExportAllState("original.txt");
                var winner = battle.World.GetWinner();
                Assert.Equal(1, winner);
                battle.BeVanished();
                umw.Core.Update();
                umw.Core.Update();

                var replay = new BattleReplay(Directory.GetFiles("replay", "*.rpy").Single(), 0, BattleReplay.ReturnTarget.SelectReplay);
                umw.Core.AddScene(replay);
                while (umw.Core.DoEvent() && !replay.World.HasJudgedWinner())
                {
                    umw.Core.Update();
                }
                replay.World.ExportAllState("replayed.txt");
                Assert.Equal(File.ReadAllText("original.txt"), File.ReadAllText("replayed.txt"));
                Assert.Equal(winner, replay.World.GetWinner());
            }
            finally
            {
                umw.Core.FinalizeCore();
                umw.FileManager.SetRootDirectories(new[] { "./" });
                thrts.Script.Cache.Clear();
                Environment.CurrentDirectory = previous;
                Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", null);
            }

            // From the Title as a player goes: the replay button, the list of this version's replays (11, two pages), the
            // second page's first;
            // during the playback (at 200 frames a second) 9 (past the players) changes nothing, 2 views the second
            // player, F1 frees the camera, Ctrl holds the turbo; a second (200 frames) past the judgement a right click
            // leads back to SelectReplay.
            var recorded = Directory.GetFiles(Path.Combine(folder, "replay"), "*.rpy").Single();
            for (int i = 0; i < 10; i++) File.Copy(recorded, Path.Combine(folder, "replay", "copy" + i + ".rpy")); // 11: a page of 9 and a second of 2
            var states = new System.Collections.Generic.Dictionary<int, string>();
            int frame = 0;
            var trace = BehindTheLicenceCheck.Run(folder, 1400, 200, () =>
            {
                var playing = TitleScreensTests.Alive<BattleReplay>();
                if (playing != null) states[frame] = playing.World.PlayerID + " " + FixedSite(playing) + " " + thrts.RefreshRateController.TurboMode;
                frame++;
            },
                "300 click left 605 423",       // Title: replay (600, 418)
                "430 click left 197 440",       // SelectReplay: the second page (195, 436)
                "450 click left 150 153",       // SelectReplay: its first file (145, 148); played from frame 468, judged at 869
                "580 key Num9",                 // no ninth player: the view stays
                "600 key Num2",
                "620 key F1",
                "640 keydown CONTROL_L",
                "660 keyup CONTROL_L",
                "900 click right 400 300",      // too soon after the judgement: stays
                "1100 click right 400 300");    // back to SelectReplay
            Assert.Equal("0 True False", states[590]);
            Assert.Equal("1 True False", states[610]);
            Assert.Equal("1 False False", states[630]);
            Assert.Equal("1 False True", states[650]);
            Assert.Equal("1 False False", states[670]);
            Assert.True(states.ContainsKey(1000));
            var names = Directory.GetFiles(Path.Combine(folder, "replay"), "*.rpy").Select(Path.GetFileName).ToArray();
            var firstPage = trace.Where(f => f[0] == "429" && f[1] == "text" && names.Contains(f[2])).Select(f => f[2]).ToArray();
            var secondPage = trace.Where(f => f[0] == "440" && f[1] == "text" && names.Contains(f[2])).Select(f => f[2]).ToArray();
            Assert.Equal(9, firstPage.Length);
            Assert.Equal(2, secondPage.Length);
            Assert.Empty(firstPage.Intersect(secondPage));
            var scenes = BehindTheLicenceCheck.Scenes(trace);
            int select = Array.FindIndex(scenes, s => s.Contains("SelectReplay"));
            Assert.True(select > 0);
            int played = Array.FindIndex(scenes, s => s.Contains("BattleReplay"));
            Assert.True(played > select);
            Assert.Contains(scenes.Skip(played).SkipWhile(s => s.Contains("BattleReplay")), s => s.Contains("SelectReplay"));
        }
    }
}
