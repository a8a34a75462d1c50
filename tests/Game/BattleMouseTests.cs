using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests.Game
{
    /// <summary>In-battle jobs through the UI scene's own input (the mouse of the engine stand-in), the commands it
    /// queues and their effect on World, in a VS battle against the computer built as VSComSelect builds it.</summary>
    [Collection("Game")]
    public class BattleMouseTests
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

        /// <summary>Input from the next frame on: the stand-in reads its events file at start, so the lines are
        /// written to one and the stand-in's input is loaded from it again (frames counted as the stand-in counts).</summary>
        static void InputFromNextFrame(params string[] events)
        {
            var umwAssembly = typeof(umw.Core).Assembly;
            int frame = (int)typeof(umw.Core).GetProperty("Frame", All).GetValue(null);
            var file = Path.Combine(Path.GetTempPath(), "events_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, events.Select(e => (frame + 1 + int.Parse(e.Split(' ')[0])) + e.Substring(e.IndexOf(' '))));
            umwAssembly.GetType("umw.Input").GetMethod("Load", All).Invoke(null, new object[] { file });
        }

        /// <summary>Where the object stands on the screen (the middle of its click area, screen position taken off).</summary>
        static string OnScreen(object uiScene, thrts.ITargetObject o)
        {
            var screen = thrts.Utl.MapPostoScreenPos(o.Pos);
            var view = (umw.Point2D)Get(Get(uiScene, "ViewStatus"), "ScreenPosition");
            return (int)(screen.X - view.X) + " " + (int)(screen.Y - 8 - view.Y);
        }

        [Fact]
        public void AWorkerSelectedByClickMovesWhereTheRightClickPoints()
        {
            var data = DataRoot();
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", "100000");
            Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
            try
            {
                umw.Core.TargetFPS = 100000;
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
                var uiScene = Get(world, "UIScene");

                thrts.IUnit worker = null;
                thrts.Vector2D start = new thrts.Vector2D();
                int frame = 0;
                while (umw.Core.DoEvent() && frame++ < 1000)
                {
                    umw.Core.Update();
                    if (worker == null && Get(world, "State").ToString() == "Playing" && (int)Get(world, "CurrentTime") > 2)
                    {
                        worker = ((thrts.IUnitManager)Get(world, "UnitManager_")).GetUnits(u => u.Faction.Index == 0).First();
                        start = new thrts.Vector2D(worker.Pos.X, worker.Pos.Y);
                        var at = OnScreen(uiScene, worker);
                        InputFromNextFrame("0 move " + at, "2 click left " + at, "10 click right 200 250");
                    }
                }
                Assert.NotNull(worker);
                Assert.True(Math.Abs(worker.Pos.X - start.X) + Math.Abs(worker.Pos.Y - start.Y) > 32, worker.Pos + " from " + start);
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
