/*
 * An abstract scene that drives one networked battle frame by frame without any UI of its own. The
 * constructor or Initialize supplies the mission and parameters. OnStart picks a default map when
 * none is given, initializes the World, creates the send and receive buffers and starts
 * AsyncInput. While the map is loading, each OnUpdating only calls SendAndReceiveInLoading. After
 * that, each OnUpdating packs the local player's camera position, queued UI commands and a
 * checksum of world state into sentBuffer. It then calls the subclass's SendAndReceive and
 * executes whatever receivedBuffer holds. Hash-mismatch notifications are queued under a lock and
 * passed to OnCausedHashError on the next update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using umw;
using thrts.Script;
using thrts.GameCommon;
using thrts.Network;

namespace thrts.Game
{
    using Point2D = umw.Point2D;
    /// <summary>
    /// RealtimeSceneからUIと各マネージャーの処理をなくしたもの
    /// </summary>
    abstract class Battle : Scene2D
    {
        /// <summary>
        /// Set by the constructor or by Initialize, and must be non-null by the time OnStart runs.
        /// </summary>
        Mission mission;
        InitializeParameter initializeParam;
        
        /// <summary>
        /// Battle clears receivedBuffer just before this call and executes its contents just after,
        /// so the exchange result has to be placed in that buffer, which GetReceivedBuffer exposes;
        /// returning false marks the battle Disconnected.
        /// </summary>
        public abstract bool SendAndReceive();
        public abstract bool SendAndReceiveInLoading();

        public World World { get; private set; }
        public bool Disconnected { get; private set; }

        bool showCursor = true;
        /// <summary>
        /// Compared with each game frame's camera position to detect scrolling; the first frame
        /// sends a scroll-only payload unless the camera already sits at this starting value.
        /// </summary>
        Point2D previousScreenPosition = new Point2D(1073741823, 1073741823);
        thrts.Network.InputParameter sentBuffer;
        thrts.Network.InputParameter receivedBuffer;
        /// <summary>
        /// Filled by OnCausedHashErrorInternal and emptied by OnUpdating, both under a lock on this
        /// list.
        /// </summary>
        List<string> networkEvent_Hash = new List<string>();

        public Battle(Mission mission, InitializeParameter initializeParam = null)
            : base(false)
        {
            // Turned back off in OnDestruct.
            Program.IsWindowClipping = true;
            this.Disconnected = false;
            this.World = new World();
            this.mission = mission;
            this.initializeParam = initializeParam;
            InputToExecEvents.Instance.GameWorld = this.World;
            // Unsubscribed again in BeVanished, so the singleton stops calling into a discarded
            // battle.
            InputToExecEvents.Instance.CausedHashError += OnCausedHashErrorInternal;
        }

        /// <summary>
        /// Only queues the string; OnUpdating later replays it through the virtual
        /// OnCausedHashError, so subclasses handle it on the update path.
        /// </summary>
        void OnCausedHashErrorInternal(string hashStr)
        {
            lock (networkEvent_Hash)
            {
                networkEvent_Hash.Add(hashStr);
            }
        }
        protected virtual void OnCausedHashError(string hashStr)
        {
        }

        protected virtual void OnFailedSendAndReceive()
        {
        }

        protected virtual void OnFailedSendAndReceiveInLoading()
        {
        }

        /// <summary>
        /// Throws NullReferenceException once RemoveWorld has cleared World.
        /// </summary>
        public BattleResult GetResult()
        {
            return new BattleResult(this.World.GetWinner().Value);
        }

        /// <summary>
        /// Use this when the constructor received null parameters; it must come before OnStart.
        /// </summary>
        public void Initialize(Mission mission, InitializeParameter initializeParam)
        {
            this.mission = mission;
            this.initializeParam = initializeParam;
        }

        public override void OnStart()
        {
            if (mission == null)
            {
                throw new Exception();
            }
            if (initializeParam == null)
            {
                throw new Exception();
            }
            //指定されたミッションに対して使用可能なマップのうち一番最初に表示された物を使用する。シナリオはすべてのマップで共通。
            if (initializeParam.MapString == string.Empty)
            {
                var selectableMaps = mission.GetSelectableMaps();
                if (selectableMaps.Length > 0)
                {
                    MapInformation mapInformation = new MapInformation();
                    if (mapInformation.Load(selectableMaps[0]))
                    {
                        initializeParam.MapString = mapInformation.Path;
                        initializeParam.IsMapExternal = mapInformation.IsExternal;
                    }
                    else
                    {
                        throw new InvalidOperationException("{0} : 使用可能なマップが存在しません。", mission.GetType().FullName);
                    }
                }
                else
                {
                    throw new InvalidOperationException("{0} : 使用可能なマップが存在しません。", mission.GetType().FullName);
                }
            }


            // Collecting, waiting for finalizers and collecting again also reclaims objects that
            // finalizers released, before the new world allocates.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            this.World.Initialize(this.mission, this.initializeParam);

            // OnUpdating uses both buffers, so it must not run before OnStart.
            this.sentBuffer = new thrts.Network.InputParameter(InputPayload.DefaultFrameNum);
            this.receivedBuffer = new thrts.Network.InputParameter(InputPayload.DefaultFrameNum);

            AsyncInput.Start();
            return;
        }

        /// <summary>
        /// Restores the default cursor and detaches the hash-error handler registered in the
        /// constructor.
        /// </summary>
        public override void BeVanished()
        {
            base.BeVanished();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            InputToExecEvents.Instance.CausedHashError -= OnCausedHashErrorInternal;
        }

        public override void OnUpdating()
        {
            if (Core.IsWindowActive && Core.IsWindowMoving == false)
            {
                this.showCursor = false;
            }

            // While the window is inactive or being dragged, input is still pulled through
            // AsyncInput.GetInputs each frame.
            if (Core.IsWindowActive == false || Core.IsWindowMoving == true)
            {
                this.showCursor = true;
                AsyncInput.GetInputs();
            }

            //HASHが食い違ったUserIDを受け取る
            lock (networkEvent_Hash)
            {
                foreach (var hash in networkEvent_Hash)
                {
                    OnCausedHashError(hash);
                }
                networkEvent_Hash.Clear();
            }


            // Both branches end with InputPayload.IncFrame, so the frame counter advances during
            // loading too.
            if (this.World.LoadScene.NowLoading)
            {
                //マップロード中はパケットを送信しない
                if (!this.SendAndReceiveInLoading())
                {
                    this.Disconnected = true;
                    OnFailedSendAndReceiveInLoading();
                }

                AsyncInput.GetInputs();
            }
            else
            {
                //ゲーム開始後
                sentBuffer.Clear(InputPayload.DefaultFrameNum);
                //オブザーバ以外の入力があったら送信
                if (!this.World.UIScene.IsObserverMode)
                {
                    //画面をスクロール
                    Point2D screenPosition = this.World.Factions_[World.UIScene.CurrentPlayerID].FactionStatus.ScreenPosition;
                    // Moves the camera position by half the display size. For example, (100,200)
                    // on a 1280x720 display becomes (740,560).
                    screenPosition.X += Core.DisplaySize.X / 2;
                    screenPosition.Y += Core.DisplaySize.Y / 2;

                    //スクリーンの位置 + スクリーンの中心 = 実際に画面を移した時の左下
                    byte[] id = BitConverter.GetBytes(World.UIScene.CurrentPlayerID);
                    byte[] posX = BitConverter.GetBytes(screenPosition.X);
                    byte[] posY = BitConverter.GetBytes(screenPosition.Y);

                    //Buttonで動かしたキューがあれば画面スクロールと統合して送る
                    if (this.World.UIScene.CommandQueue.Count() > 0)
                    {
                        //送信用にBuffer化
                        byte[] commandBuffer = World.UIScene.CommandToByteBuffer(World.UIScene.CommandQueue);
                        var buffer = id.Concat(posX).Concat(posY).Concat(commandBuffer).ToArray();
                        sentBuffer.appendInput(new CommandInputPayload(buffer));
                        // Emptied after serializing, so each queued command is sent exactly once.
                        World.UIScene.CommandQueue.Clear();
                    }
                    //動かしたキューがなくて、画面をスクロールしていたら
                    else if (previousScreenPosition.X != screenPosition.X || previousScreenPosition.Y != screenPosition.Y)
                    {
                        //スクロール情報だけを送る
                        var buffer = id.Concat(posX).Concat(posY).ToArray();
                        sentBuffer.appendInput(new CommandInputPayload(buffer));
                    }
                    // Updated in both branches, so a scroll that is sent along with commands does
                    // not also trigger a scroll-only payload next frame.
                    previousScreenPosition = screenPosition;
                }

                // Checksum values only count units for which Exists() is true. Positions are
                // truncated to int before taking the absolute value, so units at X 3.7 and -2.2
                // add 3 + 2 = 5. Enumerable.Sum over ints throws OverflowException if a total
                // leaves int range.
                int unitHpSum = this.World.UnitManager_.GetAllUnits().Where(a => a.Exists()).Sum(a => a.HP);
                int unitPosXSum = this.World.UnitManager_.GetAllUnits().Where(a => a.Exists()).Sum(a => Math.Abs((int)a.Pos.X));
                int unitPosYSum = this.World.UnitManager_.GetAllUnits().Where(a => a.Exists()).Sum(a => Math.Abs((int)a.Pos.Y));
                int unitPosZSum = this.World.UnitManager_.GetAllUnits().Where(a => a.Exists()).Sum(a => Math.Abs((int)a.Pos.Z));
                int ResourceHpSum = this.World.ResourceManager_.GetAllResources().Sum(a => a.HP);
                int time = this.World.CurrentTime;
                var hashList = new Dictionary<int, int>()
                {
                    {0, unitHpSum},
                    {1, unitPosXSum},
                    {2, unitPosYSum},
                    {3, unitPosZSum},
                    {4, ResourceHpSum},
                    {5, time}
                };
                // Always appended, after any command payload, including in observer mode.
                sentBuffer.appendInput(new HashInputPayload(hashList));

                //bufferを送り、受け取ったら処理を進められるようになる
                receivedBuffer.Clear(InputPayload.DefaultFrameNum);

                // On failure the frame still goes on to execute receivedBuffer.
                if (!this.SendAndReceive())
                {
                    this.Disconnected = true;
                    OnFailedSendAndReceive();
                }

                InputToExecEvents.Instance.ExecInput(receivedBuffer);
            }

            InputPayload.IncFrame();
        }

        public override void OnUpdated()
        {
            base.OnUpdated();
            return;
        }

        /// <summary>
        /// Stops AsyncInput before dropping the world and releasing window clipping.
        /// </summary>
        public override void OnDestruct()
        {
            AsyncInput.End();
            RemoveWorld();
            Program.IsWindowClipping = false;
            base.OnDestruct();
        }

        public void RemoveWorld()
        {
            // After this, World-based calls such as IsPlaying and GetResult throw
            // NullReferenceException.
            this.World = null;

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        public thrts.Network.InputParameter GetSentBuffer()
        {
            return this.sentBuffer;
        }

        public thrts.Network.InputParameter GetReceivedBuffer()
        {
            return this.receivedBuffer;
        }

        /// <summary>
        /// True only when loading is finished, the world is not paused and no winner has been
        /// judged.
        /// </summary>
        public bool IsPlaying()
        {
            return (!this.World.LoadScene.NowLoading && !this.World.IsPaused() && !this.World.HasJudgedWinner());
        }
    }
}
