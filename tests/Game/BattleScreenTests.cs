using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>In-battle jobs of the battle screen through the UI scene's own input, in the VS battle against the
    /// computer that BattleMouseTests builds: the UI keeps drawing, scroll by the screen edge and the minimap, flare, chat,
    /// the pause menu, and the COM beaten to the result and back to the Title.</summary>
    [Collection("Game")]
    public class BattleScreenTests
    {
        static object Get(object o, string name) { return BattleMouseTests.Get(o, name); }

        /// <summary>The lines of text the engine stand-in traced as drawn, each with its frame.</summary>
        static List<Tuple<int, string>> TextsDrawn(int frames, Action<object, object> order, Func<object, bool> check)
        {
            return Trace(frames, order, check, "text");
        }

        /// <summary>The engine stand-in's trace lines of that kind ("text": a text drawn, "scenes": the live scenes), each with its frame.</summary>
        static List<Tuple<int, string>> Trace(int frames, Action<object, object> order, Func<object, bool> check, string kind)
        {
            var trace = Path.Combine(Path.GetTempPath(), "trace_" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("UMW_TRACE", trace);
            try
            {
                BattleMouseTests.Battle(frames, order, check);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UMW_TRACE", null);
            }
            var texts = File.ReadAllLines(trace).Select(l => l.Split('\t')).Where(l => l[1] == kind)
                .Select(l => Tuple.Create(int.Parse(l[0]), l[2])).ToList();
            File.Delete(trace);
            return texts;
        }

        [Fact]
        public void TheBattleUIKeepsDrawingPastFiftyFrames()
        {
            var texts = TextsDrawn(1000, (world, uiScene) => { }, world => (int)Get(world, "CurrentTime") > 120);
            // the UI draws the elapsed time each frame
            Assert.True(texts.Count(t => t.Item2.StartsWith("経過時間")) > 100);
        }

        static umw.Point2D View(object uiScene) { return (umw.Point2D)Get(Get(uiScene, "ViewStatus"), "ScreenPosition"); }

        [Fact]
        public void TheMouseAtTheScreenEdgeAndAPressOnTheMinimapMoveTheView()
        {
            var scroll = thrts.Config.Instance.ConfigRoot.BasicSetting.ScreenScrollSetting;
            int speed = scroll.MouseScrollSpeed;
            var defaults = new Setting_ReaderWriter.SettingRoot();
            defaults.SetDefaultSetting();
            object ui = null;
            umw.Point2D start = new umw.Point2D();
            try
            {
                // the mouse rests at the right edge: the view scrolls right at the configured mouse scroll speed
                scroll.MouseScrollSpeed = defaults.BasicSetting.ScreenScrollSetting.MouseScrollSpeed;
                Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
                {
                    ui = uiScene;
                    BattleMouseTests.InputFromNextFrame("0 move 799 300");
                    start = View(uiScene);
                }, world => View(ui).X > start.X + 100));
            }
            finally
            {
                scroll.MouseScrollSpeed = speed;
            }

            // the left button held on the minimap brings the view over that point of the map
            int x = 0, y = 0;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                x = thrts.Game.MiniMap.MiniMapXM + 40;
                y = thrts.Game.MiniMap.MiniMapYD - 128;
                start = View(uiScene);
                BattleMouseTests.InputFromNextFrame("0 mousedown left " + x + " " + y, "5 mouseup left");
            }, world =>
            {
                float px, py;
                thrts.Utl.MiniMapPostoMapPos(x - thrts.Game.MiniMap.MiniMapXM, y - thrts.Game.MiniMap.MiniMapYD, out px, out py, thrts.Game.MiniMap.MiniXtoMap, thrts.Game.MiniMap.MiniYtoMap);
                var at = thrts.Utl.MapPostoScreenPos(px, py, 0);
                return (View(ui).X != start.X || View(ui).Y != start.Y) && Math.Abs(View(ui).X - (at.X - 400)) < 2 && Math.Abs(View(ui).Y - (at.Y - 300)) < 2;
            }));
        }

        [Fact]
        public void AWheelClickOnTheFieldShowsAFlareToThePlayer()
        {
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                BattleMouseTests.InputFromNextFrame("0 move 400 250", "2 click wheel 400 250");
            }, world =>
            {
                var faction = ((IEnumerable)Get(world, "Factions_")).Cast<object>().First();
                var points = ((IEnumerable)Get(Get(faction, "point"), "point")).Cast<object>();
                return points.Any(p => Get(p, "type").ToString() == "Flare" && (int)Get(p, "time") > 0);
            }));
        }

        [Fact]
        public void EnterOpensTheChatAndEnterSendsTheTypedLineToTheChatLog()
        {
            object ui = null;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                BattleMouseTests.InputFromNextFrame("0 key ENTER", "3 text hello all", "5 key ENTER");
            }, world =>
            {
                var log = (IEnumerable)Get(Get(Get(ui, "uiMessageManager"), "chatMessageManager"), "logmessageAndPositionQueue");
                return log.Cast<object>().Any(line => ((IEnumerable)Get(line, "Text")).Cast<object>().Any(t => (string)Get(t, "Text") == "hello all"));
            }));
        }

        [Fact]
        public void ThePauseMenuOpensFromItsButtonHoldsTheGameInputAndARightClickGoesBackToTheGame()
        {
            object ui = null;
            umw.Point2D start = new umw.Point2D();
            umw.Point2D inMenu = new umw.Point2D();
            int checks = 0;
            // the menu button stands at (799 - 137, 6) (the content's blank 137x30); the arrow keys held in the menu move nothing
            var texts = TextsDrawn(1000, (world, uiScene) =>
            {
                ui = uiScene;
                start = View(uiScene);
                BattleMouseTests.InputFromNextFrame("0 move 400 300", "2 click left 662 6", "5 keydown RIGHT_ARROW", "25 keyup RIGHT_ARROW",
                    "30 click right 400 300", "40 keydown RIGHT_ARROW");
            }, world =>
            {
                if (++checks == 28) inMenu = View(ui);
                return checks > 40 && View(ui).X > start.X;
            });
            Assert.Contains(texts, t => t.Item2 == "投了");
            Assert.Equal(start.X, inMenu.X);
            Assert.DoesNotContain(texts, t => t.Item2 == "投了" && t.Item1 == texts.Last().Item1);
        }

        [Fact]
        public void TheComputerBeatenLosesPlayerZeroWinsAndARightClickLeavesToTheTitle()
        {
            object battleWorld = null;
            int checks = 0, escaped = 0;
            // the COM's buildings brought to no HP through the script API; the mission judges a faction with no building beaten
            var scenes = Trace(3000, (world, uiScene) =>
            {
                battleWorld = world;
                umw.Core.TargetFPS = 100; // the player may leave Core.TargetFPS frames after the judgement
                foreach (var building in ((thrts.IBuildingManager)Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == 1).ToList())
                    building.HP = 0;
            }, world =>
            {
                if ((bool)world.GetType().GetMethod("HasJudgedWinner").Invoke(world, null) && ++checks == 120)
                    BattleMouseTests.InputFromNextFrame("0 move 400 300", "1 click right 400 300");
                return Get(world, "State").ToString() == "Escaped" && ++escaped == 3; // the battle adds the Title on its next update
            }, "scenes");
            var factions = ((IEnumerable)Get(battleWorld, "Factions_")).Cast<thrts.IFaction>().ToList();
            Assert.Equal(thrts.FactionState.Lose, factions[1].State);
            Assert.Equal(thrts.FactionState.Win, factions[0].State);
            Assert.Equal(0, (int?)battleWorld.GetType().GetMethod("GetWinner").Invoke(battleWorld, null));
            Assert.Contains("Title", scenes.Last().Item2.Split(' '));
        }
    }
}
