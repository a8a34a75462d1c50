using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Game
{
    /// <summary>A VS battle against the computer as VSComSelect builds it (BattleOffline with the content's 1 vs 1
    /// mission), on the engine stand-in: a worker ordered to a point arrives, and the headquarters ordered to train a
    /// worker trains one. Both orders go the way the battle screen sends them (commands queued in the UI scene).
    /// The engine stand-in and the script cache are static: the game's tests share one collection.</summary>
    [Collection("Game")]
    public class BattleOfflineTests
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly Assembly Game = typeof(thrts.Program).Assembly;

        static object Get(object o, string name)
        {
            var p = o.GetType().GetProperty(name, All);
            return p != null ? p.GetValue(o) : o.GetType().GetField(name, All).GetValue(o);
        }

        static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(Game.GetType(type), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);
        }

        /// <summary>The data root the build lays out (game/Data.pack beside the tests' output).</summary>
        static string DataRoot()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var data = Path.Combine(dir.FullName, "game", "Data.pack");
                if (Directory.Exists(data)) return data + Path.DirectorySeparatorChar;
            }
            throw new DirectoryNotFoundException("game/Data.pack");
        }

        static object Player(string faction, int team, bool isCom)
        {
            var p = New("thrts.Game.InitializeParameter+PlayerInformation");
            var t = p.GetType();
            t.GetField("IsEnable").SetValue(p, true);
            t.GetField("IsCom").SetValue(p, isCom);
            t.GetField("Team").SetValue(p, team);
            t.GetField("Name").SetValue(p, isCom ? "com00" : "player");
            t.GetField("Faction").SetValue(p, faction);
            var bombs = (string[])t.GetField("Bomb").GetValue(p);
            bombs[0] = "LotusCraft.Bomb.Reinforce"; bombs[1] = "LotusCraft.Bomb.Fast"; bombs[2] = "LotusCraft.Bomb.Increase";
            return p;
        }

        static List<thrts.IUnit> Units(object world, int faction)
        {
            return ((thrts.IUnitManager)Get(world, "UnitManager_")).GetUnits(u => u.Faction.Index == faction).ToList();
        }

        [Fact]
        public void AWorkerOrderedToMoveArrivesAndTheHeadquartersTrainsAWorker()
        {
            var data = DataRoot();
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", "100000");
            Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
            try
            {
                umw.Core.TargetFPS = 1000;
                umw.FileManager.SetRootDirectories(new[] { data });
                thrts.Script.Cache.Clear();
                thrts.Script.Cache.Load(new thrts.Script.ModCompileParameter(data + "LotusCraft/Script/"));
                var mission = thrts.Script.Cache.MissionInstance.Single(m => m.FullName == "LotusCraft.LotusCraft1v1MissionForMultiplayer").Create();

                var initParam = New("thrts.Game.InitializeParameter");
                var players = (IList)initParam.GetType().GetField("Players").GetValue(initParam);
                players.Add(Player("LotusCraft.Faction.White", 0, false));
                players.Add(Player("LotusCraft.Faction.Red", 1, true));
                var returnTarget = Enum.ToObject(Game.GetType("thrts.Game.BattleOffline+ReturnTarget"), 0);
                var battle = (umw.SceneBase)New("thrts.Game.BattleOffline", mission, initParam, false, returnTarget);
                umw.Core.AddScene(battle);
                var world = Get(battle, "World");
                var commands = (IEnumerable)Get(Get(world, "UIScene"), "CommandQueue");
                var enqueue = commands.GetType().GetMethod("Enqueue");

                thrts.IUnit worker = null;
                thrts.IBuilding headquarters = null;
                thrts.Vector2D target = new thrts.Vector2D();
                int frame = 0;
                bool arrived = false;
                bool trained = false;
                while (umw.Core.DoEvent() && frame++ < 3000 && !(arrived && trained))
                {
                    umw.Core.Update();
                    if (worker == null && Get(world, "State").ToString() == "Playing" && (int)Get(world, "CurrentTime") > 2)
                    {
                        worker = Units(world, 0).First();
                        headquarters = ((thrts.IBuildingManager)Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == 0).Single();
                        target = new thrts.Vector2D(worker.Pos.X + 200, worker.Pos.Y + 100);
                        enqueue.Invoke(commands, new[] { New("thrts.Network.UnitSelectPositionCommand",
                            new[] { worker.UniqueID }, new List<int>(), new umw.Vector2D(target.X, target.Y), 0, false) });

                        var buttons = ((IEnumerable)Get(headquarters, "EnableButtons")).Cast<object>().Select(b => Get(b, "Parameter"));
                        var train = buttons.First(b => (thrts.ButtonKind)Get(b, "Kind") == thrts.ButtonKind.CreateUnit);
                        enqueue.Invoke(commands, new[] { New("thrts.Network.BuildingButtonCommand",
                            new[] { headquarters.UniqueID }, (int)Get(train, "ButtonParameterID"), false) });
                    }
                    if (worker != null)
                    {
                        arrived |= Math.Abs(worker.Pos.X - target.X) < 16 && Math.Abs(worker.Pos.Y - target.Y) < 16;
                        trained |= Units(world, 0).Count > 3;
                    }
                }
                Assert.True(arrived);
                Assert.True(trained);
            }
            finally
            {
                umw.Core.FinalizeCore();
                umw.FileManager.SetRootDirectories(new[] { "./" });
                thrts.Script.Cache.Clear();
                Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", null);
            }
        }
    }
}
