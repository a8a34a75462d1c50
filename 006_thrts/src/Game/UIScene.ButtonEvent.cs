/*
 * Turns a click on a command-card button into either an immediate network command or a targeting
 * mode on the scene. It first narrows the selection to the objects that show the same button
 * parameter at the same grid slot, then asks each one through CanExecute, and plays a success or
 * failure sound. After that it branches on the button kind. Unit and Building kinds return a
 * command at once; Create and the targeting kinds return null and instead install callbacks on
 * ViewStatus.EventTarget, which later enqueue commands into CommandQueue when the player picks a
 * place or an object. Those callbacks share scene state: isBuildingMode,
 * doBuildOnSpecificObstacle, buttonEffectFunc, the cursor image, and a centre UI message whose
 * subscription is disposed on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw.UserInterface;
using umw.BaseClass;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game
{
    /// <summary>
    /// UIScene を表すクラスです。
    /// </summary>
    sealed partial class UIScene : umw.Scene2D
    {
        /// <summary>
        /// ボタンイベントの核を作ります。
        /// </summary>
        private NetworkCommandBase ButtonEventIfNeedCore<ButtonHolder>(IEnumerable<IEnableButton<ButtonHolder>> forcusedObjects,
            IEnumerable<IEnableButton<ButtonHolder>> selectedObjects,
            ButtonCoreMember<ButtonHolder> button,
            bool isAppend) where ButtonHolder : ITargetObject
        {
            // The first focused object is the one whose holder drives system buttons, building
            // creation and the hover effect. With nothing focused the method yields no command and
            // plays no sound.
            var forcus = forcusedObjects.FirstOrDefault();

            if (forcus == null) return null;

            #region 有利に書く

            // A missing or hidden button ends the click silently, before any sound or CanExecute
            // check runs.
            if (button == null) return null;
            if (!button.Visible) return null;

            // Buttons whose parameter has SameButtonVisible off are also rejected here, ahead of
            // all the checks below.
            if (!button.Parameter.SameButtonVisible) return null;

            #endregion

            // Without a ParameterHolder only the focused objects act. Otherwise the selected
            // objects are grouped by KindID, and a group is kept only when its first member shows
            // a visible button at the same Position (Item1, Item2) whose Current equals this
            // button's. Example: with two objects of kind A and one of kind B selected, where B's
            // slot at that position holds another parameter, only the two A objects remain. Only
            // each group's first member is tested, so the other members of that kind follow its
            // result.
            var targetedObjects = button.ParameterHolder == null ?
                forcusedObjects.ToList() :
                selectedObjects
                    .GroupBy(a => a.Holder.KindID)
                    .Where(a => a.First().TryGetVisbleButtonParameterHolder(button.Parameter.Position.Item1, button.Parameter.Position.Item2) != null)
                    .Where(a => a.First().TryGetVisbleButtonParameterHolder(button.Parameter.Position.Item1, button.Parameter.Position.Item2).Current == button.ParameterHolder.Current)
                    .SelectMany(a => a)
                    .ToList();

            // For each non-null target, CanExecute gets that object's faction, the holders of all
            // targets, and the object itself. The query is lazy, so FirstOrDefault and Any below
            // each run CanExecute over the targets again.
            var exInfos = targetedObjects.ExceptNull()
                .Select(a =>
                    button.Parameter.CanExecute(a.Holder.Faction,
                        targetedObjects.Select(__ => __.Holder).ExceptNull(),
                        a.Holder));
            var exInfo = exInfos.FirstOrDefault();
            // An empty target list (for example, no group matched above) returns null without any
            // sound or log message.
            if (exInfo == null) { return null; }
            // The click is refused only when no target at all can execute; if even one can, the
            // whole targeted list goes ahead. On refusal, only the first object's
            // CantExecuteMessage lines are written to the log.
            if (!exInfos.Any(info => info.CanExecute))
            {
                foreach (var e in exInfo.CantExecuteMessage)
                {
                    AppendLogMessage(e);
                }

                // The failure sound marks the refused click, and returning null leaves the scene
                // state untouched.
                World.InternalSoundEffect["FailedClick"].Play();
                return null;
            }
            // The click sound plays before the kind switch, so system buttons and buttons that
            // only start targeting also play it.
            World.InternalSoundEffect["Click"].Play();

            // A system button acts through its own event on the focused holder alone and returns
            // null, so nothing is sent as a network command.
            if (button.Parameter.IsSystemButton)
            {
                button.Parameter.SystemButtonEvent(forcus.Holder); return null;//システムボタンのみ
            }
            
            switch (button.Parameter.Kind)
            {
                // The command type is chosen from the generic argument rather than the runtime
                // objects: IUnit gives UnitButtonCommand and IBuilding gives
                // BuildingButtonCommand. Both carry every target's UniqueID, the ButtonParameterID
                // and isAppend.
                case ButtonKind.Unit:
                    if (typeof(ButtonHolder) == typeof(IUnit))
                    {
                        return new UnitButtonCommand(targetedObjects.Select(a => a.Holder.UniqueID), button.Parameter.ButtonParameterID, isAppend);
                    }
                    else if (typeof(ButtonHolder) == typeof(IBuilding))
                    {
                        return new BuildingButtonCommand(targetedObjects.Select(a => a.Holder.UniqueID), button.Parameter.ButtonParameterID, isAppend);
                    }
                    // Any other holder type reaches the final return and yields null.
                    break;

                // The Building kind is only handled for building holders; a unit holder reaches
                // the throw below.
                case ButtonKind.Building:
                    if (typeof(ButtonHolder) == typeof(IBuilding))
                    {
                        return new BuildingButtonCommand(targetedObjects.Select(a => a.Holder.UniqueID), button.Parameter.ButtonParameterID, isAppend);
                    }
                    throw new NotImplementedException();

                // Create switches the scene into building-placement mode. CreateBuildingEvent
                // returns a parameter name, which the focused object's faction resolves into the
                // building parameter used for the footprint, the costs and the allowed resource
                // ground.
                case ButtonKind.Create:
                    if (typeof(ButtonHolder) == typeof(IUnit))
                    {
                        var self = forcus as Unit;

                        var selfFaction = self.Faction as Faction;
                        var buildingParamName = button.Parameter.CreateBuildingEvent((ButtonHolder)(object)forcus, isAppend);

                        var buildingParam = selfFaction.GetBuildingParameter(buildingParamName);

                        //建築ターゲットモードに移行
                        isBuildingMode = true;
                        // The flag is set when the building parameter lists at least one resource
                        // kind the building may stand on.
                        doBuildOnSpecificObstacle = buildingParam.EnableBuildingOnResourceKindSequence.Any();
                        // The selected units are passed as the source, and the building slot is
                        // null. The first callback decides which objects block placement. The
                        // second decides whether the current target spot is valid.
                        ViewStatus.EventTarget.SetSource(
                            targetedObjects.Cast<Unit>(),
                            null,
                            obstacle =>
                            {
                                if (!(obstacle is IResource)) return true;//資源以外はすべて障害物
                                if (buildingParam.EnableBuildingOnResourceKindSequence.Contains(((IResource)obstacle).ResourceType)) return false;//設定されている資源は障害物ではない
                                return true;
                            },
                            eventTarget =>
                            {
                                // A spot is valid only if a parameter name came back, a target
                                // position exists, every cell that GetEnableBuildingArea reports
                                // is true, and World.IsFlat accepts the position for
                                // eventTarget.Size. Example: a 2x2 area with one false cell makes
                                // All return false, so the spot is rejected before flatness is
                                // checked.
                                if (buildingParamName != null)
                                {
                                    if (eventTarget.TargetPosition.HasValue)
                                    {
                                        if (GetEnableBuildingArea().Cast<bool>().All(a => a))
                                        {
                                            return World.IsFlat(World.Map_, eventTarget.TargetPosition.Value, eventTarget.Size);
                                        }
                                    }
                                }
                                return false;
                            });
                        // The resolved building parameter is attached to the event target as its
                        // user data.
                        ViewStatus.EventTarget.SetUserData(buildingParam);
                        // This runs when the player confirms a spot. It reads TargetPosition.Value
                        // directly, so it relies on a position being set at that point.
                        ViewStatus.EventTarget.OnSetEventTarget = eventTarget =>
                        {
                            var position = eventTarget.TargetPosition.Value;
                            var myPosition = Utl.MapPostoScreenPos(position.X, position.Y, position.Z);
                            // The map position is converted to screen space, and the scroll offset
                            // is subtracted so IsUIArea gets window-relative coordinates. A
                            // confirm over the UI returns early and leaves targeting as it was.
                            if (IsUIArea((int)myPosition.X - ViewStatus.ScreenPosition.X, (int)myPosition.Y - ViewStatus.ScreenPosition.Y)) return;//UI内にいたら何もしない

                            #region コマンド生成

                            // The target position is turned into a map-tip grid index, which is
                            // what the start-building command carries as its Point2D.
                            var indexOverray = World.Map_.GetMapTipIndex(eventTarget.TargetPosition.Value.X, eventTarget.TargetPosition.Value.Y);
                            // The predicate flags each resource index 0..Costs.Length-1 whose
                            // stock is below that cost; IsEmpty over those indexes decides whether
                            // the command is queued. Example: Costs {100, 50} with stocks {120,
                            // 30} flags index 1. Whether or not a command is queued, the targeting
                            // update below still runs.
                            if (Enumerable.Range(0, buildingParam.Costs.Length).IsEmpty(a => selfFaction.GetResource(a) < buildingParam.Costs[a]))
                            {
                                // The command carries the viewer's faction index as a byte, the
                                // unit ids, the button parameter id, the grid point and the append
                                // flag of this confirm.
                                CommandQueue.Enqueue(new UnitStartBuildingCommand((byte)ViewStatus.Faction.Index, targetedObjects.OfType<Unit>().Select(a => ((ITargetObject)a.Holder).UniqueID), button.Parameter.ButtonParameterID, new Point2D(indexOverray.X, indexOverray.Y), eventTarget.IsAppend));
                            }

                            // An append confirm keeps placement targeting on for more sites; a
                            // plain confirm turns it off.
                            eventTarget.IsTargetingMode = eventTarget.IsAppend;
                            #endregion
                        };

                        // The previous centre message is cleared first. The subscription returned
                        // for the new prompt is kept so the cancel handler can dispose of it.
                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"建築場所を選択してください" });
                        // The stored effect shows this button's mouse-over effect for the focused
                        // holder while the scene waits for a target.
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        // Cancelling undoes the setup above: it restores the normal cursor, leaves
                        // building mode, removes the prompt and drops the hover effect.
                        ViewStatus.EventTarget.OnCanselEventTarget = abilityTarget =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isBuildingMode = false;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        // The footprint size is put on the event target; it is the Size that the
                        // validity check passes to World.IsFlat.
                        Cursor.Image = CursorActor.CursorImage.Build;
                        ViewStatus.EventTarget.Size = buildingParam.Size;
                    }
                    else if (typeof(ButtonHolder) == typeof(IBuilding))
                    {
                        // This branch mirrors the unit branch above, except that buildings are the
                        // builders and a BuildingStartBuildingCommand is queued.
                        var self = forcus as Building;

                        var selfFaction = self.Faction as Faction;
                        var buildingParamName = button.Parameter.CreateBuildingEvent((ButtonHolder)(object)forcus, isAppend);
                        var buildingParam = selfFaction.GetBuildingParameter(buildingParamName);

                        //建築ターゲットモードに移行
                        isBuildingMode = true;
                        doBuildOnSpecificObstacle = buildingParam.EnableBuildingOnResourceKindSequence.Any();

                        // Here the unit slot is null and the selected buildings are the source.
                        ViewStatus.EventTarget.SetSource(
                            null,
                             targetedObjects.Cast<Building>(),
                            obstacle =>
                            {
                                if (!(obstacle is IResource)) return true;//資源以外はすべて障害物
                                if (buildingParam.EnableBuildingOnResourceKindSequence.Contains(((IResource)obstacle).ResourceType)) return false;//設定されている資源は障害物ではない
                                return true;
                            },
                            eventTarget =>
                            {
                                // The validity rules match the unit branch: a name, a position, a
                                // fully enabled area and flat ground.
                                if (buildingParamName != null)
                                {
                                    if (eventTarget.TargetPosition.HasValue)
                                    {
                                        if (GetEnableBuildingArea().Cast<bool>().All(a => a))
                                        {
                                            return World.IsFlat(World.Map_, eventTarget.TargetPosition.Value, eventTarget.Size);
                                        }
                                    }
                                }
                                return false;
                            });
                        ViewStatus.EventTarget.SetUserData(buildingParam);
                        // The UI-area guard, the cost check and the append rule behave as in the
                        // unit branch.
                        ViewStatus.EventTarget.OnSetEventTarget = eventTarget =>
                        {
                            var position = eventTarget.TargetPosition.Value;
                            var myPosition = Utl.MapPostoScreenPos(position.X, position.Y, position.Z);
                            if (IsUIArea((int)myPosition.X - ViewStatus.ScreenPosition.X, (int)myPosition.Y - ViewStatus.ScreenPosition.Y)) return;//UI内にいたら何もしない

                            #region コマンド生成

                            var indexOverray = World.Map_.GetMapTipIndex(eventTarget.TargetPosition.Value.X, eventTarget.TargetPosition.Value.Y);
                            if (Enumerable.Range(0, buildingParam.Costs.Length).IsEmpty(a => selfFaction.GetResource(a) < buildingParam.Costs[a]))
                            {
                                // The ids come from OfType<Building>, so only targets that are
                                // Building instances are included.
                                CommandQueue.Enqueue(new BuildingStartBuildingCommand((byte)ViewStatus.Faction.Index, targetedObjects.OfType<Building>().Select(a => ((ITargetObject)a.Holder).UniqueID), button.Parameter.ButtonParameterID, new Point2D(indexOverray.X, indexOverray.Y), eventTarget.IsAppend));
                            }

                            eventTarget.IsTargetingMode = eventTarget.IsAppend;

                            #endregion
                        };

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"建築場所を選択してください" });
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        ViewStatus.EventTarget.OnCanselEventTarget = abilityTarget =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isBuildingMode = false;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        Cursor.Image = CursorActor.CursorImage.Build;
                        ViewStatus.EventTarget.Size = buildingParam.Size;
                    }
                    else
                    {
                        // Create from any holder type other than IUnit or IBuilding throws.
                        throw new NotImplementedException();
                    }
                    break;

                // Nop buttons still passed the checks and played the click sound, but produce
                // nothing.
                case ButtonKind.Nop://Nopボタンならなにもしない

                    break;
                // Targeting starts only when none is active; pressing the button again while
                // targeting makes no change. Wait stays set on the button until a pick completes.
                case ButtonKind.ObjectTarget:
                    var thisPlayer = World.Factions_[CurrentPlayerID];
                    if (!ViewStatus.EventTarget.IsTargetingMode)
                    {
                        ViewStatus.EventTarget.IsTargetingMode = true;
                        button.Wait = true;
                        ViewStatus.EventTarget.OnSetEventTarget = (Action<EventTarget>)(target =>
                        {
                            // A command is issued only when the pick contains at least one unit or
                            // building outside the viewer's team. Single then needs exactly one
                            // picked object, counting units and buildings together.
                            if (target.TargetUnit.Where(u => !World.IsSameTeam(ViewStatus.Faction, u.Faction)).Any() ||
                                target.TargetBuilding.Where(b => !World.IsSameTeam(ViewStatus.Faction, b.Faction)).Any())
                            {
                                // Unit holders send UnitButtonObjectCommand and every other holder
                                // sends BuildingButtonObjectCommand, with the same id list,
                                // parameter id and append flag.
                                if (typeof(ButtonHolder) == typeof(IUnit))
                                {
                                    CommandQueue.Enqueue(new UnitButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        target.TargetUnit.Select(a => a.GetTargetID())
                                        .Concat(target.TargetBuilding.Select(a => a.GetTargetID()))
                                        .Single(),
                                        target.IsAppend));
                                }
                                else
                                {
                                    CommandQueue.Enqueue(new BuildingButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        target.TargetUnit.Select(a => a.GetTargetID())
                                        .Concat(target.TargetBuilding.Select(a => a.GetTargetID()))
                                        .Single(),
                                        target.IsAppend));
                                }
                            }
                            // These lines run after any pick, with or without an enemy hit. So a
                            // pick on nothing or on an ally also clears Wait and ends non-append
                            // targeting.
                            button.Wait = false;
                            target.IsTargetingMode = target.IsAppend;
                        });

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"敵を選択してください" });
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        ViewStatus.EventTarget.OnCanselEventTarget = _ =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        // The battle cursor stays until the cancel handler restores the normal
                        // one.
                        Cursor.Image = CursorActor.CursorImage.Battle;
                    }
                    break;
                // Ally targeting keeps only the units and buildings on the viewer's team and sends
                // the first matching id, so picking several allies at once is accepted.
                case ButtonKind.ObjectTargetAlly:
                    var thisPlayer1 = World.Factions_[CurrentPlayerID];
                    if (!ViewStatus.EventTarget.IsTargetingMode)
                    {
                        ViewStatus.EventTarget.IsTargetingMode = true;
                        button.Wait = true;
                        ViewStatus.EventTarget.OnSetEventTarget = target =>
                        {
                            var hit =
                                target.TargetUnit.Where(u => World.IsSameTeam(ViewStatus.Faction, u.Faction)).Select(a => a.GetTargetID())
                            .Concat(
                                target.TargetBuilding.Where(b => World.IsSameTeam(ViewStatus.Faction, b.Faction)).Select(a => a.GetTargetID()));

                            // When no ally is hit, nothing happens: Wait stays set and targeting
                            // continues until an ally is picked or the targeting is cancelled.
                            if (hit.Any())
                            {
                                var hit_ = hit.First();
                                if (typeof(ButtonHolder) == typeof(IUnit))
                                {
                                    CommandQueue.Enqueue(new UnitButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }
                                else
                                {
                                    CommandQueue.Enqueue(new BuildingButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }

                                button.Wait = false;
                                target.IsTargetingMode = target.IsAppend;
                            }

                            
                        };

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"味方を選択してください" });
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        ViewStatus.EventTarget.OnCanselEventTarget = _ =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        // The select cursor shows while an ally pick is pending.
                        Cursor.Image = CursorActor.CursorImage.Select;
                    }
                    break;


                // In this kind, picked units count whatever their team; only picked buildings are
                // filtered to the viewer's team. The first id from that combined list is used.
                case ButtonKind.ObjectTargetAllyBuildingOnly:
                    var thisPlayer2 = World.Factions_[CurrentPlayerID];
                    if (!ViewStatus.EventTarget.IsTargetingMode)
                    {
                        ViewStatus.EventTarget.IsTargetingMode = true;
                        button.Wait = true;
                        ViewStatus.EventTarget.OnSetEventTarget = target =>
                        {
                            var hit =
                                target.TargetUnit.Select(a => a.GetTargetID())
                            .Concat(
                                target.TargetBuilding.Where(b => World.IsSameTeam(ViewStatus.Faction, b.Faction)).Select(a => a.GetTargetID()));

                            // As with ally targeting, a pick with no hit leaves Wait set and
                            // targeting running.
                            if (hit.Any())
                            {
                                var hit_ = hit.First();
                                if (typeof(ButtonHolder) == typeof(IUnit))
                                {
                                    CommandQueue.Enqueue(new UnitButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }
                                else
                                {
                                    CommandQueue.Enqueue(new BuildingButtonObjectCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }
                                button.Wait = false;
                                target.IsTargetingMode = target.IsAppend; 
                            }
                        };

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"ターゲットを選択してください" });
                        buttonEffectFunc = () =>
                        {
                            // This effect checks that the focused holder still exists on each
                            // call. If it does not, the effect clears itself instead of drawing
                            // for a vanished object.
                            if(forcus != null && forcus.Holder != null && forcus.Holder.Exists())
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                            else
                            buttonEffectFunc = null;
                        };
                        ViewStatus.EventTarget.OnCanselEventTarget = _ =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        Cursor.Image = CursorActor.CursorImage.Select;
                    }
                    break;

                // Position targeting always queues a command on confirm. Only X and Y of
                // TargetPosition go into the Vector2D, so the height is dropped.
                case ButtonKind.PositionTarget:
                    var thisPlayer3 = World.Factions_[CurrentPlayerID];
                    if (!ViewStatus.EventTarget.IsTargetingMode)
                    {
                        ViewStatus.EventTarget.IsTargetingMode = true;
                        button.Wait = true;
                        ViewStatus.EventTarget.OnSetEventTarget = (Action<EventTarget>)(target =>
                        {
                            var selfInfo = forcus.Holder;

                            if (typeof(ButtonHolder) == typeof(IUnit))
                            {
                                CommandQueue.Enqueue(new UnitButtonPositionCommand(
                                    targetedObjects.Select(a => a.Holder.UniqueID),
                                    button.Parameter.ButtonParameterID,
                                    new umw.Vector2D(
                                        target.TargetPosition.Value.X,
                                        target.TargetPosition.Value.Y),
                                    target.IsAppend));
                            }
                            else
                            {
                                CommandQueue.Enqueue(new BuildingButtonPositionCommand(
                                    targetedObjects.Select(a => a.Holder.UniqueID),
                                    button.Parameter.ButtonParameterID,
                                    new umw.Vector2D(
                                        target.TargetPosition.Value.X,
                                        target.TargetPosition.Value.Y),
                                    target.IsAppend));
                            }

                            // As with the other kinds, Wait is cleared and targeting stays on only
                            // for an append confirm.
                            button.Wait = false;
                            target.IsTargetingMode = target.IsAppend;
                        });

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"ターゲット位置を選択してください" });
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        // Cancelling restores the cursor, drops the hover effect and disposes of
                        // the prompt subscription.
                        ViewStatus.EventTarget.OnCanselEventTarget = _ =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            buttonEffectFunc = null;
                            isSubscribe.Dispose();
                        };
                    }
                    break;
                // An object hit takes priority over the position. Units of any team and same-team
                // buildings count as hits, and the first one is sent as the object target.
                case ButtonKind.ObjectOrPositionTarget:
                    var thisPlayer4 = World.Factions_[CurrentPlayerID];
                    if (!ViewStatus.EventTarget.IsTargetingMode)
                    {
                        ViewStatus.EventTarget.IsTargetingMode = true;
                        button.Wait = true;
                        ViewStatus.EventTarget.OnSetEventTarget = (Action<EventTarget>)(target =>
                        {
                            var hit = target.TargetUnit.Select(a => a.GetTargetID())
                                .Concat(target.TargetBuilding.Where(b => World.IsSameTeam(ViewStatus.Faction, b.Faction)).Select(a => a.GetTargetID()));
                            if (hit.Any())
                            {
                                var hit_ = hit.First();
                                if (typeof(ButtonHolder) == typeof(IUnit))
                                {
                                    CommandQueue.Enqueue(new UnitButtonObjectOrPlaceCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }
                                else
                                {
                                    CommandQueue.Enqueue(new BuildingButtonObjectOrPlaceCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        hit_,
                                        target.IsAppend));
                                }
                                button.Wait = false;
                                // After an object hit, targeting is switched off on the shared
                                // event target even for append picks. A position pick below
                                // follows IsAppend instead.
                                ViewStatus.EventTarget.IsTargetingMode = false;
                            }
                            else
                            {
                                // With no object hit, the picked ground position (X and Y only) is
                                // sent through the same ObjectOrPlace command type.
                                var selfInfo = forcus.Holder;

                                if (typeof(ButtonHolder) == typeof(IUnit))
                                {
                                    CommandQueue.Enqueue(new UnitButtonObjectOrPlaceCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        new umw.Vector2D(
                                            target.TargetPosition.Value.X,
                                            target.TargetPosition.Value.Y),
                                        target.IsAppend));
                                }
                                else
                                {
                                    CommandQueue.Enqueue(new BuildingButtonObjectOrPlaceCommand(
                                        targetedObjects.Select(a => a.Holder.UniqueID),
                                        button.Parameter.ButtonParameterID,
                                        new umw.Vector2D(
                                            target.TargetPosition.Value.X,
                                            target.TargetPosition.Value.Y),
                                        target.IsAppend));
                                }
                                button.Wait = false;
                                target.IsTargetingMode = target.IsAppend;
                            }
                        });

                        uiMessageManager.ClearUICenterMessage();
                        var isSubscribe = uiMessageManager.ShowUICenterMessage(new[] { (ColorTextLine)"ターゲットまたはターゲット位置を選択してください" });
                        buttonEffectFunc = () =>
                        {
                            ButtonMoseOverTargetEffect(forcus.Holder, button);
                        };
                        ViewStatus.EventTarget.OnCanselEventTarget = _ =>
                        {
                            Cursor.Image = CursorActor.CursorImage.Normal;
                            isSubscribe.Dispose();
                            buttonEffectFunc = null;
                        };
                        Cursor.Image = CursorActor.CursorImage.Select;
                    }
                    break;

                // Any button kind not handled above raises an exception instead of being ignored.
                default:
                    throw new Exception("未知のボタンパラメータです");
            }

            
            // Every path that reaches this point either started a targeting mode or had nothing to
            // do. In the targeting cases, the command is produced later by the callbacks installed
            // above.
            return null;

        }

    }
}
