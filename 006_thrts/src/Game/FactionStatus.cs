/*
 * Tracks what one faction's player has selected and where their camera looks. The selection entry
 * points (a click, a drag rectangle, a control-group key, a shortcut by kind, or stepping through
 * Faction.NeetFarmer and Faction.NeetSoldire) all end in SetSelectedObjects. That method keeps
 * only the faction's own visible objects, sorts them, picks a focused kind, and leaves either
 * units or buildings selected, never both. The one-object overload also decides, through
 * SetSingleSelect, which object becomes SingleSelectObject. Control groups live in GroupedUnits
 * and GroupedBuildings, and registerListOnUnit and registerListOnBuilding record each object's key
 * so registering or appending can first pull the object out of its old group.
 */
namespace thrts.Game
{
    using System;

    using System.Collections.Generic;
    using System.Linq;
    using umw;
    using umw.Def;

    internal class FactionStatus
    {
        /// <summary>
        /// Maps a unit's UniqueID to the grouping key it was last registered under; RegisterGroup
        /// and AppendGroup read it to find the group list a unit must leave before it joins
        /// another.
        /// </summary>
        private readonly Dictionary<int, umw.KeyCode> registerListOnUnit;

        /// <summary>
        /// Same mapping for buildings, read against GroupedBuildings.
        /// </summary>
        private readonly Dictionary<int, umw.KeyCode> registerListOnBuilding;

        public int? CurrentNeetFarmerUniqueID { get; set; }

        /// <summary>
        /// Top-left corner of the view in screen coordinates; the MoveScreenPosition overloads set
        /// it to a target point minus half the display size so the target lands in the centre.
        /// </summary>
        public Point2D ScreenPosition { get; set; }

        public Point2D ReplayScreenPosition { get; set; }

        public Faction Faction { get; private set; }

        /// <summary>
        /// The one object shown as inspected; it can be a resource or an enemy unit that never
        /// enters SelectedUnits. The list form of SetSelectedObjects clears it, and only
        /// SetSingleSelect sets it again, rejecting objects the faction cannot see.
        /// </summary>
        public ITargetObject SingleSelectObject { get; private set; }

        /// <summary>
        /// After SetSelectedObjects this is a materialised list of the faction's own visible units,
        /// sorted by SelectPriority and then KindID; it is empty whenever SelectedBuildings is not.
        /// </summary>
        public IEnumerable<Unit> SelectedUnits { get; private set; }

        /// <summary>
        /// The selected units sharing one KindID; the focus-changing methods move it from kind to
        /// kind along the sorted order.
        /// </summary>
        public IEnumerable<Unit> ForcusedUnits { get; private set; }

        /// <summary>
        /// Holds one list per configured grouping key, all created in the constructor.
        /// RegisterGroup and AppendGroup index it directly, so any other key throws
        /// KeyNotFoundException there, while SetGroupObject checks the key first.
        /// </summary>
        public Dictionary<umw.KeyCode, LinkedList<Unit>> GroupedUnits { get; private set; }

        /// <summary>
        /// Sorted like SelectedUnits, with completed buildings placed ahead of unfinished ones of
        /// the same kind; it is empty whenever SelectedUnits is not.
        /// </summary>
        public IEnumerable<Building> SelectedBuildings { get; private set; }

        public IEnumerable<Building> ForcusedBuildings { get; private set; }

        public Dictionary<umw.KeyCode, LinkedList<Building>> GroupedBuildings { get; private set; }

        /// <summary>
        /// While its IsTargetingMode is set, SetSingleSelect does nothing, and a plain
        /// SetSelectedObjects call with no usable units or buildings leaves the selection as it is.
        /// </summary>
        public EventTarget EventTarget { get; private set; }

        public FactionStatus(Faction faction)
        {
            this.Faction = faction;
            this.SelectedUnits = Enumerable.Empty<Unit>();
            this.ForcusedUnits = Enumerable.Empty<Unit>();
            this.SelectedBuildings = Enumerable.Empty<Building>();
            this.ForcusedBuildings = Enumerable.Empty<Building>();
            this.SingleSelectObject = null;
            this.GroupedUnits = new Dictionary<umw.KeyCode, LinkedList<Unit>>();
            this.GroupedBuildings = new Dictionary<umw.KeyCode, LinkedList<Building>>();
            // Keys equal to zero are skipped, and a key listed twice gets only one pair of lists.
            // Units and buildings share the same key set because both lists are added together.
            Config.Instance.GroupingKey
                .Where(key => key != 0)
                .Where(key => !this.GroupedUnits.ContainsKey(key))
                .ForEach(a =>
                    {
                        this.GroupedUnits.Add(a, new LinkedList<Unit>());
                        this.GroupedBuildings.Add(a, new LinkedList<Building>());
                    });

            this.registerListOnUnit = new Dictionary<int, umw.KeyCode>();
            this.registerListOnBuilding = new Dictionary<int, umw.KeyCode>();
            this.EventTarget = new EventTarget();
        }

