/*
 * Hosts the in-game UI and routes input, frame ticks and screen-mode changes through six
 * hand-built observables, each backed by its own linked list of observers. For each, the first
 * delegate pushes a value to the subscribers in the list and the second adds a subscriber and
 * returns a disposable that removes it. The constructor sets drawing priorities, builds the
 * resolution-dependent status panel and the minimap worker, then creates the observables before
 * anything subscribes to them. When the scene vanishes, the vanish observable drives the shutdown:
 * the frame streams get one last value and the keyboard, mouse and mode streams complete. The
 * story modes swap the cursor out while active and restore it when their subscription is disposed.
 */
namespace thrts.Game {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;


    using thrts.Extention;
    using thrts.Game.Reactive;
    using thrts.Network;

    using umw;
    using Font = umw.Font;

    using System.ComponentModel;

    using Setting_ReaderWriter;


    /// <summary>
    /// UIのシーンです。
    /// このシーンは、そのほかのシーンのように他のシーンから呼び出されるべきではありません。
    /// ですがGameSceneのようにEventHandler<Scene>から呼び出すことは禁止しません。
    /// </summary>
    internal sealed partial class UIScene : Scene2D {
        /// <summary>
        /// Read together with minimapDrawingCount; its comment gives the resulting redraw rate as
        /// 50/minimapDrawingTimes.
        /// </summary>
        private const int minimapDrawingTimes = 15;

        #region Observable

        /// <summary>
        /// These stay null until SetAllObservableMember runs in the constructor, so nothing that
        /// notifies them, including the mode setters below, may run earlier.
        /// </summary>
        private AnonymousObservable<int> UpdateFrameObservable;
        private AnonymousObservable<KeyboardInfo> KeyboardObservable;
        private AnonymousObservable<MouseInfo> MouseObservable;
        private AnonymousObservable<System.Reactive.Unit> SceneVanishedObservable;
        private AnonymousObservable<int> DrawFrameObservable;

        //ScreenModeの変更が行われたときに通知するためのもの
        private AnonymousObservable<ScreenMode> ScreenModeObservable;

        #endregion Observable

        public CursorActor Cursor { get; private set; }

        public KeyboardActor Keyboard { get; private set; }

        public World World { get; private set; }

        public Font UIFont { get; private set; }

        public Font FontOutline14 { get; private set; }

        public StoryUI StoryUI { get; private set; }

        /// <summary>
        /// Used directly as an index into World.Factions_ by ViewStatus, so it must name an
        /// existing faction slot.
        /// </summary>
        public int CurrentPlayerID { get; set; }

        #region ScreenMode

        private bool isObserverMode;
        private bool isStoryConversationMode;
        private bool isStoryEventMode;

        /// <summary>
        /// The setter notifies before storing the field, so a subscriber that reads this property
        /// during the notification still sees the old value. Setting false always emits Normal,
        /// even if another mode flag is still true.
        /// </summary>
        public bool IsObserverMode {
            get {
                return isObserverMode;
            }
            set {
                this.ScreenModeObservable.Nortify(value ? ScreenMode.Observer : ScreenMode.Normal);
                this.isObserverMode = value;
            }
        }

        /// <summary>
        /// Same notify-then-store order as IsObserverMode; false emits Normal without checking the
        /// other mode flags.
        /// </summary>
        public bool IsStoryConversationMode {
            get {
                return isStoryConversationMode;
            }
            set {
                this.ScreenModeObservable.Nortify(value ? ScreenMode.StoryConversation : ScreenMode.Normal);
                this.isStoryConversationMode = value;
            }
        }

        /// <summary>
        /// Same pattern again: true emits StoryEventMode, false emits Normal, and the field changes
        /// only after subscribers have run.
        /// </summary>
        public bool IsStoryEventMode {
            get {
                return isStoryEventMode;
            }
            set {
                this.ScreenModeObservable.Nortify(value ? ScreenMode.StoryEventMode : ScreenMode.Normal);
                this.isStoryEventMode = value;
            }
        }

