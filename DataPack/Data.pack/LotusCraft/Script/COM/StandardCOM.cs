/*
 * The computer player of every faction. Once a second it sends idle workers to the nearest
 * crystal, trains workers up to six, has a worker build one barracks beside the headquarters,
 * trains fighters there, and when enough fighters stand idle (fewer on harder settings) sends
 * them all to attack the nearest enemy building.
 */
using System.Collections.Generic;
using System.Linq;
using thrts;
using LotusCraft.Common;

namespace LotusCraft.COM
{
    public class StandardCOM : thrts.COM
    {
        /// <summary>
        /// One decision round per second, counted in frames.
        /// </summary>
        public const int Interval = Def.FPS;
        public const int WantedWorkers = 6;

        /// <summary>
        /// Frame at or after which the next decision round may run.
        /// </summary>
        private int nextTime;

        public override void OnInitialize(ICOMController com)
        {
            // The first round comes one interval after setup, not on the first update.
            nextTime = com.World.CurrentTime + Interval;
        }

        public override void OnUpdate(ICOMController com)
        {
            if (com.World.CurrentTime < nextTime)
            {
                return;
            }
            // The next round is booked before the checks below, so a faction without names, not in
            // the Normal state or without a headquarters still waits a full second before trying
            // again.
            nextTime = com.World.CurrentTime + Interval;
            var names = FactionBase.NamesOf(com.Faction);
            if (names == null || com.Faction.State != FactionState.Normal)
            {
                return;
            }
            // Buildings are matched by the full type name of their parameter against the faction's
            // headquarters name; without one no step runs.
            var headquarters = com.GetMyBuildings(b => KindOf(b) == names.Headquarters).FirstOrDefault();
            if (headquarters == null)
            {
                return;
            }
            // The steps run in this order within one round, and each sees the resources and orders
            // left by the ones before it.
            SendIdleWorkers(com, names);
            TrainWorkers(com, names, headquarters);
            BuildBarracks(com, names, headquarters);
            TrainFighters(com, names);
            Attack(com, names);
        }

        /// <summary>How many idle fighters make an attack: six on Practice, two on Lunatic.</summary>
        public static int AttackWave(COMDifficulty difficulty)
        {
            // The difficulty's enum value is subtracted from 6: value 0 gives 6 idle fighters,
            // value 4 gives 2.
            return 6 - (int)difficulty;
        }

        private static string KindOf(IBuilding building)
        {
            return building.Parameter.GetType().FullName;
        }

        private static string KindOf(IUnit unit)
        {
            return unit.Parameter.GetType().FullName;
        }

        private static void SendIdleWorkers(ICOMController com, FactionNames names)
        {
            // Each idle worker is sent to the nearest existing resource by squared distance, which
            // keeps the order of distances without a square root: from (0, 0), a crystal at (30,
            // 40) scores 2500 and beats one at (60, 0) with 3600.
            foreach (var worker in com.GetMyUnits(u => KindOf(u) == names.Worker && u.InNeetFarmer).ToArray())
            {
                var pos = worker.Pos;
                var crystal = com.World.ResourceManager.GetResources(r => r.Exists())
                    .OrderBy(r => (r.Pos.X - pos.X) * (r.Pos.X - pos.X) + (r.Pos.Y - pos.Y) * (r.Pos.Y - pos.Y))
                    .FirstOrDefault();
                if (crystal != null)
                {
                    com.World.UnitManager.SelectTarget(new IUnit[] { worker }, crystal, false);
                }
            }
        }

        private static void TrainWorkers(ICOMController com, FactionNames names, IBuilding headquarters)
        {
            int workers = com.GetMyUnits(u => KindOf(u) == names.Worker).Count();
            // At most one worker is queued per round, only while fewer than six exist, the
            // headquarters' queue is empty and 50 crystal can be paid.
            if (workers < WantedWorkers && !headquarters.HasProductionQueue() && Price.CanPay(com.Faction, Price.Crystal(50)))
            {
                headquarters.AddCreationOfUnitQueue(names.Worker, names.Worker);
            }
        }

