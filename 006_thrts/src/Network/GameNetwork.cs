/*
 * Runs the game's network session through one shared instance. Start either opens a TCP server and
 * joins it locally as host, joins a host found through Match, or joins a given host, and in each
 * case wraps a TransTcpClient in a Packer. Each frame the caller calls Update, which sends the
 * queued outgoing InputParameter, pumps the Packer, and fills the incoming one. Update then
 * handles the internal commands (init handshake, force sync, compute-time notices) carried as
 * NetworkInternalCommandInput payloads and advances the InputPayload frame. Callbacks, ConnectKey,
 * AuthKey and Delay must be set after any Reset or Stop and before Start, because both of those
 * clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using thrts.Game;
using thrts.GameCommon;
using thrts.Network.Hasse;
using thrts.Scene;

namespace thrts.Network
{
    /// <summary>
    /// Only one instance exists: the static constructor builds it and the private constructor
    /// blocks any other. Every caller shares the queues, dictionaries and callbacks below.
    /// </summary>
    internal class GameNetwork
    {
        /*
         * Static Members
         */
        private readonly static GameNetwork instance;
        static GameNetwork()
        {
            // create instance
            instance = new GameNetwork();
        }

        private GameNetwork()
        {
        }

        /*
         * Constant
         */
        private const String localhostStr = "localhost";
        /// <summary>
        /// One update stands for one thirtieth of a second: the sleeps below use updateInterval *
        /// 1000 / 30, which is 33 ms, and Delay is divided by this value, which leaves it
        /// unchanged.
        /// </summary>
        public const int updateInterval = 0x01;

        public static GameNetwork Instance
        {
            get
            {
                return instance;
            }
        }

        #region Members

        // debugging value.
        private String _errStr = String.Empty;
        /// <summary>
        /// Holds the text of the last failure in Start or Update. Reset does not clear it, so it
        /// can still show a message from an earlier call.
        /// </summary>
        public String ErrorStr { get { return this._errStr; } }

        // enum of message type.
        public enum GameNetworkCommandType
        {
            /// <summary>
            /// Each value is written as the first Int32 of an internal command payload.
            /// execInternalCommand skips payloads whose first Int32 is not one of these, and those
            /// payloads stay in the received inputs.
            /// </summary>
            InitRequest = 267242400,
            Init = 267242401,
            BeInitialized = 267242402,
            BeReady = 267242403,
            ForceSync = 267242404,
            NoticeCompTime = 267242410,
            Debug = 267242415,
        }

        /*
         * Fundamental Members.
         */
        private ConnectLayer.TransTcpServer transServer;
        /// <summary>
        /// Null means the session is not started or has been stopped. Most public members check it
        /// first and then return false, null or an empty collection.
        /// </summary>
        private PackingLayer.Packer netPacker;

        /*
          * Communication Check Members.
         */
        // members for RTT measuring.
        private Dictionary<int, int> rttWithUID = new Dictionary<int, int>();
        /// <summary>
        /// Update only overwrites entries whose key is already present, and nothing in this class
        /// adds keys, so the caller must seed the user IDs it wants measured.
        /// </summary>
        public Dictionary<int, int> RealDelayWithUID = new Dictionary<int, int>();
        public Dictionary<int, int> ComputationTimeWithUID = new Dictionary<int, int>();
        /// <summary>
        /// Each entry is a rolling window of compute-time and RTT samples for one user, filled by
        /// ExecNoticeComputationTimeCommand.
        /// </summary>
        public Dictionary<int, BenchMark> BenchMarkWithUID = new Dictionary<int, BenchMark>();
        /// <summary>
        /// Every read refreshes the same dictionary instance from the Packer through the ref
        /// argument and then returns it, so earlier references see the new values. Assignments are
        /// discarded.
        /// </summary>
        public Dictionary<int, int> RoundTripTimeWithUID
        {
            set { }
            get
            {
                if (null != this.netPacker)
                    this.netPacker.GetClientRTTs(ref this.rttWithUID);
                return this.rttWithUID;
            }
        }

        /// <summary>
        /// Returns the averaged RTT from this user's BenchMark. It stays 0 until
        /// ExecNoticeComputationTimeCommand has created an entry for SelfUID.
        /// </summary>
        public int RTT
        {
            private set { }
            get
            {
                if (!this.BenchMarkWithUID.ContainsKey(this.SelfUID)) return 0;
                return this.BenchMarkWithUID[this.SelfUID].RTT;
            }
        }

        public int ComputeTime
        {
            private set { }
            get
            {
                if (!this.BenchMarkWithUID.ContainsKey(this.SelfUID)) return 0;
                return this.BenchMarkWithUID[this.SelfUID].ComputeTime;
            }
        }

        /*
         * Properties.
         */
        private int ID { get; set; }
        private int pID { get; set; }
        public String Hostname = String.Empty;
        public int port;
        public int ConnectKey;
        public byte[] AuthKey;
        /// <summary>
        /// Becomes true only when an Init command addressed to this user is handled, and
        /// createBeInitializedCommand does nothing until then.
        /// </summary>
        private bool isInitialised = false;
        /// <summary>
        /// While true, Update does not advance the InputPayload frame. It is set on a client
        /// timeout and cleared on resume.
        /// </summary>
        private bool inTimeoutWaiting;
        /// <summary>
        /// Holds the frame number at which the timeout began, so the frame can be rolled back to it
        /// on resume.
        /// </summary>
        private int timeOutFrame = -1;
        private DateTime lastUpdate = DateTime.Now;

        private bool isReady = false;
        /// <summary>
        /// Only a false-to-true change resets WaitFrameCount to 0, so the count of waited frames
        /// starts fresh once play is ready.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return this.isReady;
            }
            set
            {
                if (!this.isReady)
                    if (value)
                    {
                        var frame = InputPayload.DefaultFrameNum;
                        this.WaitFrameCount = 0;
                    }
                this.isReady = value;
            }
        }
        /// <summary>
        /// True only when the transporter is a TransTcpClient in the CONNECTED state. It is false
        /// while connecting, after a disconnect, and before Start.
        /// </summary>
        public bool IsConnected
        {
            private set { }
            get
            {
                if (null == this.netPacker || null == this.netPacker.transporter) return false;
                var tcpClient = this.netPacker.transporter as ConnectLayer.TransTcpClient;
                return null == tcpClient
                    ? false
                    : ConnectLayer.ClientState.CONNECTED == tcpClient.State;
            }
        }

        private int frame;
        /// <summary>
        /// Before Start, the ID is parsed from the "id" element of the account XML, and Int32.Parse
        /// throws if that text is not an integer. After Start, the Packer supplies the ID.
        /// </summary>
        public int SelfUID
        {
            private set { }
            get
            {
                return null == this.netPacker
                    ? Int32.Parse(Account.Instance.AccountInfo.Element("id").Value)
                    : this.netPacker.GetSelfClientID();
            }
        }
        /// <summary>
        /// Reset sets this to -1. A host sets it when its client connects, and every user
        /// overwrites it from the sender field of each Init command it handles.
        /// </summary>
        public int HostUID { get; private set; }
        public bool IsHost { get; set; }
        private int skipCount;
        private int delay;
        private int maxClient;

        /// <summary>
        /// Counts the Update calls in which fewer than two frames were buffered and the update took
        /// more than 5 ms.
        /// </summary>
        public int WaitFrameCount { get; private set; }
        public bool WasReceiveWaited { get; private set; }

        /*
         * Communication Members
         */
        private InputParameter param = new InputParameter();
        /// <summary>
        /// Refilled on every Update and stripped of internal commands. GetReceivedParam hands out
        /// this same instance.
        /// </summary>
        private InputParameter receivedParam = new InputParameter();
        private InputParameter returnParam = new InputParameter();

        /*
         * Method Property Members
         */
        public int Delay
        {
            get
            {
                return this.delay;
            }
            // Values below 1 become 1, so setting 0 gives a delay of 1. The value is also pushed
            // to a live TransTcpClient so the transport and this class agree. Reset writes the
            // field directly and bypasses this clamp.
            set
            {
                if (value < 1) value = 1;
                if (null != this.netPacker && null != this.netPacker.transporter && this.netPacker.transporter is ConnectLayer.TransTcpClient)
                    (this.netPacker.transporter as ConnectLayer.TransTcpClient).Delay = value / updateInterval;
                this.delay = value / updateInterval;
            }
        }

        /// <summary>
        /// Before Start this reads and writes the local field. Afterwards it reads the Packer's
        /// value and forwards writes to it. OnConnectEvent also pushes the local value to the
        /// Packer on a host.
        /// </summary>
        public int MaxClient
        {
            get
            {
                return null == this.netPacker
                    ? this.maxClient
                    : this.netPacker.MaxClients;
            }
            set
            {
                this.maxClient = value;
                if (null != this.netPacker)
                    this.netPacker.SetMaxClients(this.maxClient);
            }
        }

        /*
         * define some delegate and its property for a callback method.
         * In this way when developper add a custome callback method on application layer, developper should do at interface.
         */
        public GetNetworkInitData GetInitRequestData { get; set; }
        /// <summary>
        /// Reset clears all of these callbacks, and Stop runs Reset. Assign them after any Stop or
        /// Reset and before Start, or the handshake runs with no application hooks and empty init
        /// data.
        /// </summary>
        public OnNetworkInitRequest OnInitRequest { get; set; }
        public GetNetworkInitData GetInitData { get; set; }
        public OnNetworkInit OnInit { get; set; }
        public OnAddClient OnAddClient { get; set; }
        public OnRemoveClient OnRemoveClient { get; set; }
        public OnTimeoutClients OnTimeoutClients { get; set; }
        public OnResumeTimeout OnResumeTimeout { get; set; }
        public OnConnectNetwork OnConnect { get; set; }
        public OnDisconnectNetwork OnDisconnect { get; set; }
        public OnQuitNetwork OnQuit { get; set; }

        #endregion

        #region Method

        // log associate methods.
        public void FlushLog()
        {
            if (this.netPacker != null)
                this.netPacker.FlushLog();
            if (this.transServer != null)
                this.transServer.FlushLog();
        }

        /// <summary>
        /// The frame number is the current payload frame minus the delay. With DefaultFrameNum 100
        /// and a delay of 3 it is 97. A host uses it as its reference point when it computes how
        /// far behind a joining client is.
        /// </summary>
        public void CalcFrame()
        {
            this.frame = (int)InputPayload.DefaultFrameNum - this.delay;
        }

        /// <summary>
        /// Drops the Packer and server references without stopping them, so Stop stops them before
        /// it calls this. Stop passes false to keep Match state, because it has already closed the
        /// match itself.
        /// </summary>
        public void Reset(bool clearMatch = true)
        {
            this.param.Clear(-1);
            this.receivedParam.Clear(-1);
            this.rttWithUID.Clear();
            this.ComputationTimeWithUID.Clear();
            this.BenchMarkWithUID.Clear();
            this.transServer = null;
            this.netPacker = null;
            this.IsReady = false;
            this.isInitialised = false;
            this.IsHost = false;
            this.HostUID = -1;
            this.Hostname = String.Empty;
            this.port = 0;
            this.ConnectKey = 0;
            this.AuthKey = null;
            this.delay = updateInterval;
            this.skipCount = 0;
            if (clearMatch)
                Match.Instance.Reset();
            InputPayload.Reset();
            // This must come after InputPayload.Reset so that frame is derived from the reset
            // DefaultFrameNum and the default delay of 1.
            this.frame = (int)InputPayload.DefaultFrameNum - this.delay;
            this.maxClient = 2;
            this.WaitFrameCount = 0;
            this.WasReceiveWaited = false;
            this.OnInitRequest = null;
            this.OnInit = null;
            this.GetInitData = null;
            this.GetInitRequestData = null;
            this.OnAddClient = null;
            this.OnRemoveClient = null;
            this.OnTimeoutClients = null;
            this.OnResumeTimeout = null;
            this.OnConnect = null;
            this.OnDisconnect = null;
            this.OnQuit = null;
        }

        public void SetAuthKey(byte[] authKey)
        {
            this.AuthKey = authKey;
        }

        /// <summary>
        /// Reads the first line of netConfig.txt from the working directory. "name:5000" sets
        /// Hostname and port, while "5000" sets only the port. A line with more than one colon, or
        /// with a port that is not a number, throws. A missing file throws before the try block,
        /// and a blank line leaves the old values.
        /// </summary>
        public bool readConfig(bool isServer = false)
        {
            this.IsHost = isServer;
            var SR = new System.IO.StreamReader("netConfig.txt");
            try
            {
            var str = SR.ReadLine();
            if (null != str && 0 < str.Length)
            {
                if (str.Contains(':'))
                {
                    var ss = str.Split(':');
                    if (ss.Length != 2) throw new Exception();
                    this.Hostname = ss[0];
                    if (!Int32.TryParse(ss[1], out this.port)) throw new Exception();
                }
                else
                    if (!Int32.TryParse(str, out this.port)) throw new Exception();
            }

            }
            finally
            {
                SR.Close();
            }
            // A host needs only a nonzero port. A client also needs a non-empty Hostname.
            return (this.IsHost && 0 != this.port) || (!this.IsHost && String.Empty != this.Hostname && 0 != this.port);
        }
        /// <summary>
        /// Collects this machine's IPv4 addresses from DNS, then appends Hostname exactly as it is,
        /// even when empty, and appends "localhost" unless Hostname already equals it.
        /// </summary>
        public String[] GetLocalIPv4()
        {
            var localIP = new List<String>();

            var hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (var IP in hostEntry.AddressList)
                if (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                    && IP.ToString().Length > 0)
                    localIP.Add(IP.ToString());
            localIP.Add(this.Hostname);
            if (this.Hostname != localhostStr) localIP.Add(localhostStr);
            return localIP.ToArray();
        }

        /// <summary>
        /// Uses one of three routes. With host null and a nonzero port it hosts: it creates and
        /// starts the server, then connects to it through localhost. With host null and port 0 it
        /// asks Match for a host. With a host given it connects to that host. Every route then
        /// builds the TransTcpClient and Packer.
        /// </summary>
        public bool Start(int p = 0, String host = null, bool isHost = false)
        {
            this.port = p;
            this.Hostname = host;
            // A null host always makes this instance the host, even on the Match route where it
            // connects to another machine's server.
            this.IsHost = isHost || null == host;

            if (!this.IsHost && String.Empty == this.Hostname) return false;

            String host_to_connect = String.Empty;

            if (null == host)
            {
                if (0 != this.port)
                {
                    // server accept connection.
                    try
                    {
                        this.transServer = new ConnectLayer.TransTcpServer(37564, 8, SelfUID, false);
                    }
                    catch (Exception e)
                    {
                        this._errStr = "Create transServer Failed.\n" + e.StackTrace;
                        return false;
                    }
                    // Clients that stay silent for 30000 ms are treated as timed out by the
                    // server.
                    this.transServer.ClientTimeout = 30000;// 30 seconds

                    // set key for check it can communicate.
                    this.transServer.Key = this.ConnectKey ^ Version.VersionKey;
                    try
                    {
                        if (!this.transServer.StartListening(this.port))
                        {
                            // Stop also runs Reset, so a failed listen clears the callbacks and
                            // keys, and they must be set again before another Start.
                            Stop();
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        this._errStr = "Start transServer Failed.\n" + e.StackTrace;
                        Stop();
                        return false;
                    }
                    // The host joins its own server as an ordinary client, so its traffic follows
                    // the same Packer path as everyone else's.
                    host_to_connect = localhostStr;
                }
                else
                {
                    // for req to host information from server.
                    var res = Match.Instance.RequestAlternativeHost();
                    if (null != res && String.Empty != res)
                    {
                        try
                        {
                            var e = XElement.Parse(res);
                            host_to_connect = e.Element("host").Value;
                            this.port = Int32.Parse(e.Element("port").Value);
                            this.ConnectKey = Int32.Parse(e.Element("key").Value) ^ Version.VersionKey;
                        }
                        catch (Exception e)
                        {
                            this._errStr = "parse hostData Failed.\n"+e.StackTrace;
                            return false;
                        }
                    }
                    else
                    {
                        this._errStr = "parse hostData Failed.";
                        return false;
                    }
                }
            }
            else 
            {
                host_to_connect = this.Hostname;
            }
                
            // The port must lie in 1–65535 and a target must be known. When this check fails no
            // client is created, and the method still goes on to the final return.
            if (String.Empty != host_to_connect && 0 < this.port && 65535 >= this.port)
            {
                // Only clients check for an existing connection. A second attempt while connecting
                // or connected is refused, and its host and port are reported in _errStr.
                if (!this.IsHost)
                    if (null != this.netPacker && null != this.netPacker.transporter)
                    {
                        var tcpClient = this.netPacker.transporter as ConnectLayer.TransTcpClient;
                        if (null != tcpClient && ConnectLayer.ClientState.DISCONNECTED != tcpClient.State)
                        {
                            this._errStr = "クライアントが既に接続中です。 (" + this.Hostname + ":" + this.port.ToString() + ")";
                            return false;
                        }
                    }
                // client send data to server
                var trans = new ConnectLayer.TransTcpClient(host_to_connect, this.port);
                // The handlers are attached before trans.Start because connecting can raise them
                // straight away.
                trans.OnAddClient = this.OnAddClientEvent;
                trans.OnRemoveClient = this.OnRemoveClientEvent;
                trans.OnConnect = this.OnConnectEvent;
                trans.OnDisconnect = this.OnDisconnectEvent;
                trans.OnTimeoutClients = this.OnTimeoutEvent;
                trans.OnResumeTimeout = this.OnResumeTimeoutEvent;
                trans.OnQuitServer = this.OnQuitServerEvent;
                trans.Delay = this.delay;
                // The transport ID is the account ID, so it matches SelfUID before the Packer
                // exists.
                trans.SetID(Int32.Parse(Account.Instance.AccountInfo.Element("id").Value));
                trans.Key = this.ConnectKey ^ Version.VersionKey;
                trans.AuthData = this.AuthKey;

                try
                {
                    // create data packing layer's object (before the connection: OnConnectEvent uses it).
                    this.netPacker = new PackingLayer.Packer(trans);
                    // start connection.
                    if (!trans.Start())
                    {
                        this._errStr = "ホストへの接続に失敗しました";
                        return false;
                    }
                }
                catch (Exception e)
                {
                    trans.Stop();
                    this._errStr = "ホストへの接続に失敗しました\n"+e.StackTrace;
                    return false;
                }
                // Hostname now holds the address actually used, for example "localhost" on the
                // hosting route.
                this.Hostname = host_to_connect;
            }
            this.InitLogFile(DateTime.Now.Millisecond);
            return true;
        }

        public void InitLogFile(int match_id)
        {

        }

        public void WriteLogLine(String from, String log)
        {

        }

        [Obsolete("This method has been depricated. Pleze use SendParam(InputParameter param).")]
        public bool SendData(ConnectLayer.TransType type, byte[] data)
        {
            if (null == this.netPacker) return false;
            return this.netPacker.SendData(type, data);
        }
        /// <summary>
        /// Only queues the inputs. They go on the wire during the next Update through
        /// SendParamInternal, and the method returns false only before Start.
        /// </summary>
        public bool SendParam(InputParameter aParam)
        {
            if (null == this.netPacker) return false;

            this.param.appendInputsByParam(aParam);
            return true;
        }

        [Obsolete("This method has been depricated. Please use InputParameter GetReceivedParam().")]
        public List<byte[]> GetReceivedData()
        {
            if (null == this.netPacker) return null;
            return this.netPacker.GetReceivedData();
        }

        /// <summary>
        /// Returns the shared instance, which the next Update clears and refills and from which
        /// internal commands are already removed. Copy the inputs you need to keep.
        /// </summary>
        public InputParameter GetReceivedParam()
        {
            if (null == this.netPacker) return null;
            if (null == this.receivedParam) return null;
            return receivedParam;
        }

        /* ========================= Hide circuit methods ========================= */
        private bool SendParamInternal()
        {
            // The queue is cleared only after a successful send. If the client is not connected or
            // the send fails, the inputs stay in param and go again on the next Update.
            if (param.Inputs.Count > 0)
            {
                // 裏回路入力はフレーム番号の設定を無視させる
                param.Inputs.Where(a => a.PayloadType == InputPayload.InputPayloadType.NetworkInternalCommandInput).ForEach(a => a.FrameNum = InputPayload.DefaultFrameNum);

                // Update treats this false as a failure. It happens only when inputs are pending
                // and the connection is down.
                if (!this.IsConnected) return false;

                byte[] data = param.Serialize();
                if (this.netPacker.SendData(data))
                    param.Clear(-1);
            }
            return true;
        }

        private bool RecvParamInternal()
        {
            // The inputs are cleared even when the client is not connected, so callers never see
            // the previous frame's inputs again.
            receivedParam.Clear(-1);

            if (!this.IsConnected) return true;

            List<byte[]> recvs = (null != this.netPacker) 
                ? this.netPacker.GetReceivedData() 
                : new List<byte[]>();

            foreach (var recv in recvs)
            {
                // Null packets from the Packer are skipped, and each remaining packet is merged
                // into the single receivedParam.
                if (recv == null)
                    continue;

                receivedParam.appendInputsBySerializedParam(recv);
            }
            return true;
        }
        /* ========================= End ========================= */

        public bool Update(bool incPayloadFrame = true)
        {
            // Returns false when not started, disconnected, or when sending or the Packer update
            // fails. While connecting it returns true and does nothing. The steps run in a fixed
            // order: recompute frame, send, pump the Packer, detect waiting, receive, measure
            // delay, run internal commands, advance the frame, then sleep.
            if (null == this.netPacker) { this._errStr = "Not Connected. (netPacker is null)"; return false; }

            var tcpClient = this.netPacker.transporter as ConnectLayer.TransTcpClient;
            if (null == tcpClient) { this._errStr = "Not Connected. (transporter is null)"; return false; }

            if (ConnectLayer.ClientState.DISCONNECTED == tcpClient.State) return false;
            // Any state other than CONNECTED or DISCONNECTED, such as connecting, returns true
            // without sending or advancing the frame.
            if (ConnectLayer.ClientState.CONNECTED != tcpClient.State) return true;

            // frame must be current before execInternalCommand, because createInitCommand reads
            // it.
            CalcFrame();

            var startTime = DateTime.Now;

            // 送信する
            if (!SendParamInternal()) return false;

            // データの受信と送受処理をする
            CollectSpentTime.StartNetworkWait();
            // The Packer update is timed as network wait, so CollectSpentTime.End can subtract it
            // from the frame's compute time.
            var updated = null != this.netPacker && this.netPacker.Update();
            CollectSpentTime.EndNetworkWait();
            if (!updated) return false;

            // If one frame is buffered and 8 ms have passed since startTime, this frame counts as
            // waited and WaitFrameCount rises by one.
            if (null != this.netPacker && 2 > this.netPacker.GetDelayBufferCount()
                && (DateTime.Now - startTime).TotalMilliseconds > 5)
            {
                this.WasReceiveWaited = true;
                this.WaitFrameCount++;
            }
            else
                this.WasReceiveWaited = false;
            if (!RecvParamInternal()) return false;

            // For each sender, the oldest TimeBin among its inputs is compared with startTime. The
            // value stored is the Milliseconds part plus Seconds * 1000, so a gap of 1.25 s gives
            // 250 + 1000 = 1250.
            if (this.receivedParam.Inputs.Any())
                foreach (var withc in this.receivedParam.Inputs.GroupBy(a => a.UserID, (a => a.TimeBin)))
                    if (this.RealDelayWithUID.ContainsKey(withc.Key))
                    {
                        this.RealDelayWithUID[withc.Key] = (startTime - DateTime.FromBinary(withc.Min())).Milliseconds;
                        this.RealDelayWithUID[withc.Key] = this.RealDelayWithUID[withc.Key]
                    + (startTime - DateTime.FromBinary(withc.Min())).Seconds * 1000;
                    }
            // Internal commands run before the frame increment, so an Init that shifts
            // DefaultFrameNum takes effect before IncFrame adds one.
            execInternalCommand();

            // The frame stays put while a timeout is pending or when the caller passes false.
            if (incPayloadFrame && !this.inTimeoutWaiting)
                InputPayload.IncFrame();

            // When the delay buffer is empty, the remainder of the 33 ms slot plus 2 is passed to
            // umw.Core.InsertTime. After 10 ms of work that is 23 + 2 = 25. After 40 ms it is
            // max(0, -7) + 2 = 2.
            if (null != this.netPacker && 1 > netPacker.GetDelayBufferCount())
            {
                var sleep = Math.Max(0, (int)updateInterval * 1000 / 30 - (int)(DateTime.Now - startTime).TotalMilliseconds) + 2;
                umw.Core.InsertTime(sleep);
            }
            this.lastUpdate = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Only the host registers. It sends a copy of the room info with its own listening port
        /// and delay in place of the given ones, together with ConnectKey.
        /// </summary>
        public bool RegisterMatch(VSOnlineRoomInformation roomInfo)
        {
            return this.IsHost && null != roomInfo
                ? Match.Instance.RegisterMatch(new VSOnlineRoomInformation(roomInfo.RoomName, roomInfo.Mission, this.port, this.delay, roomInfo.ObserverMax, roomInfo.IsCoopMode, roomInfo.IsForBeginner, roomInfo.Password), this.ConnectKey)
                : false;
        }

        /// <summary>
        /// Always returns true. Only the host forwards the selection to Match.
        /// </summary>
        public bool StartMatch(VSSelectResult selectResult)
        {
            if (this.IsHost)
                Match.Instance.StartMatch(selectResult);
            return true;
        }

        public bool JoinMatch(int match_id)
        {
            return Match.Instance.JoinMatch(match_id);
        }

        /// <summary>
        /// The host publishes the map under the key "Kind_Key": Kind X with Key 3 becomes "X_3".
        /// </summary>
        public void SetMap(MapFile map)
        {
            if (null == map)
                return;
            if (this.IsHost)
                Match.Instance.SetMap(map.Kind.ToString() + "_" + map.Key, map.Name);

        }

        /// <summary>
        /// Runs only on the host. Any null faction, or a human faction without exactly three
        /// non-null bombs, aborts the whole call before SetBombs. Neutral factions are skipped, and
        /// a repeated faction Index makes Dictionary.Add throw.
        /// </summary>
        public void SetBmobs(Faction[] factions)
        {
            if (null == factions)
                return;
            if (!this.IsHost)
                return;
            var factionAndBombs = new Dictionary<int, Tuple<int, String[]>>();

            for (var i = 0; i < factions.Length; ++i)
            {
                var faction = factions[i];
                if (null == faction
                    || (faction.IsHuman
                    && (faction.Bombs.Length != 3 || faction.Bombs.Any(a => null == a)))) return;


                if (faction.IsNeutral) continue;
                var bombs = new String[] { faction.Bombs[0].Parameter.Name, faction.Bombs[1].Parameter.Name, faction.Bombs[2].Parameter.Name };
                factionAndBombs.Add(faction.Index, new Tuple<int, String[]>(faction.NetworkUserID, bombs));
            }
            Match.Instance.SetBombs(factionAndBombs);
        }

        public void RemoveMatch()
        {
            if (this.IsHost)
                Match.Instance.CloseMatch();
        }

        public bool UploadReplay(byte[] data)
        {
            return Match.Instance.UploadReplay(data);
        }

        /// <summary>
        /// Stops the Packer before the server, closes the match when a MatchID is set, and then
        /// runs Reset(false). Callbacks and keys are therefore gone afterwards.
        /// </summary>
        public void Stop()
        {
            if (null != this.netPacker)
            {
                this.netPacker.Stop();
                this.netPacker = null;
            }
            if (null != this.transServer)
            {
                this.transServer.Stop();
                this.transServer = null;
            }
            if (0 < Match.Instance.MatchID) RemoveMatch();
            this.Reset(false);
        }

        // ホストが落ちた場合に使用する
        public void StopIfHost()
        {
            // Unlike Stop, this stops the server first and leaves Match alone. Non-hosts are left
            // untouched.
            if (this.IsHost)
            {
                if (null != this.transServer)
                {
                    this.transServer.Stop();
                    this.transServer = null;
                }
                if (null != this.netPacker)
                {
                    this.netPacker.Stop();
                    this.netPacker = null;
                }
                this.Reset(false);
            }
        }

        /// <summary>
        /// Only the host queues a ForceSync. It is sent on the next Update.
        /// </summary>
        public void ForceResync()
        {
            if (this.IsHost)
                createForceSyncCommand();
        }

        /// <summary>
        /// Called by CollectSpentTime.End after every 30 samples. It queues the current average
        /// compute time only while the client is connected.
        /// </summary>
        public void NoticeComputeTime()
        {
            if (IsConnected)
                createNoticeComputationTimeCommand();
        }

        /// <summary>
        /// This handler reads netPacker, which is why Start creates the Packer before it calls
        /// trans.Start. On the host it sets the Packer's client limit, host ID and authentication
        /// key, and records the connection's ID as HostUID.
        /// </summary>
        private void OnConnectEvent(ConnectLayer.TransTcpClient o)
        {
            // 接続されたため、IDを設定する
            InputPayload.DefaultUserID = SelfUID;
            if (IsHost)
            {
                // ホストとして始めたユーザー (部屋を建てた人、オートマッチでホストに選ばれた人) が、接続したら中継のホストになる
                netPacker.SetMaxClients(maxClient);
                netPacker.SetHost(SelfUID);
                netPacker.SetAuthKey(AuthKey);
                HostUID = o.ID;
            }
            if (null != this.OnConnect)
                OnConnect();
        }

        /// <summary>
        /// The application callback runs first. A host that owns a server then runs Stop, which
        /// also clears every callback.
        /// </summary>
        private void OnDisconnectEvent(ConnectLayer.TransTcpClient o)
        {
            if (null != this.OnDisconnect)
                OnDisconnect();
            if (IsHost && null != this.transServer)
                Stop();
        }

        /// <summary>
        /// Only this user's own arrival triggers anything here: an init request. Other users reach
        /// the OnAddClient callback later, through their BeInitialized command.
        /// </summary>
        private void OnAddClientEvent(int id)
        {
            if (SelfUID == id)
            {
                // 設定したかったんだけど、bombがデフォルト値で出てくるのはどうしようもない
                InputPayload.DefaultPlayerID = id;

                // 初期化要求をする
                createRequestInitCommand();
            }
        }

        private void OnRemoveClientEvent(int id)
        {
            if (null != this.OnRemoveClient)
                this.OnRemoveClient(id);
        }

        /// <summary>
        /// Records the frame at which clients timed out and freezes frame advance in Update until
        /// the resume event.
        /// </summary>
        private void OnTimeoutEvent(List<int> ids)
        {
            this.timeOutFrame = (int)InputPayload.DefaultFrameNum;
            this.inTimeoutWaiting = true;
            if (null != this.OnTimeoutClients)
                this.OnTimeoutClients(ids);
        }

        /// <summary>
        /// Rolls the payload frame back to the value saved at timeout and recomputes frame. A
        /// timeout at 500 with a delay of 3 resumes at 500 with frame 497.
        /// </summary>
        private void OnResumeTimeoutEvent()
        {
            InputPayload.DefaultFrameNum = timeOutFrame;
            CalcFrame();
            this.inTimeoutWaiting = false;
            if (null != this.OnResumeTimeout)
                this.OnResumeTimeout();
        }

        private void OnQuitServerEvent()
        {
            if (null != this.OnQuit)
                OnQuit();
            return;
        }

        /// <summary>
        /// Allowed only when this user is the host according to HostUID.
        /// </summary>
        public bool DetachClient(int id)
        {
            if (HostUID != SelfUID) return false;
            this.netPacker.DetachClient(id);
            return true;
        }

        /// <summary>
        /// Passes the value unchanged to the Packer's SetTimeoutSec, and only when this user is the
        /// host.
        /// </summary>
        public bool SetTimeout(int milliseconds)
        {
            if (HostUID != SelfUID) return false;
            netPacker.SetTimeoutSec(milliseconds);
            return true;
        }
        
        // このコマンドは全てのユーザー間で共有される
        private void createRequestInitCommand()
        {
            // 途中から入ってくる人がいるかもしれないので、初期化リクエストコマンドを送信する

            byte[] request = new byte[0];
            // The buffer holds the three Int32 fields plus the request, so a 5-byte request gives
            // 12 + 5 = 17 bytes. BitConverter uses the machine's byte order, and the Exec methods
            // read the fields back with the same class.
            if (null != this.GetInitRequestData)
                request = this.GetInitRequestData();

            // packet format
            //  | type | UID | data length | data |

            int pos = 0;

            byte[] data = new byte[4 + 4 + 4 + request.Length];

            BitConverter.GetBytes((int)GameNetworkCommandType.InitRequest).CopyTo(data, pos);
            pos += 4;

            int uid = SelfUID;

            BitConverter.GetBytes(uid).CopyTo(data, pos);
            pos += 4;

            int requestLength = request.Length;

            BitConverter.GetBytes(requestLength).CopyTo(data, pos);
            pos += 4;

            request.CopyTo(data, pos);
            pos += request.Length;

            // Marking the payload as NetworkInternalCommandInput lets execInternalCommand pick it
            // up. It also makes SendParamInternal stamp DefaultFrameNum onto it, which the host
            // later reads as cmd.FrameNum.
            InputPayload inputPayload = new CommandInputPayload();
            inputPayload.PayloadType = InputPayload.InputPayloadType.NetworkInternalCommandInput;
            inputPayload.InputData = data;

            param.appendInput(inputPayload);
        }

        // このコマンドはホストのみが使用する
        private void createInitCommand(CommandInputPayload cmd, int senderID)
        {
            // Layout: type, host UID, target UID, Delay, elapsed frames, then the application's
            // init data. The header is read back field by field in ExecInitCommand.
            byte[] data = new byte[0];

            if (GetInitData != null)
                data = GetInitData();

            byte[] recieve = new byte[data.Length + 4 * 6];

            int pos = 0;

            BitConverter.GetBytes((int)GameNetworkCommandType.Init).CopyTo(recieve, pos);
            pos += 4;

            BitConverter.GetBytes(SelfUID).CopyTo(recieve, pos);
            pos += 4;

            BitConverter.GetBytes(senderID).CopyTo(recieve, pos);
            pos += 4;

            BitConverter.GetBytes(Delay).CopyTo(recieve, pos);
            pos += 4;

            // This is how far the requester's frame lags the host's. If the host's frame is 1000
            // and the request was stamped with 40, the joiner adds 960.
            int elapedFrame = (int)frame - (int)cmd.FrameNum;

            BitConverter.GetBytes(elapedFrame).CopyTo(recieve, pos);
            pos += 4;

            data.CopyTo(recieve, pos);
            pos += data.Length;

            InputPayload inputPayload = new CommandInputPayload();
            inputPayload.PayloadType = InputPayload.InputPayloadType.NetworkInternalCommandInput;
            inputPayload.InputData = recieve;

            param.appendInput(inputPayload);
        }

        // このコマンドは全てのユーザー間で共有される
        private void createBeInitializedCommand()
        {
            // Announces completion to every user only after this user's own Init has been applied.
            if (this.isInitialised)
            {
                byte[] recieve = new byte[4 * 2];

                int pos = 0;

                BitConverter.GetBytes((int)GameNetworkCommandType.BeInitialized).CopyTo(recieve, pos);
                pos += 4;

                BitConverter.GetBytes(SelfUID).CopyTo(recieve, pos);
                pos += 4;

                InputPayload inputPayload = new CommandInputPayload();
                inputPayload.PayloadType = InputPayload.InputPayloadType.NetworkInternalCommandInput;
                inputPayload.InputData = recieve;

                param.appendInput(inputPayload);
            }
        }

        // このコマンドはホストのみが使用する
        private void createForceSyncCommand()
        {
            // Only a host builds a ForceSync, and ExecForceSyncCommand also ignores any sender
            // that is not HostUID.
            if (this.IsHost)
            {
                byte[] recieve = new byte[4 * 2];

                int pos = 0;

                BitConverter.GetBytes((int)GameNetworkCommandType.ForceSync).CopyTo(recieve, pos);
                pos += 4;

                BitConverter.GetBytes(SelfUID).CopyTo(recieve, pos);
                pos += 4;

                InputPayload inputPayload = new CommandInputPayload();
                inputPayload.PayloadType = InputPayload.InputPayloadType.NetworkInternalCommandInput;
                inputPayload.InputData = recieve;

                param.appendInput(inputPayload);
            }
        }

        // このコマンドはすべてのユーザーが送信する(計算時間の同期に使用する)
        private void createNoticeComputationTimeCommand()
        {
            // Layout: type, sender UID, and the 30-sample average compute time in milliseconds.
            byte[] data = new byte[4 * 3];

            int pos = 0;

            BitConverter.GetBytes((int)GameNetworkCommandType.NoticeCompTime).CopyTo(data, pos);
            pos += 4;

            BitConverter.GetBytes(SelfUID).CopyTo(data, pos);
            pos += 4;

            BitConverter.GetBytes(CollectSpentTime.UpdateTime).CopyTo(data, pos);
            pos += 4;

            InputPayload inputPayload = new CommandInputPayload();
            inputPayload.PayloadType = InputPayload.InputPayloadType.NetworkInternalCommandInput;
            inputPayload.InputData = data;

            param.appendInput(inputPayload);
        }

        /// <summary>
        /// Handles every internal payload that has a known type and removes it from receivedParam.
        /// Payloads shorter than 4 bytes or with an unknown type are left in place. BeReady is
        /// removed without any action.
        /// </summary>
        public void execInternalCommand()
        {
            InputParameter shouldRemove = new InputParameter();
            foreach (InputPayload inputPayload in receivedParam.Inputs.Where(a => a != null && a.PayloadType == InputPayload.InputPayloadType.NetworkInternalCommandInput))
            {
                byte[] data = inputPayload.InputData;

                if (data.Length < 4) continue;

                int pos = 0;

                var cmdType = (GameNetworkCommandType)BitConverter.ToInt32(data, pos);

                if (!Enum.IsDefined(typeof(GameNetworkCommandType), cmdType)) continue;

                // Handled commands are collected and removed after the loop. Removing them inside
                // the loop would change the collection while the Where query is enumerating it.
                shouldRemove.appendInput(inputPayload);

                CommandInputPayload cmd = inputPayload as CommandInputPayload;

                pos += 4;

                switch (cmdType)
                {
                    case GameNetworkCommandType.BeReady:
                        break;
                    case GameNetworkCommandType.InitRequest:
                        this.ExecInitRequestCommand(cmdType, cmd, ref data, ref pos);
                        break;
                    case GameNetworkCommandType.Init:
                        this.ExecInitCommand(cmdType, cmd, ref data, ref pos);
                        break;
                    case GameNetworkCommandType.BeInitialized:
                        this.ExecBeInitializedCommand(cmdType, cmd, ref data, ref pos);
                        break;
                    case GameNetworkCommandType.ForceSync:
                        this.ExecForceSyncCommand(cmdType, cmd, ref data, ref pos);
                        break;
                    case GameNetworkCommandType.NoticeCompTime:
                        this.ExecNoticeComputationTimeCommand(cmdType, cmd, ref data, ref pos);
                        break;
                    default:
                        break;
                }
            }

            foreach (var show in shouldRemove.Inputs)
                receivedParam.removeInput(show);
        }
        /// <summary>
        /// Only the host answers. Other users return true without reading anything. A missing
        /// OnInitRequest callback, or one that returns true, queues an Init for the requesting ID.
        /// </summary>
        private bool ExecInitRequestCommand(GameNetworkCommandType cmdType, CommandInputPayload cmd, ref byte[] data, ref int pos)
        {
            if (cmdType != GameNetworkCommandType.InitRequest) return false;
            if (!this.IsHost) return true;

            bool refuse = true;

            // 入力値取得
            int selfID = SelfUID;

            // With a 5-byte request the packet is 17 bytes. After the type, pos is 4 and 13 bytes
            // remain, so the 8-byte header fits. Then pos becomes 12 and a length of 5 fits
            // exactly.
            if (data.Length - pos < 8) return false;

            int id = BitConverter.ToInt32(data, pos);   // 演算対象のユーザーID
            pos += 4;
            int length = BitConverter.ToInt32(data, pos);
            pos += 4;
            if (length < 0 || length > data.Length - pos) return false;
            byte[] request = new byte[length];
            if (length > 0)
                Array.Copy(data, pos, request, 0, length);

            // サーバー側が受け取った時の処理
            if (this.OnInitRequest != null)
                refuse = this.OnInitRequest(id, request);
            if (refuse)
                createInitCommand(cmd, id);

            return true;
        }

        /// <summary>
        /// Every user stores the sender as HostUID. Only the targeted user applies the frame shift
        /// and delay, hands the rest of the packet to OnInit, marks itself initialised and
        /// announces it.
        /// </summary>
        private bool ExecInitCommand(GameNetworkCommandType cmdType, CommandInputPayload cmd, ref byte[] data, ref int pos)
        {
            if (cmdType != GameNetworkCommandType.Init) return false;
            if (data.Length - pos < 16) return false;

            int hostID = BitConverter.ToInt32(data, pos);     // サーバーのユーザーID
            pos += 4;

            int targetID = BitConverter.ToInt32(data, pos);
            pos += 4;

            int dynDelay = BitConverter.ToInt32(data, pos);
            pos += 4;

            int elapedFrame = BitConverter.ToInt32(data, pos);
            pos += 4;

            HostUID = hostID;

            if (targetID == SelfUID) // 自分向けの返送命令であることを確かめる
            {
                // The host skips the shift because it is already on its own timeline. A client
                // jumps forward by the lag, adopts the host's delay and waits one slot of 33 ms.
                if (SelfUID != hostID)
                {
                    InputPayload.DefaultFrameNum += elapedFrame;         // 独立しているフレームを現在参加しているフレームに合わせる
                    this.Delay = dynDelay;
                    CalcFrame();
                    umw.Core.InsertTime(updateInterval * 1000 / 30);
                }
                // The remainder after the 16 bytes read here is passed to OnInit as the host's
                // init data.
                byte[] surface = new byte[data.Length - pos];
                Array.Copy(data, pos, surface, 0, surface.Length);

                if (this.OnInit != null)
                    this.OnInit(surface);
                
                this.isInitialised = true;
                createBeInitializedCommand();
            }
            return true;
        }

        /// <summary>
        /// The sender's address comes from the Packer's client table as a long and is converted
        /// with IPAddress. An empty string is passed to OnAddClient when the ID is not listed.
        /// </summary>
        private bool ExecBeInitializedCommand(GameNetworkCommandType cmdType, CommandInputPayload cmd, ref byte[] data, ref int pos)
        {
            if (cmdType != GameNetworkCommandType.BeInitialized) return false;
            if (data.Length - pos < 4) return false;
            int id = BitConverter.ToInt32(data, pos);     // !!! リクエストユーザーおよび、返すべきユーザー !!!
            pos += 4;

            long ip = 0;
            string ipv4 = String.Empty;
            if (netPacker.GetClients().TryGetValue(id, out ip))
                ipv4 = new System.Net.IPAddress(ip).ToString();

            if (this.OnAddClient != null)
                this.OnAddClient(id, ipv4);
            return true;
        }

        /// <summary>
        /// Accepted only from HostUID. It blocks the calling thread for delay * 1000 / 30 ms, which
        /// is 100 ms for a delay of 3, then passes one 33 ms slot to umw.Core.InsertTime.
        /// </summary>
        private bool ExecForceSyncCommand(GameNetworkCommandType cmdType, CommandInputPayload cmd, ref byte[] data, ref int pos)
        {
            if (cmdType != GameNetworkCommandType.ForceSync) return false;
            if (data.Length - pos < 4) return false;
            int id = BitConverter.ToInt32(data, pos);     // リクエストユーザーを確認する
            pos += 4;

            if (HostUID != id)  // ホストユーザーではないなら拒否する
                return false;
            Thread.Sleep(this.delay * 1000 / 30);
            umw.Core.InsertTime(updateInterval * 1000 / 30);
            return true;
        }

        /// <summary>
        /// Stores the sender's latest compute time and pairs it with the Packer's current RTT for
        /// that ID, or 0 if there is none. The pair goes into the sender's BenchMark ring, which is
        /// created on first use.
        /// </summary>
        private bool ExecNoticeComputationTimeCommand(GameNetworkCommandType cmdType, CommandInputPayload cmd, ref byte[] data, ref int pos)
        {
            if (cmdType != GameNetworkCommandType.NoticeCompTime) return false;
            if (data.Length - pos < 8) return false;

            int id = BitConverter.ToInt32(data, pos);
            pos += 4;

            int compTime = BitConverter.ToInt32(data, pos);
            pos += 4;

            if (ComputationTimeWithUID.ContainsKey(id))
                ComputationTimeWithUID[id] = compTime;
            else
                ComputationTimeWithUID.Add(id, compTime);

            int rtt = 0;
            if (!RoundTripTimeWithUID.TryGetValue(id, out rtt))
                rtt = 0;

            if (BenchMarkWithUID.ContainsKey(id))
                BenchMarkWithUID[id].Set(compTime, rtt);
            else
            {
                var tmp = new BenchMark();
                tmp.Set(compTime, rtt);
                BenchMarkWithUID.Add(id, tmp);
            }

            return true;
        }

        /* ネットワーク情報の参照
         * ここから
         */
        public String GetClientAsString()
        {
            // Produces one line per linked client, numbered with two digits, such as "Client00 :
            // \t" followed by the client's text.
            String str = String.Empty;
            var clientIndex = 0;
            foreach (var client in (this.netPacker.transporter as ConnectLayer.TransTcpClient).GetLinkedClientsToString())
            {
                str += "Client" + (clientIndex++).ToString("D02") + " : \t";
                str += client + "\n";
            }
            return str;
        }

        /// <summary>
        /// Maps client ID to its address as a long, the same form ExecBeInitializedCommand
        /// converts. Before Start the result is a new, empty dictionary.
        /// </summary>
        public Dictionary<int, long> GetClients()
        {
            return (null != this.netPacker)
                ? this.netPacker.GetClients()
                : new Dictionary<int, long>();
        }

        public HashSet<int> GetClientIDs()
        {
            return (null != this.netPacker)
                ? this.netPacker.GetClientIDs()
                : new HashSet<int>();
        }

        public List<int> GetTimeouteClientIDs()
        {
            return null != this.netPacker
                ? this.netPacker.GetTimeoutClientIDs()
                : new List<int>();
        }

        /// <summary>
        /// Judged from the flags alone: hosting with a configured port. The server's actual state
        /// is not checked.
        /// </summary>
        public bool isListeningClients()
        {
            return this.IsHost && this.port != 0;
        }

        public bool isConnToServer()
        {
            return !this.IsHost && this.port != 0 && this.Hostname != String.Empty;
        }

        // リアルタイム差分を返す => システムラグに入ってしまう
        public Dictionary<int, int> GetDelayMilliseconds()
        {
            // Returns the live dictionary that Update writes to, not a copy.
            return this.RealDelayWithUID;
        }
        /* ここまで
         */

        public void ClearBenchMark()
        {
            // Zeroes every sample but keeps the entries, so RTT and ComputeTime read 0 until new
            // notices arrive.
            this.BenchMarkWithUID.Values.ForEach(a => a.Clear());
        }

        #endregion

        #region Bechmark structures.

        /// <summary>
        /// Measures per-frame compute time with static state: Start at the beginning of a frame,
        /// End at its end, and the network wait inside subtracted. A 40 ms frame with 15 ms of
        /// network wait records 25. Every 30th End wraps the ring and triggers NoticeComputeTime.
        /// </summary>
        public class CollectSpentTime
        {
            /// <summary>
            /// Thirty samples. UpdateTime averages all of them, including the initial zeros, until
            /// the ring has filled once.
            /// </summary>
            static int[] updateTime = new int[30];
            static int pos = 0;
            static DateTime lastStart = DateTime.Now;

            static DateTime networkWaitStart = DateTime.Now;
            static DateTime networkWaitEnd = DateTime.Now;

            static DateTime lastEnd = DateTime.Now;

            public static void Start()
            {
                lastStart = DateTime.Now;
            }

            public static void StartNetworkWait()
            {
                networkWaitStart = DateTime.Now;
                // Setting both marks makes the wait span zero until EndNetworkWait records the
                // real end.
                networkWaitEnd = DateTime.Now;
            }

            public static void EndNetworkWait()
            {
                networkWaitEnd = DateTime.Now;
            }

            public static void End()
            {
                lastEnd = DateTime.Now;

                updateTime[pos++] = (int)((lastEnd - lastStart).TotalMilliseconds - (networkWaitEnd - networkWaitStart).TotalMilliseconds);

                if (pos >= updateTime.Length) { pos = 0; GameNetwork.Instance.NoticeComputeTime(); }
            }

            public static int UpdateTime
            {
                private set { }
                // The average is truncated to an integer, so 24.6 becomes 24.
                get { return (int)updateTime.Average(); }
            }
        }

        /// <summary>
        /// Keeps a ring of 10 compute-time and RTT pairs. The averages always divide by 10, so
        /// three RTT samples of 30 report 9 until the ring fills.
        /// </summary>
        public class BenchMark
        {
            private const int meanNum = 10;

            public void Clear()
            {
                for (var i = 0; i < meanNum; ++i)
                {
                    this.computeTime[i] = 0;
                    this.rtt[i] = 0;
                }
            }

            int[] computeTime = new int[meanNum];
            int[] rtt = new int[meanNum];

            public int RTT
            {
                get { return this.rtt.Sum() / meanNum; }
                private set { }
            }

            public int ComputeTime
            {
                get { return this.computeTime.Sum() / meanNum; }
                private set { }
            }

            int pos = 0;
            public void Set(int computeTime, int rtt)
            {
                // When the write index passes the last slot it wraps to 0, so the oldest pair is
                // overwritten first.
                if (pos >= meanNum) pos = 0;
                this.computeTime[pos] = computeTime;
                this.rtt[pos] = rtt;
                pos++;
            }
        }

        #endregion
    }
}
