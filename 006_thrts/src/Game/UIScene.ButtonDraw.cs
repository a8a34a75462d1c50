/*
 * Draws the command-button panel and other screen UI, and turns a bomb-button click into a network
 * command. DrawButtonAndMouseOverTextOnButton draws, in order, the NeetFarmer button, the
 * faction's bomb buttons and the focused objects' buttons. Each button is drawn by ButtonDraw,
 * which adds a progress bar, and may get a shortcut-key icon and a disabled or auto-cast overlay.
 * The button under the mouse also gets description text, an optional range marker in the field and
 * a hover texture. Other methods draw the background, the menu button, the top bar with its
 * countdown or team labels, and the selection markers on field objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Setting_ReaderWriter;
using thrts.Extention;
using thrts.Network;
using umw;
using Size = System.Drawing.Size;

namespace thrts.Game
{
    using AlphaBlend = umw.AlphaBlend;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using RectF = umw.RectF;
    using Vector2D = umw.Vector2D;

    sealed partial class UIScene : Scene2D
    {
        /// <summary>
        /// Returns a BombButtonCommand carrying the faction index and bomb index, narrowed to
        /// bytes, when the button may fire. It returns null when the button is null, not visible,
        /// has SameButtonVisible false, when CanBombExecute gives no info, or when it refuses. A
        /// refusal plays the FailedClick sound; success plays Click.
        /// </summary>
        NetworkCommandBase ButtonEventIfNeedCore<ButtonHolder>(ButtonCoreMember<ButtonHolder> button, Bomb bomb, bool isAppend)
        {
            // Takes only the first unique-unit kind ID of the viewing faction and then the first
            // unit of that kind. The result is null when the faction has no such kind or no unit
            // of it.
            var neetFarmer = World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index).Take(1).SelectMany(i => World.UnitManager_.GetUnitsWithFactionIDAndKindID(ViewStatus.Faction.Index, i)).FirstOrDefault();
            if (button != null && button.Visible && button.Parameter.SameButtonVisible)
            {
                // The third argument is true when a unit was found or whenever the faction has any
                // unique-unit kind ID. It can therefore be true while neetFarmer is null.
                var info = button.Parameter.CanBombExecute(ViewStatus.Faction, new BombButtonArguments(neetFarmer, World.UnitManager_.GetParameterNameofUniqueUnitWithFactionID(ViewStatus.Faction.Index).FirstOrDefault(), neetFarmer != null || World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index).Any()));
                if (info != null)
                {
                    // Every refusal message is written to the log, even when CanExecute turns out
                    // true.
                    foreach (var ret in info.CantExecuteMessage)
                        AppendLogMessage(ret);
                    if (info.CanExecute)
                    {
                        // The click sound plays before the kind is checked, so it also sounds for
                        // a kind that then throws.
                        World.InternalSoundEffect["Click"].Play(false);

                        switch (button.Parameter.Kind)
                        {
                            case ButtonKind.Bomb:
                                {
                                    return new BombButtonCommand(
                                        (byte)ViewStatus.Faction.Index,
                                        (byte)bomb.Index, isAppend);
                                }
                            default:
                                // Any button kind other than Bomb is rejected here with an
                                // exception.
                                throw new Exception("未知のボタンパラメータです");
                        }
                    }
                    else
                        World.InternalSoundEffect["FailedClick"].Play(false);
                }
            }

            return null;
        }

        /// <summary>
        /// Shared by the base-texture draw and by the disabled, hover and focus overlays. A null
        /// texture draws nothing. Otherwise the whole texture is drawn at the button position,
        /// anchored center-left, scaled by Parameter.Scale, at buttonPriority.
        /// </summary>
        void ButtonDrawCore<ButtonHolder>(ButtonCoreMember<ButtonHolder> button, Texture texture, AlphaBlend blend = AlphaBlend.Normal)
        {
            if (texture == null)
                return;
            DrawRectangle(new Vector2D((float)button.Position.X, (float)button.Position.Y), Vector2D.Zero, CenterPosition.CenterLeft, 0.0f, button.Parameter.Scale, new RectF(0f, 0f,
                texture.Size.X, texture.Size.Y), texture, Color.White, blend, buttonPriority);
        }

        /// <summary>
        /// progress is a percentage. The untextured yellow bar, half transparent, is Size.Width *
        /// progress / 100 wide: a 64-wide button at 25 gets a 16-wide bar. At the default of 0 the
        /// bar has zero width. The bar is drawn at scale 1, not Parameter.Scale.
        /// </summary>
        public void ButtonDraw<ButtonHolder>(ButtonCoreMember<ButtonHolder> button, float progress = 0.0f)
        {
            ButtonDrawCore(button, button.Parameter.Texture);

            // プログレスバーの描画
            DrawRectangle(new Vector2D((float)button.Position.X, (float)button.Position.Y), Vector2D.Zero, CenterPosition.CenterLeft, 0.0f, new Vector2D(1f, 1f), new RectF(0f, 0f,
                ((float)button.Size.Width * progress / 100.0f), (float)button.Size.Height), null, new Color(0.8f, 0.8f, 0f, 0.5f), AlphaBlend.Normal, buttonPriority);
        }

        public void DisableTextureDrawOnButton<ButtonHolder>(ButtonCoreMember<ButtonHolder> button)
        {
            ButtonDrawCore(button, disableButtonTexture);
        }

        public void MouseOveredTextureDrawOnButton<ButtonHolder>(ButtonCoreMember<ButtonHolder> button)
        {
            ButtonDrawCore(button, mouseOveredButtonTexture);
        }
        public void ForcusTextureDrawOnButton<ButtonHolder>(ButtonCoreMember<ButtonHolder> button)
        {
            ButtonDrawCore(button, forcusButtonTexture);
        }
        /// <summary>
        /// Collects the text for the button-description area: the lines from MouseOverTextFunc,
        /// with the button name put in front as a first line.
        /// </summary>
        public void ButtonMouseOverTextDraw<ButtonHolder>(ButtonHolder buttonHolder, ButtonCoreMember<ButtonHolder> button)
        {
            List<ColorTextLine> mouseOverTextLine = new List<ColorTextLine>();
            mouseOverTextLine.AddRange(button.Parameter.MouseOverTextFunc(ViewStatus.Faction));
            // The name is split on newlines with empty parts dropped. All parts go into that
            // single first line as separate ColorText pieces.
            if (button.Parameter.ButtonName != null)
                mouseOverTextLine.Insert(0, new ColorTextLine(button.Parameter.ButtonName.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(a => new ColorText(a))));
            uiMessageManager.ChangeButtonDescriptionText(mouseOverTextLine);
        }

        /// <summary>
        /// Overload for holders that are field objects; the effect is centered on the holder's own
        /// position.
        /// </summary>
        public void ButtonMoseOverTargetEffect<ButtonHolder>(ButtonHolder buttonHolder, ButtonCoreMember<ButtonHolder> button) where ButtonHolder : ITargetObject
        {
            ButtonMoseOverTargetEffect(buttonHolder, button, buttonHolder.Pos);
        }

        /// <summary>
        /// Draws nothing unless the parameter supplies GetButtonEffectAroundSelfFunc. A Circle
        /// effect draws a debug circle of Radius, and a Rectangle effect draws a Width by Height
        /// debug rectangle. Both are raised 4 units on Z above pos and use the effect's color
        /// components.
        /// </summary>
        public void ButtonMoseOverTargetEffect<ButtonHolder>(ButtonHolder buttonHolder, ButtonCoreMember<ButtonHolder> button, Vector3D pos)
        {
            if (button.Parameter.GetButtonEffectAroundSelfFunc != null)
            {
                ButtonEffectAroundTarget buf = button.Parameter.GetButtonEffectAroundSelfFunc(buttonHolder);
                if (buf.Radius == float.MaxValue)
                    Console.WriteLine();
                if (buf.Type == ButtonEffectAroundTargetType.Circle)
                {
                    pos.Z += 4;
                    World.FieldScene.DrawDebugCircle(new umw.Vector3D(pos.X, pos.Y, pos.Z), buf.Radius, new Color(buf.Color.R, buf.Color.G, buf.Color.B, buf.Color.A));
                }
                // Checked separately from the circle case; each type draws only its own shape.
                if (buf.Type == ButtonEffectAroundTargetType.Rectangle)
                {
                    pos.Z += 4;
                    World.FieldScene.DrawDebugRectangle(new umw.Vector3D(pos.X, pos.Y, pos.Z), buf.Width, buf.Height, new Color(buf.Color.R, buf.Color.G, buf.Color.B, buf.Color.A));
                }
            }
        }

        /// <summary>
        /// Draws the "Base" element first, then the menu button, both at scale 1 and
        /// otherUIPriority.
        /// </summary>
        void BackGroundUIDraw()
        {
            Action<UIElement> drawer = (ui) =>
               {
                   base.DrawRectangle(
                   new Vector2D(ui.Position.X, ui.Position.Y),
                   new Vector2D(0, 0),
                   ui.CenterPosition,
                   0f,
                   new Vector2D(1.0f, 1.0f),
                   new RectF(0f, 0f, ui.Texture.Size.X, ui.Texture.Size.Y),
                   ui.Texture,
                   Color.White,
                   AlphaBlend.Normal, otherUIPriority);
               };

            drawer(uiTextureContainer.UIElements["Base"]);
            MouseInfo mouse = Cursor.MouseInfo;

            UIElement menuButton = uiTextureContainer.UIElements["MenueButton"];
            // The hit rectangle runs from the element position over the texture size. While the
            // cursor is inside it, the "ClickedMenueButton" element is drawn instead, so it shows
            // on hover, not only on a click.
            if (new RectF(menuButton.Position.X, menuButton.Position.Y, menuButton.Texture.Size.X, menuButton.Texture.Size.Y).Contains(mouse.MousePosition.X, mouse.MousePosition.Y))
                menuButton = uiTextureContainer.UIElements["ClickedMenueButton"];
            drawer(menuButton);
        }

        /// <summary>
        /// Only in versus or co-op games. It draws the "5050Bar" texture, then either the countdown
        /// text or the two team labels.
        /// </summary>
        void Draw5050Bar()
        {
            if (!isVSorCoop)
                return;

            var ui = uiTextureContainer.UIElements["5050Bar"];
            base.DrawRectangle(
                ui.Position,
                new Vector2D(0, 0),
                ui.CenterPosition,
                0f,
                new Vector2D(1.0f, 1.0f),
                new RectF(0f, 0f, ui.Texture.Size.X, ui.Texture.Size.Y),
                ui.Texture,
                Color.White,
                AlphaBlend.Normal, otherUIPriority);

            // Still inside the preparatory period, counted in the same units as World.CurrentTime;
            // the text says how many seconds remain before the heroine may fight enemy factions.
            if (World.Mission.PreparatoryPeriodTime >= World.CurrentTime)
            {
                var time = World.Mission.PreparatoryPeriodTime - World.CurrentTime;
                // Remaining frames are turned into whole seconds plus one, so the display never
                // reaches 0 before the gong.
                var text = time / World.FPS + 1;
                // The clock ticks when the remaining time is an exact multiple of FPS, up to 10 *
                // FPS. With FPS above 1 that gives ten ticks, one per second over the last ten
                // seconds. The tick is skipped at 0, where the gong plays instead.
                if (time > 1 && time <= 10 * World.FPS && time % World.FPS == 0)
                    World.InternalSoundEffect["Clock"].Play(false);
                if (time == 0)
                    World.InternalSoundEffect["Gong"].Play(false);

                // The 1280 layout is used only when the display is exactly 1280 wide. Every other
                // width uses the 800 layout offsets.
                if (Core.DisplaySize.X == 1280)
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition1280.X, UIDefinition.FiftyBarPosition1280.Y + 6), "ヒロインが敵勢力と交戦可能になるまで、残り" + text + "秒", UIFont);
                else
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition800.X, UIDefinition.FiftyBarPosition800.Y + 1), "ヒロインが敵勢力と交戦可能になるまで、残り" + text + "秒", UIFont);
            }
            else
            {
                // After the period the labels "Team 1" and "Team 2" sit inside the bar's two ends.
                // FiftyBarPosition is treated as the bar's center, with half the bar size on each
                // side and an 8-pixel inset (6 at 800 wide).
                if (Core.DisplaySize.X == 1280)
                {
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition1280.X - UIDefinition.FiftyBarSize1280.X / 2 + 8.0f, UIDefinition.FiftyBarPosition1280.Y + 6), "チーム1", UIFont, CenterPosition.CenterLeft);
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition1280.X + UIDefinition.FiftyBarSize1280.X / 2 - 8.0f, UIDefinition.FiftyBarPosition1280.Y + 6), "チーム2", UIFont, CenterPosition.CenterRight);
                }
                else
                {
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition800.X - UIDefinition.FiftyBarSize800.X / 2 + 6.0f, UIDefinition.FiftyBarPosition800.Y + 1), "チーム1", UIFont, CenterPosition.CenterLeft);
                    base.DrawText(new Vector2D(UIDefinition.FiftyBarPosition800.X + UIDefinition.FiftyBarSize800.X / 2 - 6.0f, UIDefinition.FiftyBarPosition800.Y + 1), "チーム2", UIFont, CenterPosition.CenterRight);
                }

            }
        }
        /// <summary>
        /// Skipped in observer and story-conversation modes. The buttons shown are those of the
        /// first focused object, but enable state, progress and executability are checked across
        /// all focused holders.
        /// </summary>
        void DrawButtonAndMouseOverTextOnButtonCore<ButtonHolder>(IEnumerable<IEnableButton<ButtonHolder>> forcusedObjects, IEnumerable<IEnableButton<ButtonHolder>> selectedObjects) where ButtonHolder : ITargetObject
        {
            if (IsObserverMode || IsStoryConversationMode)
                return;
            var forcusedObject = forcusedObjects.FirstOrDefault();
            if (forcusedObject != null)
            {
                // Non-null holders of every focused object, used for the shared disabled check
                // below.
                var holders = forcusedObjects.Select(a => a.Holder).ExceptNull();
                foreach (var button in forcusedObject.EnableButtons.Where(a => a.Visible && a.Parameter.Visible))
                {
                    // With several focused objects the bar shows the lowest progress: objects at
                    // 30 and 70 show 30. When the first object has no progress function, no bar is
                    // drawn.
                    if (button.Progress(forcusedObject.Holder) == null)
                        ButtonDraw(button);
                    else
                        ButtonDraw(button, forcusedObjects.Min(a => button.Progress(a.Holder)()));

                    // A shortcut keyword picks a config entry whose Key selects the icon texture.
                    // Buttons with no keyword, or an unknown keyword, get no icon.
                    var parameters = Config.Instance.ConfigRoot.ObjectAndCommandHolder.ObjectAndCommandsWithButtonKeywordKey;
                    if (!string.IsNullOrEmpty(button.Parameter.ShortcutKeyword) && parameters.ContainsKey(button.Parameter.ShortcutKeyword))
                    {
                        var par = parameters[button.Parameter.ShortcutKeyword];
                        Texture texture = null;
                        shortcutTextures.TryGetValue(par.Key, out texture);
                        if (texture != null)
                        {
                            // The icon is centered horizontally and straddles the bottom edge. On
                            // a 64-wide button a 16-wide icon sits 24 pixels in. Priority
                            // buttonPriority + 1 keeps it above the button.
                            base.DrawRectangle(
                                new Vector2D(
                                button.Position.X + (button.Size.Width - texture.Size.X) / 2,
                                button.Position.Y + (button.Size.Height - (texture.Size.Y / 2))),
                                Vector2D.Zero,
                                CenterPosition.CenterLeft,
                                0,
                                new Vector2D(1, 1),
                                new RectF(0, 0, texture.Size.X, texture.Size.Y),
                                texture,
                                Color.White,
                                AlphaBlend.Normal,
                                buttonPriority + 1);
                        }
                    }

                    // The disabled overlay is drawn when no focused holder has
                    // UpgradeButtonEnabled. Otherwise, when auto-cast is registered for the
                    // button's key and enabled for the first holder, the animated auto-cast strip
                    // is drawn over it.
                    if (!holders.Any(a => a.UpgradeButtonEnabled()))
                        DisableTextureDrawOnButton(button);
                    else if (forcusedObject.GetButtonAutoCast(button.ParameterHolder.UpgradeButtonKey()) != null && button.ParameterHolder.GetAutoCast(forcusedObject.Holder)(forcusedObject.Holder).IsEnable)
                    {
                        //-----------------
                        // オートキャスト
                        //-----------------
                        int favorite = (drawingFrame / 10) % (runAutoCast.Size.Y / 40);

                        // The strip frame advances every 10 drawing frames and wraps at
                        // runAutoCast height / 40. A 160-tall strip has 4 frames, and drawingFrame
                        // 35 gives frame 3. The source rectangle moves down by frame times the
                        // button texture height.
                        Size buttonSize = new Size(button.Parameter.Texture.Size.X, button.Parameter.Texture.Size.Y);
                        base.DrawRectangle(new Vector2D((float)button.Position.X, (float)button.Position.Y), Vector2D.Zero, CenterPosition.CenterLeft, 0.0f, button.Parameter.Scale, new RectF(0f, (float)(favorite * buttonSize.Height), (float)buttonSize.Width,
                        (float)buttonSize.Height), runAutoCast, Color.White, AlphaBlend.Normal, buttonPriority);
                    }
                }

                // The hover button is the first visible button containing the cursor;
                // Parameter.Visible is not checked here.
                var mouseOveredButton = forcusedObject.EnableButtons.Where(a => a.Visible).FirstOrDefault(a => a.IsMouseOver(Cursor.MouseInfo.MousePositionModFormat));

                if (mouseOveredButton != null)
                {
                    ButtonMouseOverTextDraw(forcusedObject.Holder, mouseOveredButton);
                    // The range marker is left out while buttonEffectFunc is set.
                    if (buttonEffectFunc == null)
                        ButtonMoseOverTargetEffect(forcusedObject.Holder, mouseOveredButton);

                    var canExecute = mouseOveredButton.Parameter.CanExecute(forcusedObject.Holder.Faction, forcusedObjects.Select(a => a.Holder), forcusedObject.Holder);
                    // Toggle buttons and buttons that cannot execute for the focused holders never
                    // get the hover texture, though their text is still shown.
                    if (mouseOveredButton.Parameter.Kind != ButtonKind.Toggle &&
                        canExecute != null && canExecute.CanExecute)
                        MouseOveredTextureDrawOnButton(mouseOveredButton);
                }
            }
        }

        /// <summary>
        /// Draws the NeetFarmer button only when the unit and its button exist. Its progress
        /// function is called with a null holder.
        /// </summary>
        void DrawNeetButtonAndMouseOverTextOnButton(Unit neetFarmer)
        {
            if (neetFarmer != null && neetFarmer.NeetButton != null)
            {
                var neetButton = neetFarmer.NeetButton;
                if (neetButton.Progress(null) == null)
                    ButtonDraw(neetButton);
                else
                    ButtonDraw(neetButton, neetButton.Progress(null)());

                // The NeetFarmer count of the viewing faction is drawn at the button's
                // bottom-right corner, anchored lower-middle.
                DrawText(new Vector2D(
                    neetFarmer.NeetButton.Position.X + neetFarmer.NeetButton.Size.Width,
                    neetFarmer.NeetButton.Position.Y + neetFarmer.NeetButton.Size.Height),
                    new Vector2D(0, 0),
                    CenterPosition.LowerMiddle,
                    ViewStatus.Faction.NeetFarmer.Count().ToString(),
                    UIFont.FontSize,
                    Color.White,
                    UIFont,
                    buttonPriority);
                // A None key means no shortcut icon.
                var shortcutKey = Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.SelectNeetFarmerKey;
                if (shortcutKey != KeyCode.None)
                {
                    Texture texture = null;
                    shortcutTextures.TryGetValue(shortcutKey, out texture);
                    if (texture != null)
                    {
                        // Drawn at scale 0.9, overlapping the top-right corner. It is shifted left
                        // by two-thirds of its width and up by one-third of its height. Priority
                        // mouseOverTextPriority + 10 puts it above the description text.
                        base.DrawRectangle(
                        new Vector2D(
                            neetFarmer.NeetButton.Position.X + neetFarmer.NeetButton.Size.Width - texture.Size.X / 3 * 2,
                            neetFarmer.NeetButton.Position.Y - texture.Size.Y / 3),
                        Vector2D.Zero,
                        CenterPosition.CenterLeft,
                        0,
                        new Vector2D(0.9f, 0.9f),
                        new RectF(0, 0, texture.Size.X, texture.Size.Y),
                        texture,
                        Color.White,
                        AlphaBlend.Normal,
                        mouseOverTextPriority + 10);
                    }
                }
                // Unlike the other button groups, the hover texture here is drawn without any
                // executability check.
                var mouseOverButton = neetButton.IsMouseOver(Cursor.MouseInfo.MousePositionModFormat) ? neetButton : null;

                if (mouseOverButton != null)
                {
                    MouseOveredTextureDrawOnButton(mouseOverButton);
                }
            }
        }

        /// <summary>
        /// Skipped in observer and story modes. The NeetFarmer and the arguments are built the same
        /// way as in ButtonEventIfNeedCore, so drawing and clicking judge a bomb alike.
        /// </summary>
        void DrawBombButtonAndMouseOverTextOnButton()
        {

            if (IsObserverMode || IsStoryConversationMode)
                return;
            var neetFarmer = World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index).Take(1).SelectMany(i => World.UnitManager_.GetUnitsWithFactionIDAndKindID(ViewStatus.Faction.Index, i)).FirstOrDefault();

            var args = new BombButtonArguments(neetFarmer, World.UnitManager_.GetParameterNameofUniqueUnitWithFactionID(ViewStatus.Faction.Index).FirstOrDefault(), neetFarmer != null || World.UnitManager_.GetKindIDofUniqueUnitWithFactionID(ViewStatus.Faction.Index).Any());
            // Zip pairs each bomb slot with the shortcut key at the same index. It stops at the
            // shorter sequence, so slots beyond the key list are not drawn. Null slots are dropped
            // only after pairing, so keys stay tied to their slot.
            foreach (var button in from b in ViewStatus.Faction.Bombs.Zip(Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.EnumeSelectUniqueUnitKey, (Bomb b, KeyCode key) => new { Bomb = b, Shortcut = key }) where b.Bomb != null select b)
            {
                var cbutton = button.Bomb.Button;
                if (cbutton.Progress(null) == null)
                    ButtonDraw(cbutton);
                else
                    ButtonDraw(cbutton, cbutton.Progress(null)());

                if (button.Shortcut != KeyCode.None)
                {
                    Texture texture = null;
                    shortcutTextures.TryGetValue(button.Shortcut, out texture);
                    if (texture != null)
                    {
                        base.DrawRectangle(
                        new Vector2D(
                            cbutton.Position.X + (cbutton.Size.Width - texture.Size.X) / 2,
                            cbutton.Position.Y + (cbutton.Size.Height - (texture.Size.Y / 2))),
                        Vector2D.Zero,
                        CenterPosition.CenterLeft,
                        0,
                        new Vector2D(1, 1),
                        new RectF(0, 0, texture.Size.X, texture.Size.Y),
                        texture,
                        Color.White,
                        AlphaBlend.Normal,
                        buttonPriority + 1);
                    }
                }
                // A bomb that CanBombExecute refuses gets the disabled overlay; missing info
                // leaves it undimmed.
                var execInfo = cbutton.Parameter.CanBombExecute(ViewStatus.Faction, args);
                if (execInfo != null && !execInfo.CanExecute)
                {
                    DisableTextureDrawOnButton(cbutton);
                }
            }
            // The hover search, unlike the drawing loop, requires Visible and SameButtonVisible.
            var mouseOverButton =
                ViewStatus.Faction.Bombs
                .ExceptNull()
                .Where(a => a.Button.Visible && a.Button.Parameter.SameButtonVisible)
                .FirstOrDefault(a => a.Button.IsMouseOver(Cursor.MouseInfo.MousePositionModFormat));

            if (mouseOverButton != null)
            {
                ButtonMouseOverTextDraw(mouseOverButton, mouseOverButton.Button);

                // The range marker is centered on the NeetFarmer's position, so it appears only
                // when that unit exists.
                if (buttonEffectFunc == null && neetFarmer != null)
                    ButtonMoseOverTargetEffect(mouseOverButton, mouseOverButton.Button, neetFarmer.Pos);

                var canExecute = mouseOverButton.Button.Parameter.CanBombExecute(ViewStatus.Faction, args);
                if (mouseOverButton.Button.Parameter.Kind != ButtonKind.Toggle &&
                   canExecute != null && canExecute.CanExecute)
                    MouseOveredTextureDrawOnButton(mouseOverButton.Button);
            }
        }
        /// <summary>
        /// Draw order matters for overlap at equal priority: the NeetFarmer button, then bombs,
        /// then the focused-object buttons.
        /// </summary>
        void DrawButtonAndMouseOverTextOnButton(IEnumerable<IEnableButton<IUnit>> forcusedObjects, IEnumerable<IEnableButton<IUnit>> selectedObjects)
        {
            if (IsObserverMode || IsStoryConversationMode)
                return;
            // This NeetFarmer comes from the faction's own list, not from the UnitManager lookup
            // used for bombs.
            var neetFarmer = ViewStatus.Faction.NeetFarmer.FirstOrDefault();
            DrawNeetButtonAndMouseOverTextOnButton(neetFarmer);
            DrawBombButtonAndMouseOverTextOnButton();
            DrawButtonAndMouseOverTextOnButtonCore(forcusedObjects, selectedObjects);
        }

        /// <summary>
        /// Draws the "_remark" selection markers on focused objects that still exist. Units get
        /// "SelectionCircle1_remark". Buildings and resources get a square chosen by size: size 2
        /// reads "SelectionSquare2_remark". Objects of any other kind get no marker.
        /// </summary>
        void DrawForcusObjectMark<Target>(IEnumerable<Target> forcusedObjects) where Target : ITargetObject
        {
            foreach (var forcusedObject in forcusedObjects)
            {
                float X;
                float Y;
                Utl.MapPostoScreenPos(out X, out Y, forcusedObject.Pos.X, forcusedObject.Pos.Y, forcusedObject.Pos.Z);

                if (forcusedObject is IUnit)
                {
                    var targetUnit = (IUnit)forcusedObject;
                    if (targetUnit.Exists())
                    {
                        var selectionTexture = uiSelectionTextureContainer["SelectionCircle1_remark"];
                        World.FieldScene.DrawMarkers(forcusedObject.Pos.X, forcusedObject.Pos.Y, forcusedObject.Pos.Z, selectionTexture);

                    }
                }
                else if (forcusedObject is IBuilding)
                {
                    var targetBuilding = (IBuilding)forcusedObject;
                    if (targetBuilding.Exists())
                    {
                        var selectionTexture = uiSelectionTextureContainer["SelectionSquare" + targetBuilding.Size + "_remark"];
                        World.FieldScene.DrawMarkers(forcusedObject.Pos.X, forcusedObject.Pos.Y, forcusedObject.Pos.Z, selectionTexture);
                    }

                }
                else if (forcusedObject is IResource)
                {
                    var targetSource = (IResource)forcusedObject;
                    if (targetSource.Exists())
                    {
                        var selectionTexture = uiSelectionTextureContainer["SelectionSquare" + targetSource.Size + "_remark"];
                        World.FieldScene.DrawMarkers(forcusedObject.Pos.X, forcusedObject.Pos.Y, forcusedObject.Pos.Z, selectionTexture);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the plain selection markers for selected objects that still exist. Units get a
        /// circle and buildings a size-keyed square; resources and other kinds get none.
        /// </summary>
        void DrawSelectedObjectMark<Target>(IEnumerable<Target> selectedObjects) where Target : ITargetObject
        {
            foreach (var selectedObject in selectedObjects)
            {
                if (selectedObject.Exists())
                {
                    float X;
                    float Y;
                    Utl.MapPostoScreenPos(out X, out Y, selectedObject.Pos.X, selectedObject.Pos.Y, selectedObject.Pos.Z);

                    if (selectedObject is IUnit)
                    {
                        var selectionTexture = uiSelectionTextureContainer["SelectionCircle1"];
                        World.FieldScene.DrawMarkers(selectedObject.Pos.X, selectedObject.Pos.Y, selectedObject.Pos.Z, selectionTexture);

                    }
                    else if (selectedObject is IBuilding)
                    {
                        var selectionTexture = uiSelectionTextureContainer["SelectionSquare" + ((IBuilding)selectedObject).Size];
                        World.FieldScene.DrawMarkers(selectedObject.Pos.X, selectedObject.Pos.Y, selectedObject.Pos.Z, selectionTexture);
                    }
                }
            }
        }
    }
}