        /// <summary>
        /// Dispatches on the runtime type, testing Resource first; an object of any other type
        /// leaves the selection untouched.
        /// </summary>
        public void RemoveFromSelectedList(ITargetObject obj)
        {
            Resource resource = obj as Resource;
            Unit unit = obj as Unit;
            Building building = obj as Building;

            if (resource != null)
            {
                this.RemoveFromSelectedList(resource);
            }
            else if (unit != null)
            {
                this.RemoveFromSelectedList(unit);
            }
            else if (building != null)
            {
                this.RemoveFromSelectedList(building);
            }
        }

        /// <summary>
        /// A resource matters only when it is the inspected object. The call with two nulls reaches
        /// the last branch of the list overload, which clears the whole selection unless targeting
        /// mode is on.
        /// </summary>
        public void RemoveFromSelectedList(Resource obj)
        {
            if (this.SingleSelectObject == obj)
            {
                this.SetSelectedObjects((Unit)null, (Building)null);
            }
        }

        /// <summary>
        /// Works through append mode, which toggles: appending units that are already selected
        /// removes them. Example: with A, B, C selected and B removed, Concat gives A, B, C, B, and
        /// Except of the intersection {B} leaves A, C. Duplicate UniqueIDs among the arguments make
        /// ToDictionary throw.
        /// </summary>
        public void RemoveFromSelectedList(params Unit[] obj)
        {
            if (this.SelectedUnits.Any())
            {
                bool hasUnit = false;
                Dictionary<int, Unit> dic = obj.ToDictionary(u => u.UniqueID);
                hasUnit = this.SelectedUnits.Any(u => dic.ContainsKey(u.UniqueID));
                if (hasUnit)
                {
                    // Only the units being removed are passed on; append mode drops them because
                    // they are already in SelectedUnits.
                    var selectedUnit = this.SelectedUnits.Where(u => dic.ContainsKey(u.UniqueID));
                    // SelectedBuildings is empty while units are selected, so this call reaches
                    // the unit branch.
                    this.SetSelectedObjects(selectedUnit, this.SelectedBuildings, true);

                    // The list overload clears SingleSelectObject, so a lone remaining unit is
                    // made the inspected object again here.
                    if (this.SelectedUnits.IsSingle())
                    {
                        this.SetSingleSelect(this.SelectedUnits.First(), null);
                    }
                }
            }
        }

        /// <summary>
        /// Building counterpart of the unit removal, using the same append toggle and the same
        /// single-survivor step.
        /// </summary>
        public void RemoveFromSelectedList(params Building[] obj)
        {
            if (this.SelectedBuildings.Any())
            {
                bool hasBuilding = false;
                Dictionary<int, Building> dic = obj.ToDictionary(b => b.UniqueID);
                hasBuilding = this.SelectedBuildings.Any(b => dic.ContainsKey(b.UniqueID));
                if (hasBuilding)
                {
                    var selectedBuilding = this.SelectedBuildings.Where(b => dic.ContainsKey(b.UniqueID));
                    this.SetSelectedObjects(this.SelectedUnits, selectedBuilding, true);

                    if (this.SelectedBuildings.IsSingle())
                    {
                        this.SetSingleSelect(null, this.SelectedBuildings.First());
                    }
                }
            }
        }

        /// <summary>
        /// Drops the inspected object once it no longer exists or its map tile is not seen by the
        /// faction; the selected lists are not touched.
        /// </summary>
        public void RemoveSingleSelectObjectInOutOfSight()
        {
            ITargetObject single = this.SingleSelectObject;
            if (single != null)
            {
                if (single.Exists())
                {
                    int x, y;
                    // Converts the world position to the map tile indices on which visibility is
                    // tracked.
                    this.Faction.World_.Map_.GetMapTipIndex(out x, out y, single.Pos.X, single.Pos.Y);
                    if (!this.Faction.World_.Map_.BeSeen(this.Faction, x, y))
                    {
                        this.SingleSelectObject = null;
                    }
                }
                else
                {
                    this.SingleSelectObject = null;
                }
            }
        }

        /// <summary>
        /// Removes each unit from the group list that its registry entry names, skipping units that
        /// were never registered. Only the list changes and the registry entry stays; RegisterGroup
        /// and AppendGroup cope with such entries, because removing a value a LinkedList does not
        /// hold does nothing.
        /// </summary>
        public void UnRegisterFromGroupedUnits(params Unit[] units)
        {
            units.Where(unit => this.registerListOnUnit.ContainsKey(unit.UniqueID))
                .Where(unit => this.GroupedUnits.ContainsKey(this.registerListOnUnit[unit.UniqueID]))
                .ForEach(unit => this.GroupedUnits[this.registerListOnUnit[unit.UniqueID]].Remove(unit));
        }

        public void UnRegisterFromGroupedBuildings(params Building[] buildings)
        {
            buildings.Where(building => this.registerListOnBuilding.ContainsKey(building.UniqueID))
                .Where(building => this.GroupedBuildings.ContainsKey(this.registerListOnBuilding[building.UniqueID]))
                .ForEach(building => this.GroupedBuildings[this.registerListOnBuilding[building.UniqueID]].Remove(building));
        }

        private void OnSettingForcusedUnit()
        {
        }

        private void OnSettingForcusedBuilding()
        {
        }

