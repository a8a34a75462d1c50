/*
 * Holds UIScene's per-input logic, loading, camera movement and command handling. Each frame
 * OnUpdated notifies UpdateFrameObservable, then turns every buffered async input into a keyboard
 * and mouse record and pushes them into two subjects. The handlers zip those subjects back into
 * pairs. SubscribeSceneModeChange listens on ScreenModeObservable and swaps which handlers are
 * live, disposing the previous mode's subscriptions before creating the next ones. Camera moves
 * all go through MoveScreenPosition, which clamps the view centre to the map square. Network
 * commands are serialized to bytes, queued on CommandQueue, or executed directly against World;
 * replay buffers carry a 12-byte header in front of the commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using thrts.Extention;
using thrts.Game.Reactive;
using thrts.GameCommon;
using umw;

namespace thrts.Game
{
    sealed partial class UIScene : Scene2D
    {
        /// <summary>
        /// Observer-mode input handler. A left-button push on the menu button switches to Menue and
        /// skips the rest of the handler for that pair. Otherwise the story UI updates, holding the
        /// left button over the minimap jumps the camera, and pushed arrow keys scroll it.
        /// </summary>
        IDisposable SubscribeObserverUILogic()
        {
            //オブザーバー
            return KeyboardObservable.Zip(MouseObservable, (key, mouse) => new { Keyboard = key, Mouse = mouse }).Subscribe(input =>
            {
                //メニューボタン
                bool isPushMenuButton = false;
                if (input.Mouse.LeftState == MouseState.Push)
                {
                    umw.Point2D mousePosition = input.Mouse.MousePosition;
                    if (IsUIArea(mousePosition.X, mousePosition.Y))
                    {
                        // The hit rectangle is the MenueButton element's position, truncated to
                        // int, sized by its texture; the dictionary lookup throws if that key is
                        // absent.
                        umw.RectF MenueButtonRectangle = new umw.RectF((int)uiTextureContainer.UIElements["MenueButton"].Position.X, (int)uiTextureContainer.UIElements["MenueButton"].Position.Y, uiTextureContainer.UIElements["MenueButton"].Texture.Size.X, uiTextureContainer.UIElements["MenueButton"].Texture.Size.Y);
                        if (MenueButtonRectangle.Contains(mousePosition.X, mousePosition.Y))
                        {
                            isPushMenuButton = true;
                            ScreenModeObservable.Nortify(ScreenMode.Menue);
                        }
                    }
                }
                // The flag keeps the click that opened the menu from also reaching the minimap or
                // scroll logic below.
                if (!isPushMenuButton)
                {
                    StoryUI.Update();
                    // マウスの左ボタンが押された場合
                    if (input.Mouse.LeftState == MouseState.Hold)
                    {
                        if (IsMiniMapArea(input.Mouse.MousePosition.X, input.Mouse.MousePosition.Y))
                        {
                            float px, py;
                            // Subtracting the minimap origin gives a minimap-local point, which
                            // the scale factors turn into map coordinates and then into screen
                            // coordinates.
                            Utl.MiniMapPostoMapPos(input.Mouse.MousePosition.X - MiniMap.MiniMapXM, input.Mouse.MousePosition.Y - MiniMap.MiniMapYD, out px, out py, MiniMap.MiniXtoMap, MiniMap.MiniYtoMap);

                            Vector2D GlobalMousePosition = Utl.MapPostoScreenPos(px, py, 0);
                            // ScreenPosition plus half the display size is the view centre (see
                            // MoveScreenPosition), so subtracting half here centres the view on
                            // the clicked map point.
                            JumpScreenPosition(new Point2D((int)(GlobalMousePosition.X - Core.DisplaySize.X / 2), (int)(GlobalMousePosition.Y - Core.DisplaySize.Y / 2)));
                        }
                    }
                    else if (input.Keyboard.GetState(KeyCode.Up) == KeyState.Push || input.Keyboard.GetState(KeyCode.Down) == KeyState.Push || input.Keyboard.GetState(KeyCode.Left) == KeyState.Push || input.Keyboard.GetState(KeyCode.Right) == KeyState.Push)
                    {
                        // The configured mouse scroll speed is used as the step per key push. Up
                        // beats Down and Left beats Right. For example, speed 20 with Up and Right
                        // pushed gives delta (20, -20).
                        int screenScrollMouseSpeed = Config.Instance.ConfigRoot.BasicSetting.ScreenScrollSetting.MouseScrollSpeed;
                        Point2D delta = new Point2D(screenScrollMouseSpeed, screenScrollMouseSpeed);
                        if (input.Keyboard.GetState(KeyCode.Up) == KeyState.Push)
                        {
                            delta.Y = delta.Y * -1;
                        }
                        else if (input.Keyboard.GetState(KeyCode.Down) == KeyState.Push)
                        {
                            delta.Y = delta.Y * 1;
                        }
                        else
                        {
                            delta.Y = 0;
                        }

                        if (input.Keyboard.GetState(KeyCode.Left) == KeyState.Push)
                        {
                            delta.X = delta.X * -1;
                        }
                        else if (input.Keyboard.GetState(KeyCode.Right) == KeyState.Push)
                        {
                            delta.X = delta.X * 1;
                        }
                        else
                        {
                            delta.X = 0;
                        }
                        MoveScreenPosition(delta);
                    }

                }
            });
        }

        /// <summary>
        /// Subscribes an empty per-frame handler, so while in BattleResult mode no input handler
        /// from this file runs.
        /// </summary>
        IDisposable SubscribeBattleResultLogic()
        {
            return UpdateFrameObservable.Subscribe(_ =>
            {

            });
        }

        /// <summary>
        /// Normal-mode per-input handler. Its steps run in this order: the ShowUI gate, the story
        /// update, the win/lose check, pruning of out-of-sight selection, the event target reset,
        /// button layout, turning input into commands, and finally the menu button.
        /// </summary>
        IDisposable SubscribeNormalUILogic()
        {
            //マウス移動時の処理
            return KeyboardObservable.Zip(MouseObservable, (key, mouse) => new { Keyboard = key, Mouse = mouse }).Subscribe(input =>
            {
                if (!ShowUI) return;
                StoryUI.Update();

                // Any faction state other than Neutral switches to BattleResult. The mode switcher
                // disposes this subscription inside that call, but the rest of this handler still
                // finishes for the current input.
                if (ViewStatus.Faction.State != FactionState.Neutral)//負け勝ち判定
                {
                    ScreenModeObservable.Nortify(ScreenMode.BattleResult);
                }

                ViewStatus.RemoveSingleSelectObjectInOutOfSight();

                // The event target is cleared only when targeting mode is off and nothing is
                // focused.
                if (!ViewStatus.EventTarget.IsTargetingMode && ViewStatus.ForcusedBuildings.IsEmpty() && ViewStatus.ForcusedUnits.IsEmpty())
                {
                    ViewStatus.EventTarget.Reset();
                }

                statusPanel.SetSelectButtonPositionCore(ViewStatus.SelectedUnits, uiTextureContainer.Layout);
                statusPanel.SetSelectButtonPositionCore(ViewStatus.SelectedBuildings, uiTextureContainer.Layout);
                // Stay buttons come from the focused units when only units are focused, and from
                // the focused buildings when only buildings are focused. When both or neither are
                // focused, they come from the single selected object, if one is set.
                if (ViewStatus.ForcusedUnits.Any() && ViewStatus.ForcusedBuildings.IsEmpty())
                {
                    statusPanel.SetStayButtonPositionCore(ViewStatus.ForcusedUnits.SelectMany(a => a.StationList.Select(__ => __.StayButton)), uiTextureContainer.Layout);
                }
                else if (ViewStatus.ForcusedUnits.IsEmpty() && ViewStatus.ForcusedBuildings.Any())
                {
                    statusPanel.SetStayButtonPositionCore(ViewStatus.ForcusedBuildings.SelectMany(a => a.StationList.Select(__ => __.StayButton)), uiTextureContainer.Layout);
                }
                else if (ViewStatus.SingleSelectObject != null)
                {
                    Unit u = ViewStatus.SingleSelectObject as Unit;
                    Building b = ViewStatus.SingleSelectObject as Building;
                    if (u != null)
                    {
                        statusPanel.SetStayButtonPositionCore(u.StationList.Select(a => a.StayButton), uiTextureContainer.Layout);
                    }
                    else if (b != null)
                    {
                        statusPanel.SetStayButtonPositionCore(b.StationList.Select(a => a.StayButton), uiTextureContainer.Layout);
                    }
                }

                // Null commands from the input translation are dropped, and the rest are queued in
                // order.
                ExecKeyboardAndMouseInput(input.Mouse, input.Keyboard).Where(a => a != null).ForEach(CommandQueue.Enqueue);

                // Unlike the observer handler, this menu check runs after the same input has
                // already been turned into commands.
                if (input.Mouse.LeftState == MouseState.Push)
                {
                    umw.Point2D mousePosition = input.Mouse.MousePosition;
                    if (IsUIArea(mousePosition.X, mousePosition.Y))
                    {
                        umw.RectF MenueButtonRectangle = new umw.RectF((int)uiTextureContainer.UIElements["MenueButton"].Position.X, (int)uiTextureContainer.UIElements["MenueButton"].Position.Y, uiTextureContainer.UIElements["MenueButton"].Texture.Size.X, uiTextureContainer.UIElements["MenueButton"].Texture.Size.Y);
                        if (MenueButtonRectangle.Contains(mousePosition.X, mousePosition.Y))
                        {
                            ScreenModeObservable.Nortify(ScreenMode.Menue);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The drag flags live in this subscription's closure, so each entry into Normal mode
        /// starts with both flags false.
        /// </summary>
        IDisposable SubscribeNormalUIMinimapLogic()
        {
            bool draging = false;
            bool preventMoving = false;
            return KeyboardObservable.Zip(MouseObservable, (key, mouse) => new { Keyboard = key, Mouse = mouse }).Subscribe(input =>
            {
                switch (input.Mouse.LeftState)
                {
                    case MouseState.Hold:
                        // Holding the left button pans the camera while over the minimap, and
                        // keeps panning once a drag has started even if the cursor leaves it.
                        // Panning is suppressed during a rectangle selection, or after a targeting
                        // click until the button is released.
                        if (!preventMoving && !Cursor.EnableRectangleSelect)
                        {
                            if ((draging || IsMiniMapArea(input.Mouse.MousePosition.X, input.Mouse.MousePosition.Y)))
                            {
                                float px, py;
                                Utl.MiniMapPostoMapPos(input.Mouse.MousePosition.X - MiniMap.MiniMapXM, input.Mouse.MousePosition.Y - MiniMap.MiniMapYD, out px, out py, MiniMap.MiniXtoMap, MiniMap.MiniYtoMap);
                                Vector2D GlobalMousePosition = Utl.MapPostoScreenPos(px, py, 0);
                                JumpScreenPosition(new Point2D((int)(GlobalMousePosition.X - Core.DisplaySize.X / 2), (int)(GlobalMousePosition.Y - Core.DisplaySize.Y / 2)));
                                draging = true;
                            }
                        }
                        break;

                    case MouseState.Pull:
                        // Releasing the button ends the drag and lets the next hold pan again.
                        draging = false;
                        preventMoving = false;
                        break;
                    case MouseState.Push:

                        // While not building and in targeting mode, a push on the minimap runs
                        // TargetModeLogic, with either Shift key as the append flag. preventMoving
                        // then stops the following hold from panning the camera.
                        if (!isBuildingMode)
                        {
                            if (IsMiniMapArea(input.Mouse.MousePosition.X, input.Mouse.MousePosition.Y))
                            {
                                if (ViewStatus.EventTarget.IsTargetingMode)
                                {
                                    TargetModeLogic(input.Mouse, input.Keyboard.GetState(KeyCode.LeftShift) == KeyState.Push || input.Keyboard.GetState(KeyCode.RightShift) == KeyState.Push);
                                    preventMoving = true;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            });
        }
        /// <summary>
        /// Mode switcher. subscribing holds the current mode's subscriptions and is emptied before
        /// each new mode's are added, so only one mode's handlers are live at a time. Notifying the
        /// current mode again tears down and rebuilds its handlers.
        /// </summary>
        IDisposable SubscribeSceneModeChange()
        {
            List<IDisposable> subscribing = new List<IDisposable>();
            ScreenMode preScreenMode = ScreenMode.Normal;
            return ScreenModeObservable.Subscribe(screenMode =>
            {
                if (subscribing.Any())
                {
                    subscribing.ForEach(s => s.Dispose());
                    subscribing.Clear();
                }

                switch (screenMode)
                {
                    case ScreenMode.Normal:
                        subscribing.Add(SubscribeNormalUILogic());
                        subscribing.Add(SubscribeNormalUIMinimapLogic());
                        break;
                    case ScreenMode.Menue:
                        {

                            // The copy is captured by the cancel lambda, so cancelling returns to
                            // the mode active before the menu opened rather than to whatever
                            // preScreenMode holds later.
                            ScreenMode preScreen = preScreenMode;

                            // Single-player missions, and menus opened from Observer mode, get the
                            // single-player menu. For example, a Vs2 mission opened from Normal
                            // gets BattleMenueScreen, whose cancel notifies Normal.
                            if (World.Mission.Mode == MissionMode.Single || preScreenMode == ScreenMode.Observer)
                            {
                                menueScreen =
                                            new SinglePlayerMenueScreen(this, menueScreenUIPriority)
                                            {
                                                OnMenueScreenCanseled =
                                                    () => ScreenModeObservable.Nortify(preScreen)
                                            };
                            }
                            else
                            {
                                menueScreen =
                                    new BattleMenueScreen(this, menueScreenUIPriority)
                                    {
                                        OnMenueScreenCanseled = () => ScreenModeObservable.Nortify(preScreen)
                                    };
                            }
                            subscribing.Add(SubscribeMenueUILogic());
                            // The menu is drawn on every draw frame only while this subscription
                            // lives, that is, until the next mode change.
                            subscribing.Add(DrawFrameObservable.Subscribe(__ => menueScreen.Draw()));
                        }
                        break;
                    case ScreenMode.BattleResult:
                        subscribing.Add(SubscribeBattleResultLogic());

                        break;
                    case ScreenMode.Observer:
                        subscribing.Add(SubscribeObserverUILogic());
                        break;
                    case ScreenMode.StoryConversation:
                        subscribing.Add(SubscribeStoryConversationUILogic());
                        break;
                    case ScreenMode.StoryEventMode:
                        subscribing.Add(SubscribeStoryEventUILogic());
                        break;
                }
                // Updated after the switch, so inside the Menue case it still holds the previous
                // mode.
                preScreenMode = screenMode;

            }, () =>
            {
                // When ScreenModeObservable completes, the live mode subscriptions are disposed as
                // well.
                if (subscribing.Any())
                {
                    subscribing.ForEach(s => s.Dispose());
                    subscribing.Clear();
                }

            });
        }

        IDisposable SubscribeUIDraw()
        {
            // Drawing is subscribed separately from the mode handlers, so it keeps running across
            // mode changes.
            return DrawFrameObservable.Subscribe(DrawFrame);
        }



        /// <summary>
        /// Returns true over the layout's UI region, over the first entry in NeetFarmer's button
        /// (Take(1) limits the check to one), or over any non-null bomb button.
        /// </summary>
        public bool IsUIArea(int screenX, int screenY)
        {
            return uiTextureContainer.Layout.IsUIArea(screenX, screenY)
                || ViewStatus.Faction.NeetFarmer.Take(1).Any(u => u.NeetButton.IsMouseOver(new Point2D(screenX, screenY)))
                || ViewStatus.Faction.Bombs.ExceptNull().Any(b => b.Button.IsMouseOver(new Point2D(screenX, screenY)));

        }

        /// <summary>
        /// Resets the button parameter tables, creates the keyboard actor, and empties any commands
        /// left in the queue.
        /// </summary>
        public void PreLoad()
        {
            UserUnitButtonParameter.Init();
            UserBuildingButtonParameter.Init();

            Keyboard = new KeyboardActor();

            CommandQueue.Clear();
        }

        /// <summary>
        /// Load is an iterator, so nothing here runs until a caller enumerates it, and all of the
        /// work happens before its single yield.
        /// </summary>
        public IEnumerable<object> Load()
        {
            //フォント読み込み
            UIFont = GraphicsManager.CreateFont(@"System/Font/Font.sff");
            FontOutline14 = GraphicsManager.CreateFont(@"System/Font/FontOutline14.sff");

            Cursor = new CursorActor(this);

            heroineBarImg = Utls.LoadTextureDDSorPNG("System/UI/HeroineBar");

            uiMessageManager = new UIMessageManager(UIFont, this, mouseOverTextPriority);

            // The military power bar exists only in Vs2 and Vs4 missions.
            isVSorCoop = World.Mission.Mode == MissionMode.Vs2 || World.Mission.Mode == MissionMode.Vs4;
            if (isVSorCoop)
            {
                militaryPowerBar = new MilitaryPowerBar(World, fiftyBarPriority);
                AddActor(militaryPowerBar);
            }

            AddActor(Cursor);
            AddActor(Keyboard);

            mouseOveredButtonTexture = Utls.LoadTextureDDSorPNG(@"System/Button/Over");
            disableButtonTexture = Utls.LoadTextureDDSorPNG(@"System/Button/Disable");
            forcusButtonTexture = Utls.LoadTextureDDSorPNG(@"System/Button/Forcus");
            runAutoCast = Utls.LoadTextureDDSorPNG(@"System/Button/frame_autocast");
            autocastButtonMask = Utls.LoadTextureDDSorPNG(@"System/Button/AutoCastMask");
            canBuildTexture = Utls.LoadTextureDDSorPNG(@"System/UI/Valid");
            canotBuildTexture = Utls.LoadTextureDDSorPNG(@"System/UI/Invalid");
            messageBoxTexture = Utls.LoadTextureDDSorPNG(@"System/UI/battle_messagebox");
            // Only the 800x600 and 1280x720 resolutions have a UI definition; any other setting
            // throws.
            switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution)
            {
                case Setting_ReaderWriter.Resolution._800x600:
                    uiTextureContainer = new UITextureContainer(UIDefinition.UI_800x600);
                    break;
                case Setting_ReaderWriter.Resolution._1280x720:
                    uiTextureContainer = new UITextureContainer(UIDefinition.UI_1280x720);
                    break;
                default:
                    throw new Exception("内部エラー:不正な画面サイズ");
            }

            // Last() forces each nested loader iterator to run to completion and throws if it
            // yields nothing; LastOrDefault on the status panel tolerates an empty sequence.
            uiTextureContainer.Load().Last();
            uiSelectionTextureContainer = new UISelectionTextureContainer();
            uiSelectionTextureContainer.Load().Last();
            statusPanel.Load().LastOrDefault();
            // Builds one shortcut texture per enabled key, with the file suffix taken from the
            // key's name; a duplicate key would make ToDictionary throw.
            shortcutTextures = enableKeycodes.ToDictionary(key => key, key => Utls.LoadTextureDDSorPNG(@"System/UI/Shortcut/resize/Shortcut_" + key.ToString()));

            AddActor(statusPanel);


            Config.Instance.SetSelectKey(ViewStatus.Faction);
            isBuildingMode = false;
            doBuildOnSpecificObstacle = false;

            clickAndSelectEffects = new ClickAndSelectEffects(World);
            clickAndSelectEffects.Load().Last();

            yield return 0;
        }


        /// <summary>
        /// Does nothing when the window is inactive or a story conversation is running. It converts
        /// the view centre plus the delta into map coordinates, clamps that point into the map
        /// square, converts it back, and subtracts half the display size to store the corner
        /// position.
        /// </summary>
        public void MoveScreenPosition(Point2D delta)
        {
            if (!Core.IsWindowActive) return;
            if (IsStoryConversationMode) return;
            // The map square is 32 units per Map_ count on each side; for example, a count of 64
            // gives 0 to 2048.
            umw.RectF MapArea = new umw.RectF(0, 0, 32f * World.Map_.Count, 32f * World.Map_.Count);

            umw.Point2D currentScreenPos = new umw.Point2D(ViewStatus.ScreenPosition.X + Core.DisplaySize.X / 2, ViewStatus.ScreenPosition.Y + Core.DisplaySize.Y / 2);
            Vector2D currentMapPos = Utl.ScreenPostoMapPos(currentScreenPos.X, currentScreenPos.Y);

            Vector2D temp = Utl.ScreenPostoMapPos(currentScreenPos.X + delta.X, currentScreenPos.Y + delta.Y);
            if (!MapArea.Contains(temp.X, temp.Y))
            {
                // Each axis is clamped on its own, so a point past the edge slides along the
                // border instead of being rejected. For example, map x -10 becomes 0.
                if (temp.X < MapArea.X)
                    temp.X = MapArea.X;
                else if (MapArea.Width < temp.X)
                    temp.X = MapArea.Width;
                if (temp.Y < MapArea.Y)
                    temp.Y = MapArea.Y;
                else if (MapArea.Width < temp.Y)
                    temp.Y = MapArea.Height;
            }

            Vector2D globalScreenPos = Utl.MapPostoScreenPos(temp.X, temp.Y, 0);

            ViewStatus.ScreenPosition = new umw.Point2D((int)globalScreenPos.X - Core.DisplaySize.X / 2, (int)globalScreenPos.Y - Core.DisplaySize.Y / 2);
        }
        /// <summary>
        /// The jump is expressed as a delta, so it shares MoveScreenPosition's guards and clamping.
        /// </summary>
        public void JumpScreenPosition(Point2D targetScreenPosition)//座標間をワープする感じ
        {
            Point2D PositionDelta = new Point2D(targetScreenPosition.X - ViewStatus.ScreenPosition.X, targetScreenPosition.Y - ViewStatus.ScreenPosition.Y);
            MoveScreenPosition(PositionDelta);
        }
        public byte[] CommandToByteBuffer(IEnumerable<thrts.Network.NetworkCommandBase> commands)
        {
            // Each command's serialized bytes are concatenated in enumeration order.
            return commands.SelectMany(c => c.Serialize()).ToArray();
        }

        /// <summary>
        /// Mouse coordinates are converted to world coordinates by adding the scroll position
        /// carried in the mouse info; clicks on the UI are ignored.
        /// </summary>
        public void SetObjectOnPosition(MouseInfo mouseInfo, bool isAppend = false)
        {
            if (!IsUIArea(mouseInfo.MousePosition.X, mouseInfo.MousePosition.Y))
            {
                ViewStatus.SetObjectOnPosition(mouseInfo.MousePosition.X + mouseInfo.ScreenPosition.X, mouseInfo.MousePosition.Y + mouseInfo.ScreenPosition.Y, isAppend);
            }
        }

        /// <summary>
        /// Lazily creates the static hook table, then adds or replaces the action, so the last
        /// registration for a button wins.
        /// </summary>
        public void RegisterHookButtonEvent(UserUnitButtonParameter button, Action act)
        {
            if (Network.NetworkCommandExecutor.HookUserUnitButtonActionList == null)
            {
                Network.NetworkCommandExecutor.HookUserUnitButtonActionList = new Dictionary<UserUnitButtonParameter, Action>();
            }

            if (Network.NetworkCommandExecutor.HookUserUnitButtonActionList.ContainsKey(button))
            {
                Network.NetworkCommandExecutor.HookUserUnitButtonActionList[button] = act;
            }
            else
            {
                Network.NetworkCommandExecutor.HookUserUnitButtonActionList.Add(button, act);
            }
        }
        /// <summary>
        /// Works the same way for building buttons, using a separate static table.
        /// </summary>
        public void RegisterHookButtonEvent(UserBuildingButtonParameter button, Action act)
        {
            if (Network.NetworkCommandExecutor.HookUserBuildingButtonActionList == null)
            {
                Network.NetworkCommandExecutor.HookUserBuildingButtonActionList = new Dictionary<UserBuildingButtonParameter, Action>();
            }

            if (Network.NetworkCommandExecutor.HookUserBuildingButtonActionList.ContainsKey(button))
            {
                Network.NetworkCommandExecutor.HookUserBuildingButtonActionList[button] = act;
            }
            else
            {
                Network.NetworkCommandExecutor.HookUserBuildingButtonActionList.Add(button, act);
            }
        }
        /// <summary>
        /// Picks the object under the cursor, then selects every object with the same KindID inside
        /// Cursor.ValidArea, shifted by the scroll position. Does nothing when no object is under
        /// the cursor.
        /// </summary>
        public void SelectSameKindObjects(MouseInfo mouseInfo, bool isAppend = false)
        {
            Faction f = ViewStatus.Faction;
            ITargetObject target = World.GetObjectOnPosition(mouseInfo.MousePosition.X + ViewStatus.ScreenPosition.X, mouseInfo.MousePosition.Y + ViewStatus.ScreenPosition.Y);
            if (target != null)
            {
                umw.RectI rect = Cursor.ValidArea.Value;
                List<ITargetObject> _objectList;
                _objectList = World.GetObjectFromUserRectangle(new RectI(rect.X + ViewStatus.ScreenPosition.X, rect.Y + ViewStatus.ScreenPosition.Y, rect.Width, rect.Height)).Where(a => a.KindID == target.KindID).ToList();
                if (target is Unit)
                {
                    ViewStatus.SetSelectedObjects(_objectList.Cast<Unit>(), null, isAppend);
                    // When the rectangle yields exactly one object, the target is set again as a
                    // non-appending single selection.
                    if (_objectList.IsSingle())
                    {
                        ViewStatus.SetSelectedObjects(target as Unit, null);
                    }
                }
                else if (target is Building)
                {
                    ViewStatus.SetSelectedObjects(null, _objectList.Cast<Building>(), isAppend);
                    if (_objectList.IsSingle())
                    {
                        ViewStatus.SetSelectedObjects(null, target as Building);
                    }
                }
            }
        }
        /// <summary>
        /// Creates four 256x256 minimap textures on the first update, then starts the map's
        /// background music.
        /// </summary>
        public override void OnFirstUpdate()
        {
            MiniMapRendering = GraphicsManager.CreateTexture(new umw.Point2D(256, 256));
            MiniMapLocked = GraphicsManager.CreateTexture(new umw.Point2D(256, 256));
            MiniMapSelectedRendering = GraphicsManager.CreateTexture(new umw.Point2D(256, 256));
            MiniMapSelectedLocked = GraphicsManager.CreateTexture(new umw.Point2D(256, 256));

            BGM.Play((BGMList)World.Map_.MapFile.BGM);

        }

        public override void OnUpdating()
        {
            base.OnUpdating();
            // The minimap is locked after the base update on every frame.
            LockMinimap();
        }
        /// <summary>
        /// Order matters here: base update, the pending button effect, the update-frame
        /// notification, then each buffered input. The cursor gets the mouse record before
        /// subscribers do, and the keyboard is notified first, so Zip emits when the matching mouse
        /// record arrives.
        /// </summary>
        public override void OnUpdated()
        {
            base.OnUpdated();

            if (buttonEffectFunc != null)
            {
                buttonEffectFunc();
            }

            UpdateFrameObservable.Nortify(0);
            // The wheel state is passed through, and the fourth MouseInfo argument is always 0.
            // Each record captures the scroll position at conversion time.
            var inputs = AsyncInput.GetInputs().Select(async => new
            {
                Mouse = new MouseInfo(
                    async.MouseLeftState,
                    async.MouseRightState,
                    async.MouseWheelState,
                    0,
                    async.DoubleClickedLeft,
                    async.MousePosition, ViewStatus.ScreenPosition),
                Keyboard = new KeyboardInfo(async.KeyStates, async.KeyDoubleClicked)
            });
            foreach (var input in inputs)
            {
                Cursor.SetMouseInfo(input.Mouse);
                KeyboardObservable.Nortify(input.Keyboard);
                MouseObservable.Nortify(input.Mouse);
            }
        }

        public override void OnDestruct()
        {
            BGM.Stop();
        }

        /// <summary>
        /// Normalizes two corners in any order; for example, (10,40) and (30,5) give x 10, y 5,
        /// width 20, height 35.
        /// </summary>
        umw.RectI GetRectangleInt(umw.Point2D p1, umw.Point2D p2)
        {
            int left = Math.Min(p1.X, p2.X);
            int right = Math.Max(p1.X, p2.X);
            int top = Math.Min(p1.Y, p2.Y);
            int bottom = Math.Max(p1.Y, p2.Y);

            return new umw.RectI(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Buffer layout: three Int32 values (player index, centre x, centre y) followed by
        /// serialized commands from offset 12. Null or short buffers and out-of-range player
        /// indexes are ignored.
        /// </summary>
        public void RunCommand(byte[] buf)
        {

            if (buf == null || buf.Length < 12)
            {
                return;
            }
            int startingPlayerId = BitConverter.ToInt32(buf, 0);
            int screenPositionX = BitConverter.ToInt32(buf, 4);
            int screenPositionY = BitConverter.ToInt32(buf, 8);
            if (startingPlayerId < 0 || startingPlayerId >= World.Factions_.Count())
            {
                return;
            }
            // The centre is stored as a corner position; for example, a 1280x720 display with
            // centre (1000,600) gives (360,240).
            World.Factions_[startingPlayerId].FactionStatus.ReplayScreenPosition = new umw.Point2D(screenPositionX - Core.DisplaySize.X / 2, screenPositionY - Core.DisplaySize.Y / 2);
            if (buf.Length > 8)
            {
                // Commands after the 12-byte header are deserialized and executed in order.
                RunCommand(Network.NetworkCommandDeserializer.Deserialize(buf, 12, buf.Length - 12));
            }
        }

        public void RunCommand(params Network.NetworkCommandBase[] command)
        {
            // Executes the given commands immediately against World.
            RunCommand(command.AsEnumerable());
        }
        void RunCommand(IEnumerable<Network.NetworkCommandBase> command)
        {
            // Each command runs against World in sequence, before the next one starts.
            command.ForEach(c => c.Execution(World));
        }
        public void EnqueueNetworkCommand(params Network.NetworkCommandBase[] command)
        {
            // Queues the commands without running them; OnUpdated and the normal-mode handler
            // share this same queue.
            command.ForEach(CommandQueue.Enqueue);

        }
        public void AppendLogMessage(string message, umw.Color color)
        {
            // Plain log lines go through the message manager created in Load, so Load must run
            // before these calls.
            uiMessageManager.EnqueueLogMessage(message, color);
        }
        public void AppendLogMessage(ColorTextLine colorTextLine)
        {
            uiMessageManager.EnqueueLogMessage(colorTextLine);
        }

        public void AppendChatLogMessage(string iconPath, string playerName, umw.Color playerNameColor, string text, umw.Color textColor)
        {
            // Chat lines carry an icon path and a player name with its own colour, separate from
            // the text colour.
            uiMessageManager.EnqueueChatMessage(iconPath, playerName, playerNameColor, text, textColor);
        }
    }
}
