/*
 * Models unit training for a building. Each ProductionQueueElement fixes its resource costs and
 * any unique-unit registration when it is constructed, then gathers time through Update. Once
 * IsCompeted reports that the making time is reached and the kind cap is not hit, OnCompleted
 * places the units and sends them along the rally points. ActionQueue keeps the elements in order
 * and advances only the front one, plus the second when both allow concurrent production, and it
 * removes an element only after OnCompleted succeeds. Cancelling an element, or having it refused
 * in ActionQueue.Add, runs OnCanceled, which refunds the four costs and releases the unique
 * registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    internal class ProductionQueueElement : ActionQueueElement
    {
        /// <summary>
        /// Production ticks gathered so far; compared against unitParameter.MakingTime to decide
        /// completion and progress.
        /// </summary>
        protected int time;

        protected UnitParameter unitParameter;
        /// <summary>
        /// Built once at the end of the constructor; stays null when the unit has no select-button
        /// texture.
        /// </summary>
        private ButtonCoreMember<IBuilding> button;


        public override ButtonCoreMember<IBuilding> Button
        {
            get { return button; }
        }

        /// <summary>
        /// Looks up the unit parameter by name and copies four cost slots from either Costs or
        /// InitCosts, depending on what the unit manager's DontUseInitCost returns. It then
        /// registers a unique unit as being created. An unknown name throws NotFoundException
        /// before any registration happens.
        /// </summary>
        public ProductionQueueElement(string representedName, IBuilding building, string name ,int uniqueID)
            : base(representedName, building,  name, uniqueID)
        {
            UnitParameter param = faction.GetUnitParameter(name);
            if (param != null)
            {
                unitParameter = param;

                if (faction.World.UnitManager.DontUseInitCost(faction, name))
                {
                    for (int i = 0; i < 4; i++)
                        costs[i] = unitParameter.Costs[i];
                }
                else
                {
                    for (int i = 0; i < 4; i++)
                        costs[i] = unitParameter.InitCosts[i];
                }
                if (unitParameter.IsUnique)
                    faction.World_.UnitManager_.RegistCreatingUniqueUnit(building.Faction.Index, name);
            }
            else
                throw new NotFoundException("{0} : {1} : {2} が見つかりません。", building.GetType().FullName, faction.Name, name);

            // Must run after unitParameter is set, because the button texture and the kind ID are
            // looked up through it.
            button = GetButton();
        }

        /// <summary>
        /// Counts queued elements whose button has the same UniqueIDofQueueKind, and allows the add
        /// while that count stays below MaximumExistsInQueue. With a limit of 2, one matching
        /// entry makes Skip(1) empty and passes, while two do not.
        /// </summary>
        public override bool CanAddQueue(ActionQueue willBeQueue)
        {
            return willBeQueue.
                Where(queue => queue.Button != null && Button != null && queue.Button.Parameter.UniqueIDofQueueKind == Button.Parameter.UniqueIDofQueueKind).
                    Skip(unitParameter.MaximumExistsInQueue - 1).IsEmpty() == true;
            
        }

        /// <summary>
        /// Speed is added as is, so a speed of 3 advances production by three ticks per call.
        /// </summary>
        public override void Update(int speed) {
            time += speed;
        }

        /// <summary>
        /// Returning false leaves the element at the queue front, so ActionQueue.Update tries
        /// creation again on later ticks.
        /// </summary>
        public override bool OnCompleted()
        {
            return CreateUnit();
        }

        /// <summary>
        /// Places ConcurrentProductions units one at a time near zx cast to Building, then gives
        /// each one orders toward the rally points. It places nothing and returns false when free
        /// supply cannot hold the whole batch.
        /// </summary>
        protected bool CreateUnit()
        {
            // Supply is checked for the whole batch up front: PopulationWeight 2 with
            // ConcurrentProductions 3 needs a FreeSupply of at least 6.
            if (unitParameter != null && faction.FreeSupply >= unitParameter.PopulationWeight * unitParameter.ConcurrentProductions)
            {
                IUnit unit = null;
                bool placedAny = false;

                // unit is reused on every pass; placedAny records whether any placement in the
                // batch succeeded, and the return value and the unique release below depend on it.
                for (int i = 0; i < unitParameter.ConcurrentProductions; i++)
                {
                    UnitParameter param = unitParameter;
                    Building building = (zx as Building);
                    building.RallyPoint.CheckRemoved();
                    // Only the first rally point decides where the unit is placed. A targeted
                    // point uses the target's current position, an untargeted point uses its
                    // TargetPosition, and a disabled rally passes a null target. Each branch
                    // writes its own code to AddPopLog.
                    if ((zx as Building).RallyPoint.Enable)
                    {
                        var point = building.RallyPoint.Points.FirstOrDefault();
                        if (point.Target != null)
                        {
                            (zx as Building).World.AddPopLog(new Tuple<int, int, int, int, int, int, int, Tuple<int>>(100,
                                building.Index, (int)point.Target.Pos.X, (int)point.Target.Pos.Y, 0, 0, 0, Tuple.Create(0)));
                            PutUnit(
                                faction, param, zx, new Vector2D((int)point.Target.Pos.X, (int)point.Target.Pos.Y), out unit);
                        }
                        else
                        {
                            (zx as Building).World.AddPopLog(new Tuple<int, int, int, int, int, int, int, Tuple<int>>(101,
                                building.Index, (int)point.TargetPosition.X, (int)point.TargetPosition.Y, 0, 0, 0, Tuple.Create(0)));
                            PutUnit(
                                faction, param, zx, new Vector2D(point.TargetPosition.X, point.TargetPosition.Y), out unit);
                        }
                    }
                    else
                    {
                        (zx as Building).World.AddPopLog(new Tuple<int, int, int, int, int, int, int, Tuple<int>>(102, 
                            building.Index, 0, 0, 0, 0, 0, Tuple.Create(0)));
                        PutUnit(
                            faction, param, zx, null, out unit);
                    }

                    placedAny |= unit != null;

                    // Orders are given only to a unit that was actually placed; a failed placement
                    // goes straight to the next pass.
                    if (unit != null)
                    {
                        Building building2 = (zx as Building);
                        building2.RallyPoint.CheckRemoved();
                        if (building2.RallyPoint.Enable)
                        {
                            // A farmer whose rally points include a building that still requires
                            // workers gets its own dispatch, and continue then skips the general
                            // dispatch.
                            if (param.IsFarmer)
                            {
                                if (building2.RallyPoint.Points.Any(a => a.Target is Building && (a.Target as Building).WorkerCountRequired > 0))
                                {
                                    // Picks the building point with fewer workers than required
                                    // and the lowest current WorkerCount. It is null when every
                                    // such building is already full, and then no building point
                                    // gets an order.
                                    var point = building2.RallyPoint.Points.
                                        Where(a => a.Target is Building && (a.Target as Building).WorkerCountRequired > 0).
                                            Where(a => (a.Target as Building).WorkerCountRequired > (a.Target as Building).WorkerCount).
                                                OrderBy(a => (a.Target as Building).WorkerCount).FirstOrDefault();

                                    // Walks every rally point in order. Unit targets, resource
                                    // targets and plain positions always get an order, but a
                                    // building target gets one only when it is the chosen point,
                                    // so a farmer is sent to at most one building.
                                    for (int cnt = 0; cnt < building2.RallyPoint.Points.Count; cnt++)
                                    {
                                        RallyPoint.Point point2 = building2.RallyPoint.Points[cnt];
                                        if (point2.Target != null)
                                        {
                                            var unit_tmp = point2.Target as Unit;
                                            var building_tmp = point2.Target as Building;
                                            var resource_tmp = point2.Target as Resource;

                                            if (unit_tmp != null)
                                            {
                                                faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, unit_tmp, true);
                                            }
                                            else if (building_tmp != null)
                                            {
                                                if (point != null && ReferenceEquals(point2, point))
                                                {
                                                    faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, building_tmp, true);
                                                }
                                            }
                                            else if (resource_tmp != null)
                                            {
                                                faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, resource_tmp, true);
                                            }
                                        }
                                        else
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(point2.TargetPosition.X, point2.TargetPosition.Y), true);
                                        }
                                    }
                                    // Skips the unique and general dispatch below so the farmer is
                                    // not given orders twice.
                                    continue;
                                }
                            }
                            // Unique units get orders for unit targets, plain positions, and
                            // buildings that require a worker neither to stay nor to touch.
                            // Resource targets get no order in this branch.
                            if (param.IsUnique)
                            {
                                foreach (RallyPoint.Point point in building2.RallyPoint.Points)
                                {
                                    if (point.Target != null)
                                    {
                                        var unit_tmp = point.Target as Unit;
                                        var building_tmp = point.Target as Building;

                                        if (unit_tmp != null)
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, unit_tmp, true);
                                        }
                                        else if (building_tmp != null &&
                                            !building_tmp.Parameter.DoesRequireWorkerToStay &&
                                            !building_tmp.Parameter.DoesRequireWorkerToTouch)
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, building_tmp, true);
                                        }
                                    }
                                    else
                                    {
                                        faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(point.TargetPosition.X, point.TargetPosition.Y), true);
                                    }
                                }
                            }
                            else
                            {
                                // All other units follow every rally point, whatever kind of
                                // target it has.
                                foreach (RallyPoint.Point point in building2.RallyPoint.Points)
                                {
                                    if (point.Target != null)
                                    {
                                        var unit_tmp = point.Target as Unit;
                                        var building_tmp = point.Target as Building;
                                        var resource_tmp = point.Target as Resource;

                                        if (unit_tmp != null)
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, unit_tmp, true);
                                        }
                                        else if (building_tmp != null)
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, building_tmp, true);
                                        }
                                        else if (resource_tmp != null)
                                        {
                                            faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, resource_tmp, true);
                                        }
                                    }
                                    else
                                    {
                                        faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(point.TargetPosition.X, point.TargetPosition.Y), true);
                                    }
                                }
                            }
                        }
                    }
                }

                // Releases the registration made in the constructor only when a unit was placed; a
                // failed batch keeps it for the next attempt.
                if (placedAny && unitParameter.IsUnique)
                    faction.World_.UnitManager_.RemoveCreatingUniqueUnit(zx.Faction.Index, unitParameter.GetType().FullName);
                return placedAny;
            }
            return false;
        }

        /// <summary>
        /// Places the unit through Utl.PutUnitAroundBuilding using the type name of the element's
        /// unitParameter. Records its kind on the faction's created list only when placement
        /// succeeded.
        /// </summary>
        private void PutUnit(Faction faction, UnitParameter param, IBuilding building, Vector2D? target, out IUnit unit)
        {
            unit = Utl.PutUnitAroundBuilding(faction.World_,
                faction, unitParameter.GetType().FullName, building, null, target);
            if (unit != null)
                faction.AddKindIDOnCreatedListForGame(unit);
        }

        /// <summary>
        /// Refunds all four cost slots fixed in the constructor and releases a pending unique
        /// registration. Then sets the wait_enqueue_auto_production_key user value on zx to 0,
        /// adding the key when it is absent.
        /// </summary>
        public override void OnCanceled() {
            for (int i = 0; i < 4; i++)
                faction.IncResource(i, costs[i]);

            if (this.unitParameter.IsUnique)
                this.faction.World_.UnitManager_.RemoveCreatingUniqueUnit(this.zx.Faction.Index, (this.unitParameter).GetType().FullName);

            if (this.zx.UserValues.ContainsKey("wait_enqueue_auto_production_key"))
                this.zx.UserValues["wait_enqueue_auto_production_key"] = 0;
            else
                this.zx.UserValues.Add("wait_enqueue_auto_production_key", 0);
        }

        /// <summary>
        /// Completes only when time has reached MakingTime and the faction's count for this kind is
        /// below MaximumExists. A MaximumExists of 0, or a missing parameter, keeps the element
        /// waiting. For example, with MaximumExists 5 and five units already existing, it stays
        /// incomplete even after the timer ends.
        /// </summary>
        public override bool IsCompeted() {
            if (unitParameter != null)
            {
                if (unitParameter.MakingTime > time) return false;
                if (unitParameter.MaximumExists == 0) return false;
                int kindUnitNum;
                if (faction.UnitCountByKinds.TryGetValue(unitParameter.GetType().FullName, out kindUnitNum))
                {
                    if (kindUnitNum >= unitParameter.MaximumExists) return false;
                }
            }
            else
                return false; // xml の読み込みおかしいかな

            return true; // 湧かせられるはず
        }

        public override float GetProgress()
        {
            if (unitParameter != null)
            {
                // Clamped at 100 once time reaches MakingTime; otherwise, for example, time 30 out
                // of MakingTime 120 gives 25.
                if (unitParameter.MakingTime <= time) return 100;
                return ((float)time) / unitParameter.MakingTime * 100;
            }
            return 0;
        }

        private umw.Texture GetButtonTexture()
        {
            if (unitParameter != null)
            {
                UserButtonParameter<IUnit> param = faction.GetUnitSelectButtonParameter(unitParameter.GetType().FullName);
                return param.Texture;
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is no texture. Otherwise it wraps a queue button whose text is
        /// rebuilt from GetProgress on each call, so the label follows progress, and whose kind ID
        /// comes from the faction.
        /// </summary>
        private ButtonCoreMember<IBuilding> GetButton()
        {
            umw.Texture texture = GetButtonTexture();
            if (texture != null)
            {
                UserButtonParameter<IBuilding> param_building = new NotUseUniqueIDUserButtonParameter<IBuilding>();
                param_building.SetParameter(
                    new QueueButtonParameter<IBuilding>(_ =>
                    {
                        return new ColorTextLine[] { representedName + (GetProgress().ToString("##0.").PadLeft(5) + "%") };
                    },
                    faction.GetUnitKindID(unitParameter.GetType().FullName)
                ));
                param_building.ChangeTexture(GetButtonTexture());
                return new ButtonCoreMember<IBuilding>(param_building);
            }
            return null;
        }
    }
    /// <summary>
    /// Sets concurrentlyProduceable so that ActionQueue.Update may advance this element alongside
    /// another concurrent element at the front.
    /// </summary>
    internal class MultiProductionQueueElement : ProductionQueueElement
    {
        public MultiProductionQueueElement(string representedName, IBuilding building, string name, int uniqueID)
            : base(representedName, building, name, uniqueID)
            {
                concurrentlyProduceable = true;
            }
    }
    /// <summary>
    /// Keeps elements in a linked list for their order and in a dictionary by UniqueID for cancel
    /// lookups; Add, Cancel and Update keep both in step.
    /// </summary>
    internal class ActionQueue : IEnumerable<ActionQueueElement>
    {
        private LinkedList<ActionQueueElement> actionQueueList;
        private Dictionary<int, ActionQueueElement> uniqueIDtoQueue = new Dictionary<int, ActionQueueElement>();

        public ActionQueue()
        {
            actionQueueList = new LinkedList<ActionQueueElement>();
        }

        /// <summary>
        /// Advances the front element, and also the second when both are concurrently produceable.
        /// Elements stay queued until OnCompleted returns true.
        /// </summary>
        public void Update(int speed)
        {
            if (actionQueueList.IsEmpty()) return;
            var frontnode = actionQueueList.First;
            if (frontnode != null)
            {
                var front = frontnode.Value;
                if (front != null)
                {
                    front.Update(speed);
                    if (front.IsCompeted())
                    {
                        if (front.OnCompleted())
                        {
                            uniqueIDtoQueue.Remove(front.UniqueID);
                            // After RemoveFirst, the removed node's Next is null, so a second
                            // concurrent element is not advanced in the same tick that its
                            // predecessor finished.
                            actionQueueList.RemoveFirst();
                        }
                    }
                    
                    // 同時並行生産可能
                    if (front.ConcurrentlyProduceable)
                    {
                        var nextnode = frontnode.Next;
                        if (nextnode != null)
                        {
                            var next = nextnode.Value;
                            if (next != null && next.ConcurrentlyProduceable)
                            {
                                next.Update(speed);
                                if (next.IsCompeted())
                                {
                                    if (next.OnCompleted())
                                    {
                                        uniqueIDtoQueue.Remove(next.UniqueID);
                                        actionQueueList.Remove(nextnode);
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 最初かは要素だと現在進行形で進行して居るので取り消された時点で資源を全部返す事にする。
        /// </summary>
        public void Cancel(int uniqueID)
        {
            // Unknown IDs are ignored. OnCanceled runs before removal, which refunds the element's
            // costs.
            if (uniqueIDtoQueue.ContainsKey(uniqueID))
            {
                uniqueIDtoQueue[uniqueID].OnCanceled();
                actionQueueList.Remove(uniqueIDtoQueue[uniqueID]);
                uniqueIDtoQueue.Remove(uniqueID);
            }
        }

        /// <summary>
        /// A duplicate UniqueID makes Dictionary.Add throw before the list changes. A refused
        /// element gets OnCanceled, which refunds its costs and releases its unique registration.
        /// </summary>
        public void Add(ActionQueueElement queue) {
            if (queue.CanAddQueue(this)) {
                uniqueIDtoQueue.Add(queue.UniqueID, queue);
                actionQueueList.AddLast(queue); 
            }
            else
                queue.OnCanceled();
        }

        public IEnumerator<ActionQueueElement> GetEnumerator() {
            return actionQueueList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