        /// <summary>
        /// Visibility is decided per map tile, not per object: the object counts as seen when the
        /// faction sees the tile that holds its position.
        /// </summary>
        public bool BeSeen(ITargetObject obj)
        {
            int x, y;
            this.Faction.World_.Map_.GetMapTipIndex(out x, out y, obj.Pos.X, obj.Pos.Y);
            return this.Faction.World_.Map_.BeSeen(this.Faction, x, y);
        }

        /// <summary>
        /// Picks the first non-null of unit, building and other object, and keeps the current
        /// SingleSelectObject when all three are null. The pick is then dropped if the faction
        /// cannot see it, so an enemy can be inspected only while it is in sight.
        /// </summary>
        private void SetSingleSelect(Unit selectedUnit, Building selectedBuilding, ITargetObject selectedOtherObjects = null)
        {
            if (!this.EventTarget.IsTargetingMode)
            {
                if (selectedUnit != null)
                {
                    this.SingleSelectObject = selectedUnit;
                }
                else if (selectedBuilding != null)
                {
                    this.SingleSelectObject = selectedBuilding;
                }
                else if (selectedOtherObjects != null)
                {
                    this.SingleSelectObject = selectedOtherObjects;
                }

                if (this.SingleSelectObject != null)
                {
                    if (!this.BeSeen(this.SingleSelectObject))
                    {
                        this.SingleSelectObject = null;
                    }
                }
            }
        }

        /// <summary>
        /// Single-object entry point used by clicks, shortcuts and the Neet stepping. Each object
        /// is wrapped in a one-element array or passed as null, so a click on a resource alone
        /// reaches the clearing branch of the list overload. The method then decides whether the
        /// object also becomes SingleSelectObject.
        /// </summary>
        public void SetSelectedObjects(Unit selectedUnit, Building selectedBuilding, ITargetObject selectedOtherObjects = null, bool isAppend = false)
        {
            // Captured before the call, because the list overload resets SingleSelectObject.
            ITargetObject preSingleObject = this.SingleSelectObject;

            this.SetSelectedObjects(
                (selectedUnit != null) ? new Unit[] { selectedUnit } : null,
                (selectedBuilding != null) ? new Building[] { selectedBuilding } : null,
                isAppend);

            // A plain call always sets the inspected object. When appending, it is set if the
            // resulting selection plus the extra object holds exactly one object. It is also set
            // if the appended unit or building left its list empty (toggled off, foreign or
            // unseen) and the previous inspected object was not of that type. Example:
            // shift-clicking an enemy unit with no units selected leaves SelectedUnits empty, so
            // the enemy becomes the inspected object.
            if (!isAppend
                || this.SelectedUnits.Concat<ITargetObject>(this.SelectedBuildings)
                       .EndWith(new ITargetObject[] { selectedOtherObjects }).ExceptNull().IsSingle()
                || (isAppend
                    && ((selectedUnit != null && ((!((preSingleObject != null) && preSingleObject is Unit)) && SelectedUnits.IsEmpty()))
                            || (selectedBuilding != null && ((!((preSingleObject != null) && (preSingleObject is Building))) && SelectedBuildings.IsEmpty())))))
            {
                this.SetSingleSelect(selectedUnit, selectedBuilding, selectedOtherObjects);
            }
        }

