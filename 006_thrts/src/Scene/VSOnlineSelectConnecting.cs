/*
 * Runs the scene that opens the network connection for an online versus match, then hands off to a
 * VSOnlineSelect scene once the connection is up. Each constructor prepares the GameNetwork
 * singleton and subscribes handlers: host or client, connection key and a timeout. Most of those
 * handlers belong to the next scene, so it receives network events from the start. Start then
 * begins networking. A host blocks inside Start until OnConnectAsHost reports Connected or Failed,
 * and pushes the next scene itself. A client returns at once, and OnUpdating pushes the next scene
 * when OnConnect marks it Connected. Stop and RemoveDelegate undo the subscriptions of whichever
 * constructor ran.
 */
using System;
using System.Linq;
using System.Text;
using umw;
using thrts.Script;

namespace thrts.Scene
{
	/// <summary>
	/// オンライン対戦のネットワーク接続開始のシーンです。
	/// </summary>
	internal class VSOnlineSelectConnecting : Scene2D
	{
		/// <summary>
		/// Set only by the constructor that ran; it decides which handlers RemoveDelegate removes
		/// and whether Start blocks waiting for the connection.
		/// </summary>
		public bool IsHost { get; private set; }
		/// <summary>
		/// Created before any connection exists so its methods can be subscribed to GameNetwork
		/// events in the constructor; it is added to Core only after State becomes Connected.
		/// </summary>
		private VSOnlineSelect nextScene;
        private VSSelect.FixedParameter fixedParam;
        private VSOnlineRoomInformation roomInfo;

        /// <summary>
        /// These fields hold the constructor arguments until Start uses them; the host constructor
        /// never sets dump_host, so a host calls Start with a null host.
        /// </summary>
        string dump_host;
        int dump_port;
        int dump_key;
		string dump_password;

		public VSOnlineSelectConnecting.NetworkState State { get; private set; }

		public VSOnlineSelectConnecting.FailedReasonType FailedReason { get; private set; }

		/// <summary>
		/// Host constructor: throws for VSSelectFrom.None, sets a 10 second timeout for connecting,
		/// and subscribes eight handlers before Start is called.
		/// </summary>
		public VSOnlineSelectConnecting(int port, int delay, VSSelectFrom from, string mission, int key = 0, bool isVSCoopMode = false, int observerMax = 0, VSOnlineRoomInformation roomInfo = null)
			: base(false)
		{
			if (from == VSSelectFrom.None)
			{
                throw new Exception();
			}

			this.IsHost = true;
			this.State = VSOnlineSelectConnecting.NetworkState.Connecting;
            this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.Unknown;
            // Without roomInfo the password is empty, so Start sets no authentication key and
            // OnConnectAsHost may run the reachability check.
            this.nextScene = new VSOnlineSelect(true, from, roomInfo, roomInfo != null ? roomInfo.Password : string.Empty);

			thrts.Network.GameNetwork.Instance.Reset(true);

            this.dump_port = port;
			this.dump_password = roomInfo != null ? roomInfo.Password : string.Empty;
            this.dump_key = key;
            thrts.Network.GameNetwork.Instance.SetTimeout((10 * 1000)); //10sec

            this.fixedParam = new VSSelect.FixedParameter();
            this.fixedParam.Mission = mission;
            this.fixedParam.IsVsCoopMode = isVSCoopMode;
            this.fixedParam.ObserverMax = observerMax;
            // The created mission instance is used only to size MaxClient below.
            var missionInfo = Cache.MissionInstance.FirstOrDefault(m => m.FullName == mission).Create();

            this.roomInfo = roomInfo;

			// Network初期化
			thrts.Network.GameNetwork.Instance.Delay = delay;
			thrts.Network.GameNetwork.Instance.MaxClient = VSSelect.GetConnectMax(missionInfo, isVSCoopMode, observerMax);
			thrts.Network.GameNetwork.Instance.GetInitData += this.nextScene.GetNetworkInitData;
            thrts.Network.GameNetwork.Instance.OnConnect += this.OnConnectAsHost;
            thrts.Network.GameNetwork.Instance.OnInit += this.nextScene.OnNetworkInit;
            thrts.Network.GameNetwork.Instance.OnRemoveClient += this.nextScene.OnRemovingClient;
            thrts.Network.GameNetwork.Instance.OnDisconnect += this.nextScene.OnDisconnect;
            thrts.Network.GameNetwork.Instance.OnTimeoutClients += this.nextScene.OnTimeout;
            thrts.Network.GameNetwork.Instance.OnInitRequest += this.nextScene.OnInitRequest;
            thrts.Network.GameNetwork.Instance.GetInitRequestData += this.nextScene.GetInitRequestData;
		}