        #endregion ScreenMode

        /// <summary>
        /// No range check is made here; an out-of-range CurrentPlayerID fails inside the Factions_
        /// indexer.
        /// </summary>
        public FactionStatus ViewStatus {
            get {
                return this.World.Factions_[CurrentPlayerID].FactionStatus;
            }
        }

        #region Texture

        //UI関係
        private UITextureContainer uiTextureContainer;

        private UISelectionTextureContainer uiSelectionTextureContainer;
        private Texture mouseOveredButtonTexture;
        private Texture disableButtonTexture;
        private Texture autocastButtonMask;
        private Texture forcusButtonTexture;
        private Texture canBuildTexture;
        private Texture canotBuildTexture;
        private Texture runAutoCast;
        private Texture messageBoxTexture;

        //showDetailResources=falseの時のみ使う
        private Texture workerCountTexture;

        // 押したときに効果を発揮するキーコードの列挙値を取得
        private static readonly KeyCode[] enableKeycodes =
        Enum.GetValues(typeof(KeyCode)).OfType<KeyCode>().Distinct().ToArray();

        private Dictionary<KeyCode, Texture> shortcutTextures;

        private int drawingFrame;

        #endregion Texture

        private Action buttonEffectFunc;

        #region MiniMapDrawing

        private BackgroundWorker minimapWorker;

        private bool showDetailResources;

        /// <summary>
        /// ミニマップ描画の間隔を計る変数。
        /// この値がminimapDrawingTimes分の一になるたびに描画する。
        /// </summary>
        // ミニマップの更新頻度を減らす
        // 50/minimapDrawingTimesという頻度になる
        private int minimapDrawingCount = 14;

        public TextureLockInfo MiniMapInfo, MiniMapSelectedInfo;

        public Texture MiniMapRendering, MiniMapLocked, MiniMapSelectedRendering, MiniMapSelectedLocked;

        private bool isLockedMinimap, isLockedMinimapSelected;

        /// <summary>
        /// チーム表示に必要な情報を保持しておくオブジェクト
        /// </summary>
        private List<Tuple<string, Faction>> teamLines = new List<Tuple<string, Faction>>();

        #endregion MiniMapDrawing

        private List<int> previousSentUnitID = new List<int>();

        /// <summary>
        /// Filled by the menu input subscription with each non-null command it produces, in the
        /// order produced.
        /// </summary>
        public Queue<NetworkCommandBase> CommandQueue { get; private set; }

        /// <summary>
        /// ミニマップを描画するかを表します。
        /// このプロパティはミニマップの描画が行われているときにtrueになり、行われていないときにfalseになります。
        /// true になる場合、新たにミニマップ描画を行うことはありません。
        /// </summary>
        public bool DrawsMinimap { get; private set; }

        //デバッグのために実装
        public bool ShowUI { get; set; }

        public UIScene(World world)
            : base(false) {
            ShowUI = true;
            this.World = world;
            // Every layer is an offset from the scene's own Priority. With Priority 100 the HP
            // bars draw at 100, fifty bars at 101, other UI at 102, mouse-over text at 103,
            // buttons and the status panel at 105, StoryUI at 120 and the menu screen at 130.
            this.hpBarUIPriority = this.Priority;
            this.fiftyBarPriority = this.Priority + 1;
            this.otherUIPriority = this.Priority + 2;
            this.mouseOverTextPriority = this.Priority + 3;
            this.buttonPriority = this.Priority + 5;
            this.menueScreenUIPriority = this.Priority + 30;

            this.StoryUI = new StoryUI(this, this.Priority + 20);

            //区別を減らしたので処理はこれだけ
            showDetailResources = Config.Instance.ConfigRoot.BasicSetting.GamePlaySetting.ShowDetailResources;
            // The worker-count texture is only loaded when detailed resources are hidden, so it
            // stays null otherwise.
            if (!showDetailResources) {
                workerCountTexture = Utls.LoadTextureDDSorPNG(@"System/UI/WorkerCount");
            }

            int statusXSize = 0, statusYSize = 0;
            Point2D statusPos = new Point2D();

            // Only the two listed resolutions are handled; any other value throws, and the scene
            // cannot be constructed.
            switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution) {
                case Resolution.W1024H576:
                    statusXSize = 782;
                    statusYSize = 135;
                    statusPos = new Point2D(212, 568);
                    break;

                case Resolution.W640H360:
                    statusXSize = 353;
                    statusYSize = 134;
                    statusPos = new Point2D(211, 450);
                    break;

                default:
                    throw new Exception("内部エラー：不正なスクリーンサイズ");
            }

