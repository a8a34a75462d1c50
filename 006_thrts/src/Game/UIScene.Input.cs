/*
 * Turns one frame of mouse and keyboard state into selection changes, camera moves and a list of
 * network commands for the UI scene. Mouse buttons are handled first. Left push and pop drive
 * clicking, same-kind selection and drag-rectangle selection through cursor fields that persist
 * between frames. The wheel sends a flare, and a right push either targets or cancels targeting.
 * The keyboard then runs through one priority chain in which at most one branch acts: focus
 * cycling, Esc, Enter for a message box, arrow scrolling, button shortcuts, control groups and the
 * other selection shortcuts. Only some branches produce commands; the others change ViewStatus
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using System.Xml.Linq;
using thrts.Network;
using System.IO;
using System.Windows.Forms;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using RectI = umw.RectI;
    partial class UIScene : Scene2D
    {
        /// <summary>
        /// Runs once per input frame with the current mouse and keyboard snapshots. It returns the
        /// commands gathered along the way, which may be an empty list. Selection, grouping,
        /// scrolling and message-box actions add no commands; they change ViewStatus, Cursor or the
        /// actor list directly.
        /// </summary>
        private IEnumerable<NetworkCommandBase> ExecKeyboardAndMouseInput(MouseInfo mouseInput, KeyboardInfo keyInput)
        {
            // Collects every command produced this frame. It is returned at the end, or early once
            // a focused object's button shortcut has matched.
            var command = new List<NetworkCommandBase>();
            var selfFaction = ViewStatus.Faction;
            if (mouseInput.LeftState == MouseState.Push)
            {
                // The push position is stored on Cursor so that a later Pop, possibly in another
                // frame, can build the drag rectangle from it.
                Cursor.LastPushPositionThroughKeyInput = mouseInput.AbsoluteMousePosition;
                // The UI area takes precedence. A click on the panel never reaches targeting or
                // world selection, even while targeting mode is active.
                if (this.IsUIArea(mouseInput.MousePosition.X, mouseInput.MousePosition.Y))
                {
                    command.AddRange(ButtonEventIfNeed(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold));
                }
                else if (ViewStatus.EventTarget.IsTargetingMode)
                {
                    TargetModeLogic(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
                }
                else if (keyInput.GetState(KeyCode.L_CONTROL) == KeyState.Hold || keyInput.GetState(KeyCode.R_CONTROL) == KeyState.Hold)
                {
                    var bfu = ViewStatus.SelectedUnits;
                    var bfb = ViewStatus.SelectedBuildings;
                    this.SelectSameKindObjects(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
                    // Compares the selections read before the call with those read after it. The
                    // selection sound plays only when the sequences differ, so Ctrl-clicking
                    // something already selected stays silent.
                    if (!bfu.SequenceEqual(ViewStatus.SelectedUnits) || !bfb.SequenceEqual(ViewStatus.SelectedBuildings))
                    {
                        this.World.InternalSoundEffect["ChooseUnit"].Play(false);
                    }
                }
                else
                {
                    this.SetObjectOnPosition(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
                    // Rectangle selection is armed only by a plain left push in the world. A Pop
                    // therefore completes a drag only when the drag began here, and not after a UI
                    // click, a targeting click or a Ctrl-click.
                    Cursor.EnableRectangleSelect = true;
                }
            }
            else if (mouseInput.LeftState == MouseState.Pop)
            {
                Cursor.LastPopPositionThroughKeyInput = mouseInput.AbsoluteMousePosition;
                if (Cursor.EnableRectangleSelect)
                {
                    var reg = GetRectangleInt(Cursor.LastPushPositionThroughKeyInput, Cursor.LastPopPositionThroughKeyInput);
                    // Tiny drags are treated as clicks. With a threshold of (4, 4), a 3×10 drag
                    // still selects because its height 10 exceeds 4, while a 3×3 drag leaves the
                    // click selection from the push unchanged.
                    if (Cursor.DisableReactangleSelectArea.X < reg.Width || Cursor.DisableReactangleSelectArea.Y < reg.Height)
                    {
                        ViewStatus.SetObjectFromRectangle(reg, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
                    }
                    // Disarming here stops a later Pop from reusing a stale push position.
                    Cursor.EnableRectangleSelect = false;
                }
            }
            else if (mouseInput.WheelState == MouseState.Push)
            {
                // The wheel is checked only when the left button was neither pushed nor released
                // this frame, so a flare never coincides with a left click.
                command.Add(this.GetFlareCommand(mouseInput));
            }
            // A double click is handled apart from the push and pop branches above. In the world
            // area it also selects every object of the clicked kind, with Shift adding to the
            // selection.
            if (mouseInput.DoubleClickedLeft)
            {
                if (!this.IsUIArea(mouseInput.MousePosition.X, mouseInput.MousePosition.Y))
                {
                    this.SelectSameKindObjects(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
                }
            }
            if (mouseInput.RightState == MouseState.Push)
            {
                // In targeting mode a right push only cancels the mode and no target command is
                // sent. Auto-cast registration below still runs on every right push.
                if (ViewStatus.EventTarget.IsTargetingMode)
                {
                    ViewStatus.EventTarget.Cansel();
                }
                else
                {
                    command.Add(SelectTarget(mouseInput, keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold));
                }
                // The auto-cast result is wrapped in a one-element sequence and passed through
                // ExceptNull before it is appended. The SelectTarget result, by contrast, is added
                // directly.
                command.AddRange(new[] { RegisterAutoCast(mouseInput) }.ExceptNull());
            }
            // The key whose code is the value of minimapDrawingTimes cycles focus, but only when
            // the focus holds units alone or buildings alone. A mixed or empty focus falls through
            // to the other key branches. This keyboard chain is a single else-if sequence, so at
            // most one of its top-level branches acts per frame.
            if ((keyInput.GetState((KeyCode)minimapDrawingTimes) == KeyState.Push) && ViewStatus.ForcusedUnits.Any() && ViewStatus.ForcusedBuildings.IsEmpty())
            {
                ViewStatus.ChangeForcusedUnits(keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
            }
            else if ((keyInput.GetState((KeyCode)minimapDrawingTimes) == KeyState.Push) && ViewStatus.ForcusedUnits.IsEmpty() && ViewStatus.ForcusedBuildings.Any())
            {
                ViewStatus.ChangeForcusedBuilding(keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold);
            }
            else if ((keyInput.GetState(KeyCode.ESC) == KeyState.Push) && ViewStatus.EventTarget.IsTargetingMode)
            {
                ViewStatus.EventTarget.Cansel();
            }
            else if ((Keyborad.GetState(KeyCode.ENTER) == KeyState.Push) && ((messageBox == null) || !messageBox.IsAlive))
            {
                // A new message box is created only when none exists or the previous one is no
                // longer alive. This keeps Enter from stacking boxes.
                messageBox = new MessageBox(this, messageBoxTexture, otherUIPriority);
                // Each resolution gets its own vertical position. For example, with a display
                // width of 1280 and a texture width of 400, x is (1280 − 400) / 2 = 440 before
                // half the background offset is subtracted. Resolutions other than Wide and Normal
                // leave the position as the constructor set it.
                switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution)
                {
                    case Setting_ReaderWriter.Resolution.Wide:
                        messageBox.Position = new Vector2D((Core.DisplaySize.X - messageBoxTexture.Size.X) / 2, 415) - messageBox.BackgroundPosition / 2;
                        break;
                    case Setting_ReaderWriter.Resolution.Normal:
                        messageBox.Position = new Vector2D((Core.DisplaySize.X - messageBoxTexture.Size.X) / 2, 330) - messageBox.BackgroundPosition / 2;
                        break;
                }
                this.AddActor(messageBox);
            }
            else if ((messageBox == null) || !messageBox.IsAlive)
            {
                if ((keyInput.GetState(KeyCode.UP_ARROW) == KeyState.Hold) || (keyInput.GetState(KeyCode.DOWN_ARROW) == KeyState.Hold) || (keyInput.GetState(KeyCode.LEFT_ARROW) == KeyState.Hold) || (keyInput.GetState(KeyCode.RIGHT_ARROW) == KeyState.Hold))
                {
                    var KeyBoardScrollSpeed = Config.Instance.ConfigRoot.BasicSetting.ScreenScrollSetting.KeyboardScrollSpeed;
                    // Both axes start at the configured speed, and each axis is then negated, kept
                    // or zeroed. Up wins over Down and Left wins over Right. At speed 10, holding
                    // Up and Right gives (10, −10); holding only Left gives (−10, 0).
                    var dublument = new Point2D(KeyBoardScrollSpeed, KeyBoardScrollSpeed);
                    if (keyInput.GetState(KeyCode.UP_ARROW) == KeyState.Hold)
                    {
                        dublument.Y = dublument.Y * -1;
                    }
                    else if (keyInput.GetState(KeyCode.DOWN_ARROW) == KeyState.Hold)
                    {
                        dublument.Y = dublument.Y;
                    }
                    else
                    {
                        dublument.Y = 0;
                    }
                    if (keyInput.GetState(KeyCode.LEFT_ARROW) == KeyState.Hold)
                    {
                        dublument.X = dublument.X * -1;
                    }
                    else if (keyInput.GetState(KeyCode.RIGHT_ARROW) == KeyState.Hold)
                    {
                        dublument.X = dublument.X;
                    }
                    else
                    {
                        dublument.X = 0;
                    }
                    this.MoveScreenPosition(dublument);
                }
                else
                {
                    if (ViewStatus.ForcusedUnits.Any() && ViewStatus.ForcusedBuildings.IsEmpty())
                    {
                        // Only the first focused unit's enabled buttons count. A button qualifies
                        // when its shortcut keyword is non-empty and maps in the keyword
                        // dictionary to a key other than NULL.
                        var unitShortcuts = ViewStatus.ForcusedUnits.First().EnableButtons
                            .Select(b => new { ShortcutKeyword = b.Parameter.ShortcutKeyword, CommandDictionary = Config.Instance.ConfigRoot.ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey })
                            .Where(b => !string.IsNullOrEmpty(b.ShortcutKeyword))
                            .Where(b => b.CommandDictionary.ContainsKey(b.ShortcutKeyword))
                            .Where(b => b.CommandDictionary[b.ShortcutKeyword].Key != KeyCode.NULL);
                        // The same filter is repeated below to pick the actual button. Because
                        // both filters match, a push found here always yields a button.
                        if (unitShortcuts.Any(b => keyInput.GetState(b.CommandDictionary[b.ShortcutKeyword].Key) == KeyState.Push))
                        {
                            var commandDictionary = Config.Instance.ConfigRoot.ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey;
                            var button = ViewStatus.ForcusedUnits.First().EnableButtons
                                .Where(b => !string.IsNullOrEmpty(b.Parameter.ShortcutKeyword))
                                .Where(b => commandDictionary.ContainsKey(b.Parameter.ShortcutKeyword))
                                .Where(b => commandDictionary[b.Parameter.ShortcutKeyword].Key != KeyCode.NULL)
                                .Where(b => keyInput.GetState(commandDictionary[b.Parameter.ShortcutKeyword].Key) == KeyState.Push)
                                .FirstOrDefault();
                            if (button != null)
                            {
                                if (keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold)
                                {
                                    if (button.Parameter.Kind == ButtonKind.Normal)
                                    {
                                        // Shift with a Normal button queues the command five
                                        // times. AddRange enumerates the Select at once, so
                                        // ButtonEventIfNeedCore is called five times in this
                                        // frame. Shift with any other button kind adds nothing.
                                        command.AddRange(Enumerable.Range(0, 5).Select(_ => ButtonEventIfNeedCore<IUnit>(ViewStatus.ForcusedUnits, ViewStatus.SelectedUnits, button, false)));
                                    }
                                }
                                else
                                {
                                    command.Add(ButtonEventIfNeedCore<IUnit>(ViewStatus.ForcusedUnits, ViewStatus.SelectedUnits, button, false));
                                }
                            }
                            // Once a unit shortcut key matched, this frame ends here, so
                            // control-group and other shortcut keys pressed at the same time are
                            // ignored.
                            return command;
                        }
                    }
                    // Buildings follow the same rules as units above. This branch is reached only
                    // when no unit shortcut matched and the focus holds buildings alone.
                    if (ViewStatus.ForcusedUnits.IsEmpty() && ViewStatus.ForcusedBuildings.Any())
                    {
                        var buildingShortcuts = ViewStatus.ForcusedBuildings.First().EnableButtons
                            .Select(b => new { ShortcutKeyword = b.Parameter.ShortcutKeyword, CommandDictionary = Config.Instance.ConfigRoot.ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey })
                            .Where(b => !string.IsNullOrEmpty(b.ShortcutKeyword))
                            .Where(b => b.CommandDictionary.ContainsKey(b.ShortcutKeyword))
                            .Where(b => b.CommandDictionary[b.ShortcutKeyword].Key != KeyCode.NULL);
                        if (buildingShortcuts.Any(b => keyInput.GetState(b.CommandDictionary[b.ShortcutKeyword].Key) == KeyState.Push))
                        {
                            var commandDictionary = Config.Instance.ConfigRoot.ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey;
                            var button = ViewStatus.ForcusedBuildings.First().EnableButtons
                                .Where(b => !string.IsNullOrEmpty(b.Parameter.ShortcutKeyword))
                                .Where(b => commandDictionary.ContainsKey(b.Parameter.ShortcutKeyword))
                                .Where(b => commandDictionary[b.Parameter.ShortcutKeyword].Key != KeyCode.NULL)
                                .Where(b => keyInput.GetState(commandDictionary[b.Parameter.ShortcutKeyword].Key) == KeyState.Push)
                                .FirstOrDefault();
                            if (button != null)
                            {
                                if (keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold)
                                {
                                    if (button.Parameter.Kind == ButtonKind.Normal)
                                    {
                                        command.AddRange(Enumerable.Range(0, 5).Select(_ => ButtonEventIfNeedCore<IBuilding>(ViewStatus.ForcusedBuildings, ViewStatus.SelectedBuildings, button, false)));
                                    }
                                }
                                else
                                {
                                    command.Add(ButtonEventIfNeedCore<IBuilding>(ViewStatus.ForcusedBuildings, ViewStatus.SelectedBuildings, button, false));
                                }
                            }
                            return command;
                        }
                    }
                    // Take(1) limits the test to the first configured grouping key double-clicked
                    // this frame. That key's group must hold units and no buildings for the screen
                    // to move onto those units.
                    var doubleClickedGroupingKey = Config.Instance.GroupingKey
                        .Where(k => k != KeyCode.NULL)
                        .Where(keyInput.DoubleClicked)
                        .Take(1);
                    if (doubleClickedGroupingKey.Any(keyCode => ViewStatus.GroupedUnits[keyCode].Any() && ViewStatus.GroupedBuildings[keyCode].IsEmpty()))
                    {
                        // First finds the same key that the Take(1) query above tested. The
                        // ContainsKey check then falls back to an empty sequence for the move.
                        var doubleClickedKey = Config.Instance.GroupingKey.Where(k => k != KeyCode.NULL).First(keyInput.DoubleClicked);
                        ViewStatus.MoveScreenPosition(ViewStatus.GroupedUnits.ContainsKey(doubleClickedKey) ? ViewStatus.GroupedUnits[doubleClickedKey] : Enumerable.Empty<Unit>());
                    }
                    else
                    {
                        var doubleClickedGroupingKey2 = Config.Instance.GroupingKey
                            .Where(k => k != KeyCode.NULL)
                            .Where(keyInput.DoubleClicked)
                            .Take(1);
                        // Same test as above, reversed: a double-clicked group holding buildings
                        // only moves the screen onto those buildings.
                        if (doubleClickedGroupingKey2.Any(keyCode => ViewStatus.GroupedUnits[keyCode].IsEmpty() && ViewStatus.GroupedBuildings[keyCode].Any()))
                        {
                            var doubleClickedKey = Config.Instance.GroupingKey.Where(k => k != KeyCode.NULL).First(keyInput.DoubleClicked);
                            ViewStatus.MoveScreenPosition(ViewStatus.GroupedBuildings.ContainsKey(doubleClickedKey) ? ViewStatus.GroupedBuildings[doubleClickedKey] : Enumerable.Empty<Building>());
                        }
                        else if (Config.Instance.GroupingKey.Where(k => k != KeyCode.NULL).Any(a => keyInput.GetState(a) == KeyState.Push))
                        {
                            var groupKey = Config.Instance.GroupingKey.Where(k => k != KeyCode.NULL).First(k => keyInput.GetState(k) == KeyState.Push);
                            if (keyInput.GetState(KeyCode.L_CONTROL) == KeyState.Hold || keyInput.GetState(KeyCode.R_CONTROL) == KeyState.Hold)
                            {
                                ViewStatus.RegisterGroup(groupKey);
                            }
                            else if (keyInput.GetState(KeyCode.L_SHIFT) == KeyState.Hold || keyInput.GetState(KeyCode.R_SHIFT) == KeyState.Hold)
                            {
                                ViewStatus.AppendGroup(groupKey);
                            }
                            else
                            {
                                ViewStatus.SetGroupObject(groupKey);
                            }
                        }
                        else
                        {
                            if (Config.Instance.ConfigRoot.BasicSetting.SelectSpecificObjectSetting.EnumeSelectUniqueUnitKey
                                 .Where(k => k != KeyCode.NULL)
                                 .Any(keyInput.DoubleClicked))
                            {
                                // Zip pairs unique-unit kinds with configured keys by position, so
                                // the second kind answers to the second key. Zip stops at the
                                // shorter sequence, so surplus keys or kinds match nothing. A
                                // double click selects that kind and moves the screen onto the
                                // faction's units of it.
                                var SelectUniqueUnitKind = this.World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index)
                                    .Zip(Config.Instance.ConfigRoot.BasicSetting.SelectSpecificObjectSetting.EnumeSelectUniqueUnitKey, Tuple.Create)
                                    .Where(uuid_key => uuid_key.Item2 != KeyCode.NULL)
                                    .FirstOrDefault(a => keyInput.DoubleClicked(a.Item2));
                                if (SelectUniqueUnitKind != null)
                                {
                                    var spu = SelectUniqueUnitKind.Item1;
                                    ViewStatus.SetShortcutObjects(spu);
                                    this.ViewStatus.MoveScreenPosition(this.World.UnitManager_.GetUnitsWithFactionIDAndKindID(ViewStatus.Faction.Index, spu));
                                }
                            }
                            else if (Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.EnumeSelectUniqueUnitKey.Where(k => k != KeyCode.NULL).Any(k => keyInput.GetState(k) == KeyState.Push))
                            {
                                // Bomb slots pair with bomb keys by position. Empty slots and NULL
                                // keys are skipped, and the first pushed key sends its bomb's
                                // button command.
                                var SelectUniqueBombKind = ViewStatus.Faction.Bombs.Zip(Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.EnumeSelectUniqueUnitKey, Tuple.Create)
                                    .Where(uuid_key => uuid_key.Item1 != null && uuid_key.Item2 != KeyCode.NULL)
                                    .FirstOrDefault(a => keyInput.GetState(a.Item2) == KeyState.Push);
                                if (SelectUniqueBombKind != null)
                                {
                                    var bomb = SelectUniqueBombKind.Item1;
                                    command.Add(this.ButtonEventIfNeedCore<IBomb>(bomb.Button, bomb, false));
                                }
                            }
                            else if (this.World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index)
                                     .Zip(Config.Instance.ConfigRoot.BasicSetting.SelectSpecificObjectSetting.EnumeSelectUniqueUnitKey, Tuple.Create)
                                     .Where(uuid_key => uuid_key.Item2 != KeyCode.NULL)
                                     .Where(k => keyInput.GetState(k.Item2) == KeyState.Push)
                                     .Where(k => this.World.UnitManager_.GetUnitsWithFactionIDAndKindID(ViewStatus.Faction.Index, k.Item1).Any(u => u != null && u.IsAlive))
                                     .Any())
                            {
                                var SelectUniqueUnitKind = this.World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index)
                                     .Zip(Config.Instance.ConfigRoot.BasicSetting.SelectSpecificObjectSetting.EnumeSelectUniqueUnitKey, Tuple.Create)
                                     .Where(uuid_key => uuid_key.Item2 != KeyCode.NULL)
                                     .Where(k => keyInput.GetState(k.Item2) == KeyState.Push)
                                     .Where(k => this.World.UnitManager_.GetUnitsWithFactionIDAndKindID(ViewStatus.Faction.Index, k.Item1).Any(u => u != null && u.IsAlive))
                                     .FirstOrDefault();
                                if (SelectUniqueUnitKind != null)
                                {
                                    var spu = SelectUniqueUnitKind.Item1;
                                    ViewStatus.SetShortcutObjects(spu);
                                }
                            }
                            else if (Config.Instance.SelectKey
                                .Where(sk => sk.Key != KeyCode.NULL)
                                .Any(a => keyInput.GetState(a.Key) == KeyState.Push))
                            {
                                // Each SelectKey entry maps a key to an object kind. The first
                                // pushed entry selects that kind, and the screen then moves to the
                                // new selection.
                                var key = Config.Instance.SelectKey
                                .Where(sk => sk.Key != KeyCode.NULL)
                                .First(a => keyInput.GetState(a.Key) == KeyState.Push);
                                ViewStatus.SetShortcutObject(key.TargetKind);
                                ViewStatus.MoveScreenPosition();
                            }
                            else if (Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.SelectNeetFarmerKey != KeyCode.NULL && keyInput.GetState(Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.SelectNeetFarmerKey) == KeyState.Push && ViewStatus.Faction.NeetFarmer.Any())
                            {
                                var neetfarmer = ViewStatus.Faction.NeetFarmer.First();
                                this.ButtonEventIfNeedCore<IUnit>(ViewStatus.Faction.NeetFarmer, ViewStatus.Faction.NeetFarmer, neetfarmer.NeetButton, false);
                            }
                            else if (Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.SelectNeetSoldireKey != KeyCode.NULL && keyInput.GetState(Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.SelectNeetSoldireKey) == KeyState.Push)
                            {
                                // Each press advances to the next soldier in FactionStatus and
                                // then moves the screen to it.
                                ViewStatus.Faction.FactionStatus.ChangeNextNeetSoldire();
                                ViewStatus.Faction.FactionStatus.MoveScreenPosition();
                            }
                        }
                    }
                }
            }
            // Reached whenever no button shortcut returned early; the list holds whatever the
            // mouse and keyboard branches added.
            return command;
        }
    }
}