		/// <summary>
		/// Client constructor; State and FailedReason are not assigned, so they keep their enum
		/// defaults, Connecting and Unknown, as the first members of each enum.
		/// </summary>
		public VSOnlineSelectConnecting(string host, int port, int key, string password, VSSelectFrom from)
			: base(false)
		{
            if (from == VSSelectFrom.None)
			{
                throw new Exception();
			}

			this.IsHost = false;
			this.nextScene = new VSOnlineSelect(false, from,null,password);

			thrts.Network.GameNetwork.Instance.Reset(true);

            this.dump_port = port;
            this.dump_host = host;
            this.dump_key = key;
            this.dump_password = password;

			thrts.Network.GameNetwork.Instance.ConnectKey = key;
			thrts.Network.GameNetwork.Instance.OnConnect += this.OnConnect;
			thrts.Network.GameNetwork.Instance.OnInit += this.nextScene.OnNetworkInit;
			thrts.Network.GameNetwork.Instance.OnDisconnect += this.nextScene.OnDisconnect;
            thrts.Network.GameNetwork.Instance.OnRemoveClient += this.nextScene.OnRemovingClient;
            thrts.Network.GameNetwork.Instance.GetInitRequestData += this.nextScene.GetInitRequestData;
		}

        /// <summary>
        /// Joins with connection key 0.
        /// </summary>
        public VSOnlineSelectConnecting(string host, int port, string password, VSSelectFrom from)
            : this(host, port, 0, password, from)
        {
        }


        /// <summary>
        /// Runs once: it unsubscribes itself first. The port is checked for reachability only when
        /// a port was given and no password is set; otherwise it is treated as reachable. The
        /// Connected or Failed state set here is what the wait loop in Start polls.
        /// </summary>
        public void OnConnectAsHost()
		{
			thrts.Network.GameNetwork.Instance.OnConnect -= this.OnConnectAsHost;
            this.nextScene.SetInitParameters(this.fixedParam, new thrts.Game.InitializeParameter());

			thrts.Network.GameNetwork.Instance.SetTimeout(30 * 1000); //30sec

            thrts.Network.GameNetwork.Instance.WriteLogLine("VSOnlineSelectConnecting.OnConnectAsHost()", "change to Connected state.");

			bool portIsReachable = true;
			if (dump_port != 0 && dump_password.IsEmpty())
			{
                portIsReachable = thrts.Network.Hasse.Match.Instance.CheckReachable(dump_port);
			}

			if (portIsReachable)
			{
				this.State = VSOnlineSelectConnecting.NetworkState.Connected;
			}
			else
			{
				thrts.Network.GameNetwork.Instance.WriteLogLine("VSOnlineSelectConnecting.OnConnectAsHost()", "hosting port unreachable.");
				this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.PortUnReachable;
				this.State = VSOnlineSelectConnecting.NetworkState.Failed;
			}

		}
		/// <summary>
		/// Client counterpart: unsubscribes itself and sets Connected, which OnUpdating turns into
		/// the scene switch on the next frame.
		/// </summary>
		public void OnConnect()
		{
			thrts.Network.GameNetwork.Instance.OnConnect -= OnConnect;
			this.State = NetworkState.Connected;
		}

		/// <summary>
		/// ネットワーク接続開始
		/// </summary>
		public void Start()
		{
			// A non-empty password is turned into its 16-byte MD5 digest of the UTF-8 bytes, and
			// that digest is the authentication key.
			if (dump_password != string.Empty)
			{
				System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] buff = Encoding.UTF8.GetBytes(dump_password);
				buff = md5.ComputeHash(buff);
				thrts.Network.GameNetwork.Instance.SetAuthKey(buff);
			}

            thrts.Network.GameNetwork.Instance.ConnectKey = dump_key;
			// When Start returns false, a host with an explicit port reports PortIsUsed; every
			// other case reports Unknown.
			if (thrts.Network.GameNetwork.Instance.Start(dump_port, dump_host, false) == false)
			{
				if (this.IsHost && dump_port != 0)
				{
					this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.PortIsUsed;
					this.State = VSOnlineSelectConnecting.NetworkState.Failed;
				}
				else
				{
					this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.Unknown;
					this.State = VSOnlineSelectConnecting.NetworkState.Failed;
				}

				if (this.IsHost)
				{
					thrts.Network.GameNetwork.Instance.StopIfHost();
				}
				else
				{
					thrts.Network.GameNetwork.Instance.Stop();
				}

				this.RemoveDelegate();
			}

