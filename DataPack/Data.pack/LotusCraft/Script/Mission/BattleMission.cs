/*
 * What every mission of this data folder shares. The one map holds the terrain, the crystal and
 * the faction slots; when the battle runs, the mission's Update puts each faction's headquarters
 * and three workers at its start (the map area "Start<index>", else a corner) and then, frame by
 * frame, judges the battle: a faction with no building left loses, and when one team is left its
 * factions win.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Common
{
    public abstract class BattleMission : Mission
    {
        /// <summary>The map every mission plays on, under the data root.</summary>
        public const string PlainMap = "LotusCraft/Map/Plain/plain.map";

        public const int StartingWorkers = 3;

        /// <summary>The factions a player may choose.</summary>
        public static readonly string[] AllFactions = new string[]
        {
            "LotusCraft.Faction.White",
            "LotusCraft.Faction.Red",
            "LotusCraft.Faction.Green",
            "LotusCraft.Faction.Blue",
            "LotusCraft.Faction.Black",
        };

        /// <summary>The bombs a player may choose.</summary>
        public static readonly string[] AllBombs = new string[]
        {
            "LotusCraft.Bomb.Reinforce",
            "LotusCraft.Bomb.Fast",
            "LotusCraft.Bomb.Increase",
            "LotusCraft.Bomb.Attack",
            "LotusCraft.Bomb.Revive",
            "LotusCraft.Bomb.TownPortal",
        };

        public const string StandardCOM = "LotusCraft.COM.StandardCOM";

        protected BattleMission()
        {
            TheNumberOfSelectableTeams = 2;
            TheNumberOfMaximumSelectablePlayersInTeam = 1;
        }

        public override string[] GetSelectableFactions()
        {
            return AllFactions;
        }

        public override string[] GetEnableFactions()
        {
            return AllFactions;
        }

        public override string[] GetSelectableMaps()
        {
            return new string[] { PlainMap };
        }

        public override string[] GetSelectableBombs()
        {
            return AllBombs;
        }

        /// <summary>
        /// The computer player of each faction, by the faction's full name.
        /// </summary>
        public override Dictionary<string, string> GetCOMs()
        {
            return AllFactions.ToDictionary(faction => faction, faction => StandardCOM);
        }

        public override IEnumerable Update(IWorld world)
        {
            PlaceStartingForces(world);
            yield return null;
            foreach (var step in Play(world))
            {
                yield return step;
            }
            foreach (var step in JudgeUntilEnd(world))
            {
                yield return step;
            }
            OnEnded(world);
        }

        /// <summary>
        /// What the mission does between the start and the judging (a story's dialogue).
        /// </summary>
        protected virtual IEnumerable Play(IWorld world)
        {
            yield break;
        }

        /// <summary>
        /// Called once, after the winner is known.
        /// </summary>
        protected virtual void OnEnded(IWorld world)
        {
        }

        protected static IEnumerable<IFaction> Players(IWorld world)
        {
            return world.Factions.Where(f => f != null && !f.IsNeutral && f.Parameter is FactionBase);
        }

        /// <summary>
        /// The start of a faction, in field coordinates: the centre of the map area named
        /// "Start" and the faction's index, else a corner of the map.
        /// </summary>
        public static Vector2D StartPosition(IWorld world, IFaction faction)
        {
            var name = "Start" + faction.Index;
            var areas = world.AllPurposeArea ?? new Area[0];
            var area = areas.OfType<AreaRectangle>().FirstOrDefault(a => a.Name == name);
            if (area != null)
            {
                return new Vector2D((area.Start.X + area.End.X + 1) * Def.MapTipLengthOnField / 2f, (area.Start.Y + area.End.Y + 1) * Def.MapTipLengthOnField / 2f);
            }
            int count = world.Map.Count;
            int near = 10;
            int far = count - 10;
            int[][] corners = new int[][] { new int[] { near, near }, new int[] { far, far }, new int[] { far, near }, new int[] { near, far } };
            var corner = corners[faction.Index % corners.Length];
            return new Vector2D(corner[0] * Def.MapTipLengthOnField, corner[1] * Def.MapTipLengthOnField);
        }

        /// <summary>
        /// Every faction starts with its headquarters and three workers.
        /// </summary>
        protected virtual void PlaceStartingForces(IWorld world)
        {
            foreach (var faction in Players(world))
            {
                var names = FactionBase.NamesOf(faction);
                var start = StartPosition(world, faction);
                int gridX = (int)(start.X / Def.MapTipLengthOnField);
                int gridY = (int)(start.Y / Def.MapTipLengthOnField);
                var headquarters = world.BuildingManager.Create(names.Headquarters, faction, gridX, gridY, Def.ProgressMax, faction);
                if (headquarters != null)
                {
                    for (int i = 0; i < StartingWorkers; i++)
                    {
                        world.PutUnitAroundBuilding(faction, names.Worker, headquarters);
                    }
                }
                faction.MoveScreenPosition(start);
            }
        }

        protected static bool HasBuildings(IWorld world, IFaction faction)
        {
            return world.BuildingManager.GetBuildings(b => b.Faction == faction).Any();
        }

        /// <summary>
        /// Each frame: a faction without buildings loses; when one team is left, it wins.
        /// </summary>
        protected static IEnumerable JudgeUntilEnd(IWorld world)
        {
            while (true)
            {
                var players = Players(world).ToArray();
                foreach (var faction in players)
                {
                    if (faction.State == FactionState.Normal && !faction.DoesNotLose && !HasBuildings(world, faction))
                    {
                        faction.Lose();
                    }
                }
                var standing = players.Where(f => f.State != FactionState.Lose).ToArray();
                if (standing.Select(f => f.Team).Distinct().Count() <= 1)
                {
                    foreach (var faction in standing)
                    {
                        faction.Win();
                    }
                    yield break;
                }
                yield return null;
            }
        }
    }
}
