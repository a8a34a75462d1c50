using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Orders in a VS battle against the computer through the UI scene's own input: build, rally, attack,
    /// garrison and cancel a queue, each checked by its effect on World.</summary>
    [Collection("Game")]
    public class BattleOrderTests
    {
        internal static List<thrts.IBuilding> Buildings(object world, int faction)
        {
            return ((thrts.IBuildingManager)BattleMouseTests.Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == faction).ToList();
        }

        /// <summary>A point of the field beside the object on the screen (dx, dy pixels off it).</summary>
        internal static string Beside(object uiScene, thrts.ITargetObject o, int dx, int dy)
        {
            var at = BattleMouseTests.OnScreen(uiScene, o).Split(' ').Select(int.Parse).ToArray();
            return (at[0] + dx) + " " + (at[1] + dy);
        }

        /// <summary>Where the screen point lies on the field (the view's position added).</summary>
        internal static thrts.Vector2D FieldAt(object uiScene, string screen)
        {
            var at = screen.Split(' ').Select(int.Parse).ToArray();
            var view = (umw.Point2D)BattleMouseTests.Get(BattleMouseTests.Get(uiScene, "ViewStatus"), "ScreenPosition");
            return thrts.Utl.ScreenPostoMapPos(at[0] + view.X, at[1] + view.Y);
        }

        /// <summary>A worker selected by a click, its build button (column 0, row 0 of the 800x600 button area) clicked,
        /// then a left click on the field at the point given; runs until the check holds.</summary>
        internal static bool BuildAt(int frames, Func<object, object, string> point, Func<object, bool> check)
        {
            return BattleMouseTests.Battle(frames, (world, uiScene) =>
            {
                var at = BattleMouseTests.OnScreen(uiScene, BattleMouseTests.Units(world, 0).First());
                var field = point(world, uiScene);
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410",
                    "12 move " + field, "14 click left " + field);
            }, check);
        }

        [Fact]
        public void AWorkerBuildsTheBarracksWhereTheFieldIsClicked()
        {
            thrts.Vector2D clicked = new thrts.Vector2D();
            Assert.True(BuildAt(3000, (world, uiScene) =>
            {
                var field = Beside(uiScene, Buildings(world, 0).Single(), -160, -60);
                clicked = FieldAt(uiScene, field);
                return field;
            }, world =>
            {
                var barracks = Buildings(world, 0).Skip(1).SingleOrDefault();
                // placed where clicked (within a map tip), then the worker walks there and starts building it
                return barracks != null && Math.Abs(barracks.Pos.X - clicked.X) < 48 && Math.Abs(barracks.Pos.Y - clicked.Y) < 48
                    && BattleMouseTests.Get(barracks, "State").ToString() == "UnderConstruction";
            }));
        }

        [Fact]
        public void TheBarracksIsNotPlacedOnTheHeadquarters()
        {
            int frames = 0;
            Assert.False(BuildAt(400, (world, uiScene) => BattleMouseTests.OnScreen(uiScene, Buildings(world, 0).Single()),
                world => ++frames > 100 && Buildings(world, 0).Count > 1));
            Assert.True(frames > 100);
        }

        [Fact]
        public void AWorkerTrainedAtTheHeadquartersWalksToTheRallyPointRightClicked()
        {
            thrts.Vector2D rally = new thrts.Vector2D();
            List<thrts.IUnit> before = null;
            Assert.True(BattleMouseTests.Battle(3000, (world, uiScene) =>
            {
                before = BattleMouseTests.Units(world, 0);
                var headquarters = Buildings(world, 0).Single();
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                var field = Beside(uiScene, headquarters, 160, -40);
                rally = FieldAt(uiScene, field);
                // the headquarters selected, its train button (column 0, row 0) clicked, then the right click on the field
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410",
                    "12 move " + field, "14 click right " + field);
            }, world => BattleMouseTests.Units(world, 0).Except(before)
                .Any(u => Math.Abs(u.Pos.X - rally.X) < 24 && Math.Abs(u.Pos.Y - rally.Y) < 24)));
        }

        [Fact]
        public void AWorkerTrainedAtTheHeadquartersRalliedOnACrystalGathersIt()
        {
            object ui = null;
            thrts.IBuilding headquarters = null;
            int crystal = 0, frames = 0;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                headquarters = Buildings(world, 0).Single();
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410");
            }, world =>
            {
                if (++frames == 20)
                {
                    // trained and paid for; the crystal (under the panels at the start) brought into view and right-clicked
                    crystal = headquarters.Faction.GetResource(0);
                    var at = BattleMouseTests.JumpTo(ui, NearestCrystal(world, headquarters));
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click right " + at);
                }
                // the other workers stand idle: only the trained one gathers
                return frames > 20 && headquarters.Faction.GetResource(0) > crystal;
            }));
        }

        /// <summary>The crystal nearest the object.</summary>
        static thrts.ITargetObject NearestCrystal(object world, thrts.ITargetObject o)
        {
            var resources = BattleMouseTests.Get(world, "ResourceManager_");
            return ((IEnumerable)resources.GetType().GetMethod("GetAllResources").Invoke(resources, null)).Cast<thrts.ITargetObject>()
                .OrderBy(r => Math.Abs(r.Pos.X - o.Pos.X) + Math.Abs(r.Pos.Y - o.Pos.Y)).First();
        }

        static long TargetID(thrts.ITargetObject o)
        {
            return (long)typeof(thrts.Program).Assembly.GetType("thrts.Extention.ITargetObjectExtention").GetMethod("GetTargetID").Invoke(null, new object[] { o });
        }

        static bool Seen(object world, int faction, thrts.ITargetObject o)
        {
            var map = BattleMouseTests.Get(world, "Map_");
            var tip = (umw.Point2D)map.GetType().GetMethod("GetMapTipIndex", new[] { typeof(float), typeof(float) }).Invoke(map, new object[] { o.Pos.X, o.Pos.Y });
            return (bool)map.GetType().GetMethod("BeSeen").Invoke(map, new object[] { ((object[])BattleMouseTests.Get(world, "Factions_"))[faction], tip.X, tip.Y });
        }

        [Fact]
        public void AFighterRightClickedOnTheComputersHeadquartersAttacksIt()
        {
            // set up as a player would: the barracks built where clicked, two workers sent to the crystal, a fighter
            // trained at the barracks once it stands and the crystal suffices
            object ui = null;
            thrts.IBuilding enemy = null;
            thrts.IUnit fighter = null;
            int stage = 0;
            Assert.True(BuildAt(4000, (world, uiScene) =>
            {
                ui = uiScene;
                enemy = Buildings(world, 1).Single();
                var workers = BattleMouseTests.Units(world, 0);
                BattleMouseTests.Send(uiScene, "UnitSelectObjectCommand", workers.Skip(1).Select(u => u.UniqueID), TargetID(NearestCrystal(world, workers[1])), false);
                return Beside(uiScene, Buildings(world, 0).Single(), -160, -60);
            }, world =>
            {
                if (stage == 0 && Buildings(world, 0).Count == 2 && Buildings(world, 0)[1].IsComplete && Buildings(world, 0)[1].Faction.GetResource(0) >= 75)
                {
                    stage = 1;
                    var at = BattleMouseTests.OnScreen(ui, Buildings(world, 0)[1]);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410");
                }
                else if (stage == 1 && BattleMouseTests.Units(world, 0).Any(u => u.Parameter.GetType().Name == "Fighter"))
                {
                    stage = 2;
                    fighter = BattleMouseTests.Units(world, 0).Single(u => u.Parameter.GetType().Name == "Fighter");
                    var at = BattleMouseTests.JumpTo(ui, fighter);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at);
                }
                else if (stage == 2 && ((IEnumerable)BattleMouseTests.Get(BattleMouseTests.Get(ui, "ViewStatus"), "SelectedUnits")).Cast<object>().Contains(fighter))
                {
                    // unseen, the headquarters is only a place: the right click sends the fighter there
                    stage = 3;
                    var at = BattleMouseTests.JumpTo(ui, enemy);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click right " + at);
                }
                else if (stage == 3 && Seen(world, 0, enemy))
                {
                    // once the fighter sees it, the right click on it is the attack
                    stage = 4;
                    Assert.Equal(enemy.MaxHP, enemy.HP);
                    var at = BattleMouseTests.JumpTo(ui, enemy);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click right " + at);
                }
                return stage == 4 && enemy.HP < enemy.MaxHP;
            }), "stage " + stage);
        }

        [Fact]
        public void AWorkerPatrollingThroughTwoPointsWalksBackToTheFarOneAfterTheStart()
        {
            // a patrol to a point and one appended to a second (as a script gives them through IUnitManager), both away
            // from the headquarters: the route runs start, first, second, first, start and again to the second
            thrts.IUnit worker = null;
            thrts.Vector3D start = new thrts.Vector3D();
            thrts.Vector2D far = new thrts.Vector2D();
            int stage = 0;
            Func<float, float, bool> at = (x, y) => Math.Abs(worker.Pos.X - x) < 24 && Math.Abs(worker.Pos.Y - y) < 24;
            Assert.True(BattleMouseTests.Battle(8000, (world, uiScene) =>
            {
                worker = BattleMouseTests.Units(world, 0).First();
                start = worker.Pos;
                var headquarters = Buildings(world, 0).Single();
                float dx = start.X - headquarters.Pos.X, dy = start.Y - headquarters.Pos.Y, length = (float)Math.Sqrt(dx * dx + dy * dy);
                var units = (thrts.IUnitManager)BattleMouseTests.Get(world, "UnitManager_");
                units.Patrol(new[] { worker.UniqueID }, new thrts.Vector2D(start.X + dx / length * 100f, start.Y + dy / length * 100f), false);
                far = new thrts.Vector2D(start.X + dx / length * 200f, start.Y + dy / length * 200f);
                units.Patrol(new[] { worker.UniqueID }, far, true);
            }, world =>
            {
                if (stage % 2 == 0 && at(far.X, far.Y)) stage++;
                else if (stage == 1 && at(start.X, start.Y)) stage++;
                return stage == 3;
            }), "stage " + stage);
        }

        [Fact]
        public void AWorkerRightClickedOnTheHeadquartersGoesInAndItsStayButtonLetsItOut()
        {
            object ui = null;
            thrts.IUnit worker = null;
            thrts.IBuilding headquarters = null;
            int stage = 0;
            Assert.True(BattleMouseTests.Battle(400, (world, uiScene) =>
            {
                ui = uiScene;
                worker = BattleMouseTests.Units(world, 0).First();
                headquarters = Buildings(world, 0).Single();
                var at = BattleMouseTests.OnScreen(uiScene, worker);
                var into = BattleMouseTests.OnScreen(uiScene, headquarters);
                // the worker selected, the right click on its own headquarters, then the headquarters selected (a second
                // left click within half a second is a double one: 100 frames a second, as the group test has it)
                umw.Core.TargetFPS = 100;
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move " + into, "8 click right " + into,
                    "70 click left " + into);
            }, world =>
            {
                var stationed = (IList)BattleMouseTests.Get(headquarters, "StationList");
                var position = (thrts.Point2D)BattleMouseTests.Get(BattleMouseTests.Get(worker, "StayButton"), "Position");
                if (stage == 0 && stationed.Contains(worker) && ((IEnumerable)BattleMouseTests.Get(BattleMouseTests.Get(ui, "ViewStatus"), "SelectedBuildings")).Cast<object>().Contains(headquarters)
                    && position.Y > 0)
                {
                    // the stay button of the worker inside, once the status panel has put it in its bottom row
                    stage = 1;
                    var at = (position.X + 10) + " " + (position.Y + 10);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at);
                }
                return stage == 1 && !stationed.Contains(worker) && worker.Exists();
            }), "stage " + stage);
        }

        [Fact]
        public void AQueuedWorkerClickedInTheStatusPanelIsCancelledAndItsCrystalComesBack()
        {
            object ui = null;
            thrts.IBuilding headquarters = null;
            int crystal = 0, stage = 0;
            Assert.True(BattleMouseTests.Battle(400, (world, uiScene) =>
            {
                ui = uiScene;
                headquarters = Buildings(world, 0).Single();
                crystal = headquarters.Faction.GetResource(0);
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                // the headquarters selected, its train button (column 0, row 0) clicked
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410");
            }, world =>
            {
                var queue = ((IEnumerable)BattleMouseTests.Get(headquarters, "QueueCollection")).Cast<object>().FirstOrDefault();
                if (stage == 0 && queue != null && headquarters.Faction.GetResource(0) < crystal
                    && ((thrts.Point2D)BattleMouseTests.Get(BattleMouseTests.Get(queue, "Button"), "Position")).Y > 0)
                {
                    // the queued training's button, once the status panel has put it at its top right
                    stage = 1;
                    var position = (thrts.Point2D)BattleMouseTests.Get(BattleMouseTests.Get(queue, "Button"), "Position");
                    var at = (position.X + 10) + " " + (position.Y + 10);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at);
                }
                return stage == 1 && queue == null && !headquarters.HasProductionQueue() && headquarters.Faction.GetResource(0) == crystal;
            }), "stage " + stage);
        }
    }
}