        /// <summary>
        /// A non-null units argument wins when buildings is null or empty, and a non-null buildings
        /// argument wins when units is null or empty. Both null or both non-empty fall through to
        /// the last branch. Each winning branch resets SingleSelectObject and empties the other
        /// type's lists.
        /// </summary>
        public void SetSelectedObjects(IEnumerable<Unit> selectedUnits, IEnumerable<Building> selectedBuildings, bool isAppend = false)
        {
            if (selectedUnits != null)
            {
                if (selectedBuildings == null || selectedBuildings.IsEmpty())
                {
                    this.SingleSelectObject = null;
                    this.SelectedBuildings = Enumerable.Empty<Building>();
                    this.ForcusedBuildings = Enumerable.Empty<Building>();
                    // Append concatenates the new own-faction visible units, then uses Except to
                    // remove every already-selected unit that was passed again, so a second
                    // shift-select deselects it. A plain call just filters the argument by faction
                    // and visibility.
                    this.SelectedUnits = isAppend ?
                        this.SelectedUnits.Concat(selectedUnits.Where(a => a.Faction.Index == this.Faction.Index).Where(this.BeSeen))
                            .Except(this.SelectedUnits.Intersect(selectedUnits.Where(u => u.Faction.Index == this.Faction.Index), (u1, u2) => u1.UniqueID == u2.UniqueID, u => u.UniqueID.GetHashCode()))
                        : selectedUnits
                            .Where(a => a.Faction.Index == this.Faction.Index).Where(this.BeSeen);
                    // Sorting places units by priority and kind, and the SkipWhile/TakeWhile runs
                    // in the focus methods rely on that order.
                    this.SelectedUnits = this.SelectedUnits.OrderBy(a => a.Parameter.SelectPriority).ThenBy(a => a.KindID);
                    Unit unit = this.SelectedUnits.FirstOrDefault();
                    if (unit != null)
                    {
                        if (isAppend)
                        {
                            // When appending, focus stays on the kind of the first previously
                            // focused unit that is still selected; otherwise it goes to the kind
                            // of the first unit in sorted order.
                            Unit preForcused = this.ForcusedUnits.Intersect(this.SelectedUnits, (u1, u2) => u1.UniqueID == u2.UniqueID, u => u.UniqueID.GetHashCode()).FirstOrDefault();
                            this.ForcusedUnits = (preForcused == null) ?
                                this.SelectedUnits.Where(u => unit.KindID == u.KindID)
                                : this.SelectedUnits.Where(u => (preForcused.KindID == u.KindID));
                        }
                        else
                        {
                            this.ForcusedUnits = this.SelectedUnits.Where(u => unit.KindID == u.KindID);
                        }
                    }
                    else
                    {
                        this.ForcusedUnits = Enumerable.Empty<Unit>();
                    }

                    // ToList fixes the lazy queries now; left lazy, they would rerun BeSeen and
                    // the faction filter on every read, and the result could change with
                    // visibility. Distinct removes repeats of the same instance.
                    this.SelectedUnits = this.SelectedUnits.Distinct().ToList();
                    this.ForcusedUnits = this.ForcusedUnits.Distinct().ToList();
                    this.OnSettingForcusedUnit();
                    return;
                }
            }

            if (selectedUnits == null || selectedUnits.IsEmpty())
            {
                if (selectedBuildings != null)
                {
                    this.SingleSelectObject = null;
                    this.SelectedUnits = Enumerable.Empty<Unit>();
                    this.ForcusedUnits = Enumerable.Empty<Unit>();
                    // Same toggle rule as for units, applied to buildings.
                    this.SelectedBuildings = isAppend
                        ? this.SelectedBuildings.Concat(
                                selectedBuildings.Where(a => a.Faction.Index == this.Faction.Index).Where(this.BeSeen)
                          )
                                .Except(this.SelectedBuildings.Intersect(selectedBuildings.Where(b => b.Faction.Index == this.Faction.Index), (b1, b2) => b1.UniqueID == b2.UniqueID, b => b.UniqueID.GetHashCode()))
                        : selectedBuildings.Where(a => a.Faction.Index == this.Faction.Index).Where(this.BeSeen);
                    // false sorts before true, so completed buildings come before unfinished ones
                    // of the same priority and kind.
                    this.SelectedBuildings = this.SelectedBuildings.OrderBy(a => a.Parameter.SelectPriority).
                                                ThenBy(a => a.KindID).ThenBy(a => !a.IsComplete);

                    Building building = this.SelectedBuildings.FirstOrDefault();
                    if (building != null)
                    {
                        if (isAppend)
                        {
                            Building preForcused = this.ForcusedBuildings.Intersect(this.SelectedBuildings, (b1, b2) => b1.UniqueID == b2.UniqueID, b => b.UniqueID).FirstOrDefault();
                            this.ForcusedBuildings = (preForcused == null)
                                ? this.SelectedBuildings.Where(u => building.KindID == u.KindID)
                                : this.SelectedBuildings.Where(u => preForcused.KindID == u.KindID);
                        }
                        else
                        {
                            this.ForcusedBuildings = this.SelectedBuildings.Where(u => building.KindID == u.KindID);
                        }
                    }
                    else
                    {
                        this.ForcusedBuildings = Enumerable.Empty<Building>();
                    }

                    this.SelectedBuildings = this.SelectedBuildings.Distinct().ToList();
                    this.ForcusedBuildings = this.ForcusedBuildings.Distinct().ToList();
                    this.OnSettingForcusedBuilding();
                    return;
                }
            }

            // Reached with both arguments null or both non-empty. A plain call clears everything;
            // in targeting mode or append mode the selection is kept.
            if (!this.EventTarget.IsTargetingMode && !isAppend)
            {
                this.SelectedUnits = Enumerable.Empty<Unit>();
                this.ForcusedUnits = Enumerable.Empty<Unit>();
                this.SelectedBuildings = Enumerable.Empty<Building>();
                this.ForcusedBuildings = Enumerable.Empty<Building>();
                this.SingleSelectObject = null;
            }
        }

        /// <summary>
        /// Moves focus to the next run of a different kind, walking the reversed list when going
        /// backward and wrapping to the first run. Example: with kinds 1, 1, 2, 3, 3 and kind 2
        /// focused, going forward skips to 2, past it, and takes 3, 3. With kind 3 focused nothing
        /// follows, so it wraps to 1, 1. Nothing happens while no unit is focused.
        /// </summary>
        public void ChangeForcusedUnits(bool isBackward)
        {
            Unit forcuseUnit = this.ForcusedUnits.FirstOrDefault();
            if (forcuseUnit != null)
            {
                var units = isBackward ? SelectedUnits.Reverse() : SelectedUnits;
                // The tuple holds the kind to focus and the sequence starting at that run;
                // TakeWhile then cuts the run off at the next kind.
                var kindID_head =
                    units.SkipWhile(a => a.KindID != forcuseUnit.KindID).SkipWhile(a => a.KindID == forcuseUnit.KindID).Any() ?
                        Tuple.Create(
                            units.SkipWhile(a => a.KindID != forcuseUnit.KindID).SkipWhile(a => a.KindID == forcuseUnit.KindID).First().KindID,
                                 units.SkipWhile(a => a.KindID != forcuseUnit.KindID).SkipWhile(a => a.KindID == forcuseUnit.KindID))
                        : Tuple.Create(units.First().KindID, units);
                this.ForcusedUnits = kindID_head.Item2.TakeWhile(a => a.KindID == kindID_head.Item1).ToList();
            }
        }