			// The host waits on the calling thread, sleeping 1 ms per pass. 0x2710 is 10000, so
			// the timeout hits when i reaches 10001, after at least 10000 ms and longer if Sleep
			// is coarser.
			if (this.IsHost)
			{
				int i = 0;
				while (State != VSOnlineSelectConnecting.NetworkState.Connected)
				{
					System.Threading.Thread.Sleep(1);
					i++;
					if (i > 0x2710)
					{
						this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.Timeout;
						this.State = NetworkState.Failed;
						break;
					}

					// Leaves as soon as Failed is seen, whether OnConnectAsHost set it or the
					// start failure above did, in which case the loop runs only once.
					if (this.State == VSOnlineSelectConnecting.NetworkState.Failed)
					{
						break;
					}
				}

                if (this.State == VSOnlineSelectConnecting.NetworkState.Connected)
				{
					thrts.Network.GameNetwork.Instance.WriteLogLine("VSOnlineSelectConnecting.OnConnectAsHost()", "Connect Successed.");
					this.BeVanished();
					Core.AddScene(this.nextScene);
				}
				else if (i > (10 * 1000))
				{
                    thrts.Network.GameNetwork.Instance.WriteLogLine("VSOnlineSelectConnecting.OnConnectAsHost()", "Connect Timeout.[10000ms]");
				}

				// Failed covers a start failure, an unreachable port and a timeout alike.
				if (this.State == VSOnlineSelectConnecting.NetworkState.Failed)
				{
					thrts.Network.GameNetwork.Instance.WriteLogLine("VSOnlineSelectConnecting.OnConnectAsHost()", "Connect Failed.");

					this.RemoveDelegate();
				}
			}
		}

		/// <summary>
		/// A host instance finishes its work inside Start and must not run as a scene, so this
		/// throws; a client that failed before its first update removes itself.
		/// </summary>
		public override void OnFirstUpdate()
		{
			if (IsHost)
			{
                throw new Exception();
			}

			if (this.State != VSOnlineSelectConnecting.NetworkState.Connected &&
                this.State != VSOnlineSelectConnecting.NetworkState.Connecting)
			{
				this.BeVanished();
			}
		}
		/// <summary>
		/// Polled every frame, so a client switches scenes within one frame of OnConnect setting
		/// Connected.
		/// </summary>
		public override void OnUpdating()
		{
			if (this.State == VSOnlineSelectConnecting.NetworkState.Connected)
			{
				this.BeVanished();
				Core.AddScene(this.nextScene);
			}
		}
		public override void OnUpdated()
		{
		}

		/// <summary>
		/// Each branch must match exactly the handlers its constructor subscribed; a handler added
		/// there must be removed here too.
		/// </summary>
		private void RemoveDelegate()
		{
			if (IsHost)
			{
				thrts.Network.GameNetwork.Instance.GetInitData -= this.nextScene.GetNetworkInitData;
                thrts.Network.GameNetwork.Instance.OnConnect -= this.OnConnectAsHost;
                thrts.Network.GameNetwork.Instance.OnInit -= this.nextScene.OnNetworkInit;
                thrts.Network.GameNetwork.Instance.OnRemoveClient -= this.nextScene.OnRemovingClient;
                thrts.Network.GameNetwork.Instance.OnDisconnect -= this.nextScene.OnDisconnect;
                thrts.Network.GameNetwork.Instance.OnTimeoutClients -= this.nextScene.OnTimeout;
                thrts.Network.GameNetwork.Instance.OnInitRequest -= this.nextScene.OnInitRequest;
                thrts.Network.GameNetwork.Instance.GetInitRequestData -= this.nextScene.GetInitRequestData;
			}
			else
			{
                thrts.Network.GameNetwork.Instance.OnConnect -= this.OnConnect;
                thrts.Network.GameNetwork.Instance.OnInit -= this.nextScene.OnNetworkInit;
                thrts.Network.GameNetwork.Instance.OnRemoveClient -= this.nextScene.OnRemovingClient;
                thrts.Network.GameNetwork.Instance.OnDisconnect -= this.nextScene.OnDisconnect;
                thrts.Network.GameNetwork.Instance.GetInitRequestData -= this.nextScene.GetInitRequestData;
			}
		}

		/// <summary>
		/// Has effect only while Connecting; after Connected or Failed it does nothing.
		/// </summary>
		public void Stop()
		{
			if (this.State == (VSOnlineSelectConnecting.NetworkState.Connecting))
			{
				if (this.IsHost)
				{
					thrts.Network.GameNetwork.Instance.StopIfHost();
				}
				else
				{
					thrts.Network.GameNetwork.Instance.Stop();
				}

				this.State = NetworkState.Failed; ;
				this.FailedReason = VSOnlineSelectConnecting.FailedReasonType.Stopped;
				this.RemoveDelegate();
			}
		}

		public enum FailedReasonType
		{
			Unknown,
			PortIsUsed,

			PortUnReachable,

			Timeout,

			Stopped
		}

		/// <summary>
		/// Connecting is the first member, so it is the default value of an unassigned State.
		/// </summary>
		public enum NetworkState
		{
			Connecting,
			Connected,
			Failed
		}
	}
}