            this.statusPanel = new StatusPanel(this, new Vector2D(statusPos.X, statusPos.Y), new Size(statusXSize, statusYSize)) {
                DrawingPriority = this.buttonPriority
            };
            this.CommandQueue = new Queue<NetworkCommandBase>();
            this.MiniMapInfo = new TextureLockInfo();
            this.MiniMapSelectedInfo = new TextureLockInfo();

            // DoWork handlers of a BackgroundWorker run on a thread-pool thread once
            // RunWorkerAsync is called, so DrawMinimap works off the game thread.
            this.minimapWorker = new BackgroundWorker();
            this.minimapWorker.DoWork += this.DrawMinimap;

            // Must precede the two calls below, which subscribe to and notify these observables.
            this.SetAllObservableMember();

            this.SubscribeSceneModeChange();
            // Emitted after SubscribeSceneModeChange so that the mode handler receives the
            // starting Normal mode.
            this.ScreenModeObservable.Nortify(ScreenMode.Normal);

            this.SubscribeUIDraw();
        }

        /// <summary>
        /// シーン消滅時に、共通ロジックを実行します。
        /// </summary>
        public override void OnVanish() {
            // Each vanish subscriber gets OnNext and then OnCompleted. The update and draw streams
            // therefore receive a final value, and keyboard, mouse and mode observers are
            // completed before the static hooks are cleared.
            base.OnVanish();
            this.SceneVanishedObservable.Nortify(new System.Reactive.Unit());

            NetworkCommandExecutor.HookUserUnitButtonActionList = null;
            NetworkCommandExecutor.HookUserBuildingButtonActionList = null;
        }

        #region SetObserver

        /// <summary>
        /// SetSceneVanishedObservable has to run first because every later setter subscribes to it.
        /// Its subscription order (update, keyboard, mouse, draw, mode) is also the order in which
        /// they react on vanish.
        /// </summary>
        private void SetAllObservableMember() {
            this.SetSceneVanishedObservable();
            this.SetUpdateFrameObservable();
            this.SetKeyboardObservable();
            this.SetMouseObservable();
            this.SetDrawObservable();
            this.SetScreenModeObservable();
        }

        /// <summary>
        /// SceneVanishedObservableをセットします。
        /// </summary>
        private void SetSceneVanishedObservable() {
            // Observer list captured by both delegates; it lives as long as the observable.
            LinkedList<IObserver<System.Reactive.Unit>> observerList = new LinkedList<IObserver<System.Reactive.Unit>>();

            this.SceneVanishedObservable = new AnonymousObservable<System.Reactive.Unit>((key) => {
                for (LinkedListNode<IObserver<System.Reactive.Unit>> o = observerList.First; o != null; o = o.Next) {
                    // A single vanish notification both delivers the value and ends each observer,
                    // so observers need no separate completion signal.
                    o.Value.OnNext(key);
                    o.Value.OnCompleted();
                }
            }, (observer) => {
                LinkedListNode<IObserver<System.Reactive.Unit>> node = new LinkedListNode<IObserver<System.Reactive.Unit>>(observer);
                observerList.AddLast(node);

                bool isDisposed = false;
                return new AnonymousDisposable(() => {
                    // The flag makes a second Dispose a no-op; LinkedList.Remove(node) throws
                    // InvalidOperationException for a node no longer in the list.
                    if (!isDisposed) {
                        observerList.Remove(node);
                        isDisposed = true;
                    }
                });
            });
        }