        /// <summary>
        /// Same kind-by-kind cycling over SelectedBuildings.
        /// </summary>
        public void ChangeForcusedBuilding(bool isBackward)
        {
            Building forcuseBuilding = this.ForcusedBuildings.FirstOrDefault();
            if (forcuseBuilding != null)
            {
                var buildings = isBackward ? SelectedBuildings.Reverse() : SelectedBuildings;
                var kindID_head =
                    buildings.SkipWhile(a => a.KindID != forcuseBuilding.KindID).SkipWhile(a => a.KindID == forcuseBuilding.KindID).Any() ?
                        Tuple.Create(
                            buildings.SkipWhile(a => a.KindID != forcuseBuilding.KindID).SkipWhile(a => a.KindID == forcuseBuilding.KindID).First().KindID,
                                 buildings.SkipWhile(a => a.KindID != forcuseBuilding.KindID).SkipWhile(a => a.KindID == forcuseBuilding.KindID))
                        : Tuple.Create(buildings.First().KindID, buildings);
                this.ForcusedBuildings = kindID_head.Item2.TakeWhile(a => a.KindID == kindID_head.Item1).ToList();
            }
        }

        /// <summary>
        /// Focuses the first run of the target's kind within SelectedUnits; if no selected unit has
        /// that kind, the focus stays as it was.
        /// </summary>
        public void ChangeForcusToTarget(IUnit target)
        {
            List<Unit> selectUnits = this.SelectedUnits
                                    .SkipWhile(a => a.KindID != target.KindID)
                                    .TakeWhile(a => a.KindID == target.KindID).ToList();
            if (selectUnits.Any())
            {
                this.ForcusedUnits = selectUnits;
            }
        }

        /// <summary>
        /// Building counterpart: focus moves only when some selected building shares the target's
        /// kind.
        /// </summary>
        public void ChangeForcusToTarget(IBuilding target)
        {
            List<Building> selectBuildings = this.SelectedBuildings
                                    .SkipWhile(a => a.KindID != target.KindID)
                                    .TakeWhile(a => a.KindID == target.KindID).ToList();
            if (selectBuildings.Any())
            {
                this.ForcusedBuildings = selectBuildings;
            }
        }

        /// <summary>
        /// Selects whatever lies under a screen point. The single-object overload lets the picked
        /// object also become the inspected one, and the picked object is checked against BeSeen
        /// before the selection sound plays.
        /// </summary>
        public void SetObjectOnPosition(float absScreenPosX, float absScreenPosY, bool isAppend = false)
        {
            ITargetObject obj = this.Faction.World.GetObjectOnPosition(absScreenPosX, absScreenPosY);
            Unit selectedUnit = obj as Unit;
            Building selectedBuilding = obj as Building;
            Resource selectedResource = obj as Resource;

            this.SetSelectedObjects(selectedUnit, selectedBuilding, selectedResource, isAppend);
            if (new ITargetObject[] { selectedUnit, selectedBuilding, selectedResource }.Where(a => a != null).IsSingle(this.BeSeen))
            {
                this.Faction.World_.InternalSoundEffect["ChooseUnit"].Play(false);
            }
        }

