using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>A VS battle against the computer as VSComSelect builds it (BattleOffline with the content's 1 vs 1
    /// mission), on the engine stand-in: a worker ordered to a point arrives, and the headquarters ordered to train a
    /// worker trains one. Both orders go the way the battle screen sends them (commands queued in the UI scene).</summary>
    [Collection("Game")]
    public class BattleOfflineTests
    {
        [Fact]
        public void AWorkerOrderedToMoveArrivesAndTheHeadquartersTrainsAWorker()
        {
            thrts.IUnit worker = null;
            thrts.Vector2D target = new thrts.Vector2D();
            bool arrived = false;
            bool trained = false;
            BattleMouseTests.Battle(3000, (world, uiScene) =>
            {
                var commands = (IEnumerable)BattleMouseTests.Get(uiScene, "CommandQueue");
                var enqueue = commands.GetType().GetMethod("Enqueue");
                worker = BattleMouseTests.Units(world, 0).First();
                var headquarters = ((thrts.IBuildingManager)BattleMouseTests.Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == 0).Single();
                target = new thrts.Vector2D(worker.Pos.X + 200, worker.Pos.Y + 100);
                enqueue.Invoke(commands, new[] { BattleMouseTests.New("thrts.Network.UnitSelectPositionCommand",
                    new[] { worker.UniqueID }, new List<int>(), new umw.Vector2D(target.X, target.Y), 0, false) });

                var buttons = ((IEnumerable)BattleMouseTests.Get(headquarters, "EnableButtons")).Cast<object>().Select(b => BattleMouseTests.Get(b, "Parameter"));
                var train = buttons.First(b => (thrts.ButtonKind)BattleMouseTests.Get(b, "Kind") == thrts.ButtonKind.CreateUnit);
                enqueue.Invoke(commands, new[] { BattleMouseTests.New("thrts.Network.BuildingButtonCommand",
                    new[] { headquarters.UniqueID }, (int)BattleMouseTests.Get(train, "ButtonParameterID"), false) });
            }, world =>
            {
                arrived |= Math.Abs(worker.Pos.X - target.X) < 16 && Math.Abs(worker.Pos.Y - target.Y) < 16;
                trained |= BattleMouseTests.Units(world, 0).Count > 3;
                return arrived && trained;
            });
            Assert.True(arrived);
            Assert.True(trained);
        }
    }
}