        /// <summary>
        /// UpdateFrameObservableをセットします。
        /// </summary>
        private void SetUpdateFrameObservable() {
            // Counts observer deliveries, not notifications, and wraps at 50. With 3 observers and
            // 20 notifications it advances 60 times, ending at 10.
            int frame = 0;
            LinkedList<IObserver<int>> observerList = new LinkedList<IObserver<int>>();

            this.UpdateFrameObservable = new AnonymousObservable<int>((key) => {
                // next is read before OnNext so an observer can dispose its own subscription
                // inside the callback without cutting the walk short.
                for (LinkedListNode<IObserver<int>> o = observerList.First, next; o != null; o = next) {
                    next = o.Next;
                    o.Value.OnNext(key);

                    if (++frame == 50) {
                        frame = 0;
                    }
                }
            }, (observer) => {
                LinkedListNode<IObserver<int>> node = new LinkedListNode<IObserver<int>>(observer);
                observerList.AddLast(node);

                return new AnonymousDisposable(() => {
                    // node.List becomes null once the node is removed, which makes repeated
                    // Dispose calls harmless.
                    if (node.List != null) observerList.Remove(node);
                });
            });

            // On vanish, update observers receive the internal counter as their last value instead
            // of a caller-supplied frame.
            SceneVanishedObservable.Subscribe((_) => {
                UpdateFrameObservable.Nortify(frame);
            });
        }

        /// <summary>
        /// KeyboardObservableをセットします。
        /// </summary>
        private void SetKeyboardObservable() {
            LinkedList<IObserver<KeyboardInfo>> observerList = new LinkedList<IObserver<KeyboardInfo>>();

            // The walk follows o.Next after the callback, unlike the frame streams, which read
            // next before OnNext.
            this.KeyboardObservable = new AnonymousObservable<KeyboardInfo>((key) => {
                for (LinkedListNode<IObserver<KeyboardInfo>> o = observerList.First; o != null; o = o.Next) {
                    o.Value.OnNext(key);
                }
            }, (observer) => {
                LinkedListNode<IObserver<KeyboardInfo>> node = new LinkedListNode<IObserver<KeyboardInfo>>(observer);
                observerList.AddLast(node);

                bool isDisposed = false;
                return new AnonymousDisposable(() => {
                    if (!isDisposed) {
                        observerList.Remove(node);
                        isDisposed = true;
                    }
                });
            });

            // Completes every keyboard observer on vanish but leaves the nodes in the list.
            SceneVanishedObservable.Subscribe((_) => {
                for (LinkedListNode<IObserver<KeyboardInfo>> o = observerList.First; o != null; o = o.Next) {
                    o.Value.OnCompleted();
                }
            });
        }

        /// <summary>
        /// MouseObservableをセットします。
        /// </summary>
        private void SetMouseObservable() {
            LinkedList<IObserver<MouseInfo>> observerList = new LinkedList<IObserver<MouseInfo>>();

            this.MouseObservable = new AnonymousObservable<MouseInfo>((key) => {
                for (LinkedListNode<IObserver<MouseInfo>> o = observerList.First; o != null; o = o.Next) {
                    o.Value.OnNext(key);
                }
            }, (observer) => {
                LinkedListNode<IObserver<MouseInfo>> node = new LinkedListNode<IObserver<MouseInfo>>(observer);
                observerList.AddLast(node);

                bool isDisposed = false;
                return new AnonymousDisposable(() => {
                    if (!isDisposed) {
                        observerList.Remove(node);
                        isDisposed = true;
                    }
                });
            });

            // Mirrors the keyboard stream: mouse observers are completed on vanish and not
            // removed.
            SceneVanishedObservable.Subscribe((_) => {
                for (LinkedListNode<IObserver<MouseInfo>> o = observerList.First; o != null; o = o.Next) {
                    o.Value.OnCompleted();
                }
            });
        }

