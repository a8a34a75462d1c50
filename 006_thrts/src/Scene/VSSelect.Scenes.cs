/*
 * Builds and applies the byte commands that move a multiplayer battle-setup screen from player
 * collection to faction selection and then to game start, and also handles chat and the COM
 * difficulty setting. Each Generate method writes the command id as an Int32 and then its payload
 * into a BufferExporter. The matching Execute method reads the same fields in the same order,
 * checks that the sender is the host and that the state is right, and only then changes the
 * parent's shared initParam or state. The nested scenes build the setup UI. Their per-frame Update
 * handlers redraw from initParam, saveReplay and messageList, and their clicks queue commands
 * through Parent.AddCommand instead of changing shared state directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Scene
{
    using Utl = thrts.Game.Utls;
    using umw;
    internal abstract partial class VSSelect : umw.Scene2D
    {
        #region コマンドの実行

        /// <summary>ゲームのステートをSelectingFactionsに以降させます。</summary>
        private void ExecuteCommand_MoveToSelectingFanctions(int id, BufferImporter importer)
        {
            // Only a request from the host is applied, and only while HasReadyToSelectFactions
            // holds. Any other sender, or a request that comes too early, goes to the else branch.
            if (id == this.GetHostID() && this.HasReadyToSelectFactions()) //ホストによるリクエストで、リクエストの内容が妥当なら
            {
                // The host's parameters replace the local initParam before the state changes, so
                // SelectingFactions starts from the host's settings and not from this peer's own
                // copy.
                this.initParam.Deserialize(importer);
                this.ChangeState(ControlState.SelectingFactions);//ステートをSelectingFactionsに
                if (this.logger != null)
                {
                    this.logger.WriteLine("ExecuteCommand(MoveToSelectingFanctions) Sender={0};SelfID={1};", id, this.GetSelfID());
                    this.logger.WriteLine("InitParam is\r\n {0}", this.initParam);
                    this.logger.WriteLine();
                }
            }
            else
            {
                // A rejected command still carries a serialized InitializeParameter. It is read
                // into a throwaway instance so the importer ends up past the payload, just as it
                // does on the accepted path.
                thrts.Game.InitializeParameter dummy = new thrts.Game.InitializeParameter();
                dummy.Deserialize(importer);
                if (this.logger != null)
                {
                    this.logger.WriteLine("FailedCommand(MoveToSelectingFanctions) Sender={0};SelfID={1};HostID={2};Ready={3};",
                        id, this.GetSelfID(), this.GetHostID(), this.HasReadyToSelectFactions());
                    // This logs the local initParam, which the rejected payload has not touched.
                    this.logger.WriteLine("InitParam is\r\n {0}", this.initParam);
                    this.logger.WriteLine();
                }
            }
        }

        /// <summary>勢力変更完了送信コマンドを作成します。</summary>
        private Byte[] GenerateCommand_MoveToStartingGame()
        {
            BufferExporter exporter = new BufferExporter();
            // The command id goes first because the Execute side dispatches on it before it reads
            // any payload.
            exporter.Export((Int32)VSSelect.Command.MoveToStartingGame);//gameに返答するコマンドであることを示します

            // Only the host builds a payload. It fixes factions, map and bomb, then writes
            // initParam and then the player IDs, in the same order that
            // ExecuteCommand_MoveToStartingGame reads them.
            if (this.GetHostID() == this.GetSelfID())
            {
                this.AssignFactionAndMapAndBomb();//勢力を決定
                this.initParam.Serialize(exporter);//initParamを送信
                this.ExportPlayerID(exporter);
                return exporter.GetBuffer();
            }

            // A peer that is not the host gets a zero-length buffer with no command id at all.
            return new Byte[0]; // 何もしない
        }

        /// <summary>勢力変更完了送信コマンドを実行(処理)します。</summary>
        /// <param name="id"></param>
        /// <param name="importer"></param>
        private void ExecuteCommand_MoveToStartingGame(int id, BufferImporter importer)
        {
            // The command is rejected when this peer is not in SelectingFactions or the sender is
            // not the host. The payload is still read into a dummy and through
            // ImportPlayerID_Failed so it is fully consumed. Whenever this test fails, the sender
            // is the host, so the following else-if always holds once it is reached.
            if (this.State != ControlState.SelectingFactions || id != this.GetHostID())
            {
                //コマンド発行者が参加者で仲間はずれだったとき、もしくはGameにgameのステートが呼ばれたとき
                thrts.Game.InitializeParameter dummy = new thrts.Game.InitializeParameter();
                dummy.Deserialize(importer);
                this.ImportPlayerID_Failed(importer);
                return;
            }
            else if (id == this.GetHostID()) // ホストからの通知なら、内容に問題がないか調べる
            {
                // InitParam is read first and the player IDs second. This order must match
                // GenerateCommand_MoveToStartingGame.
                this.initParam.Deserialize(importer);
                ImportPlayerID(importer);

                // Only enabled players who are not observers are kept before the game starts. For
                // example, four slots with one disabled and one observer leave two players. The
                // filter runs after deserialization, so each peer trims the host's full list on
                // its own.
                this.initParam.Players = this.initParam.Players.Where(a => a.IsEnable && !a.IsObserver).ToList();
                this.ChangeState(ControlState.StartingGame);
            }
        }

        /// <summary>メッセージを送信するコマンドを作成します。</summary>
        /// <returns></returns>
        private Byte[] GenerateCommand_SendMessageForAll(string message)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((Int32)VSSelect.Command.SendMessageForAll);//gameに返答するコマンドであることを示します
            // The sender's display name comes from its own enabled entry in the player list.
            // First() throws InvalidOperationException when no enabled player has this peer's ID.
            thrts.Game.InitializeParameter.PlayerInformation player = this.initParam.Players.Where(
                a => a.IsEnable && a.UserID == this.GetSelfID()).First();
            exporter.Export(player.Name);
            exporter.Export(message);
            // The payload is the command id, then the sender's name, then the message text, in the
            // order ExecuteCommand_SendMessageForAll reads them.
            return exporter.GetBuffer();
        }

        /// <summary>送られてきたメッセージを実行します。</summary>
        /// <returns></returns>
        private void ExecuteCommand_SendMessageForAll(int id, BufferImporter importer)
        {
            // Both strings are read before any check, so the payload is consumed even when the
            // message is then dropped. The display name comes from the payload, but the team comes
            // from the local entry that matches the sender's id.
            string name = importer.ImportAsString();
            string message = importer.ImportAsString();

            thrts.Game.InitializeParameter.PlayerInformation player = initParam.Players.Where(
                a => a.IsEnable && a.UserID == id).FirstOrDefault();

            // Observers can chat only while players are being collected. A sender with no enabled
            // entry (player is null) matches neither branch, so its message is also dropped.
            if (player != null && player.IsObserver && State != ControlState.CollectingPlayers)
            {
                //オブザーバーが別のステートの時に送ってきたメッセージは、受け取らない
                return;
            }
            else if (player != null)
            {
                // The message is stored with the sender's team taken from the local list,
                // alongside the name that came with the command.
                this.messageList.AddMessage(new Message(player.Team, name, message));
            }
        }

        /// <summary>COM難易度切り替えのコマンドを作成します。</summary>
        private Byte[] GenerateCommand_ChangeComDifficulty(COMDifficulty difficulty)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((Int32)VSSelect.Command.ChangeCOMDifficulty);//gameに返答するコマンドであることを示します
            // The difficulty travels as its Int32 enum value right after the command id.
            exporter.Export((Int32)difficulty);
            return exporter.GetBuffer();
        }

        /// <summary>送られてきたCOMの難易度調整コマンドを実行します。</summary>
        private void ExecuteCommand_ChangeComDifficulty(int id, BufferImporter importer)
        {
            // The value is read before the sender check, so the buffer is consumed even when a
            // command from a non-host is ignored.
            int difficultyint = importer.ImportAsInt();
            if (id != this.GetHostID())
            {
                return;
            }
            else
            {
                // An integer that is not a defined COMDifficulty member makes this throw instead
                // of storing an out-of-range enum value.
                if (!Enum.IsDefined(typeof(COMDifficulty), difficultyint))
                {
                    throw new Exception();
                }
                else
                {
                    COMDifficulty difficulty = (COMDifficulty)difficultyint;
                    // The same difficulty is written to every entry in Players, including disabled
                    // ones. This is why THRTSTextButtonActorUpdate can read Players[0] as the
                    // current level.
                    foreach (thrts.Game.InitializeParameter.PlayerInformation player in this.initParam.Players)
                    {
                        player.COMDifficulty = difficulty;
                    }
                }
            }
        }
        #endregion

        #region シーン

        /// <summary>
        /// Base class for the setup scenes. It holds a link to the owning VSSelect and gives them
        /// empty hooks for player removal, disconnection and disposal, which subclasses override as
        /// needed.
        /// </summary>
        private class Scene : umw.Scene2D
        {
            /// <summary>モード選択シーンのインスタンスを取得または設定します。</summary>
            public VSSelect Parent;

            public int RestTime;

            public Scene()
                : base(obscuringUnder: false) // 後ろのシーンは見えるように
            {
                this.RestTime = int.MaxValue;
            }

            /// <summary>
            /// These default hooks do nothing. SceneCorrectingPlayers overrides OnRemoving and
            /// OnDisconnect to update its player list or leave the screen.
            /// </summary>
            public virtual void OnRemoving(int id){}
            public virtual void OnRemoved(int id) { }
            public virtual void OnDisconnect() { }

            public virtual void OnDisposing(){}

            /// <summary>
            /// This sets Enabled on every TextButtonActor and ImageButtonActor among AllActors.
            /// Other actor types are left as they are.
            /// </summary>
            public void SetButtonEnabled(bool value)
            {
                foreach (var act in this.AllActors.Where(act => act is thrts.Actor.TextButtonActor).Select(act => act as thrts.Actor.TextButtonActor))
                {
                    act.Enabled = value;
                }

                foreach (var act in this.AllActors.Where(act => act is thrts.Actor.ImageButtonActor).Select(act => act as thrts.Actor.ImageButtonActor))
                {
                    act.Enabled = value;
                }
            }

            /// <summary>
            /// Every text and image button gets the same child scene reference. This is called
            /// together with SetButtonEnabled(false) when a selection sub-scene opens.
            /// </summary>
            protected void SetChildSceneToButton(umw.Scene2D childScene)
            {
                foreach (var act in this.AllActors.Where(act => act is thrts.Actor.TextButtonActor).Select(act => act as thrts.Actor.TextButtonActor))
                {
                    act.ChildScene = childScene;
                }

                foreach (var act in this.AllActors.Where(act => act is thrts.Actor.ImageButtonActor).Select(act => act as thrts.Actor.ImageButtonActor))
                {
                    act.ChildScene = childScene;
                }
            }
        }

        /// <summary>
        /// 背景画像を表示するシーン
        /// </summary>
        private class BackgroundScene : VSSelect.Scene
        {
            /// <summary>
            /// Priority 0 is lower than the 10 that SceneCorrectingPlayers uses.
            /// </summary>
            public BackgroundScene()
                : base()
            {
                this.Priority = 0;
            }

            public override void OnStart()
            {
                // The display width picks the asset folder. At width 1280, for example, the
                // background loads from "System/BattleSetting/Setting/1280/Background".
                string x = umw.Core.DisplaySize.X.ToString();

                umw.Texture background = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Background");
                umw.Texture onmyou = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Onmyou");
                umw.Texture front = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Front");

                // 背景のスプライト
                {
                    // The three sprites are added in this order: background, then the rotating
                    // sprite, then the front overlay.
                    umw.Actor2DSprite actor = new umw.Actor2DSprite();
                    actor.Texture = background;
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    this.AddActor(actor);
                }

                // 符の回るスプライト
                {
                    // Unlike the other two layers, this sprite sets no CenterPosition, so it keeps
                    // the actor's default anchor. At width 1280 it sits at X = 1280 - 207 = 1073,
                    // Y = 103. Any other width uses the fixed point (690, 23).
                    umw.Actor2DSprite actor = new umw.Actor2DSprite();
                    actor.Texture = onmyou;
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 1280 - 207;
                        actor.Position.Y = 103;
                    }
                    else
                    {
                        actor.Position.X = 690;
                        actor.Position.Y = 23;
                    }
                    // On each update the angle drops by 2 degrees, so the sprite turns steadily
                    // for as long as the scene runs.
                    actor.Update += (a) => { a.Angle -= 2.0f; };
                    this.AddActor(actor);
                }

                // 鳥居のスプライト
                {
                    umw.Actor2DSprite actor = new umw.Actor2DSprite();
                    actor.Texture = front;
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    this.AddActor(actor);
                }
            }

        }
        /// <summary>
        /// プレイヤー情報のアクターのまとまり
        /// </summary>
        private class PlayerActors
        {
            /// <summary>
            /// The owning player's UserID, which ties this group of name, team and arrow actors to
            /// one listed player.
            /// </summary>
            public int id;
            public umw.Actor2DText name;
            public thrts.Actor.ImageButtonActor arrowLeft;
            public umw.Actor2DText team;
            public thrts.Actor.ImageButtonActor arrowRight;
        }
        //プレイヤー列挙用のシーン
        //ホスト以外がReadyできるのも、ココ
        private partial class SceneCorrectingPlayers : VSSelect.Scene
        {

            /// <summary>フォントを取得します。</summary>
            private umw.Font font;
            private umw.Font font14;
            private umw.StaticSound clickSound;

            private int readyTime = int.MaxValue;

            /// <summary>プレイヤー収集中に表示するメッセージ</summary>
            private string systemmessage = string.Empty;

            /// <summary>
            /// Holds one PlayerActors group per listed player. It starts empty and is filled as
            /// players are added.
            /// </summary>
            List<PlayerActors> playerActors;

            private List<string> TwitterIDs;

            /// <summary>
            /// The list origin is fixed in the constructor from the display width. The same values
            /// go to both AddPlayer and RemovePlayer so that additions and removals agree on
            /// placement.
            /// </summary>
            private int playerListOffsetX;
            private int playerListOffsetY;

            /// <summary>デフォルトコンストラクタ</summary>
            public SceneCorrectingPlayers(VSSelect parent)
                : base()
            {
                this.playerListOffsetX = 0;
                this.playerListOffsetY = 0;
                if (umw.Core.DisplaySize.X == 1280)
                {
                    // At width 1280 the player list starts at (73, 116). Any other width uses (40,
                    // 93).
                    this.playerListOffsetX = 73;
                    this.playerListOffsetY = 116;
                }
                else
                {
                    this.playerListOffsetX = 40;
                    this.playerListOffsetY = 93;
                }

                // Priority 10 places this scene above the BackgroundScene, which uses 0.
                this.Priority = 10;
                this.Parent = parent;
                this.font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");
                this.font14 = umw.GraphicsManager.CreateFont("System/Font/fontOutline14.sff");

                string x = umw.Core.DisplaySize.X.ToString();

                // ロビーに戻るスプライト
                umw.Texture returnButton = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Return");
                umw.Texture returnButtonOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Return_Over");

                // ネットゲーム時に入れる
                umw.Texture returnLobbyButton = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Return_lobby");
                umw.Texture returnLobbyButtonOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/Return_lobby_Over");

                umw.StaticSound returnClick = umw.SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1f, false);

                // 枠のスプライト
                umw.Texture frame = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/frame");

                this.playerActors = new List<PlayerActors>();
                this.TwitterIDs = new List<string>();

                this.clickSound = umw.SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1f, false);


                // Offline and online play get the same return button position and behaviour but
                // different textures. Only the offline handler also appends to systemmessage,
                // which the message actor shows while players are being collected.
                if (!this.Parent.IsOnline)
                {
                    // ロビーに戻るボタン
                    var actor = new thrts.Actor.ImageButtonActor(returnButton, returnButtonOver);
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        // At width 1280 the button sits at X = 1280 - 116 = 1164, Y = 44.
                        actor.Position.X = 1280 - 116;
                        actor.Position.Y = 44;
                    }
                    else
                    {
                        actor.Position.X = 704;
                        actor.Position.Y = 33;
                    }
                    actor.MouseDown += () =>
                    {
                        this.EscapeSelect(Parent);
                        systemmessage += "あなた";
                    };
                    actor.MouseDownSoundEffect = returnClick;
                    this.AddActor(actor);
                }

                else
                {
                    // ネットワーク対戦時はこちらに入る
                    var actor = new thrts.Actor.ImageButtonActor(returnLobbyButton, returnLobbyButtonOver);
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 1280 - 116;
                        actor.Position.Y = 44;
                    }
                    else
                    {
                        actor.Position.X = 704;
                        actor.Position.Y = 33;
                    }
                    actor.MouseDown += () =>
                    {
                        this.EscapeSelect(Parent);
                    };
                    actor.MouseDownSoundEffect = returnClick;
                    this.AddActor(actor);
                }
                

                // 枠のスプライト
                {
                    umw.Actor2DSprite actor = new umw.Actor2DSprite();
                    actor.Texture = frame;
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    this.AddActor(actor);
                }

                // 説明文
                {
                    var actor = new umw.Actor2DText();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = this.font14;
                    // The guide text says that everyone except the host presses Ready, which
                    // unlocks the host's button for faction selection. The buttons below enforce
                    // this.
                    actor.Text = "プレイヤーの収集と設定を行います。\u3000リプレイ保存以外の設定はホストのみが行えます。\u3000ホスト以外の参加者全員が「Ready」ボタンを押すことでホストが勢力選択画面への移動のボタンを押せるようになります。";
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 400;
                        actor.Position.Y = 670;
                    }
                    else
                    {
                        actor.Position.X = 250;
                        actor.Position.Y = 560;
                    }
                    actor.DrawingPriority = 40;
                    actor.Color = umw.Color.White;
                    this.AddActor(actor);
                }

                // ココは開始ボタン
                {
                    // ホストは次のシーンであるSelectingFactionsに移るボタン

                    if (parent.IsHost())
                    {
                        //スプライト化
                        umw.Texture go = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/go");
                        umw.Texture goOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/go_onmouse");
                        // The host gets a start button and every other participant gets a Ready
                        // button. Both sit in the same place, (840, 61) at width 1280.
                        thrts.Actor.ImageButtonActor btn = new thrts.Actor.ImageButtonActor(go, goOver);
                        if (umw.Core.DisplaySize.X == 1280)
                        {
                            btn.Position.X = 1280 - 440;
                            btn.Position.Y = 61;
                        }
                        else
                        {
                            btn.Position.X = 492;
                            btn.Position.Y = 71;
                        }
                        btn.CenterPosition = umw.CenterPosition.TopLeft;
                        btn.MouseDown += () =>
                        {
                            // A click only queues a countdown command. The actual state change
                            // happens when that command is executed.
                            this.Parent.AddCommand(this.Parent.GenerateCommand_StartCountDownInCollectingPlayers());
                        };
                        // The enabled state is worked out again every frame from
                        // HasReadyToSelectFactions, so the button unlocks or locks as the other
                        // participants change their Ready state.
                        btn.Update += (act) =>
                        {
                            //勢力を選択していない人がいたら、ボタンを押せなくする
                            if (!this.Parent.HasReadyToSelectFactions())
                            {
                                ((thrts.Actor.ImageButtonActor)act).Enabled = false;
                            }
                            else
                            {
                                ((thrts.Actor.ImageButtonActor)act).Enabled = true;
                            }
                        };
                        ((thrts.Actor.ImageButtonActor)btn).DescriptionFont = this.font;
                        ((thrts.Actor.ImageButtonActor)btn).MouseDownSoundEffect = this.clickSound;
                        this.AddActor(btn);
                    }
                    else
                    {
                        //スプライト化
                        umw.Texture readyButton = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/ready");
                        umw.Texture readyButtonOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/ready_onmouse");
                        umw.Texture readyButtonWait = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" + x + "/ready_wait");

                        // The Ready button has no Update handler, so it stays enabled. Each click
                        // queues a ChangeReadyToSelectFactions command for the host to process.
                        thrts.Actor.ImageButtonActor actorReadyButton = new thrts.Actor.ImageButtonActor(readyButton, readyButtonOver);
                        if (umw.Core.DisplaySize.X == 1280)
                        {
                            actorReadyButton.Position.X = 1280 - 440;
                            actorReadyButton.Position.Y = 61;
                        }
                        else
                        {
                            actorReadyButton.Position.X = 492;
                            actorReadyButton.Position.Y = 71;
                        }
                        actorReadyButton.CenterPosition = umw.CenterPosition.TopLeft;
                        actorReadyButton.MouseDown += () =>
                        {
                            this.Parent.AddCommand(this.Parent.GenerateCommand_ChangeReadyToSelectFactions());
                        };

                        actorReadyButton.DescriptionFont = this.font;
                        actorReadyButton.Description = "準備ができたら押してください";
                        actorReadyButton.MouseDownSoundEffect = this.clickSound;
                        this.AddActor(actorReadyButton);
                    }
                }

                // This anchors the settings block. At width 1280 it is (675, 297), and at other
                // widths it is (375, 265). Label rows below it sit at roomY + 15 + 40·n.
                float roomX;
                float roomY;
                if (umw.Core.DisplaySize.X == 1280)          // 横
                {
                    roomX = 1280 - 605;
                    roomY = 297;
                }
                else
                {
                    roomX = 1280 - 905;
                    roomY = 265;
                }

                // マップを変更できるっぽいのはココ
                {
                    // 「マップ」テキスト
                    var actor = new umw.Actor2DText();
                    actor.Font = this.font14;
                    actor.Text = "マップ";
                    actor.Position.X = roomX + 20;
                    actor.Position.Y = roomY + 10;
                    this.AddActor(actor);
                }
                {
                    // マップ名テキストを表示する
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.Font = this.font;
                    actor.Text = "";
                    actor.Position.X = roomX + 110;
                    actor.Position.Y = roomY + 10;
                    actor.ColorNormal = umw.Color.White;
                    actor.ColorOver = umw.Color.Red;

                    actor.MouseDownSoundEffect = this.clickSound;
                    // The map label is rebuilt every frame. It starts at the random-map label and
                    // is replaced by the name of any selectable map that matches: external maps
                    // match on Key, built-in maps match on Path. If more than one map matches, the
                    // last match in the list wins.
                    actor.Update += (act) =>
                    {
                        if (parent.IsHost())
                        {
                            //ホストは色をつける(かもしれない)
                            (act as thrts.Actor.TextButtonActor).ColorNormal = umw.Color.Red;
                        }
                        else
                        {
                            //その他には色をつけない(かもしれない)
                            (act as thrts.Actor.TextButtonActor).ColorNormal = umw.Color.White;
                        }
                        (act as thrts.Actor.TextButtonActor).Text = "ランダム";
                        foreach (var map in parent.selectableMaps)
                            if ((parent.initParam.IsMapExternal && parent.initParam.MapString == map.Key) || (!parent.initParam.IsMapExternal && parent.initParam.MapString == map.Path))
                                (act as thrts.Actor.TextButtonActor).Text = map.Name;
                    };
                    // 開くシーン
                    actor.MouseDown += () =>
                        {
                            // Opening the map picker follows the same pattern as the COM level
                            // picker. The sub-scene is created, handed to every button as its
                            // child scene, and added to Core, and then this scene's buttons are
                            // disabled.
                            var other = new VSSelect.SelectMap(this, Parent.selectableMaps);
                            this.SetChildSceneToButton(other);
                            umw.Core.AddScene(other);
                            this.SetButtonEnabled(false);
                        };
                    this.AddActor(actor);
                }
                // チート使えるっぽいのはこれ
                {
                    var actor = new umw.Actor2DText();
                    actor.Font = this.font14;
                    actor.Text = "チート";
                    actor.Position.X = roomX + 20;
                    actor.Position.Y = roomY + 15 + 40 * 1;
                    this.AddActor(actor);
                }
                {
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = this.font;
                    actor.Text = "許可";
                    actor.Position.X = roomX + 60;
                    actor.Position.Y = roomY + 40 + 10;
                    actor.ColorOver = umw.Color.White;
                    // Only the host sees the current cheat choice highlighted in red. Other
                    // participants see both options in white.
                    actor.Update += (act) =>
                    {
                        if (parent.IsHost())
                        {
                            ((thrts.Actor.TextButtonActor)act).ColorNormal = parent.initParam.EnableCheat ? umw.Color.Red : umw.Color.White;
                        }
                        else
                        {
                            ((thrts.Actor.TextButtonActor)act).ColorNormal = umw.Color.White;
                        }
                    };
                    actor.MouseDown += () =>
                        {
                            // ChangeEnableCheat is generated with no argument, so each option
                            // sends it only when the flag differs from the value that option
                            // stands for. Clicking the option already in effect sends nothing.
                            if (!this.Parent.initParam.EnableCheat) this.Parent.AddCommand(this.Parent.GenerateCommand_ChangeEnableCheat());
                        };
                    this.AddActor(actor);
                }
                {
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = this.font;
                    actor.Text = "許可しない";
                    actor.Position.X = roomX + 110;
                    actor.Position.Y = roomY + 40 + 10;
                    actor.ColorOver = umw.Color.White;
                    actor.Update += (act) =>
                    {
                        if (parent.IsHost())
                        {
                            ((thrts.Actor.TextButtonActor)act).ColorNormal = parent.initParam.EnableCheat ? umw.Color.White : umw.Color.Red;
                        }
                        else
                        {
                            ((thrts.Actor.TextButtonActor)act).ColorNormal = umw.Color.White;
                        }
                    };
                    actor.MouseDown += () =>
                        {
                            // This mirrors the allow button. It sends only when cheats are
                            // currently enabled.
                            if (this.Parent.initParam.EnableCheat) this.Parent.AddCommand(this.Parent.GenerateCommand_ChangeEnableCheat());
                        };
                    this.AddActor(actor);
                }

                // COMレベルが変更できるっぽいのはこれ
                {
                    var actor = new umw.Actor2DText();
                    actor.Font = this.font14;
                    actor.Text = "COMレベル";
                    actor.Position.X = roomX + 20;
                    // The COM level row is the third row of the block, at roomY + 15 + 40·2.
                    actor.Position.Y = roomY + 15 + 40 * 2;
                    this.AddActor(actor);
                }
                {
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = this.font;
                    actor.Position.X = roomX + 110;
                    actor.Position.Y = roomY + 40 * 2 + 10;
                    actor.Color = umw.Color.White;
                    actor.ColorOver = umw.Color.Red;
                    actor.Update += (act) =>
                    {
                        // This actor's text is not one of the two save labels, so the shared
                        // updater takes its difficulty branch. That branch sets the text to the
                        // level name and enables the button only for the host.
                        THRTSTextButtonActorUpdate(parent, (thrts.Actor.TextButtonActor)act);
                    };
                    // 開くシーン
                    actor.MouseDown += () =>
                    {
                        // Same child-scene pattern as the map picker, but opening the difficulty
                        // selector.
                        var other = new VSSelect.SelectCOMDifficulty(this);
                        this.SetChildSceneToButton(other);
                        umw.Core.AddScene(other);
                        this.SetButtonEnabled(false);
                    };
                    this.AddActor(actor);
                }

                // 保存/保存しない ボタン

                {
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");
                    actor.Text = "保存する";
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 766;
                        actor.Position.Y = 250 - 78;
                    }
                    else
                    {
                        actor.Position.X = 480;
                        actor.Position.Y = 250 - 80;
                    }
                    actor.ColorOver = umw.Color.White;
                    actor.Update += (act) =>
                        {
                            // The shared updater picks its branch by exact text. If this label is
                            // renamed, the updater treats the button as the COM level button and
                            // overwrites its text.
                            THRTSTextButtonActorUpdate(parent, (thrts.Actor.TextButtonActor)act);
                        };
                    actor.MouseDown += () =>
                        {
                            // The replay choice only sets the local saveReplay flag and queues no
                            // command, so each participant picks it independently.
                            this.Parent.saveReplay = true;
                        };
                    this.AddActor(actor);
                }
                {
                    var actor = new thrts.Actor.TextButtonActor();
                    actor.CenterPosition = umw.CenterPosition.TopLeft;
                    actor.Font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");
                    actor.Text = "保存しない";
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 858;
                        actor.Position.Y = 250 - 78; 
                    }
                    else
                    {
                        actor.Position.X = 572;
                        actor.Position.Y = 250 - 80; 
                    }
                    actor.ColorOver = umw.Color.White;
                    actor.Update += (act) =>
                        {
                            THRTSTextButtonActorUpdate(parent, (thrts.Actor.TextButtonActor)act);
                        };
                    actor.MouseDown += () =>
                        {
                            this.Parent.saveReplay = false;
                        };
                    this.AddActor(actor);
                }

                // プレイヤー名の羅列
                ShowPlayerList(parent, x);

                {


                    // 入力されたメッセージを表示するぞ
                    var actor = new umw.Actor2DText();
                    int width = 0;
                    int col = 0;
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        actor.Position.X = 60;
                        actor.Position.Y = 423;
                        width = 469;
                        col = 10 + 1;
                    }
                    else
                    {
                        actor.Position.X = 31;
                        actor.Position.Y = 370;
                        width = 280;
                        col = 9;
                    }
                    actor.Font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");

                    // While players are still being collected the actor shows the local
                    // systemmessage. In any other state it shows the text of the shared chat
                    // messageList.
                    actor.Update += (act) =>
                    {

                            // ゲーム開始後もメッセージを受け取れたり受け取れなかったり
                            if (this.Parent.State != ControlState.CollectingPlayers)
                            {
                                ((umw.Actor2DText)act).Text = this.Parent.messageList.GetMessageText();
                            }
                            else
                            {
                                ((umw.Actor2DText)act).Text = this.systemmessage;
                            }
                    };
                    this.AddActor(actor);
                    }

                    // 発言ボタン追加
                    var chatInput = new ChatInputActor(Parent);
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        chatInput.Position.X = 61;
                        chatInput.Position.Y = 604;
                        chatInput.TextBoxSize.X = 493;
                        chatInput.TextBoxSize.Y = 25;
                    }
                    else
                    {
                        chatInput.Position.X = 29;
                        chatInput.Position.Y = 513;
                        chatInput.TextBoxSize.X = 281;
                        chatInput.TextBoxSize.Y = 20;
                    }
                    this.AddActor(chatInput);
                }

            /// <summary>
            /// ゲームを始める前の状態、通信対戦であればロビーに戻る、一人での対戦であればシーンを消して原に戻る。
            /// </summary>
            private void EscapeSelect(VSSelect parent)
            {
                //ネットワークを終了する
                Parent.ShutdownNetwork();

                // 真っ黒になる演出
                var overScene = new umw.Actor2DSprite();
                // The overlay covers the whole display, starts fully transparent and is drawn at
                // priority 255 so it lies above the rest of this scene.
                overScene.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
                overScene.CenterPosition = umw.CenterPosition.TopLeft;
                overScene.Color = umw.Color.Black;
                overScene.Color.A = 0.0f;
                overScene.DrawingPriority = 255;
                // The overlay fades to opaque alpha. The callback passed with the mover reopens
                // the OnlineLounge when the screen was entered from the lobby, and then removes
                // all selection scenes.
                overScene.AddMover(
                    umw.Actor2DMover.EaseAlphaTo(1.0f),
                    0, 15,
                    (a) =>
                    {
                        if (parent.From == VSSelectFrom.Lobby)
                        {
                            // ロビーからきたときは元に戻れるが
                            umw.Core.AddScene(new OnlineLounge());
                        }

                        parent.RemoveAllSelectSecene();
                    });
                // The buttons are disabled as soon as the fade starts, so they cannot be pressed
                // again before the scenes are removed.
                this.AddActor(overScene);
                this.SetButtonEnabled(false);
            }

            /// <summary>
            /// 設定ボタンの表示を更新する。保存する/保存しないはリプレイ保存の状態で色を、
            /// COMレベルは難易度の名前を表示し、ホストだけが押せる。
            /// </summary>
            private void THRTSTextButtonActorUpdate(VSSelect parent, thrts.Actor.TextButtonActor act)
            {
                if (act.Text == "保存する")
                {
                    // The active choice shows in white and the other in gray: when saveReplay is
                    // true, "保存する" is white and "保存しない" is gray.
                    act.ColorNormal = parent.saveReplay ? umw.Color.White : umw.Color.Gray;
                }
                else if (act.Text == "保存しない")
                {
                    act.ColorNormal = parent.saveReplay ? umw.Color.Gray : umw.Color.White;
                }
                else
                {
                    // Every player shares one difficulty, so the first entry represents it. An
                    // empty player list shows Easy.
                    COMDifficulty difficulty = parent.initParam.Players.Count > 0 ? parent.initParam.Players[0].COMDifficulty : COMDifficulty.Easy;
                    if (difficulty == COMDifficulty.Practice) { act.Text = "Practice"; }
                    else if (difficulty == COMDifficulty.Easy) { act.Text = "Easy"; }
                    else if (difficulty == COMDifficulty.Normal) { act.Text = "Normal"; }
                    else if (difficulty == COMDifficulty.Hard) { act.Text = "Hard"; }
                    else if (difficulty == COMDifficulty.Lunatic) { act.Text = "Lunatic"; }
                    // Only the host can open the difficulty picker. This matches
                    // ExecuteCommand_ChangeComDifficulty, which ignores the command from anyone
                    // else.
                    act.Enabled = parent.IsHost();
                }
            }

            private void ShowPlayerList(VSSelect parent, string dispSize)
            {
                    // This peer's own entry is left out. Only enabled players who are already
                    // present are listed at this point.
                    foreach (var player in Parent.initParam.Players.Where(player => player.IsEnable && !(player.UserID == parent.GetSelfID())))
                    {
                          var id = player.UserID;
                          AddPlayer(id, playerListOffsetX, playerListOffsetY, parent, dispSize);
                    }

                    // The hook is registered after the first pass, so players who join later are
                    // added with the same offsets and display size.
                    Parent.AddedPlayer = (id) =>
                        {
                            AddPlayer(id, playerListOffsetX, playerListOffsetY, parent, dispSize);
                        };
            }

            public override void OnRemoving(int id)
            {
                // The leaving player's actors are removed first. If the leaver is the online host,
                // this peer also shuts down networking and leaves the screen.
                RemovePlayer(id, playerListOffsetX, playerListOffsetY);
                if (Parent.IsOnline && Parent.GetHostID() == id)
                {
                    // 親が切断（ブラックアウト？）した場合には、自分も切断
                    this.EscapeSelect(Parent);
                }
            }

            public override void OnDisconnect()
            {
                // A lost connection takes the same exit path as the return button: networking is
                // shut down, the screen fades out, and the selection scenes are removed.
                this.EscapeSelect(Parent);
            }



        }


        #endregion
    }
    }
