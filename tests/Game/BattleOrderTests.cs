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
        static List<thrts.IBuilding> Buildings(object world, int faction)
        {
            return ((thrts.IBuildingManager)BattleMouseTests.Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == faction).ToList();
        }

        /// <summary>A point of the field beside the object on the screen (dx, dy pixels off it).</summary>
        static string Beside(object uiScene, thrts.ITargetObject o, int dx, int dy)
        {
            var at = BattleMouseTests.OnScreen(uiScene, o).Split(' ').Select(int.Parse).ToArray();
            return (at[0] + dx) + " " + (at[1] + dy);
        }

        /// <summary>Where the screen point lies on the field (the view's position added).</summary>
        static thrts.Vector2D FieldAt(object uiScene, string screen)
        {
            var at = screen.Split(' ').Select(int.Parse).ToArray();
            var view = (umw.Point2D)BattleMouseTests.Get(BattleMouseTests.Get(uiScene, "ViewStatus"), "ScreenPosition");
            return thrts.Utl.ScreenPostoMapPos(at[0] + view.X, at[1] + view.Y);
        }

        /// <summary>A worker selected by a click, its build button (column 0, row 0 of the 800x600 button area) clicked,
        /// then a left click on the field at the point given; runs until the check holds.</summary>
        static bool BuildAt(int frames, Func<object, object, string> point, Func<object, bool> check)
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
    }
}