        /// <summary>
        /// DrawFrameObservableをセットします。
        /// </summary>
        private void SetDrawObservable() {
            int frame = 0;
            LinkedList<IObserver<int>> observerList = new LinkedList<IObserver<int>>();

            // Same delivery-count logic as UpdateFrameObservable, wrapping at 50, with its own
            // independent counter.
            this.DrawFrameObservable = new AnonymousObservable<int>((key) => {
                for (LinkedListNode<IObserver<int>> o = observerList.First, next; o != null; o = next) {
                    next = o.Next;
                    o.Value.OnNext(key);
                    if (++frame == 50) {
                        frame = 0;
                    }
                }
            }, (observer) => {
                LinkedListNode<IObserver<int>> node = new LinkedListNode<IObserver<int>>(observer);
                observerList.AddLast(node);

                return new AnonymousDisposable(() => {
                    if (node.List != null) observerList.Remove(node);
                });
            });

            // Sends the draw counter as a final draw-frame value when the scene vanishes.
            SceneVanishedObservable.Subscribe((_) => {
                DrawFrameObservable.Nortify(frame);
            });
        }

        /// <summary>
        /// ScreenModeObservableをセットします。
        /// </summary>
        private void SetScreenModeObservable() {
            // Mode changes reach subscribers in the order they subscribed;
            // SubscribeSceneModeChange is the first, from the constructor.
            LinkedList<IObserver<ScreenMode>> observerList = new LinkedList<IObserver<ScreenMode>>();

            this.ScreenModeObservable = new AnonymousObservable<ScreenMode>(
                (screenMode) => {
                    for (LinkedListNode<IObserver<ScreenMode>> o = observerList.First; o != null; o = o.Next) {
                        o.Value.OnNext(screenMode);
                    }
                },
                (observer) => {
                    LinkedListNode<IObserver<ScreenMode>> node = new LinkedListNode<IObserver<ScreenMode>>(observer);
                    observerList.AddLast(node);

                    bool isDisposed = false;
                    return new AnonymousDisposable(() => {
                        if (!isDisposed) {
                            observerList.Remove(node);
                            isDisposed = true;
                        }
                    });
                }
            );

            // Completing mode observers on vanish lets the mode-change logic end along with the
            // scene.
            SceneVanishedObservable.Subscribe((_) => {
                for (LinkedListNode<IObserver<ScreenMode>> o = observerList.First; o != null; o = o.Next) {
                    o.Value.OnCompleted();
                }
            });
        }

        #endregion

        private IDisposable SubscribeMenueUILogic() {
            // Rx Zip pairs the nth keyboard value with the nth mouse value, so both streams must
            // be notified equally often to stay in step; an extra value on one side waits for its
            // partner.
            return KeyboardObservable.Zip(MouseObservable, (key, mouse) => new Pair<MouseInfo, KeyboardInfo>(mouse, key))
                .Subscribe((input) => {
                    // Null commands are dropped; the rest go to CommandQueue in the order the menu
                    // returned them.
                    menueScreen.ExecKeyboardAndMouseInputInMenueMode(input.Mouse, input.Keyboard)
                    .Where(a => a != null)
                    .ForEach(CommandQueue.Enqueue);
            });
        }