        public void SetObjectFromRectangle(RectI rectangle, bool isAppend = false)
        {
            // The rectangle is copied into a thrts.RectI for the world query.
            var objects = this.Faction.World.GetObjectFromUserRectangle(new thrts.RectI(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
            var units = objects.OfType<Unit>();
            // Units take priority: buildings are considered only when the rectangle holds no
            // units, so a box over both selects just the units.
            var buildings = units.IsEmpty() ? objects.OfType<Building>() : Enumerable.Empty<Building>();
            this.SetSelectedObjects(units, buildings, isAppend);

            // The sound plays only when the box caught objects of one type and some of them passed
            // the faction and visibility filters.
            if ((!NullOrEmpty(units) && NullOrEmpty(buildings) && this.SelectedUnits.Any())
                    || (!NullOrEmpty(buildings) && NullOrEmpty(units) && this.SelectedBuildings.Any()))
            {
                this.Faction.World_.InternalSoundEffect["ChooseUnit"].Play(false);
            }

            // The list overload leaves SingleSelectObject null, so a lone selected object is
            // passed again through the single-object overload to make it the inspected one.
            if (this.SelectedUnits.Concat<ITargetObject>(this.SelectedBuildings).IsSingle())
            {
                this.SetSelectedObjects(this.SelectedUnits.FirstOrDefault(), this.SelectedBuildings.FirstOrDefault());
            }
        }

        /// <summary>
        /// Makes the current selection the group for keyCode, then selects the group. Each selected
        /// object leaves any group it was in, and its registry entry is set to keyCode. A group
        /// holds one type: registering units drops the group's buildings and their registry
        /// entries, and the reverse. With nothing selected, only SetGroupObject runs, recalling the
        /// group.
        /// </summary>
        public void RegisterGroup(umw.KeyCode keyCode)
        {
            if (this.SelectedUnits.Any() && this.SelectedBuildings.IsEmpty())
            {
                // Points the registry entries of the group's present members at keyCode, removing
                // each from another group's list where the key differed; the list being iterated
                // is not modified here.
                this.GroupedUnits[keyCode].ForEach(a =>
                    {
                        if (this.registerListOnUnit.ContainsKey(a.UniqueID))
                        {
                            if (keyCode != this.registerListOnUnit[a.UniqueID])
                            {
                                this.GroupedUnits[this.registerListOnUnit[a.UniqueID]].Remove(a);
                                this.registerListOnUnit[a.UniqueID] = keyCode;
                            }
                        }
                        else
                        {
                            this.registerListOnUnit.Add(a.UniqueID, keyCode);
                        }
                    });
                // ToList takes a copy first, because a building registered under keyCode would be
                // removed from the very list being enumerated, which LinkedList enumeration does
                // not allow.
                var bs = this.GroupedBuildings[keyCode].Where(a => this.registerListOnBuilding.ContainsKey(a.UniqueID)).ToList();
                for (int i = 0; i < bs.Count; i++)
                {
                    var building = bs[i];
                    this.GroupedBuildings[this.registerListOnBuilding[building.UniqueID]].Remove(building);
                    this.registerListOnBuilding.Remove(building.UniqueID);
                }

                // Old members are dropped before the selection is added; their registry entries
                // keep pointing at keyCode.
                this.GroupedUnits[keyCode].Clear();
                this.SelectedUnits.ForEach(a =>
                {
                    if (this.registerListOnUnit.ContainsKey(a.UniqueID))
                    {
                        // Removing the unit from its previous group's list keeps it out of two
                        // groups; when that group is keyCode, the list was just cleared and
                        // nothing is removed.
                        this.GroupedUnits[this.registerListOnUnit[a.UniqueID]].Remove(a);
                        this.registerListOnUnit[a.UniqueID] = keyCode;
                    }
                    else
                    {
                        this.registerListOnUnit.Add(a.UniqueID, keyCode);
                    }

                    this.GroupedUnits[keyCode].AddLast(a);
                });

                // SelectedBuildings is empty in this branch, so the loop below adds nothing and
                // this only empties the group's building list.
                this.GroupedBuildings[keyCode].Clear();
                this.SelectedBuildings.ForEach(a =>
                {
                    if (this.registerListOnBuilding.ContainsKey(a.UniqueID))
                    {
                        this.GroupedBuildings[this.registerListOnBuilding[a.UniqueID]].Remove(a);
                        this.registerListOnBuilding[a.UniqueID] = keyCode;
                    }
                    else
                    {
                        this.registerListOnBuilding.Add(a.UniqueID, keyCode);
                    }

                    this.GroupedBuildings[keyCode].AddLast(a);
                });
            }
            else if (this.SelectedUnits.IsEmpty() && this.SelectedBuildings.Any())
            {
                // Building-only branch: the group's units are unregistered entirely, copied first
                // for the same enumeration reason.
                var us = this.GroupedUnits[keyCode].Where(a => this.registerListOnUnit.ContainsKey(a.UniqueID)).ToList();
                for (int i = 0; i < us.Count; i++)
                {
                    var unit = us[i];
                    this.GroupedUnits[this.registerListOnUnit[unit.UniqueID]].Remove(unit);
                    this.registerListOnUnit.Remove(unit.UniqueID);
                }

                this.GroupedBuildings[keyCode].ForEach(a =>
                    {
                        if (this.registerListOnBuilding.ContainsKey(a.UniqueID))
                        {
                            if (keyCode != this.registerListOnBuilding[a.UniqueID])
                            {
                                this.GroupedBuildings[this.registerListOnBuilding[a.UniqueID]].Remove(a);
                                this.registerListOnBuilding[a.UniqueID] = keyCode;
                            }
                        }
                        else
                        {
                            this.registerListOnBuilding.Add(a.UniqueID, keyCode);
                        }
                    });

                this.GroupedUnits[keyCode].Clear();
                // SelectedUnits is empty in this branch, so this loop adds nothing after the
                // clear.
                this.SelectedUnits.ForEach(a =>
                {
                    if (this.registerListOnUnit.ContainsKey(a.UniqueID))
                    {
                        this.GroupedUnits[this.registerListOnUnit[a.UniqueID]].Remove(a);
                        this.registerListOnUnit[a.UniqueID] = keyCode;
                    }
                    else
                    {
                        this.registerListOnUnit.Add(a.UniqueID, keyCode);
                    }

                    this.GroupedUnits[keyCode].AddLast(a);
                });

                this.GroupedBuildings[keyCode].Clear();
                this.SelectedBuildings.ForEach(a =>
                {
                    if (this.registerListOnBuilding.ContainsKey(a.UniqueID))
                    {
                        this.GroupedBuildings[this.registerListOnBuilding[a.UniqueID]].Remove(a);
                        this.registerListOnBuilding[a.UniqueID] = keyCode;
                    }
                    else
                    {
                        this.registerListOnBuilding.Add(a.UniqueID, keyCode);
                    }

                    this.GroupedBuildings[keyCode].AddLast(a);
                });
            }

            this.SetGroupObject(keyCode);
        }

        /// <summary>
        /// Adds the selection to the group without clearing it, and only when the group holds no
        /// objects of the other type. Each object is first removed from whatever group it was in,
        /// this one included, so appending a member again moves it to the end instead of
        /// duplicating it. The group is selected either way.
        /// </summary>
        public void AppendGroup(umw.KeyCode keyCode)
        {
            if (this.SelectedUnits.Any() && this.SelectedBuildings.IsEmpty() && this.GroupedBuildings[keyCode].IsEmpty())
            {
                this.SelectedUnits.Where(a => this.registerListOnUnit.ContainsKey(a.UniqueID))
                                  .ForEach(a => this.GroupedUnits[this.registerListOnUnit[a.UniqueID]].Remove(a));
                this.SelectedUnits.ForEach(a =>
                    {
                        if (this.registerListOnUnit.ContainsKey(a.UniqueID))
                        {
                            this.registerListOnUnit[a.UniqueID] = keyCode;
                        }
                        else
                        {
                            this.registerListOnUnit.Add(a.UniqueID, keyCode);
                        }

                        this.GroupedUnits[keyCode].AddLast(a);
                    });
            }
            else if (this.SelectedUnits.IsEmpty() && this.SelectedBuildings.Any() && this.GroupedUnits[keyCode].IsEmpty())
            {
                this.SelectedBuildings.Where(a => this.registerListOnBuilding.ContainsKey(a.UniqueID))
                                  .ForEach(a => this.GroupedBuildings[this.registerListOnBuilding[a.UniqueID]].Remove(a));
                this.SelectedBuildings.ForEach(a =>
                {
                    if (this.registerListOnBuilding.ContainsKey(a.UniqueID))
                    {
                        this.registerListOnBuilding[a.UniqueID] = keyCode;
                    }
                    else
                    {
                        this.registerListOnBuilding.Add(a.UniqueID, keyCode);
                    }

                    this.GroupedBuildings[keyCode].AddLast(a);
                });
            }

            this.SetGroupObject(keyCode);
        }

        /// <summary>
        /// Selects a group's members. An unknown key gives two empty sequences, which clear the
        /// selection, and a single member goes through the single-object overload so it is also
        /// inspected.
        /// </summary>
        public void SetGroupObject(umw.KeyCode keyCode)
        {
            IEnumerable<Unit> us = this.GroupedUnits.ContainsKey(keyCode) ? this.GroupedUnits[keyCode] : Enumerable.Empty<Unit>();
            IEnumerable<Building> bs = this.GroupedBuildings.ContainsKey(keyCode) ? this.GroupedBuildings[keyCode] : Enumerable.Empty<Building>();
            if (us.Concat<ITargetObject>(bs).IsSingle())
            {
                SetSelectedObjects(us.FirstOrDefault(), bs.FirstOrDefault());
            }
            else
            {
                this.SetSelectedObjects(us, bs);
            }
        }

        /// <summary>
        /// Centres the view on a map position at height zero. Example: if the point maps to screen
        /// (800, 600) on a 1280 by 720 display, ScreenPosition becomes (160, 240).
        /// </summary>
        public void MoveScreenPosition(thrts.Vector2D position)
        {
            var tmpPos = position;
            var scPos = Utl.MapPostoScreenPos((float)tmpPos.X, (float)tmpPos.Y, 0.0f);
            this.ScreenPosition = new Point2D(
                     (int)scPos.X - umw.Core.DisplaySize.X / 2,
                     (int)scPos.Y - umw.Core.DisplaySize.Y / 2);
        }

        /// <summary>
        /// Centres the view on the mean screen position of the targets that still exist; with none,
        /// the view stays where it is. The integer casts truncate the average.
        /// </summary>
        public void MoveScreenPosition<ITarget>(IEnumerable<ITarget> selectTargets)
            where ITarget : ITargetObject
        {
            List<ITarget> nonNullTargets;

            // The count of existing targets is the divisor below; Aggregate without a seed needs
            // at least one element, which the Any check ensures.
            nonNullTargets = selectTargets.Where(a => a.Exists()).ToList();

            if (nonNullTargets.Any())
            {
                thrts.Vector2D posVec;
                posVec = selectTargets.Where(t => t.Exists())
                    .Select(a => Utl.MapPostoScreenPos(a.Pos.X, a.Pos.Y, a.Pos.Z))
                    .Aggregate((a, __) => new thrts.Vector2D(a.X + __.X, a.Y + __.Y));

                this.ScreenPosition = new Point2D(
                     (int)(posVec.X / nonNullTargets.Count) - umw.Core.DisplaySize.X / 2,
                     (int)(posVec.Y / nonNullTargets.Count) - umw.Core.DisplaySize.Y / 2);
            }
        }

        /// <summary>
        /// Centres on the selected units, or on the selected buildings when no unit is selected.
        /// </summary>
        public void MoveScreenPosition()
        {
            if (this.SelectedUnits.Any())
            {
                MoveScreenPosition(this.SelectedUnits);
            }
            else if (this.SelectedBuildings.Any())
            {
                MoveScreenPosition(this.SelectedBuildings);
            }
        }

        /// <summary>
        /// Selects every unit and building of the faction with that kind; a single match also
        /// becomes the inspected object.
        /// </summary>
        public void SetShortcutObjects(int kindID)
        {
            IEnumerable<Unit> us = this.Faction.World_.UnitManager_.GetUnitsWithFactionIDAndKindID(this.Faction.Index, kindID);
            IEnumerable<Building> bs = this.Faction.World_.BuildingManager_.GetBuildingsWithFactionIDAndKindID(this.Faction.Index, kindID);
            if (us.Concat<ITargetObject>(bs).IsSingle())
            {
                SetSelectedObjects(us.FirstOrDefault(), bs.FirstOrDefault());
            }
            else
            {
                this.SetSelectedObjects(us, bs);
            }
        }

        /// <summary>
        /// Steps through the faction's objects of one kind. If the inspected unit or building
        /// already has that kind, it skips leading entries whose UniqueID is not above the current
        /// one and takes the next, wrapping to the first. Example: with IDs 3, 7, 9 and 7 inspected
        /// this gives 9, and with 9 inspected it wraps to 3. An inspected object of another kind
        /// switches to the first match; an inspected resource leaves everything as it is.
        /// </summary>
        public void SetShortcutObject(int kindID)
        {
            IEnumerable<Unit> us = this.Faction.World_.UnitManager_.GetUnitsWithFactionIDAndKindID(this.Faction.Index, kindID);
            IEnumerable<Building> bs = this.Faction.World_.BuildingManager_.GetBuildingsWithFactionIDAndKindID(this.Faction.Index, kindID);
            if (this.SingleSelectObject != null)
            {
                Func<Unit, bool> CheckUnitTargeting = (Unit targeting) => (targeting.UniqueID <= this.SingleSelectObject.UniqueID);
                Func<Building, bool> CheckBuildingTargeting = (Building targeting) => (targeting.UniqueID <= this.SingleSelectObject.UniqueID);
                //check unit status, when class is Unit
                Unit unit = this.SingleSelectObject as Unit;
                Building building = this.SingleSelectObject as Building;
                if (unit != null)
                {
                    if (unit.KindID == kindID)
                    {
                        //set next selected unit
                        SetSelectedObjects(us.SkipWhile(CheckUnitTargeting).FirstOrDefault() ?? us.First(), null);
                    }
                    else
                    {
                        SetSelectedObjects(us.FirstOrDefault(), bs.FirstOrDefault());
                    }

                    return;
                }

                if (building != null)
                {
                    if (building.KindID == kindID)
                    {
                        //set next selected building
                        SetSelectedObjects(null, bs.SkipWhile(CheckBuildingTargeting).FirstOrDefault() ?? bs.First());
                    }
                    else
                    {
                        SetSelectedObjects(us.FirstOrDefault(), bs.FirstOrDefault());
                    }

                    return;
                }
            }
            else
            {
                SetSelectedObjects(us.FirstOrDefault(), bs.FirstOrDefault());
            }
        }

        /// <summary>
        /// Selects the entry of Faction.NeetFarmer after the first focused unit flagged
        /// InNeetFarmer, wrapping to the start; a flagged unit missing from the list also leads to
        /// the first entry. Example: with list a, b, c and b focused this selects c, and with c
        /// focused it selects a. With no flagged unit focused, the first entry is selected if there
        /// is one.
        /// </summary>
        public void ChangeNextNeetFarmer()
        {
            if (this.ForcusedUnits.FirstOrDefault(u => u.InNeetFarmer) != null)
            {
                Unit neet = this.ForcusedUnits.First(u => u.InNeetFarmer);
                Unit Next =
                    (this.Faction.NeetFarmer.SkipWhile(u => (u.UniqueID != neet.UniqueID)).Skip(1).FirstOrDefault()
                     ?? this.Faction.NeetFarmer.First());

                SetSelectedObjects(Next, null);
            }
            else
            {
                Unit Next = this.Faction.NeetFarmer.FirstOrDefault();
                if (Next != null)
                {
                    SetSelectedObjects(Next, null);
                }
            }
        }

        /// <summary>
        /// Same stepping over Faction.NeetSoldire, keyed on IsNeetSoldire.
        /// </summary>
        public void ChangeNextNeetSoldire()
        {
            if (this.ForcusedUnits.FirstOrDefault(u => u.IsNeetSoldire) != null)
            {
                Unit neet = this.ForcusedUnits.First(u => u.IsNeetSoldire);
                Unit Next =
                    (this.Faction.NeetSoldire.SkipWhile(u => (u.UniqueID != neet.UniqueID)).Skip(1).FirstOrDefault()
                     ?? this.Faction.NeetSoldire.First());

                SetSelectedObjects(Next, null);
            }
            else
            {
                Unit Next = this.Faction.NeetSoldire.FirstOrDefault();
                if (Next != null)
                {
                    SetSelectedObjects(Next, null);
                }
            }
        }

        /// <summary>
        /// Null-tolerant emptiness test used on the rectangle's unit and building sequences.
        /// </summary>
        private static bool NullOrEmpty<T>(IEnumerable<T> source)
        {
            return (source == null) || (source.IsEmpty());
        }
    }
}