        private static void BuildBarracks(ICOMController com, FactionNames names, IBuilding headquarters)
        {
            // Only one barracks is ever wanted: if one is found, or its price can't be paid,
            // nothing is built.
            if (com.GetMyBuildings(b => KindOf(b) == names.Barracks).Any() || !Price.CanPay(com.Faction, BarracksBase.Cost))
            {
                return;
            }
            // The first worker found is taken, whatever it is doing.
            var worker = com.GetMyUnits(u => KindOf(u) == names.Worker).FirstOrDefault();
            if (worker == null)
            {
                return;
            }
            var barracks = com.Faction.GetBuildingParameter(names.Barracks);
            // The headquarters' world position is turned into tile numbers; with tiles 32 long, a
            // headquarters at (320, 160) is on tile (10, 5).
            int x = (int)(headquarters.Pos.X / Def.MapTipLengthOnField);
            int y = (int)(headquarters.Pos.Y / Def.MapTipLengthOnField);
            // Six candidate spots four tiles away, tried in order: from tile (10, 5) they are (14,
            // 5), (10, 9), (6, 5), (10, 1), (14, 9) and (6, 1).
            var offsets = new int[][] { new int[] { 4, 0 }, new int[] { 0, 4 }, new int[] { -4, 0 }, new int[] { 0, -4 }, new int[] { 4, 4 }, new int[] { -4, -4 } };
            foreach (var offset in offsets)
            {
                var grid = new Point2D(x + offset[0], y + offset[1]);
                // Spots off the map are skipped; the same Map.Count bound is used for both axes.
                if (grid.X < 0 || grid.Y < 0 || grid.X >= com.World.Map.Count || grid.Y >= com.World.Map.Count)
                {
                    continue;
                }
                if (com.World.BuildingManager.IsCreatableArea(barracks, grid, com.Faction) && !com.HasObstacleToBuild(barracks, grid, barracks.Size))
                {
                    // The first spot that is both creatable and free of obstacles gets the
                    // barracks and the search stops.
                    worker.StartBuilding(barracks, grid, false);
                    return;
                }
            }
        }

        private static void TrainFighters(ICOMController com, FactionNames names)
        {
            // Only complete barracks with an empty queue take an order, at most one fighter each
            // per round, and the price is checked again for each one as the queue grows.
            foreach (var barracks in com.GetMyBuildings(b => KindOf(b) == names.Barracks && b.IsComplete && !b.HasProductionQueue()).ToArray())
            {
                if (Price.CanPay(com.Faction, FighterBase.Cost))
                {
                    barracks.AddCreationOfUnitQueue(names.Fighter, names.Fighter);
                }
            }
        }

        private static void Attack(ICOMController com, FactionNames names)
        {
            // Only fighters whose current action is Free count toward a wave; fighters already
            // moving or fighting are left alone.
            var idle = com.GetMyUnits(u => KindOf(u) == names.Fighter && u.ActualAction == UnitAction.Free).ToArray();
            if (idle.Length < AttackWave(com.Difficulty))
            {
                return;
            }
            // The nearest target is measured from the first idle fighter, by squared distance as
            // for workers.
            var from = idle[0].Pos;
            var target = com.GetEnemyBuildings(b => b.Exists() && !b.Faction.IsNeutral)
                .OrderBy(b => (b.Pos.X - from.X) * (b.Pos.X - from.X) + (b.Pos.Y - from.Y) * (b.Pos.Y - from.Y))
                .FirstOrDefault();
            if (target == null)
            {
                return;
            }
            // Every idle fighter gets one attack-move to the target building's position.
            com.World.UnitManager.AttackMove(idle.Select(u => u.UniqueID).ToArray(), new Vector2D(target.Pos.X, target.Pos.Y), false);
        }
    }
}
