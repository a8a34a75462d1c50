using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Building placement in a VS battle against the computer: the flatness of the ground the barracks
    /// would stand on.</summary>
    [Collection("Game")]
    public class BattleBuildTests
    {
        [Fact]
        public void TheBarracksIsNotPlacedWhereTheGroundIsUneven()
        {
            thrts.IUnit worker = null;
            int frames = 0;
            Assert.False(BattleOrderTests.BuildAt(400, (world, uiScene) =>
            {
                worker = BattleMouseTests.Units(world, 0).First();
                var field = BattleOrderTests.Beside(uiScene, BattleOrderTests.Buildings(world, 0).Single(), -160, -60);
                var at = BattleOrderTests.FieldAt(uiScene, field);
                // the clicked tip one layer up (height 2), as the map editor raises ground; the rest of the spot stays at 0
                var map = (thrts.Game.Map)BattleMouseTests.Get(world, "Map_");
                var tip = map.GetMapTipIndex(at.X, at.Y);
                ((int[])BattleMouseTests.Get(map, "height"))[tip.X + tip.Y * map.Count] = 2;
                return field;
            }, world => ++frames > 100 && (BattleOrderTests.Buildings(world, 0).Count > 1 || !worker.Faction.NeetFarmer.Contains(worker))));
            Assert.True(frames > 100);
        }
    }
}
