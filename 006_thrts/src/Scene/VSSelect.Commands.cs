/*
 * Runs the versus selection scene: each frame it applies queued player-removal events, retires
 * child scenes whose countdown has run out, and advances a state machine from Initializing through
 * SendSelfPersonalData to CollectingPlayers (online) or SelectingFactions (offline). Outgoing
 * actions are built by GenerateCommand_* methods as byte buffers that start with a Command kind,
 * queued by AddCommand with a length prefix, and flushed by SendAndReceive. Incoming buffers enter
 * through ReceiveBuffer(id, buffer), and ExecuteCommand splits them and dispatches each command to
 * an ExecuteCommand_* handler. Every handler reads its fields in the order its generator wrote
 * them and updates the shared initParam, and several handlers act only on commands sent by the
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using thrts.Game;
using thrts.Network;
using thrts.Script;
using umw;

namespace thrts.Scene
{
    using umw;
    /// <summary>
    /// フェーズ管理クラス
    /// </summary>
    internal abstract partial class VSSelect : Scene2D
    {
        #region ネットワークの抽象化

        /// <summary>
        /// 新着ネットワークを受信する
        /// </summary>
        /// <returns>失敗ならfalse</returns>
        public abstract bool ReceiveBuffer();

        #endregion

        #region 更新処理

        /// <summary>
        /// ゲーム本編に復帰してから、ゲーム終了まで行われる更新
        /// </summary>
        public override void OnUpdating()
        {
            // Other code that locks this same list is kept out while it is read and cleared, so a
            // removal queued during the loop waits for the next frame instead of being lost by
            // Clear.
            lock (networkEvent_removedPlayer)
            {
                foreach (int uid in networkEvent_removedPlayer)
                {
                    if( RemovedPlayer != null ) RemovedPlayer( uid );
                    // OnRemoving runs before the player's slot is reset and OnRemoved runs after
                    // it, so the child scene sees the player's data at the first call and the
                    // emptied slot at the second.
                    if( childScene != null ) childScene.OnRemoving( uid );

                    // A removed user ID that no longer matches any slot leaves initParam
                    // unchanged, but the RemovedPlayer event and both child-scene calls are still
                    // made.
                    InitializeParameter.PlayerInformation information = initParam.Players.Where(a => a.UserID == uid).FirstOrDefault();
                    if (information != null)
                    {
                        information.Reset();
                    }
                    if (childScene != null) childScene.OnRemoved(uid);
                }
                networkEvent_removedPlayer.Clear();
            }



            // The flag is not reset here, so the child scene is told of the disconnect on every
            // frame while it stays set.
            if (networkEvent_disconnect)
            {
                if (childScene != null) childScene.OnDisconnect();
            }

            // Each scene being disposed loses one tick per frame and is vanished on the frame its
            // RestTime reaches zero. For example, a scene added with RestTime 3 is vanished on the
            // third update and then removed from the list on that same frame.
            foreach( VSSelect.Scene scene in disposingScene )
            {
                scene.RestTime--;
                if (scene.RestTime == 0)
                {
                    scene.BeVanished();
                }
            }
            // Removal happens after the loop because changing a List while a foreach runs over it
            // throws.
            disposingScene.RemoveAll( a => a.RestTime == 0 );

            if (State == ControlState.Initializing) return;
            if (State == ControlState.SendSelfPersonalData) return;
            if (State == ControlState.CollectingPlayers) return;
        }

        /// <summary>
        /// フェーズ(いわゆるステートパタン)を更新する。
        /// </summary>
        public override void OnUpdated()
        {
            if (State == ControlState.Initializing)
            {
                // A failed network update calls EscapeForcedly, but the method does not return at
                // that point, so the isInitialized check below still runs.
                if (!UpdateNetwork())
                    EscapeForcedly();

                if (isInitialized)
                {
                    ChangeState(ControlState.SendSelfPersonalData);
                }

                return;
            }

            if (State == ControlState.SendSelfPersonalData)
            {
                // Joining is announced once. This state always leaves on the same frame, so the
                // AddPlayer command is queued only once per scene.
                string name = Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName;
                AddCommand(GenerateCommand_AddPlayer(name, externalMapsKeys));

                if (!SendAndReceive())
                    EscapeForcedly();

                // Offline play skips player collection and goes straight to faction selection.
                // Online play first waits in CollectingPlayers.
                if (IsOnline) ChangeState(ControlState.CollectingPlayers);
                else          ChangeState(ControlState.SelectingFactions);

                return;
            }
            // CollectingPlayers, SelectingFactions and StartingGame only pump the network each
            // frame. This method makes no transition out of them; the command handlers change the
            // state as they run.
            if (State == ControlState.CollectingPlayers)
            {
                if (!SendAndReceive())
                {
                    EscapeForcedly();
                    return;
                }
                return;
            }
            if (State == ControlState.SelectingFactions)
            {
                if (!SendAndReceive())
                {
                    EscapeForcedly();
                    return;
                }

                return;
            }
            if (State == ControlState.StartingGame)
            {
                if (!SendAndReceive())
                {
                    EscapeForcedly();
                    return;
                }

                return;
            }
            
        }

        public override void OnFirstUpdate()
        {
            bgm = SoundManager.CreateStreamSound("BGM/Select.ogg", 1);
            // A null stream is treated as fatal, because the scene cannot start without its music.
            if (bgm == null) throw new Exception("タイトル画面のBGMが読み込めません。サウンドドライバが存在しない可能性があります。");
            bgm.SetLoop(3.555F, 96F);
            bgm.FadeIn(2, 1);
            bgm.Play(0);
        }

        public override void OnDestruct()
        {
            // The stream is stopped before the base teardown runs. It is null only if
            // OnFirstUpdate never ran.
            if (bgm != null) bgm.Stop();
            base.OnDestruct();
        }

        #endregion

        #region フェーズ(ステートパタン)関係

        /// <summary>
        /// フェーズ(ステートパタン)を1フェーズ変更する。
        /// </summary>
        /// <param name="state">すすむフェーズ</param>
        protected virtual void OnChangeState(VSSelect.ControlState state)
        {
        }

        #endregion

        #region ネットワーク

        /// <summary>
        /// ネットワークにコマンドを送信し一定のコマンドを受信する
        /// </summary>
        /// <returns>送信に失敗した場合はfalse。成功したらtrue</returns>
        private bool SendAndReceive()
        {
            // Queued fragments are joined in the order they were added. For example, one 10-byte
            // command queued by AddCommand becomes a 4-byte length followed by the 10 bytes, which
            // is 14 bytes in all.
            byte[] buffer = sendingCommands.SelectMany(a => a).ToArray();
            // The queue is cleared before sending, so commands in a failed send are dropped and
            // not resent on the next frame.
            sendingCommands.Clear();
            // The three steps run in order (send, update, receive), and the first failure
            // short-circuits the rest. When nothing was queued, an empty buffer is still sent.
            if (!SentBuffer(buffer))
            {
                return false;
            }
            if (!UpdateNetwork())
            {
                return false;
            }
            if (!ReceiveBuffer())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point for a received buffer together with its sender's ID. It returns true
        /// whenever ExecuteCommand completes; an unknown command throws rather than returning
        /// false.
        /// </summary>
        public bool ReceiveBuffer(int id, byte[] buffer)
        {
            return ExecuteCommand(id, buffer);
        }

        public bool IsHost()
        {
            // Host status is decided by comparing IDs each time it is asked for, so it follows
            // whatever GetHostID reports at that moment.
            return GetHostID() == GetSelfID();
        }

        public virtual void ShutdownNetwork() { }

        #endregion

        #region ネットワークのコマンドを処理する

        /// <summary>
        /// WritableStreamのバッファーを追加する。
        /// </summary>
        /// <param name="buf">追加するバッファー。バッファーの長さ＋バッファーの値となる。</param>
        private void AddCommand(byte[] buf)
        {
            // An empty buffer is dropped, so no fragment is ever queued that holds only a length
            // prefix.
            if (buf.Length == 0) return;

            // The prefix is BitConverter's 4-byte encoding of the payload length, written in the
            // machine's byte order.
            sendingCommands.Add(BitConverter.GetBytes(buf.Length));
            sendingCommands.Add(buf);
        }

        /// <summary>
        /// バッファーを受け取り、ネットワークコマンドを解読して実行する。
        /// </summary>
        /// <param name="id">送信者のID</param>
        /// <param name="buf">コマンドの入ったバッファー</param>
        /// <returns>コマンドの実行に成功すればtrue。失敗ならば、致命的な失敗だろう。</returns>
        private bool ExecuteCommand(int id, byte[] buf)
        {
            BufferImporter importer = new BufferImporter(buf);

            // One buffer can hold several commands back to back, and each one is read as a length,
            // then a kind, then that kind's fields.
            while (!importer.IsEnd())
            {
                // The length prefix is read and discarded, so splitting depends on each handler
                // reading exactly the fields its generator wrote. A handler that reads too few or
                // too many fields makes the next command's kind be read from the wrong place.
                importer.ImportAsInt();
                int kind = importer.ImportAsInt();

                // An undefined kind aborts the whole buffer with an exception whose message lists
                // every byte of the buffer. Commands after that point are not run.
                if (!Enum.IsDefined(typeof(VSSelect.Command), kind))
                {
                    string message = "異常なネットワークコマンドを検出しました。 " + kind + " : ";
                    foreach (byte b in buf) { message += b + ","; }
                    throw new Exception(message);
                }

                VSSelect.Command command = (VSSelect.Command)kind;

                // Handlers get the sender's ID, not their own, so each handler decides for itself
                // whether that sender may do what the command asks.
                switch (command)
                {
                    case VSSelect.Command.AddPlayer: ExecuteCommand_AddPlayer(id, importer); break;
                    case VSSelect.Command.ExchangePlayerAndObserver: ExecuteCommand_ExchangePlayerAndObserver(id, importer); break;
                    case VSSelect.Command.ChangeReadyToSelectFactions: ExecuteCommand_ChangeReadyToSelectFactions(id, importer); break;
                    case VSSelect.Command.SelectFaction: ExecuteCommand_SelectFaction(id, importer); break;
                    case VSSelect.Command.SelectBomb: ExecuteCommand_SelectBomb(id, importer); break;
                    case VSSelect.Command.SelectMap: ExecuteCommand_SelectMap(id, importer); break;
                    case VSSelect.Command.SelectTeam: ExecuteCommand_SelectTeam(id, importer); break;
                    case VSSelect.Command.ChangeEnableCheat: ExecuteCommand_ChangeEnableCheat(id, importer); break;
                    case VSSelect.Command.Lock: ExecuteCommand_Lock(id, importer); break;
                    case VSSelect.Command.StartCountDownInCollectingPlayers: ExecuteCommand_StartCountDownInCollectingPlayers(id, importer); break;
                    case VSSelect.Command.MoveToSelectingFactions: ExecuteCommand_MoveToSelectingFanctions(id, importer); break;
                    case VSSelect.Command.MoveToStartingGame: ExecuteCommand_MoveToStartingGame(id, importer); break;
                    case VSSelect.Command.SendMessageForAll: ExecuteCommand_SendMessageForAll(id, importer); break;
                    case VSSelect.Command.ChangeCOMDifficulty: ExecuteCommand_ChangeComDifficulty(id, importer); break;
                }
            }
            return true;
        }

        private byte[] GenerateCommand_AddPlayer(string name, string[] externalMapKeys)
        {
            BufferExporter exporter = new BufferExporter();


            // Field order here (kind, name, Twitter ID, Twitter name, image URL, key count, keys)
            // must match the reads in ExecuteCommand_AddPlayer.
            exporter.Export((int)Command.AddPlayer);
            exporter.Export(name);

            LoadTwitterConfirm.Load();

            // ツイッターＩＤ
            exporter.Export(LoadTwitterConfirm.ID);

            TwitterInformation twitterInfo = new TwitterInformation();

            // ツイッターＩＤが存在するなら
            if (LoadTwitterConfirm.ID != "")
            {
                // The stored ID must parse as a long, or long.Parse throws and nothing is queued
                // for this player.
                exporter.Export(twitterInfo.getName(long.Parse(LoadTwitterConfirm.ID)));

                // The profile image field is always written, as an empty string when the icon
                // setting is off, so the receiver's field count does not change.
                if( Config.Instance.ConfigRoot.BasicSetting.WholeSetting.UseTwitterIcon )
                    exporter.Export( twitterInfo.getProfileImage( long.Parse( LoadTwitterConfirm.ID ) ) );
                else
                    exporter.Export( string.Empty );
            }
            // ツイッターＩＤが存在しないなら
            else
            {
                // Two empty strings stand in for the name and image, so a player without a Twitter
                // ID sends the same number of fields.
                exporter.Export("");
                exporter.Export("");
            }

            // The key count comes before the keys so the receiver knows how many strings to read.
            exporter.Export(externalMapKeys.Length);
            foreach (string externalMapKey in externalMapKeys)
            {
                exporter.Export(externalMapKey);
            }

            if( logger != null )
                logger.WriteLine( "GenerateCommand(AddPlayer) SelfID={0};Name={1}", GetSelfID(), name);

            return exporter.GetBuffer();
        }

        private void ExecuteCommand_AddPlayer(int id, BufferImporter importer)
        {
            string name = importer.ImportAsString();
            string twitterID = importer.ImportAsString();
            string twitterName = importer.ImportAsString();
            string twitterImageURL = importer.ImportAsString();
            int externalMapCount = importer.ImportAsInt();
            List<string> externalMapKeyList = new List<string>();
            // Reading also stops when the buffer ends, so a truncated buffer gives fewer keys than
            // the count without throwing.
            for( int i = 0; i < externalMapCount && !importer.IsEnd(); i++ )
            {
                externalMapKeyList.Add( importer.ImportAsString() );
            }
            string[] externalMapKeys = externalMapKeyList.ToArray();

            int humanPlayerCount = this.GetHumanPlayerCount();//現在ロードしている人数

            // A joining user takes the first disabled slot. When no slot is free, the sender is
            // not added and AddedPlayer is not raised.
            InitializeParameter.PlayerInformation newPlayer = initParam.Players.Where(a => a.IsEnable == false).FirstOrDefault();
            if (newPlayer != null)
            {
                // Seats are filled as players first and then as observers. For example, with
                // GetPlayerMaxWithoutCom 4 and GetConnectMax 6, a join when the human count is 4
                // takes the observer branch, and a join when it is 6 leaves the slot disabled.
                if (humanPlayerCount < GetPlayerMaxWithoutCom()) // 追加しても良い場合
                {
                    newPlayer.IsEnable = true;
                    newPlayer.UserID = id;
                    newPlayer.Name = name;

                    newPlayer.TwitterID = twitterID;
                    newPlayer.TwitterName = twitterName;
                    newPlayer.TwitterImageURL = twitterImageURL;

                    // Team -1 leaves a new player without a team.
                    newPlayer.Team = -1;
                    newPlayer.ExternalMapKeys = externalMapKeys;
                }
                else if (humanPlayerCount < this.GetConnectMax()) // 観戦者なら
                {
                    newPlayer.IsEnable = true;
                    newPlayer.IsObserver = true;
                    newPlayer.UserID = id;
                    newPlayer.Name = name;

                    newPlayer.TwitterID = twitterID;
                    newPlayer.TwitterName = twitterName;
                    newPlayer.TwitterImageURL = twitterImageURL;

                    newPlayer.Team = -1;
                    newPlayer.ExternalMapKeys = externalMapKeys;
                }
                // IsEnable is checked because the slot stays disabled when both limits are already
                // reached.
                if( AddedPlayer != null && newPlayer.IsEnable ) AddedPlayer( id );

                // An external map stays selected only if every enabled human has its key. If one
                // newcomer lacks the key, the selection falls back to an empty, non-external map
                // string. COM slots are not checked.
                if (initParam.IsMapExternal)
                {
                    bool otherMapFlag = false;
                    foreach (InitializeParameter.PlayerInformation info in initParam.Players)
                    {
                        if (info.IsEnable && !info.IsCom)
                        {
                            // Every enabled human slot must have a non-null ExternalMapKeys array
                            // at this point, or Contains throws.
                            if (!info.ExternalMapKeys.Contains(initParam.MapString))
                            {
                                otherMapFlag = true;
                                break;
                            }
                        }
                    }
                    if (otherMapFlag)
                    {
                        initParam.IsMapExternal = false;
                        initParam.MapString = "";
                    }
                }
            }

            if (logger != null)
            {
                logger.WriteLine("ExecuteCommand(AddPlayer) Sender={0};SelfID={1};", id, GetSelfID());
                logger.WriteLine("InitParam is\r\n {0}", initParam);
                logger.WriteLine();
            }

            #region オンライン動作だったら音鳴らしたり
            // オンライン動作だったら
            if (this.IsOnline)
            {
                // サウンド鳴らしたりする
                StaticSound chatSound = SoundManager.CreateStaticSound("System/SoundEffect/Chat.wav", 16, 1f);
                chatSound.Play(false);

                //部屋情報を送る
                if (this.IsOnline && this.IsHost() && this.From == VSSelectFrom.Lobby)
                {
                    VSOnlineSelect select = this as VSOnlineSelect;
                    if (select == null) throw new Exception("なぜかオンラインなのにVSOnlineSelectに変換できません。");
                    if (select.roomInformation == null) throw new Exception("なぜかホストなのに部屋情報がありません。");
                    // The room is registered with the match service only once. After that, each
                    // join only updates the counts of players and observers in the room.
                    if (!select.registedRoom)
                    {
                        GameNetwork.Instance.RegisterMatch(select.roomInformation);
                        select.registedRoom = true;
                    }
                    // The first count is enabled humans who are not observers and the second is
                    // enabled human observers. COM slots are left out of both.
                    thrts.Network.Hasse.Match.Instance.SetInroomPlayerCount(initParam.Players.Count(a => a.IsEnable && !a.IsCom && !a.IsObserver), initParam.Players.Count(a => a.IsEnable && !a.IsCom && a.IsObserver));

                }
            }
            #endregion
        }

        private byte[] GenerateCommand_ExchangePlayerAndObserver(int uid)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.ExchangePlayerAndObserver);
            exporter.Export(uid);
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_ExchangePlayerAndObserver(int id, BufferImporter importer)
        {
            int changeduid = importer.ImportAsInt();
            // Only the host can move a user between playing and observing. Requests from anyone
            // else are read and ignored, which still keeps the importer aligned.
            if (id == GetHostID())
            {
                InitializeParameter.PlayerInformation info = initParam.Players.Where(a => a.IsEnable && a.UserID == changeduid).FirstOrDefault();
                if (info != null)
                {
                    if (info.IsObserver)
                    {
                        int humanPlayerCount = GetHumanPlayerCount();
                        // An observer becomes a player only while the human count is below the
                        // player limit. A player can always become an observer.
                        if (humanPlayerCount < GetPlayerMaxWithoutCom())
                        {
                            info.IsObserver = false;
                        }
                    }
                    else
                    {
                        info.IsObserver = true;
                    }


                    //roominfo送る
                    if (IsOnline && IsHost() && From == VSSelectFrom.Lobby)
                    {
                        thrts.Network.Hasse.Match.Instance.SetInroomPlayerCount(initParam.Players.Count(a => a.IsEnable && !a.IsCom && !a.IsObserver),
                                                                    initParam.Players.Count(a => a.IsEnable && !a.IsCom && a.IsObserver));
                    }
                }
            }
        }




        private byte[] GenerateCommand_ChangeReadyToSelectFactions()
        {
            if (logger != null)
            {
                logger.WriteLine("GenerateCommand(ChangeReadyToSelectFactions) id={0};", GetSelfID());
            }
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.ChangeReadyToSelectFactions);
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_ChangeReadyToSelectFactions(int id, BufferImporter importer)
        {
            InitializeParameter.PlayerInformation info = initParam.Players.Where(a => a.IsEnable && a.UserID == id).FirstOrDefault();
            if (info != null)
            {
                // The command toggles rather than sets the flag, so two copies of the command
                // cancel each other out.
                info.ReadyToSelectFactions = !info.ReadyToSelectFactions;

                // When a non-observer becomes un-ready during player collection, any countdown
                // already started stops. The host also sets MaxClient back from the connect limit,
                // which reopens the room that GenerateCommand_StartCountDownInCollectingPlayers
                // closed by setting it to 0.
                if (!info.ReadyToSelectFactions && !info.IsObserver)
                {
                    SceneCorrectingPlayers ccp = childScene as SceneCorrectingPlayers;
                    if (ccp != null)
                    {
                        ccp.StopCountDown();
                        if (IsHost())
                        {
                            GameNetwork.Instance.MaxClient = GetConnectMax(mission, fixedParam.IsVsCoopMode, fixedParam.ObserverMax);
                        }
                    }
                }
                if (logger != null)
                {
                    logger.WriteLine("ExecuteCommand(ChangeReadyToSelectFactions) id={0}; result={1};", id, info.ReadyToSelectFactions);
                }
            }
            else
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(ChangeReadyToSelectFactions) id={0};", id);
                }
            }
        }

        private byte[] GenerateCommand_SelectFaction(int target, string faction)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.SelectFaction);
            exporter.Export(target);
            exporter.Export(faction);
            if (logger != null)
            {
                logger.WriteLine("GenerateCommand(SelectFaction) id={0}; target={1}; faction = {2};", GetSelfID(), target, faction);
            }
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_SelectFaction(int id, BufferImporter importer)
        {
            int target = importer.ImportAsInt();
            string faction = importer.ImportAsString();
            // The value counts enabled human players who are not observers and are on team 1. It
            // is zero when no human is on team 1.
            int comCount = initParam.Players.Where(a => a.IsEnable && !a.IsObserver && !a.IsCom && a.Team == 1).Count();

            InitializeParameter.PlayerInformation targetPlayer = initParam.Players.Where(a => a.UserID == target).FirstOrDefault();
            InitializeParameter.PlayerInformation sendPlayer = initParam.Players.Where(a => a.UserID == id).FirstOrDefault();
            if (targetPlayer == null || sendPlayer == null)
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(SelectFaction) Sender={0}; target={1}; faction = {2};", id, target, faction);
                }
                return;
            }
            // The sender must be an active, unlocked player. After ExecuteCommand_Lock runs for a
            // sender, that sender's faction choices are refused.
            bool nonObserver = !sendPlayer.IsObserver && !sendPlayer.IsLocked;
            // The sender may change its own faction, the faction of a COM on its own team, or the
            // faction of any COM when no human is on team 1. For example, with two humans on team
            // 0 and one COM, either human may set the COM's faction.
            bool sameUser = (!targetPlayer.IsCom && targetPlayer.UserID == sendPlayer.UserID) || (targetPlayer.IsCom && targetPlayer.Team == sendPlayer.Team) || (targetPlayer.IsCom && comCount == 0);

            if (nonObserver && sameUser)
            {
                targetPlayer.Faction = faction;
                if (logger != null)
                {
                    logger.WriteLine("ExecuteCommand(SelectFaction) Sender={0}; target={1}; faction = {2};", id, target, faction);
                }
            }
            else
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(SelectFaction) Sender={0}; target={1}; faction = {2};", id, target, faction);
                }
            }
        }

        private byte[] GenerateCommand_SelectBomb(int target, int index, string bomb)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.SelectBomb);
            exporter.Export(target);
            exporter.Export(index);
            exporter.Export(bomb);
            if (logger != null)
            {
                logger.WriteLine("GenerateCommand(SelectBomb) id={0}; target={1}; index={2}; bomb={3};", GetSelfID(), target, index, bomb);
            }
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_SelectBomb(int id, BufferImporter importer)
        {
            int target = importer.ImportAsInt();
            int index = importer.ImportAsInt();
            string bomb = importer.ImportAsString();
            int comCount = initParam.Players.Where(a => a.IsEnable && !a.IsObserver && !a.IsCom && a.Team == 1).Count();

            InitializeParameter.PlayerInformation targetPlayer = initParam.Players.Where(a => a.UserID == target).FirstOrDefault();
            InitializeParameter.PlayerInformation sendPlayer = initParam.Players.Where(a => a.UserID == id).FirstOrDefault();

            if (targetPlayer == null)
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(SelectBomb) id={0}; target={1}(null); index={2}; bomb={3};", GetSelfID(), target, index, bomb);
                }
                return;
            }

            if (sendPlayer == null)
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(SelectBomb) id={0}(null); target={1}; index={2}; bomb={3};", id, target, index, bomb);
                }
                return;
            }

            bool nonObserver = !sendPlayer.IsObserver && !sendPlayer.IsLocked;
            // These are the same ownership rules as for factions: the sender's own slot, a COM on
            // the sender's team, or any COM when team 1 has no humans.
            bool sameUser = (!targetPlayer.IsCom && targetPlayer.UserID == sendPlayer.UserID) || (targetPlayer.IsCom && targetPlayer.Team == sendPlayer.Team) || (targetPlayer.IsCom && comCount == 0);

            // The index is range-checked against the target's Bomb array, and a null array is
            // refused.
            bool validIndex = targetPlayer.Bomb != null && index >= 0 && index < targetPlayer.Bomb.Length;

            if (nonObserver && sameUser && validIndex)
            {
                targetPlayer.Bomb[index] = bomb;
                // A bomb can occupy only one slot. For example, setting index 2 to A in [A, B, C]
                // gives ["", B, A].
                for (int i = 0; i < targetPlayer.Bomb.Length; i++)
                {
                    if (index != i && targetPlayer.Bomb[i] == bomb) targetPlayer.Bomb[i] = string.Empty;
                }
                if (logger != null)
                {
                    logger.WriteLine("ExecuteCommand(SelectBomb) id={0}; target={1}; index={2}; bomb={3};", GetSelfID(), target, index, bomb);
                }
            }
            else
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(SelectBomb) id={0}; target={1}; index={2}; bomb={3};", GetSelfID(), target, index, bomb);
                }
            }
        }

        private byte[] GenerateCommand_SelectMap(MapInformation info)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.SelectMap);
            // Choosing no map sends an empty path and false, which the receiver stores as an
            // empty, non-external map.
            if (info == null)
            {
                exporter.Export("");
                exporter.Export(false);
            }
            else
            {
                // An external map is identified by its key and an internal map by its path, and
                // the flag written after it tells the receiver which one it got.
                if (info.IsExternal)
                {
                    exporter.Export(info.Key);
                }
                else
                {
                    exporter.Export(info.Path);
                }
                exporter.Export(info.IsExternal);
            }
            return exporter.GetBuffer();
        }

        /// <summary>
        /// ほかプレーヤー:クライアント:ロビー:マップを決めた
        /// </summary>
        /// <param name="id"></param>
        /// <param name="importer"></param>
        private void ExecuteCommand_SelectMap(int id, BufferImporter importer)
        {
            string path = importer.ImportAsString();
            bool external = importer.ImportAsBool();

            // Only the host's choice is applied, and only when the map is not fixed. Both fields
            // are read first in every case so the importer stays aligned.
            if (id == GetHostID())
            {
                if (!fixedParam.FixedMap)
                {
                    initParam.MapString = path;
                    initParam.IsMapExternal = external;

                    // The same rule as on join applies: an external map that some enabled human
                    // lacks is cleared.
                    if (initParam.IsMapExternal)
                    {
                        bool otherMapFlag = false;
                        foreach (InitializeParameter.PlayerInformation info in initParam.Players)
                        {
                            if (info.IsEnable && !info.IsCom)
                            {
                                if (!info.ExternalMapKeys.Contains(initParam.MapString))
                                {
                                    otherMapFlag = true;
                                    break;
                                }
                            }
                        }
                        if (otherMapFlag)
                        {
                            initParam.IsMapExternal = false;
                            initParam.MapString = "";
                        }
                    }
                }
            }
        }

        private byte[] GenerateCommand_SelectTeam(int targetID, int team)
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.SelectTeam);
            exporter.Export(targetID);
            exporter.Export(team);
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_SelectTeam(int id, BufferImporter importer)
        {
            int targetID = importer.ImportAsInt();
            int team = importer.ImportAsInt();
            InitializeParameter.PlayerInformation info = initParam.Players.Where(a => a.UserID == targetID).FirstOrDefault();
            // The target is looked up before the host check. A command for an unknown ID is
            // dropped whoever sent it.
            if (info == null) return;
            if (id == GetHostID())
            {
                if (info.IsObserver) return;
                // Observers keep their team, and the team value is stored as it was received, with
                // no range check.
                info.Team = team;
            }
        }

        private byte[] GenerateCommand_ChangeEnableCheat()
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.ChangeEnableCheat);
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_ChangeEnableCheat(int id, BufferImporter importer)
        {
            // Cheats can be toggled only by the host, and only when the fixed parameters allow
            // cheat mode. Because the command toggles, two copies cancel each other out.
            if (id == GetHostID() && fixedParam.EnableCheatMode)
            {
                initParam.EnableCheat = !initParam.EnableCheat;
            }
        }

        private byte[] GenerateCommand_Lock()
        {
            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.Lock);
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_Lock(int id, BufferImporter importer)
        {
            // A sender can lock only its own slot, and observers and COM slots are ignored.
            // Nothing in these handlers unlocks a slot once it is locked.
            InitializeParameter.PlayerInformation p = initParam.Players.Where(a => a.UserID == id).FirstOrDefault();
            if (p == null || p.IsObserver) return;
            if (p.IsCom) return;
            p.IsLocked = true;
        }

        private byte[] GenerateCommand_StartCountDownInCollectingPlayers()
        {
            // When the host starts the countdown online, MaxClient is set to 0 so no further
            // clients can connect until ExecuteCommand_ChangeReadyToSelectFactions restores it.
            if (IsOnline && IsHost())
            {
                GameNetwork.Instance.MaxClient = 0;
            }

            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.StartCountDownInCollectingPlayers);
            // The whole initParam is sent with the command, so clients take the host's complete
            // setup when the countdown starts.
            initParam.Serialize(exporter);

            if (logger != null)
            {
                logger.WriteLine("GenerateCommand(StartCountDownInCollectingPlayers) id={0};", GetSelfID());
            }
            return exporter.GetBuffer();
        }

        private void ExecuteCommand_StartCountDownInCollectingPlayers(int id, BufferImporter importer)
        {
            if (id == GetHostID())
            {
                initParam.Deserialize(importer);
            }
            else
            {
                // A command from a non-host is still fully deserialized into a throwaway object,
                // so the importer moves past it and any later commands in the same buffer are read
                // from the right place.
                InitializeParameter temp = new InitializeParameter();
                temp.Deserialize(importer); // deserialize and drop.
            }
            
            // The countdown starts only for the host's command, only when HasReadyToSelectFactions
            // holds, and only while the child scene is the player-collection scene. In every other
            // case the command is only logged.
            if (id == GetHostID() && HasReadyToSelectFactions())
            {
                SceneCorrectingPlayers ccp = childScene as SceneCorrectingPlayers;
                if (ccp != null)
                {
                    ccp.StartCountDown();

                    if (logger != null)
                    {
                        logger.WriteLine("ExecuteCommand(StartCountDownInCollectingPlayers) Sender={0};SelfID={1};", id, GetSelfID());
                        logger.WriteLine("InitParam is\r\n {0}", initParam);
                        logger.WriteLine();
                    }
                }
                else
                {
                    if (logger != null)
                    {
                        logger.WriteLine("FailedCommand(StartCountDownInCollectingPlayers) Sender={0};SelfID={1};WrongScene;", id, GetSelfID());
                        logger.WriteLine("InitParam is\r\n {0}", initParam);
                        logger.WriteLine();
                    }
                }
            }
            else
            {
                if (logger != null)
                {
                    logger.WriteLine("FailedCommand(StartCountDownInCollectingPlayers) Sender={0};SelfID={1};HostID={2};Ready={3};", id, GetSelfID(), GetHostID(), HasReadyToSelectFactions());
                    logger.WriteLine("InitParam is\r\n {0}", initParam);
                    logger.WriteLine();
                }
            }
        }

        private byte[] GenerateCommand_MoveToSelectingFanctions()
        {
            // Only the host may generate this command; calling it on a client throws.
            if (!IsHost()) throw new Exception();
            // Teams and COM slots are assigned before serializing, so the snapshot sent to
            // everyone already includes those assignments.
            AssignTeamsAndCom();

            BufferExporter exporter = new BufferExporter();
            exporter.Export((int)VSSelect.Command.MoveToSelectingFactions);
            initParam.Serialize(exporter);

            if (logger != null)
            {
                logger.WriteLine("GenerateCommand(MoveToSelectingFanctions) id={0};", GetSelfID());

            }
            return exporter.GetBuffer();
        }

        #endregion
    }
}
