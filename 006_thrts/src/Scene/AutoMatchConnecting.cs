/*
 * Runs the two-player network handshake for an automatic match and then opens the online battle
 * scene. One constructor sets up the host and the other the client; each subscribes to GameNetwork
 * connect and client events, and Start opens the connection. OnUpdated runs every frame: it sends
 * the current command and dispatches whatever has arrived. The internal state moves from
 * SendingPersonalData to Waiting to Starting. The public State moves from Connecting to Connected
 * and then to MovingToBattle or Failed. GoNext hands the shared initParam to BattleOnline.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using umw;
using thrts.Network;
using thrts.Game;
using thrts.Script;
using thrts.Scene;

using System.Linq;
using System.Xml.XPath;

namespace thrts.Scene
{
    class AutoMatchConnecting : Scene2D
    {
        //FixedParameterに一緒。なんか消しそう
        string missionName = "LotusCraft.LotusCraft1v1MissionForMultiplayer";

        VSSelect.FixedParameter fixedParam;
        bool isHost;
        string host;
        int port;
        string faction = string.Empty;
        string name = string.Empty;
        string rank = string.Empty;
        /// <summary>
        /// Holds exactly two player slots: index 0 is filled from the host's data and index 1 from
        /// the client's. The host later serializes the whole object and sends it to the peer.
        /// </summary>
        InitializeParameter initParam;
        Mission mission;
        /// <summary>
        /// A private copy of the first three bomb names passed in. The caller's array must hold at
        /// least three entries.
        /// </summary>
        string[] bombs;

        /// <summary>
        /// Read by the owner scene. Every teardown path sets it to Failed, and the Start command
        /// sets it to MovingToBattle.
        /// </summary>
        public NetworkState State { get; private set; }

        /// <summary>
        /// Decides which command OnUpdated sends each frame. Several received commands are accepted
        /// only in a matching state.
        /// </summary>
        enum NetworkInternalState
        {
            Nothing,
            SendingPersonalData,
            Waiting,
            Starting,
        }

        NetworkInternalState internalState;

        /// <summary>
        /// Set only by the connect handlers. OnUpdated does nothing with the network until it is
        /// true, and the host's Start waits on it.
        /// </summary>
        bool isConnected = false;

        /// <summary>
        /// Host constructor. It also sets the network delay and a two-client limit, and it
        /// subscribes OnConnectAsHost rather than OnConnect.
        /// </summary>
        public AutoMatchConnecting(string host, int port, int delay, string faction, string[] bombs, string rank) : base(false)
        {
            isHost = true;
            State = NetworkState.Connecting;

            GameNetwork.Instance.Reset(true);

            this.host = host;
            this.port = port;
            this.faction = faction;
            this.bombs = new string[3];
            this.bombs[0] = bombs[0];
            this.bombs[1] = bombs[1];
            this.bombs[2] = bombs[2];
            this.name = Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName;
            this.rank = rank;

            this.fixedParam = new VSSelect.FixedParameter();

            this.fixedParam.Mission = this.missionName;
            this.fixedParam.IsVsCoopMode = false;
            this.fixedParam.ObserverMax = 0;
            this.fixedParam.EnableCheatMode = false;
            this.fixedParam.FixedMap = false;

            this.initParam = new InitializeParameter();

            this.initParam.EnableCheat = false;

            this.initParam.IsMapExternal = false;
            this.initParam.MapString = string.Empty;
            this.initParam.MissionDifficulty = 0;

            // Both slots are enabled human players, so the computer-fill step in
            // AssignTeamAndFaction finds no disabled slot unless later data changes that.
            this.initParam.Players = new List<InitializeParameter.PlayerInformation>();
            this.initParam.Players.Add(new InitializeParameter.PlayerInformation());
            this.initParam.Players.Add(new InitializeParameter.PlayerInformation());

            //ホストのみ決め打ち
            this.initParam.Players[0].IsEnable = true;
            this.initParam.Players[0].IsCom = false;
            this.initParam.Players[0].IsObserver = false;
            this.initParam.Players[0].IsLocked = true;
            this.initParam.Players[0].PlayerIndex = 0;
            this.initParam.Players[0].Name = this.name;
            // A null Faction means "not yet received". ReceiveBuffer waits until neither slot is
            // null before it assigns teams.
            this.initParam.Players[0].Faction = null;
            this.initParam.Players[0].Rank = this.rank;

            //出生が判明しないと未定
            this.initParam.Players[1].IsEnable = true;
            this.initParam.Players[1].IsCom = false;
            this.initParam.Players[1].IsObserver = false;
            this.initParam.Players[1].IsLocked = true;
            this.initParam.Players[1].PlayerIndex = 1;
            this.initParam.Players[1].Name = string.Empty;
            this.initParam.Players[1].Faction = null;

            // Only the host sets the delay and MaxClient = 2. The client takes whatever
            // GameNetwork holds after Reset.
            GameNetwork.Instance.Delay = delay;
            GameNetwork.Instance.MaxClient = 2;

            var syncNetwork = GameNetwork.Instance;
            syncNetwork.OnConnect += this.OnConnectAsHost;
            syncNetwork.OnAddClient += this.OnAddClient;
            syncNetwork.OnRemoveClient += this.OnRemoveClient;
        }

        /// <summary>
        /// Client constructor. It matches the host one, except that it sets no delay or client
        /// limit, subscribes OnConnect, and stores the rank on slot 1.
        /// </summary>
        public AutoMatchConnecting(string host, int port, string faction, string[] bombs, string rank) : base(false)
        {
            isHost = false;
            State = NetworkState.Connecting;

            GameNetwork.Instance.Reset(true);

            this.host = host;
            this.port = port;
            this.faction = faction;
            this.bombs = new string[3];
            this.bombs[0] = bombs[0];
            this.bombs[1] = bombs[1];
            this.bombs[2] = bombs[2];
            this.name = Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName;
            this.rank = rank;

            this.fixedParam = new VSSelect.FixedParameter();

            this.fixedParam.Mission = this.missionName;
            this.fixedParam.IsVsCoopMode = false;
            this.fixedParam.ObserverMax = 0;
            this.fixedParam.EnableCheatMode = false;
            this.fixedParam.FixedMap = false;

            this.initParam = new InitializeParameter();

            this.initParam.EnableCheat = false;

            this.initParam.IsMapExternal = false;
            this.initParam.MapString = string.Empty;
            this.initParam.MissionDifficulty = 0;

            this.initParam.Players = new List<InitializeParameter.PlayerInformation>();
            this.initParam.Players.Add(new InitializeParameter.PlayerInformation());
            this.initParam.Players.Add(new InitializeParameter.PlayerInformation());


            //ホストのみ決め打ち
            this.initParam.Players[0].IsEnable = true;
            this.initParam.Players[0].IsCom = false;
            this.initParam.Players[0].IsObserver = false;
            this.initParam.Players[0].IsLocked = true;
            this.initParam.Players[0].PlayerIndex = 0;
            this.initParam.Players[0].Name = this.name;
            this.initParam.Players[0].Faction = null;

            //出生が判明しないと未定
            this.initParam.Players[1].IsEnable = true;
            this.initParam.Players[1].IsCom = false;
            this.initParam.Players[1].IsObserver = false;
            this.initParam.Players[1].IsLocked = true;
            this.initParam.Players[1].PlayerIndex = 1;
            this.initParam.Players[1].Name = string.Empty;
            this.initParam.Players[1].Faction = null;
            this.initParam.Players[1].Rank = this.rank;

            var syncNetwork = GameNetwork.Instance;
            syncNetwork.OnConnect += this.OnConnect;
            syncNetwork.OnAddClient += this.OnAddClient;
            syncNetwork.OnRemoveClient += this.OnRemoveClient;
        }

        public void Start(int key = 0)
        {
            // Call after a constructor. It clears the internal state so the handshake begins only
            // when OnAddClient reports this peer.
            this.internalState = NetworkInternalState.Nothing;
            //再構築の場合
            GameNetwork.Instance.ConnectKey = key;


            // If the network fails to start, the session is torn down the same way Stop does it,
            // and State becomes Failed.
            if (!GameNetwork.Instance.Start(port, host, isHost))
            {
                if (isHost && port != 0)
                    State = NetworkState.Failed;//こっちのPCもしくは相手のPCで使用しているポートが違うとき、止まらない
                else
                    State = NetworkState.Failed;


                GameNetwork.Instance.RemoveMatch();
                if (isHost)
                    GameNetwork.Instance.StopIfHost();
                else
                    GameNetwork.Instance.Stop();

                this.RemoveDelegate();
            }

            // Only the host blocks here, sleeping 1 ms per pass for at most about 1000 passes
            // until OnConnectAsHost sets isConnected. It returns early once State is Failed. The
            // client returns at once and connects later through OnConnect.
            if (this.isHost)
            {
                int count = 0;
                while (!this.isConnected)
                {
                    Thread.Sleep(1);

                    count++;
                    if (count > 1000)
                        return;

                    if (this.State == NetworkState.Failed)
                        return;
                }
            }
        }

        /// <summary>
        //  モッドランチャー中断時の処理
        //  State変更し、通信終了
        /// </summary>
        public void Stop()
        {
            // Tears down only a live session, so calling it again after Failed, or during
            // MovingToBattle, leaves the network alone.
            if (this.State == NetworkState.Connecting || this.State == NetworkState.Connected)
            {
                GameNetwork.Instance.RemoveMatch();
                if (isHost)
                    GameNetwork.Instance.StopIfHost();
                else
                    GameNetwork.Instance.Stop();
                this.State = NetworkState.Failed;

                this.RemoveDelegate();
            }

            if (this.mission != null)
            {
                this.mission = null;
            }
        }

        public override void OnFirstUpdate()
        {
        }

        int time = 0;
        int waitingPlayerCount = 0;
        int waitingCount = 0;
        /// <summary>
        /// Called once per frame. The handshake runs only after a connect handler has fired and
        /// while State is Connecting or Connected. The frame counter time keeps rising in any case.
        /// </summary>
        public override void OnUpdated()
        {
            // Reset every frame, so it counts only the WaitingToStart messages that arrive in this
            // frame's batch.
            waitingPlayerCount = 0;

            if (this.isConnected)
            {
                if (this.State == NetworkState.Connecting || this.State == NetworkState.Connected)
                {
                    if (this.internalState == NetworkInternalState.SendingPersonalData)		//自分のIDと情報を送る、ネットワーク通信開始
                    {
                        if (time % 10 == 0)		//1/6秒ごとに1回おきるやつ
                        {
                            this.SendInformationBuffer();
                        }
                    }
                    else if (this.internalState == NetworkInternalState.Waiting)		//待機中
                    {
                        this.SendWaiting();
                    }
                    else if (this.internalState == NetworkInternalState.Starting)		//詳細情報もらってスタートに進むぜ
                    {
                    }

                    // Pumps the network and then processes received commands. Any exception ends
                    // the session with State = Failed.
                    try
                    {
                        if (GameNetwork.Instance.IsConnected)
                        {
                            GameNetwork.Instance.Update(true);
                            this.ReceiveBuffer();
                        }
                    }
                    catch (Exception)
                    {
                        GameNetwork.Instance.RemoveMatch();
                        if (isHost)
                            GameNetwork.Instance.StopIfHost();
                        else
                            GameNetwork.Instance.Stop();
                        this.State = NetworkState.Failed;

                        this.RemoveDelegate();
                    }
                }
            }

            // At 900 frames, Stop fails the handshake if it is still Connecting or Connected. If
            // the battle has already begun, Stop only clears mission.
            time++;

            if (time == 900)		//15秒で問答無用
            {
                this.Stop();
            }
        }

        /// <summary>
        /// Fires when a peer joins. Only the event for this machine's own ID starts the handshake,
        /// and clearing both factions forces both peers' data to be received again.
        /// </summary>
        private void OnAddClient(int id, string ipAddr)
        {
            if (id == GetSelfID())
            {
                this.initParam.Players[0].Faction = null;
                this.initParam.Players[1].Faction = null;
                this.internalState = NetworkInternalState.SendingPersonalData;
            }
        }

        /// <summary>
        /// Any departing peer ends the handshake.
        /// </summary>
        private void OnRemoveClient(int id)
        {
            this.Stop();
        }

        /// <summary>
        /// Runs once: it removes itself and sets a 30,000 ms network timeout before marking the
        /// host connected.
        /// </summary>
        public void OnConnectAsHost()
        {
            GameNetwork.Instance.SetTimeout(30 * 1000);
            var syncNetwork = GameNetwork.Instance;
            syncNetwork.OnConnect -= this.OnConnectAsHost;

            this.isConnected = true;
        }

        /// <summary>
        /// The client version of the connect handler. It also unsubscribes itself so it runs only
        /// once.
        /// </summary>
        public void OnConnect()
        {
            var syncNetwork = GameNetwork.Instance;
            syncNetwork.OnConnect -= this.OnConnect;

            this.isConnected = true;
        }

        /// <summary>
        /// Removes both connect handlers, so it covers either role. It is called on every exit
        /// path, including GoNext.
        /// </summary>
        void RemoveDelegate()
        {
            var syncNetwork = GameNetwork.Instance;
            syncNetwork.OnConnect -= this.OnConnectAsHost;
            syncNetwork.OnConnect -= this.OnConnect;
            syncNetwork.OnAddClient -= this.OnAddClient;
            syncNetwork.OnRemoveClient -= this.OnRemoveClient;
        }

        /// <summary>
        /// Keeps enabled non-observer slots in list order and copies name, user ID, team, index,
        /// faction and computer flag into the result passed to StartMatch.
        /// </summary>
        public VSSelectResult GetSelectResult()
        {
            var players = this.initParam.Players.Where(a => { return a.IsEnable && !a.IsObserver; })
                .Select(a => new VSSelectResult.Player(a.Name, a.UserID, a.Team, a.PlayerIndex, a.Faction, a.IsCom)).ToArray();

            VSSelectResult result = new VSSelectResult(players);

            return result;
        }

        /// <summary>
        /// Creates the mission from the cache if AssignTeamAndFaction has not already done so.
        /// InputPayload.DefaultPlayerID must already hold this peer's index from AssignPlayerID.
        /// </summary>
        void GoNext()
        {
            if (this.mission == null)
                this.mission = Cache.MissionInstance.FirstOrDefault(m => { return (m.FullName == this.missionName); }).Create();

            var battle = new BattleOnline(this.mission, InputPayload.DefaultPlayerID, this.initParam, true, BattleOnline.ReturnTarget.AutoMatch);
            GameNetwork.Instance.IsReady = true;
            this.RemoveDelegate();
            Core.AddScene(battle);
            this.BeVanished();
        }

        /// <summary>
        /// Each command goes out as an int and is read back the same way, so the order of members
        /// is the wire format both peers must share.
        /// </summary>
        enum Command
        {
            SendMyData,
            AssignTeamAndFaction,
            WaitingToStart,
            AssignPlayerID,
            Start
        }

        /// <summary>
        /// Wraps the raw bytes in one input entry and returns whether GameNetwork accepted it.
        /// </summary>
        bool SendBuffer(byte[] buffer)
        {
            InputParameter para = new InputParameter();
            para.appendInputByData(buffer);

            return GameNetwork.Instance.SendParam(para);
        }

        /// <summary>
        /// Returns false when nothing was received. Otherwise it dispatches each non-empty input
        /// with its sender's PlayerID. The inner overload returns true on every path, so every
        /// input is processed.
        /// </summary>
        bool ReceiveBuffer()
        {
            InputParameter sr = GameNetwork.Instance.GetReceivedParam();
            if (sr == null)
            {
                return false;
            }

            foreach (var input in sr.Inputs)
            {
                if (input != null && input.InputData.Length > 0)
                {
                    if (!ReceiveBuffer(input.PlayerID, input.InputData))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the leading command int, then the command's fields, which must follow the order
        /// its sender exported them in.
        /// </summary>
        private bool ReceiveBuffer(int id, byte[] buf)
        {
            BufferImporter importer = new BufferImporter(buf, 0);

            int cmd = (int)importer.ImportAsInt();

            if (cmd == (int)Command.SendMyData && this.internalState == NetworkInternalState.SendingPersonalData)
            {
                // The host's data goes to slot 0 and any other sender's data to slot 1. The fields
                // are read in the order SendInformationBuffer wrote them: name, faction, three
                // bombs, rank.
                if (id == this.GetHostID())		//ホストから登録するとき
                {
                    this.initParam.Players[0].Name = importer.ImportAsString();
                    this.initParam.Players[0].UserID = id;
                    this.initParam.Players[0].Faction = importer.ImportAsString();
                    for (int couta = 0; couta < 3; couta++)
                    {
                        this.initParam.Players[0].Bomb[couta] = importer.ImportAsString();
                    }
                    this.initParam.Players[0].Rank = importer.ImportAsString();
                }
                else			//クライアントの時
                {
                    this.initParam.Players[1].Name = importer.ImportAsString();
                    this.initParam.Players[1].UserID = id;
                    this.initParam.Players[1].Faction = importer.ImportAsString();
                    for (int couta = 0; couta < 3; couta++)
                    {
                        this.initParam.Players[1].Bomb[couta] = importer.ImportAsString();
                    }
                    this.initParam.Players[1].Rank = importer.ImportAsString();
                }


                // The next three strings are the profile ID, display name and image URL. Each
                // arrives empty when the sender has no profile.
                string name = importer.ImportAsString();
                string nickname = importer.ImportAsString();
                string imageurl = importer.ImportAsString();

                long twitterId;
                Uri imageUri;
                if (name != "" && imageurl != ""
                    && long.TryParse(name, out twitterId)
                    && Uri.TryCreate(imageurl, UriKind.Absolute, out imageUri)
                    && (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps))
                {
                    TwitterInformation parameter = new TwitterInformation();
                    parameter.downloadProfileImage(name, imageurl);
                }

                //initParamに受け渡し
                if (id == this.GetHostID())
                {
                    this.initParam.Players[0].TwitterID = name;
                    this.initParam.Players[0].TwitterName = nickname;
                    this.initParam.Players[0].TwitterImageURL = imageurl;
                }
                else
                {
                    this.initParam.Players[1].TwitterID = name;
                    this.initParam.Players[1].TwitterName = nickname;
                    this.initParam.Players[1].TwitterImageURL = imageurl;
                }

                // Runs once both slots have a non-null faction. The host then assigns teams and
                // sends them, since AssignTeamAndFaction returns at once on the client. Both sides
                // move on to Waiting and Connected.
                if (this.initParam.Players[0].Faction != null && this.initParam.Players[1].Faction != null)		//セット完了
                {
                    AssignTeamAndFaction();
                    this.internalState = NetworkInternalState.Waiting;
                    this.State = NetworkState.Connected;
                }
            }
            //自分が指定される番だとき
            else if (cmd == (int)Command.AssignTeamAndFaction)
            {
                // Accepted in any internal state. It replaces initParam with the serialized copy
                // sent by AssignTeamAndFaction.
                this.initParam.Deserialize(importer);
            }
            else if (cmd == (int)Command.WaitingToStart && this.internalState == NetworkInternalState.Waiting)		//開始要求が来たぜ
            {
                // Both players' WaitingToStart messages must arrive in the same frame to count. On
                // the 61st such frame, this peer sends the player-ID assignment and moves to
                // Starting.
                this.waitingPlayerCount++;
                if (this.waitingPlayerCount == 2)
                {
                    this.waitingCount++;
                    if (this.waitingCount > 60)
                    {
                        AssignPlayerID();
                        this.internalState = NetworkInternalState.Starting;
                    }
                }
            }
            else if (cmd == (int)Command.AssignPlayerID)		//id,PositionIndex来たぜ
            {
                // Reads a count and then (user ID, index) pairs. It sets PlayerIndex on the slot
                // with that user ID and adopts the index as this peer's input ID when the ID is
                // its own.
                int count = importer.ImportAsInt();
                for (int couta = 0; couta < count; couta++)
                {
                    int uID = importer.ImportAsInt();
                    int uIndex = importer.ImportAsInt();

                    var p = this.initParam.Players.Where(a => { return a.UserID == uID; }).FirstOrDefault();
                    if (p != null)
                    {
                        p.PlayerIndex = uIndex;
                    }

                    if (uID == this.GetSelfID())
                    {
                        InputPayload.DefaultPlayerID = uIndex;
                    }
                }

                // Only the host sends Start, after it has applied the assignment.
                if (GetSelfID() == GetHostID())
                {
                    this.SendStart();
                }
            }
            else if (cmd == (int)Command.Start && this.internalState == NetworkInternalState.Starting && this.State != NetworkState.MovingToBattle)		//準備完了　Start
            {
                // The Starting check and the MovingToBattle guard let the Start command run GoNext
                // only once.
                this.State = NetworkState.MovingToBattle;
                GameNetwork.Instance.StartMatch(GetSelectResult());
                this.GoNext();
            }
            return true;
        }

        /// <summary>
        /// Sent every 10 frames while SendingPersonalData until the peer's data fills both slots.
        /// The field order must match the read order in ReceiveBuffer.
        /// </summary>
        private void SendInformationBuffer()
        {
            var exporter = new BufferExporter();

            exporter.Export((int)Command.SendMyData);
            exporter.Export(this.name);
            exporter.Export(this.faction);
            exporter.Export(this.bombs[0]);
            exporter.Export(this.bombs[1]);
            exporter.Export(this.bombs[2]);
            exporter.Export(this.rank);

            // LoadTwitterConfirm.Load is called on each send, so ID reflects the current stored
            // profile.
            LoadTwitterConfirm.Load();

            exporter.Export(LoadTwitterConfirm.ID);

            TwitterInformation parameter = new TwitterInformation();

            // With an ID, sends its display name and, only when the icon setting is on, its image
            // URL. Without one, sends two empty strings, so the message always has three profile
            // fields.
            if (LoadTwitterConfirm.ID != "")
            {
                exporter.Export(parameter.getName(long.Parse(LoadTwitterConfirm.ID)));

                if (Config.Instance.ConfigRoot.BasicSetting.WholeSetting.UseTwitterIcon == true)
                {
                    exporter.Export(parameter.getProfileImage(long.Parse(LoadTwitterConfirm.ID)));
                }
                else
                {
                    exporter.Export("");
                }
            }
            else
            {
                exporter.Export("");
                exporter.Export("");
            }

            SendBuffer(exporter.GetBuffer());
        }

        //まずはチームと陣営を割り当てちゃう
        private void AssignTeamAndFaction()
        {
            // Host only. Clients receive the result through the AssignTeamAndFaction command.
            if (this.GetSelfID() != this.GetHostID())
                return;

            // The mission supplies the team size limit, the selectable maps and the selectable
            // factions used below.
            this.mission = Cache.MissionInstance.FirstOrDefault(m => { return (m.FullName == this.missionName); }).Create();

            Random r = new Random();

            //チーム決める
            var players = this.initParam.Players.Where(a => { return a.IsEnable && (!a.IsObserver) && (!a.IsCom) && a.Team == -1; });
            // Only enabled human players whose Team is still -1 get a team.
            foreach (InitializeParameter.PlayerInformation pi in players)
            {
                int count = 0;
                int team;
                do
                {
                    // r.Next(4) % 2 gives 0 or 1. The pick is redrawn while that team already
                    // holds the maximum. For example, with a limit of 1, if the first player takes
                    // team 0, the second keeps drawing until it gets 1.
                    team = r.Next(4) % 2;

                    var del = from a in this.initParam.Players where (a.IsEnable && (a.IsObserver == false) && (a.IsCom == false) && a.Team == team) select a;
                    count = del.Count();
                } while (count >= this.mission.TheNumberOfMaximumSelectablePlayersInTeam);

                pi.Team = team;
            }

            // Fills disabled slots with computer players until each team reaches the limit. Their
            // user IDs are comCount - 100 (-100, -99, …), and their names are Com1, Com2, ….
            int comCount = 0;
            var notIn = from a in this.initParam.Players where (!a.IsEnable) select a;
            var team0People = from a in this.initParam.Players where (a.Team == 0) select a;
            notIn.Take(this.mission.TheNumberOfMaximumSelectablePlayersInTeam - team0People.Count()).ForEach(
                a =>
                {
                    a.Name = "Com" + (comCount + 1);
                    a.IsEnable = true;
                    a.IsCom = true;
                    a.IsObserver = false;
                    a.Team = 0;
                    a.UserID = comCount - 100;
                    comCount++;
                }
            );
            var team1People = from a in this.initParam.Players where (a.Team == 1) select a;
            // notIn is a deferred query, so it is evaluated again here and skips slots that the
            // team-0 pass has just enabled.
            notIn.Take(this.mission.TheNumberOfMaximumSelectablePlayersInTeam - team1People.Count()).ForEach(
                a =>
                {
                    a.Name = "Com" + (comCount + 1);
                    a.IsEnable = true;
                    a.IsCom = true;
                    a.IsObserver = false;
                    a.Team = 1;
                    a.UserID = comCount - 100;
                    comCount++;
                }
            );

            {
                // Loads every selectable map except two fixed paths. Maps that fail to load are
                // dropped.
                List<MapInformation> maps = new List<MapInformation>();
                foreach (var path in this.mission.GetSelectableMaps())
                {
                    //マップの除外

                    //山回避
                    if (path == "LotusCraft/Map/1vs1_3/mountain_1v1.map")
                        continue;
                    //回避
                    if (path == "LotusCraft/Map/1vs1_5/koumakan_1v1.map")
                        continue;

                    MapInformation info = new MapInformation();
                    if (info.Load(path))
                        maps.Add(info);
                }

                // ss must hold at least one map: r.Next(0) returns 0, and indexing an empty array
                // would throw.
                var ss = maps.ToArray();
                {
                    // Random bombs are drawn from these six names.
                    var bombS = new string[]
                    {
                    "LotusCraft.Bomb.Reinforce",
                    "LotusCraft.Bomb.Fast",
                    "LotusCraft.Bomb.Increase",
                    "LotusCraft.Bomb.Attack",
                    "LotusCraft.Bomb.Revive",
                    "LotusCraft.Bomb.TownPortal"
                    };

                    var factionS = this.mission.GetSelectableFactions();

                    {
                        // A map is chosen only if none has been set. An external map is kept only
                        // when every enabled human player's ExternalMapKeys contains its key;
                        // otherwise another map is drawn.
                        if (this.initParam.MapString == string.Empty)
                        {
                            MapInformation map;
                            while(true)
                            {
                                map = ss[r.Next(ss.Length)];

                                if (map.IsExternal)
                                {
                                    this.initParam.MapString = map.Key;
                                    this.initParam.IsMapExternal = map.IsExternal;

                                    bool all = false;
                                    foreach (var p in this.initParam.Players)
                                    {
                                        //入ってないとだめ
                                        if(p.IsEnable && !p.IsCom && !p.ExternalMapKeys.Contains(this.initParam.MapString))
                                        {
                                            all = true;
                                            break;
                                        }
                                    }

                                    if (!all)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // An external map was already stored by its Key inside the loop. A
                            // built-in map is stored by its Path.
                            if (!map.IsExternal)
                            {
                                this.initParam.MapString = map.Path;
                                this.initParam.IsMapExternal = map.IsExternal;
                            }
                        }

                        {
                            // An empty faction string, as opposed to null, means the player left
                            // it random. The player gets a random selectable faction and is
                            // flagged IsRandomFaction.
                            var factions = this.initParam.Players.Where(a => { return a.IsEnable && !a.IsObserver && a.Faction == string.Empty; });
                            foreach (var p in factions)
                            {
                                p.Faction = factionS[r.Next(factionS.Length)];
                                p.IsRandomFaction = true;
                            }

                            // Each empty bomb slot gets a random bomb not already held by that
                            // player, so one player's bombs stay distinct. With three slots and
                            // six choices, the redraw loop always ends.
                            foreach (var p in this.initParam.Players)
                            {
                                for (int i = 0; i < p.Bomb.Length; i++)
                                {
                                    if (p.Bomb[i] == string.Empty)
                                    {
                                        string bomb;
                                        do
                                        {
                                            bomb = bombS[r.Next(bombS.Length)];
                                        } while (p.Bomb.Any(b => b == bomb));

                                        p.Bomb[i] = bomb;
                                        p.IsRandomBomb[i] = true;
                                    }
                                }
                            }

                            // Sends the whole completed initParam, which the peer applies through
                            // Deserialize.
                            BufferExporter exporter = new BufferExporter();
                            exporter.Export((int)Command.AssignTeamAndFaction);
                            this.initParam.Serialize(exporter);
                            SendBuffer(exporter.GetBuffer());
                        }
                    }
                }
            }
        }

        //プレイヤーID割り当て　ホストのみ
        private void AssignPlayerID()
        {
            // Writes the count of enabled players, then one (user ID, index) pair per player. The
            // index counter is shared, but observers get 64 plus it while others get the counter
            // itself, so two players become 0 and 1.
            BufferExporter exporter = new BufferExporter();

            exporter.Export((int)Command.AssignPlayerID);
            var players = this.initParam.Players.Where(a => { return a.IsEnable; });
            int playerIndex = 0;
            exporter.Export(players.Count());
            foreach (var p in players)
            {
                if (p.IsObserver)
                {
                    exporter.Export(p.UserID);
                    exporter.Export(64 + playerIndex);
                }
                else
                {
                    exporter.Export(p.UserID);
                    exporter.Export(0 + playerIndex);
                }
                playerIndex++;
            }

            SendBuffer(exporter.GetBuffer());
        }

        //両者待機コマンド
        private void SendWaiting()
        {
            // Sent every frame while Waiting. ReceiveBuffer counts frames in which both peers'
            // copies arrive.
            BufferExporter exporter = new BufferExporter();

            exporter.Export((int)Command.WaitingToStart);

            SendBuffer(exporter.GetBuffer());
        }

        //準備完了　ストップできないよ
        private void SendStart()
        {
            // Processed by both peers only in Starting, which moves them to MovingToBattle and the
            // battle scene.
            BufferExporter exporter = new BufferExporter();

            exporter.Export((int)Command.Start);

            SendBuffer(exporter.GetBuffer());
        }

        /// <summary>
        /// Polled by the owner. Connecting and Connected are the only states in which Stop or the
        /// 900-frame limit tears the session down.
        /// </summary>
        public enum NetworkState
        {
            Connecting,
            Connected,
            Failed,
            MovingToBattle,
        }

        /// <summary>
        /// The ID GameNetwork assigned to this machine, compared against input sender IDs and the
        /// host ID.
        /// </summary>
        private int GetSelfID()
        {
            return thrts.Network.GameNetwork.Instance.SelfUID;
        }

        /// <summary>
        /// Messages from this ID fill player slot 0.
        /// </summary>
        private int GetHostID()
        {
            return thrts.Network.GameNetwork.Instance.HostUID;
        }
    }
}
