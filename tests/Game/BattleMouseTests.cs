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

        static object Get(object o, string name, bool call)
        {
            return o.GetType().GetMethod(name, All, null, Type.EmptyTypes, null).Invoke(o, null);
        }

        internal static object Get(object o, string name)
        {
            var p = o.GetType().GetProperty(name, All);
            return p != null ? p.GetValue(o) : o.GetType().GetField(name, All).GetValue(o);
        }

        internal static object New(string type, params object[] args)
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
        internal static void InputFromNextFrame(params string[] events)
        {
            var umwAssembly = typeof(umw.Core).Assembly;
            int frame = (int)typeof(umw.Core).GetProperty("Frame", All).GetValue(null);
            var file = Path.Combine(Path.GetTempPath(), "events_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, events.Select(e => (frame + 1 + int.Parse(e.Split(' ')[0])) + e.Substring(e.IndexOf(' '))));
            umwAssembly.GetType("umw.Input").GetMethod("Load", All).Invoke(null, new object[] { file });
        }

        /// <summary>Where the object stands on the screen (the middle of its click area, screen position taken off).</summary>
        internal static string OnScreen(object uiScene, thrts.ITargetObject o)
        {
            var screen = thrts.Utl.MapPostoScreenPos(o.Pos);
            var view = (umw.Point2D)Get(Get(uiScene, "ViewStatus"), "ScreenPosition");
            return (int)(screen.X - view.X) + " " + (int)(screen.Y - 8 - view.Y);
        }

        /// <summary>Brings the view over the object and returns where it stands on the screen.</summary>
        internal static string JumpTo(object uiScene, thrts.ITargetObject o)
        {
            var screen = thrts.Utl.MapPostoScreenPos(o.Pos);
            uiScene.GetType().GetMethod("JumpScreenPosition").Invoke(uiScene, new object[] { new thrts.Point2D((int)screen.X - 400, (int)screen.Y - 250) });
            return OnScreen(uiScene, o);
        }

        /// <summary>Puts a command on the UI scene's queue, which the battle sends on its next frame as it sends the
        /// commands the input makes.</summary>
        internal static void Send(object uiScene, string command, params object[] args)
        {
            var queue = Get(uiScene, "CommandQueue");
            queue.GetType().GetMethod("Enqueue").Invoke(queue, new[] { New("thrts.Network." + command, args) });
        }

        /// <summary>Runs the battle for the frames given; once it plays (time 3), calls the order with the world and
        /// the UI scene, then the check each frame until it holds. Returns whether it held.</summary>
        internal static bool Battle(int frames, Action<object, object> order, Func<object, bool> check)
        {
            var data = DataRoot();
            Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", "100000");
            Assert.True(umw.Core.Initialize("test", new umw.Point2D(800, 600), false));
            thrts.Game.ScreenConfiguration.InitializeAs800(); // as Program.Exec_ does for 800x600 before the licence check
            try
            {
                umw.Core.TargetFPS = 100000;
                // the grouping keys and the key scroll speed of the default config.xml (no edge scroll: the mouse rests at 0 0)
                var defaults = new Setting_ReaderWriter.SettingRoot();
                defaults.SetDefaultSetting();
                var basic = thrts.Config.Instance.ConfigRoot.BasicSetting;
                basic.GroupingSetting.SetValue(defaults.BasicSetting.GroupingSetting.GetXElement());
                basic.ScreenScrollSetting.KeyboardScrollSpeed = defaults.BasicSetting.ScreenScrollSetting.KeyboardScrollSpeed;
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

                bool ordered = false;
                int frame = 0;
                while (umw.Core.DoEvent() && frame++ < frames)
                {
                    umw.Core.Update();
                    if (!ordered && Get(world, "State").ToString() == "Playing" && (int)Get(world, "CurrentTime") > 2)
                    {
                        order(world, Get(world, "UIScene"));
                        ordered = true;
                    }
                    else if (ordered && check(world))
                    {
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                umw.Core.FinalizeCore();
                umw.FileManager.SetRootDirectories(new[] { "./" });
                thrts.Script.Cache.Clear();
                Environment.SetEnvironmentVariable("UMW_FRAME_LIMIT", null);
            }
        }

        internal static List<thrts.IUnit> Units(object world, int faction)
        {
            return ((thrts.IUnitManager)Get(world, "UnitManager_")).GetUnits(u => u.Faction.Index == faction).ToList();
        }

        static double Distance(thrts.Vector3D a, thrts.Vector3D b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>Whether the object stands on the field part of the screen (not under the UI panels).</summary>
        static bool OnField(object uiScene, thrts.ITargetObject o)
        {
            var at = OnScreen(uiScene, o).Split(' ').Select(int.Parse).ToArray();
            return at[0] > 0 && at[0] < 800 && at[1] > 0 && at[1] < 600 && !(bool)uiScene.GetType().GetMethod("IsUIArea").Invoke(uiScene, new object[] { at[0], at[1] });
        }

        [Fact]
        public void AWorkerSelectedByClickMovesWhereTheRightClickPoints()
        {
            thrts.IUnit worker = null;
            thrts.Vector3D start = new thrts.Vector3D();
            Assert.True(Battle(1000, (world, uiScene) =>
            {
                worker = Units(world, 0).First();
                start = worker.Pos;
                var at = OnScreen(uiScene, worker);
                InputFromNextFrame("0 move " + at, "2 click left " + at, "10 click right 200 250");
            }, world => Distance(worker.Pos, start) > 32));
        }

        [Fact]
        public void AWorkerRightClickedOnAResourceGathersIt()
        {
            int before = 0;
            int checks = 0;
            object ui = null;
            thrts.ITargetObject resource = null;
            Assert.True(Battle(3000, (world, uiScene) =>
            {
                ui = uiScene;
                var worker = Units(world, 0).First();
                resource = ((IEnumerable)Get(Get(world, "ResourceManager_"), "GetAllResources", true)).Cast<thrts.ITargetObject>()
                    .OrderBy(r => Distance(r.Pos, worker.Pos)).First();
                before = worker.Faction.GetResource(0);
                var at = OnScreen(uiScene, worker);
                InputFromNextFrame("0 move " + at, "2 click left " + at);
            }, world =>
            {
                if (++checks == 5)
                {
                    // the view is brought over the resource (it lies under the panels at the start), then the right click
                    JumpTo(ui, resource);
                    Assert.True(OnField(ui, resource));
                    InputFromNextFrame("0 move " + OnScreen(ui, resource), "1 click right " + OnScreen(ui, resource));
                }
                return Units(world, 0).First().Faction.GetResource(0) > before;
            }));
        }

        internal static List<thrts.IUnit> Selected(object uiScene)
        {
            return ((IEnumerable)Get(Get(uiScene, "ViewStatus"), "SelectedUnits")).Cast<thrts.IUnit>().ToList();
        }

        [Fact]
        public void WorkersDraggedOverWithTheLeftButtonAreSelected()
        {
            object ui = null;
            Assert.True(Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                var at = Units(world, 0).Where(u => OnField(uiScene, u)).Select(u => OnScreen(uiScene, u).Split(' ').Select(int.Parse).ToArray()).ToList();
                InputFromNextFrame("0 mousedown left " + (at.Min(p => p[0]) - 12) + " " + (at.Min(p => p[1]) - 12),
                    "3 move " + (at.Max(p => p[0]) + 12) + " " + (at.Max(p => p[1]) + 12), "5 mouseup left");
            }, world => Selected(ui).Count > 1));
        }

        [Fact]
        public void AWorkerDoubleClickedSelectsTheWorkersOnTheScreen()
        {
            object ui = null;
            Assert.True(Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                var at = OnScreen(uiScene, Units(world, 0).First());
                InputFromNextFrame("0 move " + at, "2 click left " + at, "4 click left " + at);
            }, world => Selected(ui).Count > 1));
        }

        [Fact]
        public void ASelectionStoredWithCtrlAndANumberComesBackWithTheNumber()
        {
            object ui = null;
            thrts.IUnit first = null, other = null;
            bool sawOther = false;
            Assert.True(Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                var workers = Units(world, 0).Where(u => OnField(uiScene, u)).ToList();
                first = workers[0];
                other = workers[1];
                var at = OnScreen(uiScene, first);
                var otherAt = OnScreen(uiScene, other);
                // a press within half a second of the last is a double one (all of a kind; a group's view): 100 frames a second
                umw.Core.TargetFPS = 100;
                InputFromNextFrame("0 move " + at, "2 click left " + at, "5 keydown L_CONTROL", "7 key Num1", "9 keyup L_CONTROL",
                    "58 move " + otherAt, "60 click left " + otherAt, "120 key Num1");
            }, world =>
            {
                // the other worker is selected by the click before the number brings the stored one back
                sawOther |= Selected(ui).SequenceEqual(new[] { other });
                return sawOther && Selected(ui).SequenceEqual(new[] { first });
            }));
        }

        [Fact]
        public void TheArrowKeysScrollTheView()
        {
            object ui = null;
            umw.Point2D start = new umw.Point2D();
            Assert.True(Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                start = (umw.Point2D)Get(Get(uiScene, "ViewStatus"), "ScreenPosition");
                InputFromNextFrame("0 keydown RIGHT_ARROW", "0 keydown DOWN_ARROW", "20 keyup RIGHT_ARROW", "20 keyup DOWN_ARROW");
            }, world =>
            {
                var now = (umw.Point2D)Get(Get(ui, "ViewStatus"), "ScreenPosition");
                return now.X > start.X && now.Y > start.Y; // right and down
            }));
        }
    }
}
