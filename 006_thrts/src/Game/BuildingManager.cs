/*
 * Owns every building of the world through three structures kept in step: a slot list indexed by
 * building Index with freed slots recycled, a unique-ID dictionary, and per-faction, per-kind
 * lists. Create fills all three. Update empties them for buildings queued by AddRemovingQueue and
 * also retires view-range controllers after a 60-step delay. Init must run first with the faction
 * count, because registration and per-faction lookups index a dictionary keyed 0 to count-1.
 * Attack orders can be shared between buildings and are kept in a list that CheckOrders prunes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using Collision;

namespace thrts.Game
{
    /// <summary>
    /// 建物を管理します (UnitManager の建物版)。作成と削除、ID と勢力・種類からの検索、
    /// 建てられる場所の判定、集結地点と攻撃の指示、毎フレームの更新と描画を行います。
    /// </summary>
    class BuildingManager : IBuildingManager
    {
        /// <summary>
        /// Returns the same list that Draw refills, not a copy; it holds only buildings whose Draw
        /// returned non-null.
        /// </summary>
        public ICollection<Building> DrawnBuildings { get { return drawnBuildings; } }

        /// <summary>
        /// The raw slot list, including the null slots of removed buildings.
        /// </summary>
        internal IList<Building> BuildingsInternal { get { return buildings; } }

        public World World { get; private set; }

        private List<Building> buildings = new List<Building>();

        private Queue<Building> removingQueue = new Queue<Building>();

        /// <summary>
        /// Indexes of slots emptied in Update; Create reuses them first-in first-out before growing
        /// the list.
        /// </summary>
        private Queue<int> emptyIndex = new Queue<int>();

        private Dictionary<int, Building> uniqueIDtoBuilding = new Dictionary<int, Building>();

        /// <summary>
        /// Maps faction index to kind ID to buildings; inner lists can still hold buildings whose
        /// Exists is false until Update unregisters them.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<Building>>> factionToKindToBuildings
            = new Dictionary<int, Dictionary<int, List<Building>>>();

        /// <summary>
        /// Attack orders created by SelectTarget, one per call however many buildings share it.
        /// </summary>
        private LinkedList<BuildingOrder> orders = new LinkedList<BuildingOrder>();

        private List<Building> drawnBuildings = new List<Building>();

        /// <summary>
        /// Sixty buckets form a delay line: new controllers go into the last bucket, and each
        /// Update shifts every bucket one step toward index 0, where they are removed.
        /// </summary>
        List<ViewRangeController>[] removingViewRangeControllers;

        public BuildingManager(World world)
        {
            this.World = world;

            removingViewRangeControllers = new List<ViewRangeController>[60];
            for (int i = 0; i < 60; i++)
            {
                removingViewRangeControllers[i] = new List<ViewRangeController>();
            }
        }

        public void Init(int factionCount)
        {
            // Uses Add, so calling Init again with overlapping indexes throws; a building whose
            // faction index lies outside 0..factionCount-1 makes RegistToFaction throw.
            Enumerable.Range(0, factionCount).ForEach(a =>
                {
                    factionToKindToBuildings.Add(a, new Dictionary<int, List<Building>>());
                });
        }

        public IEnumerable<IBuilding> GetBuildings(Func<IBuilding, bool> predicate)
        {
            // Slots are null after removal and Exists can be false before it, so both are filtered
            // out ahead of the caller's predicate.
            return buildings.Where(a => a != null && a.Exists())
                .Where(predicate);
        }

        /// <summary>
        /// 全ての建物を取得する
        /// </summary>
        public IEnumerable<Building> GetAllBuildings()
        {
            return buildings.Where(a => a != null && a.Exists());
        }

        public Building GetBuildingWithUniqueID(int uniqueID)
        {
            // Throws KeyNotFoundException for an unknown or already removed ID;
            // TryGetBuildingWithUniqueID returns null instead.
            return uniqueIDtoBuilding[uniqueID];
        }

        public Building TryGetBuildingWithUniqueID(int uniqueID)
        {
            Building building = null;
            uniqueIDtoBuilding.TryGetValue(uniqueID, out building);
            return building;
        }

        public IEnumerable<Building> GetBuildingsWithFactionIDAndKindID(int factionID, int kindID)
        {
            List<Building> list;
            // An unknown faction index throws; an unknown kind just gives an empty sequence.
            if (factionToKindToBuildings[factionID].TryGetValue(kindID, out list))
            {
                return list.Where(a => a.Exists());
            }
            return Enumerable.Empty<Building>();
        }

        #region 建設場所の判定

        /// <summary>
        /// 建物の1チップについて、建てられるかどうかを調べます。
        /// 調べる順は、マップの外と建設禁止エリア、視界、坂、資源の上かどうか、進入禁止エリア、他のオブジェクト。
        /// </summary>
        public BuildingFailedCode GetCreatableAreaOnPoint(BuildingParameter buildingParam, int gridX, int gridY, IFaction faction)
        {
            var map = World.Map_;
            if (map.OutofMap(gridX, gridY)
                || map.MapFile.BuildingRestrictionArea.Any(a => a.Item1 == gridX && a.Item2 == gridY))
            {
                return BuildingFailedCode.OutOfArea;
            }
            if (buildingParam.IsBuildedInOnlyFieldOfVision && faction != null && !map.BeSeen(faction, gridX, gridY))
            {
                return BuildingFailedCode.OutOfFieldOfVision;
            }
            // Odd heights count as slopes: height 3 gives NotFlat, while height 4 passes.
            if (!buildingParam.IsBuiltOnRamp && map.GetHeight(gridX, gridY) % 2 == 1)
            {
                return BuildingFailedCode.NotFlat;
            }

            var tip = new umw.Point2D(gridX, gridY);
            // Units are dropped from the obstacles, so they never block placement here.
            var obstacles = World.GetObstacleFromMapTip(tip, 1, 2.0f).Where(a => !(a is Unit)).ToArray();
            bool onResource = buildingParam.EnableBuildingOnResourceKindSequence.Any();
            // When the parameter lists resource kinds, this tip must hold a resource of one of
            // those kinds; an empty list skips this rule.
            if (onResource && !obstacles.OfType<Resource>().Any(r => buildingParam.EnableBuildingOnResourceKindSequence.Contains(r.KindID)))
            {
                return BuildingFailedCode.NotOnResource;
            }
            if (World.HasUnselectableObstacleFromMapTip(tip, 1, 2.0f))
            {
                return BuildingFailedCode.HasObstacle;
            }
            // Remaining obstacles block the site unless they are resources tolerated by a
            // resource-bound building, or buildings that are still only planned, so one plan can
            // be placed over another.
            if (obstacles.Any(a => !(onResource && a is Resource)
                && !(a is Building && ((Building)a).State == BuildingStatus.ConstructionPlanned)))
            {
                return BuildingFailedCode.HasObstacle;
            }
            return BuildingFailedCode.None;
        }

        /// <summary>
        /// 中心のグリッド座標に建物が建てられるかどうか (全てのチップと平坦さ)。
        /// </summary>
        public bool IsCreatableArea(BuildingParameter buildingParam, int gridX, int gridY, IFaction faction = null)
        {
            // Size/2 rounds down, so odd sizes are centred and even sizes lean right and down:
            // Size 3 at x 10 covers 9..11, and Size 4 covers 8..11.
            int left = gridX - buildingParam.Size / 2;
            int top = gridY - buildingParam.Size / 2;
            for (int y = top; y < top + buildingParam.Size; y++)
            {
                for (int x = left; x < left + buildingParam.Size; x++)
                {
                    if (GetCreatableAreaOnPoint(buildingParam, x, y, faction) != BuildingFailedCode.None)
                    {
                        return false;
                    }
                }
            }
            // After every tip passes, the whole footprint must also be flat unless ramps are
            // allowed.
            return buildingParam.IsBuiltOnRamp || World.IsFlatFromMaptip(World.Map_, new umw.Point2D(gridX, gridY), buildingParam.Size);
        }

        public bool IsCreatableArea(BuildingParameter buildingParam, Point2D grid, IFaction faction = null)
        {
            return IsCreatableArea(buildingParam, grid.X, grid.Y, faction);
        }

        #endregion

        #region 作成と削除

        /// <summary>
        /// 建物を作ります。進捗 0 (建設予定) のときは建てられない場所なら作らずに null を返します。
        /// </summary>
        public IBuilding Create(BuildingParameter parameter, int gridX, int gridY, float progress, IFaction belongto)
        {
            // Null is the failure result throughout: a missing parameter, a reached kind limit, or
            // a blocked site for a plan.
            if (parameter == null)
            {
                return null;
            }

            var _belongto = (Faction)belongto;
            string kindName = parameter.GetType().FullName;
            // Counts are keyed by the parameter's type name, and a kind with no count yet gets no
            // limit; with MaximumExists 1 and a count of 1, a second building is refused.
            if (_belongto.BuildingCountByKinds.ContainsKey(kindName) && _belongto.BuildingCountByKinds[kindName] >= parameter.MaximumExists)
            {
                return null;
            }
            // Only plans (progress 0 or less) are checked for placement; a building created with
            // progress already made is placed without checks.
            if (progress <= 0 && !IsCreatableArea(parameter, gridX, gridY, belongto))
            {
                return null;
            }

            int id = 0;
            // A recycled index keeps the list from growing; otherwise a null placeholder reserves
            // the new index until the building is stored.
            if (emptyIndex.Count > 0)
            {
                id = emptyIndex.Dequeue();
            }
            else
            {
                id = buildings.Count;
                buildings.Add(null);
            }

            int uniqueID = World.GetUniqueID();

            var building = new Building(this.World, id, uniqueID, parameter, gridX, gridY, belongto, progress);

            uniqueIDtoBuilding.Add(uniqueID, building);
            buildings[id] = building;
            RegistToFaction(building);

            return building;
        }

        public IBuilding Create(string parameter, IFaction camp, int gridX, int gridY, float progress = 0f, IFaction belongto = null)
        {
            if (belongto == null)
            {
                belongto = camp;
            }
            // The parameter is looked up through camp, and ownership falls back to camp when
            // belongto is null.
            return Create(camp.GetBuildingParameter(parameter), gridX, gridY, progress, belongto);
        }

        void RegistToFaction(Building building)
        {
            var kinds = factionToKindToBuildings[building.Faction.Index];
            if (!kinds.ContainsKey(building.KindID))
            {
                kinds.Add(building.KindID, new List<Building>());
            }
            kinds[building.KindID].Add(building);
        }

        void UnregistFromFaction(Building building)
        {
            List<Building> list;
            if (factionToKindToBuildings[building.Faction.Index].TryGetValue(building.KindID, out list))
            {
                list.Remove(building);
            }

            //選択していたら解除
            if (building.Faction.Index == this.World.UIScene.ViewStatus.Faction.Index)
            {
                this.World.UIScene.ViewStatus.RemoveFromSelectedList(new Building[] { building });
            }
        }

        public void AddRemovingQueue(Building building)
        {
            if (building.ViewRangeController != null)
            {
                // The controller goes into the newest bucket, so its vision lasts about 60 Update
                // calls after the building is queued.
                removingViewRangeControllers.Last().Add(building.ViewRangeController);
            }
            // The building stays in every lookup until the next Update processes this queue.
            removingQueue.Enqueue(building);
        }

        public void AddBulletHitViewRangeController(IFaction faction, Building attacker)
        {
            // Reveals an area at the attacker's tip to the given faction, and it is retired
            // through the same 60-step delay.
            ViewRangeController controller = new ViewRangeController(this.World, faction, 32, attacker.MaptipPos, true);

            removingViewRangeControllers.Last().Add(controller);
        }

        #endregion

        #region 毎フレーム

        public void CalculateStatus()
        {
            foreach (Building building in buildings)
            {
                if (building != null && building.Exists())
                {
                    building.CalculateStatus();
                }
            }
        }

        public void CheckOrders()
        {
            // The next node is saved before Remove, because a removed node no longer links into
            // the list.
            LinkedListNode<BuildingOrder> current = orders.First;
            while (current != null)
            {
                if (!current.Value.IsValid())
                {
                    LinkedListNode<BuildingOrder> next = current.Next;
                    orders.Remove(current);
                    current = next;
                }
                else
                {
                    current = current.Next;
                }
            }
        }

        public void Update()
        {
            // removingViewRangeControllers[i + 1]からremovingViewRangeControllers[i]に移動させて
            // 60フレーム分の遅延をセットする。
            foreach (ViewRangeController controller in removingViewRangeControllers[0])
            {
                controller.Remove();
            }
            for (int i = 0; i < 59; i++)
            {
                removingViewRangeControllers[i].Clear();
                removingViewRangeControllers[i].AddRange(removingViewRangeControllers[i + 1]);
            }
            removingViewRangeControllers.Last().Clear();

            // Teardown order: vanish, drop the ID, unregister (which may touch the UI selection),
            // clear the slot, then recycle its index for Create.
            foreach (Building building in removingQueue)
            {
                building.BeVanished();
                uniqueIDtoBuilding.Remove(building.UniqueID);
                UnregistFromFaction(building);
                buildings[building.Index] = null;
                emptyIndex.Enqueue(building.Index);
            }
            removingQueue.Clear();
        }

        public void Draw()
        {
            // Rebuilt from scratch on each call, so DrawnBuildings reflects only the latest Draw.
            drawnBuildings.Clear();

            foreach (Building building in buildings)
            {
                if (building != null && building.Exists())
                {
                    if (building.Draw() != null)
                    {
                        drawnBuildings.Add(building);
                    }
                }
            }
        }

        public void DrawMiniMap()
        {
            for (int i = 0; i < buildings.Count; i++)
            {
                // Unlike Draw, this skips only null slots; Exists is not checked here.
                if (buildings[i] != null)
                {
                    buildings[i].DrawMiniMap();
                }
            }
        }

        #endregion

        #region 指示

        IEnumerable<Building> FromUniqueIDs(IEnumerable<int> uniqueID)
        {
            // Unknown, removed or non-existing IDs are dropped silently, so the order applies to
            // the rest.
            return uniqueID.Select(TryGetBuildingWithUniqueID).Where(a => a != null && a.Exists());
        }

        /// <summary>
        /// 座標を集結地点にする
        /// </summary>
        public void SelectTarget(IEnumerable<int> uniqueID, Vector2D target, bool isAppend)
        {
            SelectTarget(FromUniqueIDs(uniqueID), target, isAppend);
        }

        public void SelectTarget(IEnumerable<IBuilding> buildings, Vector2D target, bool isAppend)
        {
            foreach (Building building in buildings.OfType<Building>())
            {
                building.RallyPoint.SetTarget(target, isAppend);
            }
        }

        public void SelectTarget(IEnumerable<int> uniqueID, Unit target, bool isAppend)
        {
            // The cast selects the ITargetObject overload instead of this one.
            SelectTarget(FromUniqueIDs(uniqueID), (ITargetObject)target, isAppend);
        }

        public void SelectTarget(IEnumerable<int> uniqueID, Building target, bool isAppend)
        {
            SelectTarget(FromUniqueIDs(uniqueID), (ITargetObject)target, isAppend);
        }

        public void SelectTarget(IEnumerable<int> uniqueID, Resource target, bool isAppend)
        {
            SelectTarget(FromUniqueIDs(uniqueID), (ITargetObject)target, isAppend);
        }

        /// <summary>
        /// オブジェクトをターゲットにする。攻撃できる建物は敵を攻撃し、それ以外はそのオブジェクトを集結地点にする。
        /// </summary>
        public void SelectTarget(IEnumerable<IBuilding> buildings, ITargetObject target, bool isAppend)
        {
            // One attack order is shared by every attacking building in this call and is added to
            // orders once, after the loop.
            BuildingOrderAttack attack = null;
            foreach (Building building in buildings.OfType<Building>())
            {
                // Attack needs a target with a faction on another team and a building with
                // Crenelle above 0; a target with null Faction, an ally, or a building with
                // Crenelle 0 gets the target as its rally point instead.
                if (target.Faction != null && !World.IsSameTeam(building.Faction, target.Faction) && building.Crenelle > 0)
                {
                    if (attack == null)
                    {
                        attack = new BuildingOrderAttack(target);
                    }
                    building.AddOrder(attack, isAppend);
                }
                else
                {
                    building.RallyPoint.SetTarget(target, isAppend);
                }
            }
            if (attack != null)
            {
                orders.AddLast(attack);
            }
        }

        public void ReleaseSelectedUnit(int buildingUniqueID, IEnumerable<int> unitUniqueIDs)
        {
            var building = TryGetBuildingWithUniqueID(buildingUniqueID);
            if (building != null && building.Exists())
            {
                // Unit IDs are handed to the building one at a time, in order.
                unitUniqueIDs.ForEach(building.ReleaseSelectedUnit);
            }
        }

        //選択した中から、搭載されているものを全て解除
        public void ReleaseAllUnit(IEnumerable<int> buildingUniqueIDs)
        {
            foreach (var building in FromUniqueIDs(buildingUniqueIDs))
            {
                building.ReleaseAllUnit();
            }
        }

        #endregion
    }
}