        private IDisposable SubscribeStoryConversationUILogic() {
            // The cursor is replaced for as long as this subscription lives; the returned
            // disposable puts a NormalCursorState back.
            Cursor.CursorState = new FalseCursorState();

            IDisposable terminatable =
                KeyboardObservable.Zip(MouseObservable, (key, mouse) => new Pair<MouseInfo, KeyboardInfo>(mouse, key))
                .Subscribe((input) => {
                    bool hasClickMemu = false;
                    // Only a left-button release counts, and only inside the UI area, before the
                    // menu button rectangle is tested.
                    if (input.Mouse.LeftState == MouseState.Up) {
                        Point2D p = input.Mouse.MousePosition;
                        if (IsUIArea(p.X, p.Y)) {
                            // Built from the MenueButton element's position, cut to whole pixels,
                            // and its texture size.
                            RectF menue = new RectF(
                                (int)uiTextureContainer.UIElements["MenueButton"].Position.X,
                                (int)uiTextureContainer.UIElements["MenueButton"].Position.Y,
                                uiTextureContainer.UIElements["MenueButton"].Texture.Size.X,
                                uiTextureContainer.UIElements["MenueButton"].Texture.Size.Y
                                );
                            if (menue.Contains(p.X, p.Y)) {
                                hasClickMemu = true;
                                ScreenModeObservable.Nortify(ScreenMode.Menue);
                            }
                        }
                    }
                    // A release on the menu button switches to Menue mode and skips StoryUI.Update
                    // for that input, so the click is not also treated as story input.
                    if (!hasClickMemu) {
                        StoryUI.Update();
                    }
                });

            // Disposing first stops input handling, then restores the normal cursor, so no input
            // is handled after the cursor has been restored.
            return new AnonymousDisposable(() => {
                terminatable.Dispose();
                Cursor.CursorState = new NormalCursorState(this);
            });
        }

        /// <summary>
        /// Same input handling as story conversation mode: the cursor is hidden, a menu-button
        /// release switches to Menue mode, and any other input advances StoryUI.
        /// </summary>
        private IDisposable SubscribeStoryEventUILogic() {
            Cursor.CursorState = new FalseCursorState();

            IDisposable terminatable =
                KeyboardObservable.Zip(MouseObservable, (key, mouse) => new Pair<MouseInfo, KeyboardInfo>(mouse, key))
                .Subscribe((input) => {
                    bool hasClickMemu = false;
                    if (input.Mouse.LeftState == MouseState.Up) {
                        Point2D p = input.Mouse.MousePosition;
                        if (IsUIArea(p.X, p.Y)) {
                            RectF menue = new RectF(
                                (int)uiTextureContainer.UIElements["MenueButton"].Position.X,
                                (int)uiTextureContainer.UIElements["MenueButton"].Position.Y,
                                uiTextureContainer.UIElements["MenueButton"].Texture.Size.X,
                                uiTextureContainer.UIElements["MenueButton"].Texture.Size.Y
                                );
                            if (menue.Contains(p.X, p.Y)) {
                                hasClickMemu = true;
                                ScreenModeObservable.Nortify(ScreenMode.Menue);
                            }
                        }
                    }
                    if (!hasClickMemu) {
                        StoryUI.Update();
                    }
                });

            // Ends the input subscription and restores the normal cursor.
            return new AnonymousDisposable(() => {
                terminatable.Dispose();
                Cursor.CursorState = new NormalCursorState(this);
            });
        }

        private MessageBox messageBox;

        private UIMessageManager uiMessageManager;

        private StatusPanel statusPanel;

        private IMenueScreen menueScreen;

        #region 建築

        private MilitaryPowerBar militaryPowerBar;

        //順番の指定子
        private readonly int buttonPriority;
        /// <summary>
        /// Set once in the constructor from Priority; higher values are the upper layers listed
        /// there.
        /// </summary>
        private readonly int mouseOverTextPriority;
        private readonly int fiftyBarPriority;
        private readonly int otherUIPriority;
        private readonly int hpBarUIPriority;
        private readonly int menueScreenUIPriority;

        #endregion 建築

        #region Build states

        private bool isBuildingMode;

        private bool doBuildOnSpecificObstacle;

        #endregion Build states

        #region 範囲選定

        private ClickAndSelectEffects clickAndSelectEffects;

        #endregion 範囲選定

        #region ゲームモード

        private bool isVSorCoop;

        private Texture heroineBarImg;

        #endregion ゲームモード
    }
}
