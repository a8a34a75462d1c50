/*
 * Turns received network input into game actions on a World. ExecCommandInput deserializes a byte
 * buffer and runs every resulting command against the world. The two ExecButton overloads resolve
 * the IDs in the command arguments to live units or buildings and keep those the button allows.
 * They call an optional hook once, then dispatch on the button's Kind. RegisterAutoCastCore finds
 * a button by its ID among one holder's parameters and toggles autocast for each focused object.
 * The two static hook tables are the only shared state, and they are skipped while null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using thrts.Game;
using thrts.Extention;

namespace thrts.Network
{
    /// <summary>
    /// The class keeps no state of its own apart from the two public hook tables, which any caller
    /// may assign or replace at any time.
    /// </summary>
    static class NetworkCommandExecutor
    {
        /// <summary>
        /// Optional callbacks keyed by unit button parameter. A callback runs at most once per
        /// ExecButton call, before the kind-specific work, and only when at least one unit can
        /// execute. Lookup uses the dictionary's key equality for UserUnitButtonParameter.
        /// </summary>
        public static Dictionary<UserUnitButtonParameter, Action> HookUserUnitButtonActionList;
        /// <summary>
        /// The building counterpart of the table above. The building overload of ExecButton reads
        /// it under the same rules: once per call, before dispatch, only if some building can
        /// execute.
        /// </summary>
        public static Dictionary<UserBuildingButtonParameter, Action> HookUserBuildingButtonActionList;

        /// <summary>
        /// Each command produced by NetworkCommandDeserializer.Deserialize gets its Execution
        /// called with the same world, in the order the commands are enumerated.
        /// </summary>
        public static void ExecCommandInput(byte[] buf, World world)
        {
            NetworkCommandDeserializer
                .Deserialize(buf)
                .ForEach(command => command.Execution(world));
        }

        public static void ExecButton(UserUnitButtonParameter button, NetworkUnitButtonCommandArgs commandArgs, World world, bool isAppend)
        {
            // IDs for which TryGetUnitWithUniqueID returns null are dropped, so stale IDs in
            // commandArgs are ignored rather than failing. The query is lazy, so the lookups run
            // again every time units or executableUnits is enumerated below.
            var units =
                from id in commandArgs.UnitID
                select world.UnitManager_.TryGetUnitWithUniqueID(id)
                    into u
                    where u != null
                    select u;

            // CanExecute receives the whole resolved group as well as the single unit, so one
            // unit's result may depend on the rest of the selection. This query is also lazy, so
            // each Any, First and ForEach below re-runs the filter.
            var executableUnits =
                from u in units
                where button.CanExecute(u.Faction, units, u).CanExecute
                select u;

            //誰か一人でも実行できれば
            if (executableUnits.Any())
            {
                // The null check lets callers leave the table unset. The hook fires once for the
                // whole group, not once per unit.
                if (HookUserUnitButtonActionList != null && HookUserUnitButtonActionList.ContainsKey(button))
                {
                    HookUserUnitButtonActionList[button]();
                }

                // Every branch below sends the same isAppend flag on to the button events.
                switch (button.Kind)
                {
                    // Each unit that passed CanExecute gets its own NormalButtonEvent call.
                    case ButtonKind.Normal:
                        executableUnits
                            .ForEach(u => button.NormalButtonEvent(u, isAppend));
                        break;
                    // The inner Any repeats the outer check. Only the first executable unit
                    // builds. CreateBuildingEvent's return value is turned into building
                    // parameters through the faction.
                    case ButtonKind.CreateBuilding:
                        //ExecCommandの方で弾いているけど、保険で。
                        if (executableUnits.Any())
                        {
                            //一個だけ
                            var building = button.CreateBuildingEvent(executableUnits.First(), isAppend);
                            // The faction is looked up by commandArgs.FactionID, not by the
                            // builder's own Faction.
                            var faction = world.Factions_[commandArgs.FactionID];
                            var buildingParam = faction.GetBuildingParameter(building);

                            IBuilding newBuilding;

                            // StartBuilding places the building at commandArgs.Point and reports
                            // the result through the out parameter.
                            executableUnits.First()
                                .StartBuilding(buildingParam,
                                               commandArgs.Point,
                                               out newBuilding,
                                               isAppend);

                            // A null newBuilding means nothing was started, and then nothing else
                            // happens in this branch. Otherwise every executable unit except the
                            // builder (Skip(1)) is pointed at the new building through
                            // SelectTarget. After that, EndBuilding is called for every executable
                            // unit, the builder included.
                            if (newBuilding != null)
                            {
                                //SmartReplaceTargetのために…。
                                world.UnitManager_
                                    .SelectTarget(
                                        executableUnits.Skip(1),
                                        newBuilding,
                                        isAppend);

                                executableUnits
                                    .ForEach(u => button.EndBuilding(u, isAppend));
                            }
                        }
                        break;
                    case ButtonKind.ObjectTarget:
                        {
                            // RowTargetID says whether the target is a unit or a building and
                            // carries its ID. Each flag picks which manager to search, and if
                            // neither flag is set the branch throws NotImplementedException.
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                // The one-element array is filtered for null, so a target that no
                                // longer resolves reaches the event as an empty sequence. For
                                // example, a missing unit ID gives empty unit and building
                                // sequences, and the event is still called for each unit.
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{ },
                                            isAppend));
                            }
                            else if (id.IsTargetBuilding)
                            {
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{ },
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    // In this method the handling is the same as ObjectTarget. Nothing here
                    // restricts the target to allies.
                    case ButtonKind.ObjectTargetAlly:
                        {
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{},
                                            isAppend));
                            }
                            else if (id.IsTargetBuilding)
                            {
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{},
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    // Position is converted with ToModFormat before being passed to each unit's
                    // SelectPlaceButtonEvent.
                    case ButtonKind.SelectPlace:
                        executableUnits
                            .ForEach(u =>
                                button.SelectPlaceButtonEvent(
                                    u,
                                    commandArgs.Position.ToModFormat(),
                                    isAppend));
                        break;
                    // Handled in the same way as ObjectTarget here: unit and building targets are
                    // both passed on.
                    case ButtonKind.ObjectTargetAllyBuildingOnly:
                        {
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{},
                                            isAppend));
                            }
                            else if (commandArgs.RowTargetID.IsTargetBuilding)
                            {
                                executableUnits
                                    .ForEach(u =>
                                        button.SelectUnitBuildingButtonEvent(
                                            u,
                                            new Unit[]{ },
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    // Uses SelectPlaceButtonEvent with the converted position, the same as
                    // SelectPlace.
                    case ButtonKind.CreateMove:
                        executableUnits
                            .ForEach(u =>
                                button.SelectPlaceButtonEvent(
                                    u,
                                    commandArgs.Position.ToModFormat(),
                                    isAppend));
                        break;
                    // Any ButtonKind not listed above throws, so a new kind needs its own case
                    // here.
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public static void ExecButton(UserBuildingButtonParameter button, NetworkBuildingButtonCommandArgs commandArgs, World world, bool isAppend)
        {
            // Building IDs are resolved and null results dropped, just as unit IDs are in the unit
            // overload. The query stays lazy and is re-evaluated on each enumeration.
            var buildings =
                from id in commandArgs.BuildingID
                select world.BuildingManager_.TryGetBuildingWithUniqueID(id)
                    into b
                    where b != null
                    select b;

            // CanExecute sees the whole resolved group of buildings along with each single
            // building.
            var executableBuildings =
                from b in buildings
                where button.CanExecute(b.Faction, buildings, b).CanExecute
                select b;

            //誰か一人でも実行できれば
            if (executableBuildings.Any())
            {
                // The building hook also runs once per call, before dispatch.
                if (HookUserBuildingButtonActionList != null && HookUserBuildingButtonActionList.ContainsKey(button))
                {
                    HookUserBuildingButtonActionList[button]();
                }

                switch (button.Kind)
                {
                    case ButtonKind.Normal:
                        executableBuildings
                            .ForEach(b => button.NormalButtonEvent(b, isAppend));
                        break;
                    // Unit production goes only to complete buildings with the lightest queue.
                    // Each queued item counts 0.5 if ConcurrentlyProduceable and 1 otherwise. For
                    // example, queues weighted 2, 1.5 and 1.5 give a minimum of 1.5, so both 1.5
                    // buildings each get one CreateUnitEvent. If no building is complete, nothing
                    // is queued.
                    case ButtonKind.Building:
                        var buildings2 = executableBuildings.Where(a => a.IsComplete);
                        
                        if (buildings2.Any())
                        {
                            // 作成数が最も少ない建造物を選択する
                            double minQueueCount
                                = buildings2
                                    .Min(b => b.QueueCollection.Sum(a => a.ConcurrentlyProduceable ? 0.5 : 1));

                            // This reads from executableBuildings, so IsComplete is checked again
                            // here. The == comparison matches the minimum exactly because the sums
                            // are built only from 0.5 and 1, and those add up exactly in a double.
                            var createBuildings
                                = executableBuildings
                                    .Where(b => b.IsComplete && b.QueueCollection.Sum(a => a.ConcurrentlyProduceable ? 0.5 : 1) == minQueueCount);

                            createBuildings
                                .ForEach(b => button.CreateUnitEvent(b, isAppend));
                            break;
                        }
                        break;
                    // Only the first executable building starts the construction. Unlike the unit
                    // path, the other buildings are not retargeted with SelectTarget. EndBuilding
                    // is called for every executable building only when newBuilding is not null.
                    case ButtonKind.CreateBuilding:
                        {
                            //一個だけ
                            var building = button.CreateBuildingEvent(executableBuildings.First(), isAppend);
                            // As in the unit path, the faction comes from commandArgs.FactionID.
                            var faction = world.Factions_[commandArgs.FactionID];
                            var buildingParam = faction.GetBuildingParameter(building);

                            IBuilding newBuilding;

                            executableBuildings.First()
                                .StartBuilding(buildingParam,
                                               commandArgs.Point,
                                               out newBuilding,
                                               isAppend);

                            if (newBuilding != null)
                            {
                                executableBuildings
                                    .ForEach(u => button.EndBuilding(u, isAppend));
                            }
                        }
                        break;
                    case ButtonKind.ObjectTarget:
                        {
                            // In every targeting and placement branch below, incomplete buildings
                            // are filtered out with IsComplete before their events are called.
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(b =>
                                        button.SelectUnitBuildingButtonEvent(
                                            b,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{ },
                                            isAppend));
                            }
                            else if (id.IsTargetBuilding)
                            {
                                // A building target that no longer resolves is passed on as an
                                // empty building sequence.
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(b =>
                                        button.SelectUnitBuildingButtonEvent(
                                            b,
                                            new Unit[]{ },
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    case ButtonKind.SelectPlace:
                        // Complete buildings receive the position after it is converted with
                        // ToModFormat.
                        executableBuildings
                            .Where(a => a.IsComplete)
                            .ForEach(a =>
                                button.SelectPlaceButtonEvent(
                                    a,
                                    commandArgs.Position.ToModFormat(),
                                    isAppend));
                        break;
                    // Same handling as ObjectTarget for buildings. Nothing here checks that the
                    // target is an ally.
                    case ButtonKind.ObjectTargetAlly:
                        {
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(a =>
                                        button.SelectUnitBuildingButtonEvent(
                                            a,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{ },
                                            isAppend));
                            }
                            else if (id.IsTargetBuilding)
                            {
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(a =>
                                        button.SelectUnitBuildingButtonEvent(
                                            a,
                                            new Unit[]{ },
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    // Unit targets are still passed on here, the same as for ObjectTarget.
                    case ButtonKind.ObjectTargetAllyBuildingOnly:
                        {
                            var id = commandArgs.RowTargetID;

                            if (id.IsTargetUnit)
                            {
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(a =>
                                        button.SelectUnitBuildingButtonEvent(
                                            a,
                                            new Unit[]{ world.UnitManager_.TryGetUnitWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            new Building[]{},
                                            isAppend));
                            }
                            else if (commandArgs.RowTargetID.IsTargetBuilding)
                            {
                                executableBuildings
                                    .Where(a => a.IsComplete)
                                    .ForEach(a =>
                                        button.SelectUnitBuildingButtonEvent(
                                            a,
                                            new Unit[]{ },
                                            new Building[]{ world.BuildingManager_.TryGetBuildingWithUniqueID(commandArgs.RowTargetID.TargetID) }
                                                .Where(__ => __ != null),
                                            isAppend));
                            }
                            else { throw new NotImplementedException(); }
                        }
                        break;
                    case ButtonKind.CreateMove:
                        // Uses SelectPlaceButtonEvent, the same as SelectPlace, on complete
                        // buildings only.
                        executableBuildings
                            .Where(a => a.IsComplete)
                            .ForEach(a =>
                                button.SelectPlaceButtonEvent(
                                    a,
                                    commandArgs.Position.ToModFormat(),
                                    isAppend));
                        break;
                    // Kinds with no case here, such as kinds handled only by the unit overload,
                    // throw.
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Only the first focused object is used to find the button. Its parameter holder at the
        /// given position pair is searched, and that same holder's GetAutoCast is then applied to
        /// every object's Holder.
        /// </summary>
        public static void RegisterAutoCastCore<ButtonHolder>(IEnumerable<IEnableButton<ButtonHolder>> forcusedObjects, Tuple<ButtonPosition, ButtonPosition> position, int buttonUniqueID)
            where ButtonHolder : ITargetObject
        {
            // FirstOrDefault runs before the Any check. When the sequence is empty, oneofThem is
            // the default value but is never used, because the Any check fails.
            var oneofThem = forcusedObjects.FirstOrDefault();
            if (forcusedObjects.Any())
            {
                // A null holder means the first object has no button at this position pair, and
                // then nothing is toggled.
                var buttonParamHolder = oneofThem.TryGetButtonParameterHolder(position.Item1, position.Item2);
                if (buttonParamHolder != null)
                {
                    // The candidates are the holder's upgrade parameters with Current appended at
                    // the end and nulls removed. The first one whose ButtonParameterID equals
                    // buttonUniqueID is chosen.
                    var button = (from parameter in buttonParamHolder.UpgradeButtonParameterList.EndWith(buttonParamHolder.Current).ExceptNull()
                                  where parameter.ButtonParameterID == buttonUniqueID
                                  select parameter).FirstOrDefault();
                    // Toggling needs all of these: a matching button, a visible holder, a kind
                    // other than Passive, and an autocast entry on the first object under the
                    // holder's upgrade key.
                    if (button != null && buttonParamHolder.Visible && button.Kind != ButtonKind.Passive && oneofThem.GetButtonAutoCast(buttonParamHolder.UpgradeButtonKey()) != null)
                    {
                        // For each object, GetAutoCast returns a function that is applied to that
                        // object's Holder. ToggleAutoCast is then called on the result with its
                        // Holder and the chosen button.
                        forcusedObjects
                            .Select(a => buttonParamHolder.GetAutoCast(a.Holder)(a.Holder))
                            .ForEach(a => a.ToggleAutoCast(a.Holder, button));
                    }
                }
            }
        }
    }
}
