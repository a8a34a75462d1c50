/*
 * Runs a TCP relay server that accepts clients, checks their keys and IDs, and forwards each
 * client's data to all the other clients in lock-step rounds. A transaction thread posts accepts,
 * pulls one received buffer per client into recivData and removes dead clients. An update thread
 * builds the round's control messages in extData, opens a round with collectStartEvent and waits
 * on collectCompleteEvent until every client has delivered or the timeout ends the server. All
 * client collections are shared by both threads and by socket callbacks under clientsLock. A
 * three-state lag cycle (None, Waiting, Resuming) stores per-round snapshots and replays them to
 * clients when they resume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;

namespace ConnectLayer
{
    /// <summary>
    /// The server owns two threads, started together by StartListening and stopped together by
    /// Stop; everything that touches clients, newClients or the per-round sets must hold
    /// clientsLock.
    /// </summary>
    public class TransTcpServer : TransportTcp
    {
        // スレッド
        private Thread transThread;
        private Thread updateThread;

        // スレッドの状態
        public bool IsRunning { get; private set; }
        public int MaxReconnectingWait { get; private set; }

        // クライアントリストのロック
        private object sckLock = new object();
        /// <summary>
        /// sckLock guards the listening socket and the accept callbacks; clientsLock guards every
        /// client list and per-round set. OnAcceptRequest takes clientsLock while holding sckLock,
        /// so nothing should take them in the opposite order. Monitor locks are reentrant, so
        /// helpers that lock clientsLock again can be called from code already inside it.
        /// </summary>
        private object clientsLock = new object();

        // サーバ情報
        private int maxClients = -1;
        /// <summary>
        /// Moves Disconnect → Listening when StartListening succeeds, Listening → Connectiong while
        /// an accept is handled and back to Listening afterwards, and Connected after
        /// StopListening.
        /// </summary>
        public ServerState State { get; private set; }
        /// <summary>
        /// Milliseconds that Update waits in the None state for every client to deliver its buffer;
        /// missing it stops the server.
        /// </summary>
        public int ClientTimeout { get; set; }
        /// <summary>
        /// Lag-handling phase of the round loop; Update advances it None → Waiting → Resuming →
        /// None whenever CreateCommonData sets its change flag.
        /// </summary>
        private WaitTimeOutState timeoutState = WaitTimeOutState.None;

        // 切断から復帰までのクライアントIDの抽出に使用
        private HashSet<int> waitingClientIDs = new HashSet<int>();
        /// <summary>
        /// waitingClientIDs collects clients that reported StartWait, and resumeReadyClientIDs
        /// those that reported RecoverReady; CreateCommonData compares both against the active
        /// clients to decide when to leave Waiting and Resuming.
        /// </summary>
        private HashSet<int> resumeReadyClientIDs = new HashSet<int>();

        // トランザクションスレッドのイベント
        private ManualResetEvent listenEvent = new ManualResetEvent(false);
        private ManualResetEvent addNewClientEvent = new ManualResetEvent(false);
        private ManualResetEvent recvBufEvent = new ManualResetEvent(false);
        private ManualResetEvent collectStartEvent = new ManualResetEvent(false);
        private ManualResetEvent collectCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Handles TransThread waits on, so it wakes early when an accept can be posted or a client
        /// has received data.
        /// </summary>
        private ManualResetEvent[] manualEvents;

        // クライアント情報
        public int HostID { get; private set; }
        /// <summary>
        /// IDs of every accepted client, pending or active; used to reject duplicate IDs on accept
        /// and to check IDs on reconnect.
        /// </summary>
        private HashSet<int> clientIDs = new HashSet<int>();
        /// <summary>
        /// Accepted but not yet started clients, filled by the accept callbacks and drained by
        /// RegistNewClients.
        /// </summary>
        private LinkedList<InternalTcpClient> newClients = new LinkedList<InternalTcpClient>();
        /// <summary>
        /// Clients started since the last round; CreateCommonData announces them once in an
        /// AddClient message and then clears the list.
        /// </summary>
        private List<InternalTcpClient> genuineNewClients = new List<InternalTcpClient>();
        private LinkedList<InternalTcpClient> clients = new LinkedList<InternalTcpClient>();
        /// <summary>
        /// Addresses with one offence; a second offence moves the address to blackLists.
        /// </summary>
        private HashSet<IPAddress> blackListCandedates = new HashSet<IPAddress>();
        /// <summary>
        /// Addresses whose new connections OnAcceptRequest rejects.
        /// </summary>
        private HashSet<IPAddress> blackLists = new HashSet<IPAddress>();

        // クライアントとの通信用バッファ
        private Dictionary<int, List<List<Data>>> timeoutBuffer = new Dictionary<int, List<List<Data>>>();
        private Dictionary<int, List<DataCarrier>> exchangeBuffer = new Dictionary<int, List<DataCarrier>>();
        /// <summary>
        /// IDs removed since the last round; CreateCommonData announces them in a DelClient message
        /// and then clears the set, and until then they are skipped by collection and exchange.
        /// </summary>
        private HashSet<int> removedClientIDs = new HashSet<int>();
        /// <summary>
        /// Clients already sent their exchange buffer in the current round, so CollectBuffer sends
        /// to each at most once per round.
        /// </summary>
        private HashSet<int> sentClientIDs = new HashSet<int>();
        /// <summary>
        /// Clients queued for removal; kept apart so the lists are not changed while they are being
        /// enumerated.
        /// </summary>
        private HashSet<InternalTcpClient> removeClients = new HashSet<InternalTcpClient>();
        /// <summary>
        /// Clients whose buffer has been accepted this round; a client in this set is not read
        /// again until Update clears it.
        /// </summary>
        private HashSet<InternalTcpClient> receivedClients = new HashSet<InternalTcpClient>();
        /// <summary>
        /// This round's data per sender ID; a SortedDictionary, so relayed data is always
        /// concatenated in ascending sender ID order.
        /// </summary>
        IDictionary<int, List<Data>> recivData = new SortedDictionary<int, List<Data>>();
        /// <summary>
        /// Server-made control messages (AddClient, DelClient, lag state, RTTs) added to every
        /// exchange buffer of the round.
        /// </summary>
        List<Data> extData = new List<Data>();
        List<Byte> tmpBuf = new List<byte>();

        // ログ
        public bool PrintDebug { get; set; }

        public AuthConnectEventHandler AuthConnectEventHandler { get; set; }
        public AuthConnectEventHandler AuthReconnectEventHandler { get; set; }

        /// <summary>
        /// Counts pending clients too, so a client still waiting for RegistNewClients already takes
        /// a slot.
        /// </summary>
        public int ClientCount
        {
            get
            {
                lock (clientsLock) return clients.Count + newClients.Count;
            }
        }

        /// <summary>
        /// With maxClients 8, seven active clients and one pending one give 8 &gt;= 8, so the next
        /// accept is refused.
        /// </summary>
        public bool IsMaxClient
        {
            get
            {
                lock (clientsLock) return clients.Count + newClients.Count >= maxClients;
            }
        }

        /// <summary>
        /// Only sets configuration; no socket or thread exists until StartListening. maxClients
        /// below 1 throws after the fields are set, and HostID -1 lets the first client that
        /// connects become host.
        /// </summary>
        public TransTcpServer(int port = 37564, int maxClients = 8, int hostID = -1, bool showDebug = false)
        {
            IsRunning = false;
            this.port = port;

            this.maxClients = maxClients;
            this.PrintDebug = showDebug;
            if (this.maxClients < 1) throw new ArgumentOutOfRangeException();
            this.HostID = hostID;

            this.State = ServerState.Disconnect;
            this.ClientTimeout = 20000;
            this.MaxReconnectingWait = 120000;

            timeoutState = WaitTimeOutState.None;

            this.AuthConnectEventHandler = null;

            // Must be built after the events exist; TransThread waits on this array every loop.
            manualEvents = new ManualResetEvent[] { listenEvent, recvBufEvent };
        }

        public override void FlushLog()
        {
        }


        /// <summary>
        /// Queues the client and signals addNewClientEvent so RegistNewClients, called from Update,
        /// starts it on the next round; returns false only for null.
        /// </summary>
        private bool AddNewClient(InternalTcpClient client)
        {
            if (client == null) return false;

            lock (clientsLock)
            {
                newClients.AddLast(client);
                clientIDs.Add(client.ID);
                addNewClientEvent.Set();
            }

            return true;
        }

        /// <summary>
        /// Locking variant of RemoveClientWithoutLock. The successor is the first remaining entry
        /// of clients, which is the earliest started client, not the smallest ID.
        /// </summary>
        private bool RemoveClient(InternalTcpClient client)
        {
            if (client == null) return false;

            int minID = 0;

            lock (clientsLock)
            {
                if (!removedClientIDs.Contains(client.ID)) removedClientIDs.Add(client.ID);
                clientIDs.Remove(client.ID);
                if (clients.Contains(client)) clients.Remove(client);
                if (newClients.Contains(client)) newClients.Remove(client);
                client.Stop();

                // 削除対象のクライアントがホストだったらホストを変える
                InternalTcpClient minClient = clients.FirstOrDefault();
                if (minClient != null)
                {
                    // minID stays 0 when no other client remains, which below means no successor.
                    if (minClient.ID != client.ID) minID = minClient.ID;
                }
            }

            // SetHost and Stop are called after the lock is released; if the removed client was
            // host and no successor was found, the whole server stops.
            if (client.ID == HostID)
            {
                if (minID != 0) SetHost(minID);
                else Stop();
            }

            return true;
        }

        /// <summary>
        /// Caller must already hold clientsLock. Marks the ID for the DelClient announcement, drops
        /// it from every list, stops the client and, if it was host, hands the host role to the
        /// first remaining client or stops the server when none is left.
        /// </summary>
        private bool RemoveClientWithoutLock(InternalTcpClient client)
        {
            if (client == null) return false;

            if (!removedClientIDs.Contains(client.ID)) removedClientIDs.Add(client.ID);
            clientIDs.Remove(client.ID);
            if (clients.Contains(client)) clients.Remove(client);
            if (newClients.Contains(client)) newClients.Remove(client);
            client.Stop();

            // 削除対象のクライアントがホストだったらホストを変える
            if (client.ID != HostID)
            {
                return true;
            }

            InternalTcpClient minClient = clients.FirstOrDefault();
            if (minClient == null || minClient.ID == client.ID)
            {
                Stop();
                return true;
            }
            SetHost(minClient.ID);

            return true;
        }

        /// <summary>
        /// Starts a pending client and makes it active; the connection is checked before and after
        /// Start, and only a client still connected is appended to clients, so join order decides
        /// host succession.
        /// </summary>
        private bool InitClient(InternalTcpClient client)
        {
            if (!client.IsConnected) return false;

            client.appendLinkedClient(client.ID, client.IPAddress.Address);
            client.Start();
            if (!client.IsConnected) return false;

            lock (clientsLock)
            {
                clients.AddLast(client);

                // 入退室ログを取る
                WriteLine("Server : Apply New Client {0}", client.ID);
            }

            return true;
        }

        /// <summary>
        /// Returns true without sending anything; relaying is done through the round loop instead.
        /// </summary>
        public override bool SentData(TransType type, byte[] data, int clientID = -1)
        {
            return true;
        }

        public override bool SendOperation(Data data, int clientID = -1)
        {
            return true;
        }

        /// ------------
        /// 受信バッファにデータが来たイベントをセットします
        /// TransTcpClientから呼ぶ想定
        /// ------------
        public void SetRecvBufferEvent()
        {
            // Setting recvBufEvent wakes TransThread from WaitAny and lets CollectBuffer run for
            // this round.
            lock (clientsLock)
            {
                recvBufEvent.Set();
            }
        }


        /// ------------
        /// 各クライアントの受信バッファから中身を取得して
        /// 各クライアントの送信バッファに送ります
        /// いくつかのクライアントから受信バッファに来るのを待ってから送るので時間がかかる場合があります
        /// ホストによる制御用バッファの処理もここで行います
        /// ------------
        private void CollectBuffer()
        {
            // Runs on TransThread. It does work only while a round is open (collectStartEvent, set
            // by Update) and some client has signalled received data (recvBufEvent); each call
            // reads at most one buffer per client.
            if (!IsRunning) return;
            if (!collectStartEvent.WaitOne(10)) return;
            if (!recvBufEvent.WaitOne(0)) return;

            lock (clientsLock)
            {
                // Checked again inside the lock because Update or CheckClients may have changed
                // the events between the unlocked checks and taking the lock.
                if (!collectStartEvent.WaitOne(0)) return;
                if (!recvBufEvent.WaitOne(0)) return;

                // Clients already heard from this round, already removed or already queued for
                // removal are skipped, so each client contributes one buffer per round.
                foreach (var client in clients)
                {
                    if (receivedClients.Contains(client)) continue;
                    if (removedClientIDs.Contains(client.ID)) continue;
                    if (removeClients.Contains(client)) continue;
                    // A dropped connection is queued and removed after the loop, since removing
                    // here would change clients during enumeration.
                    if (!client.IsConnected)
                    {
                        removeClients.Add(client);
                        continue;
                    }

                    // Checks each Data from this client and files it. A null item makes its
                    // address a blacklist candidate; a wrong FromID bans the address at once;
                    // either way the client is queued for removal and false tells the caller to
                    // discard the whole buffer.
                    Func<Data, bool> checkFunc = data =>
                    {
                        if (data == null)
                        {
                            sentBlackList(client.IPAddress);
                            removeClients.Add(client);
                            return false;
                        }

                        // クライアントIDが嘘
                        if (data.FromID != client.ID)
                        {
                            sentBlackList(client.IPAddress, true);
                            removeClients.Add(client);
                            return false;
                        }

                        // ラグに伴う通知が来たので貯めておく
                        if (data.DType == DataType.StartWait) AddWaitingClients(data.FromID);
                        // StartWait is recorded and then still stored below like normal data;
                        // RecoverReady is only recorded, and RecoverEnd is dropped.
                        if (data.DType == DataType.RecoverReady)
                        {
                            AddResumeReadyClients(data.FromID);
                        }
                        // ラグに伴う補正中以外でのみデータを追加する
                        else if (data.DType != DataType.RecoverEnd)
                        {
                            // A new list is created for each sender each round, so lists already
                            // copied into timeoutBuffer are not touched when recivData is cleared.
                            if (!recivData.ContainsKey(client.ID))
                            {
                                recivData.Add(client.ID, new List<Data>());
                            }
                            recivData[client.ID].Add(data);
                        }

                        return true;
                    };

                    // Only the oldest queued buffer is taken; any later ones wait for following
                    // rounds.
                    if (client.GetReceivedQueueCount() > 0)
                    {
                        var stackBuf = client.PopRecievedQueue();
                        // An empty buffer counts as a protocol offence: the address becomes a
                        // blacklist candidate and the client is removed.
                        if (stackBuf.AvailableSize <= 0)
                        {
                            sentBlackList(client.IPAddress);
                            removeClients.Add(client);
                        }
                        else
                        {
                            // A buffer of any type other than Data or DataArray is discarded
                            // without marking the client as received, so the round keeps waiting
                            // for it.
                            if (BufferController.GetBufferType(stackBuf) == BufferType.Data)
                            {
                                var data = BufferController.ResumeData(stackBuf) as Data;
                                if (!checkFunc(data)) { stackBuf.Discard(); continue; }
                                receivedClients.Add(client);
                            }
                            // For an array, the first failed item stops the check; items already
                            // filed by checkFunc before it stay in recivData.
                            if (BufferController.GetBufferType(stackBuf) == BufferType.DataArray)
                            {
                                var dataArray = BufferController.ResumeData(stackBuf) as List<Data>;
                                var checkFlag = true;
                                foreach (var data in dataArray)
                                {
                                    if (!checkFunc(data))
                                    {
                                        checkFlag = false;
                                        break;
                                    }
                                }
                                if (!checkFlag) { stackBuf.Discard(); continue; }
                                receivedClients.Add(client);
                            }
                        }
                        stackBuf.Discard();
                    }
                }


                // Second phase of removal, done after enumeration of clients has ended.
                foreach (var client in removeClients)
                {
                    RemoveClientWithoutLock(client);
                }
                removeClients.Clear();

                // Reset so TransThread sleeps until the next OnReceiveComplete or CheckClients
                // signal.
                recvBufEvent.Reset();

                // A client gets its buffer as soon as all other clients have delivered, even if
                // its own buffer has not come yet. With A, B and C where only B and C have
                // delivered, A is sent B's and C's data now, while B and C wait for A.
                foreach (var client in clients)
                {
                    if (sentClientIDs.Contains(client.ID)) continue;

                    if (clients.All(i => ((i == client) || receivedClients.Contains(i) || removedClientIDs.Contains(i.ID))))
                    {
                        sentClientIDs.Add(client.ID);
                        ExchangeBufferWithoutLock(client);
                    }
                }

                // When every active client has delivered or been removed, Update is released and
                // no more reading happens until it opens the next round.
                if (clients.All(i => (receivedClients.Contains(i) || removedClientIDs.Contains(i.ID))))
                {
                    collectCompleteEvent.Set();
                    collectStartEvent.Reset();
                }
            }
        }


        /// ------------
        /// 無応答などでサーバから切断されたクライアントを削除します.
        /// リアルタイム性を損なわないように別途呼び出してるはずです
        /// ------------
        public void CheckClients()
        {
            // Runs on TransThread after CollectBuffer. Dropped clients are queued and then removed
            // in a second pass, and recvBufEvent is set so CollectBuffer re-checks whether the
            // round is now complete without them.
            if (!IsRunning) return;

            lock (clientsLock)
            {
                // 生存確認
                foreach (var client in clients)
                {
                    if (!removeClients.Contains(client))
                    {
                        if (!client.IsConnected)
                        {
                            removeClients.Add(client);
                            recvBufEvent.Set();
                        }
                    }
                }

                // 接続中のクライアントでデータを送れなかったクライアントを切断＆削除
                foreach (var client in removeClients)
                {
                    RemoveClientWithoutLock(client);
                }
                removeClients.Clear();

                // Any is checked first because All is true for an empty list; the server stops
                // only when clients remain and all of them are marked removed.
                if (clients.Any())
                {
                    if (clients.All(i => removedClientIDs.Contains(i.ID)))
                    {
                        Stop();
                    }
                }
            }
        }


        /// <summary>
        /// Waits up to wait milliseconds for AddNewClient's signal, then starts every pending
        /// client; returns false when nothing was pending in that time.
        /// </summary>
        public bool RegistNewClients(int wait = 0)
        {
            if (!addNewClientEvent.WaitOne(wait)) return false;

            lock (clientsLock)
            {
                // Reset inside the lock, so a client queued after this point signals again for the
                // next call.
                addNewClientEvent.Reset();

                foreach (var addClient in newClients)
                {
                    // Connected clients are started, announced next round through
                    // genuineNewClients, and recvBufEvent is set so the open collection notices
                    // the new member.
                    if (addClient.IsConnected)
                    {
                        InitClient(addClient);
                        recvBufEvent.Set();

                        genuineNewClients.Add(addClient);

                        // ラグ補正中だったらメッセージ送信去れてないので足しておく
                        if (timeoutState != WaitTimeOutState.None)
                        {
                            // During lag handling a joining client never sent StartWait or
                            // RecoverReady, so it is marked as both to keep it from holding the
                            // phase back.
                            AddWaitingClients(addClient.ID);
                            AddResumeReadyClients(addClient.ID);
                        }
                    }
                    else
                    {
                        // A client that dropped before being started is stopped and its ID freed
                        // for reuse.
                        addClient.Stop();
                        clientIDs.Remove(addClient.ID);
                    }
                }
                newClients.Clear();
            }

            return true;
        }


        /// <summary>
        /// Runs one round on UpdateThread: starts pending clients, builds extData, opens
        /// collection, waits for it to finish, advances the lag state and stores Waiting snapshots.
        /// Returns false when the server has stopped or a round timed out.
        /// </summary>
        public override bool Update(bool waitReceive = true)
        {
            bool timeoutFlag;
            bool changeStateFlag = false;
            var exchangeBuffer = new List<Data>();

            switch (timeoutState)
            {
            case WaitTimeOutState.None:
                // クライアント接続初期待機
                if (clients.Count() < 1)
                {
                    // With no active clients, the round waits up to 30 ms for a first client and
                    // returns true without doing anything if none arrives.
                    if (!RegistNewClients(30)) return true;
                }
                else
                {
                    RegistNewClients(0);
                }

                // extData is built before the round opens, so removals found during this round's
                // collection are announced in the next one.
                CreateCommonData(ref changeStateFlag);
                // These per-round sets are cleared only here, before collectStartEvent is set,
                // because CollectBuffer reads them as soon as the round opens.
                receivedClients.Clear();
                sentClientIDs.Clear();
                recivData.Clear();
                collectStartEvent.Set();
                // Waits up to ClientTimeout ms (20000 by default); Stop also sets this event, so a
                // stop ends the wait at once.
                collectCompleteEvent.WaitOne(ClientTimeout);
                break;
            // -------
            default:
                // In Waiting and Resuming the wait is only 60 ms and sentClientIDs is not cleared,
                // so clients already sent to are not sent to again in these rounds.
                CreateCommonData(ref changeStateFlag);
                receivedClients.Clear();
                recivData.Clear();

                collectStartEvent.Set();
                collectCompleteEvent.WaitOne(60);

                break;
            }

            if (!IsRunning) return false;

            lock (clientsLock)
            {
                // Checked again after taking the lock because Stop may have run while this thread
                // waited for it.
                if (!IsRunning) return false;

                // A round that did not complete in time stops the whole server rather than
                // skipping the slow client.
                timeoutFlag = !collectCompleteEvent.WaitOne(0);
                collectStartEvent.Reset();
                collectCompleteEvent.Reset();

                if (timeoutFlag)
                {
                    Stop();
                    return false;
                }

                foreach (var client in clients)
                {
                    // 再開するデータを送る
                    if (changeStateFlag && timeoutState == WaitTimeOutState.Resuming)
                    {
                        // Replays stored snapshots, one send per snapshot index, from every other
                        // client that has that many. With A holding [a0, a1] and B holding [b0], C
                        // receives a0+b0 then a1, and A receives b0 then an empty array. LINQ Max
                        // needs timeoutBuffer to hold at least one entry here.
                        for (int i = 0; i < timeoutBuffer.Max(o => o.Value.Count); i++)
                        {
                            foreach (var data in timeoutBuffer.Where(o => o.Key != client.ID && o.Value.Count > i))
                            {
                                var dataList = data.Value[i];
                                exchangeBuffer.AddRange(dataList);
                            }
                            client.Send(BufferController.CreateDataArray(exchangeBuffer));
                            exchangeBuffer.Clear();
                        }

                    }
                }
            }

            // changeStateFlag is only set by CreateCommonData, when Waiting sees every client
            // waiting or Resuming sees every client ready.
            if (changeStateFlag)
            {
                changeStateFlag = false;
                switch (timeoutState)
                {
                case WaitTimeOutState.None:
                    timeoutState = WaitTimeOutState.Waiting;
                    break;
                case WaitTimeOutState.Waiting:
                    timeoutState = WaitTimeOutState.Resuming;
                    break;
                case WaitTimeOutState.Resuming:
                    timeoutState = WaitTimeOutState.None;
                    break;
                }
            }

            // While Waiting, each round's data from clients that have not yet reported StartWait
            // is kept as one snapshot per sender for the later replay.
            if (timeoutState == WaitTimeOutState.Waiting)
            {
                foreach (var bufKeyVal in recivData.Where(i => !waitingClientIDs.Contains(i.Key)))
                {
                    if (!timeoutBuffer.ContainsKey(bufKeyVal.Key))
                    {
                        timeoutBuffer.Add(bufKeyVal.Key, new List<List<Data>>());
                    }
                    timeoutBuffer[bufKeyVal.Key].Add(bufKeyVal.Value);
                }
            }

            return true;
        }


        /// <summary>
        /// Fills extData for the round under clientsLock; every message uses sender ID -1 and
        /// integers are written by BitConverter in the machine's byte order. Sets changeStateFlag
        /// when a lag phase is complete and stops the server once every client has gone.
        /// </summary>
        private void CreateCommonData(ref bool changeStateFlag)
        {
            var buf = new List<byte>();

            lock (clientsLock)
            {
                extData.Clear();

                // With no active or new clients, extData is left empty and removedClientIDs is not
                // cleared.
                if (clients.Count() + genuineNewClients.Count() < 1) return;
                // ------
                if (genuineNewClients.Count() > 0)
                {
                    // AddClient layout is count, then an int ID and a long address per client: two
                    // new clients give 4 + 2 × 12 = 28 bytes.
                    buf.AddRange(BitConverter.GetBytes(genuineNewClients.Count));
                    foreach (var client in genuineNewClients)
                    {
                        buf.AddRange(BitConverter.GetBytes(client.ID));
                        long addr = client.IPAddress.Address;
                        buf.AddRange(BitConverter.GetBytes(addr));
                    }
                    extData.Add(new DataCarrier(-1, DataType.AddClient, buf.ToArray()));
                    buf.Clear();
                    genuineNewClients.Clear();
                }
                // ------
                if (removedClientIDs.Count() > 0)
                {
                    // DelClient layout is count followed by one int ID per removed client, 4 + 4n
                    // bytes.
                    var delBuf = new List<byte>();
                    delBuf = new List<byte>();
                    delBuf.AddRange(BitConverter.GetBytes(removedClientIDs.Count));
                    foreach (var id in removedClientIDs)
                    {
                        delBuf.AddRange(BitConverter.GetBytes(id));
                    }
                    extData.Add(new DataCarrier(-1, DataType.DelClient, delBuf.ToArray()));
                }
                // ------
                if (timeoutState == WaitTimeOutState.Waiting)
                {
                    // Lists clients that have not yet reported StartWait. The query is lazy and is
                    // evaluated again by each Count and the foreach, all inside the same lock.
                    var checkingClient = from i in clients
                                         where removedClientIDs.Contains(i.ID) || !waitingClientIDs.Contains(i.ID)
                                         select i;
                    buf.AddRange(BitConverter.GetBytes(checkingClient.Count()));
                    foreach (var client in checkingClient)
                    {
                        buf.AddRange(BitConverter.GetBytes(client.ID));
                    }

                    extData.Add(new DataCarrier(-1, DataType.TimeoutedClients, buf.ToArray()));
                    buf.Clear();
                    // Once no client is still outstanding, Update moves from Waiting to Resuming.
                    if (checkingClient.Count() == 0)
                    {
                        changeStateFlag = true;
                    }
                }
                else if (timeoutState == WaitTimeOutState.Resuming)
                {
                    // ResumeTimeout is sent only after all active clients reported RecoverReady;
                    // its payload is the largest snapshot count, then the ready count and IDs, and
                    // Update moves back to None.
                    if (clients.All(i => removedClientIDs.Contains(i.ID) || resumeReadyClientIDs.Contains(i.ID)))
                    {
                        buf.AddRange(BitConverter.GetBytes(timeoutBuffer.Max(i => i.Value.Count)));
                        buf.AddRange(BitConverter.GetBytes(resumeReadyClientIDs.Count));
                        foreach (var id in resumeReadyClientIDs)
                        {
                            buf.AddRange(BitConverter.GetBytes(id));
                        }

                        extData.Add(new DataCarrier(-1, DataType.ResumeTimeout, buf.ToArray()));
                        buf.Clear();
                        changeStateFlag = true;
                    }
                }

                // RTT情報を送る
                var rttBuffer = new List<byte>();
                // ClientRTTs layout is count, then an int ID and an int averaged RTT per client;
                // clients that are not InternalTcpClientForServer report 0.
                rttBuffer = new List<byte>();
                rttBuffer.AddRange(BitConverter.GetBytes(clients.Count));
                foreach (var client in clients)
                {
                    var cl = client as InternalTcpClientForServer;
                    rttBuffer.AddRange(BitConverter.GetBytes(client.ID));
                    int rttVal = 0;
                    if (cl != null) rttVal = cl.RTTTime;
                    rttBuffer.AddRange(BitConverter.GetBytes(rttVal));
                }
                extData.Add(new DataCarrier(-1, DataType.ClientRTTs, rttBuffer.ToArray()));

                // Removals that leave no active client end the server.
                if (removedClientIDs.Count() > 0 && clients.Count() < 1)
                {
                    Stop();
                }

                // 処理した削除予約クライアントの予約を消す
                removedClientIDs.Clear();
            }
        }

        /// <summary>
        /// Caller must hold clientsLock and CollectBuffer must have filled recivData. Sends one
        /// DataArray holding every other client's data followed by extData, and never the client's
        /// own data.
        /// </summary>
        private bool ExchangeBufferWithoutLock(InternalTcpClient client)
        {
            var exchangeBuffer = new List<Data>();

            if (removedClientIDs.Contains(client.ID)) return false;
            foreach (var pair in recivData)
            {
                if (pair.Key == client.ID) continue;
                foreach (var data in pair.Value)
                {
                    // Load items with an empty buffer are not relayed; every other item is.
                    if (data.DType != DataType.Load || data.Buffer.Length > 0)
                    {
                        exchangeBuffer.Add(data);
                    }
                }
            }
            exchangeBuffer.AddRange(extData);

            client.Send(BufferController.CreateDataArray(exchangeBuffer));
            exchangeBuffer.Clear();

            return true;
        }

        /// ------------
        /// 各クライアントの送信バッファに送ります
        /// 受信バッファに来ているかに拠らず送信オペレーションを送ることがあります
        /// ------------
        private void ExchangeBuffers()
        {
            // The three flags start false and are not changed before they are read, so the
            // branches below follow timeoutState and waitingClientIDs only. Ends by clearing the
            // per-round state and opening the next collection with collectStartEvent.
            var timeoutFlag = false;
            var resumeFlag = false;
            bool localTimeout = false;
            var exchangeBuffer = new List<Data>();

            if (!IsRunning) return;


            lock (clientsLock)
            {
                collectCompleteEvent.Reset();

                foreach (var client in clients)
                {
                    if (removedClientIDs.Contains(client.ID)) continue;

                    // In None every non-removed client is sent; otherwise only clients that
                    // reported StartWait get data, and only from senders that also reported it.
                    if (timeoutFlag || localTimeout || timeoutState == WaitTimeOutState.None || waitingClientIDs.Contains(client.ID))
                    {
                        if (timeoutState == WaitTimeOutState.None || localTimeout || waitingClientIDs.Contains(client.ID))
                        {
                            if (!timeoutFlag)
                            {
                                var selectRecivData = from i in recivData
                                                      where timeoutState == WaitTimeOutState.None || localTimeout || waitingClientIDs.Contains(i.Key)
                                                      select i;
                                foreach (var pair in selectRecivData)
                                {
                                    if (pair.Key == client.ID) continue;
                                    foreach (var data in pair.Value)
                                    {
                                        if (data.DType != DataType.Load || data.Buffer.Length > 0)
                                        {
                                            exchangeBuffer.Add(data);
                                        }
                                    }
                                }
                            }
                            exchangeBuffer.AddRange(extData);

                            client.Send(BufferController.CreateDataArray(exchangeBuffer));
                            exchangeBuffer.Clear();
                        }



                        // resumeReadyClientsの取得を開始したらここに入る
                        if (resumeFlag && timeoutState == WaitTimeOutState.Resuming)
                        {
                            // 各タイムアウト時点の受信データバッファを送る
                            for (int i = 0; i < timeoutBuffer.Max(o => o.Value.Count); i++)
                            {
                                foreach (var data in timeoutBuffer.Where(o => o.Key != client.ID && o.Value.Count > i))
                                {
                                    var dataList = data.Value[i];
                                    exchangeBuffer.AddRange(dataList);
                                }
                                client.Send(BufferController.CreateDataArray(exchangeBuffer));
                                exchangeBuffer.Clear();
                            }

                        }
                    }
                }


                // Uses the same None → Waiting → Resuming → None order as Update.
                if (resumeFlag)
                {
                    resumeFlag = false;
                    if (timeoutFlag)
                    {
                        timeoutState = WaitTimeOutState.Waiting;
                    }
                    else
                    {
                        switch (timeoutState)
                        {
                        case WaitTimeOutState.None:
                            timeoutState = WaitTimeOutState.Waiting;
                            break;
                        case WaitTimeOutState.Waiting:
                            timeoutState = WaitTimeOutState.Resuming;
                            break;
                        case WaitTimeOutState.Resuming:
                            timeoutState = WaitTimeOutState.None;
                            break;
                        }
                    }

                }

                // Same snapshot storage as Update while Waiting.
                if (timeoutState == WaitTimeOutState.Waiting)
                {
                    var selectData = from i in recivData where !waitingClientIDs.Contains(i.Key) select i;
                    foreach (var bufKeyVal in selectData)
                    {
                        if (!timeoutBuffer.ContainsKey(bufKeyVal.Key))
                        {
                            timeoutBuffer.Add(bufKeyVal.Key, new List<List<Data>>());
                        }
                        timeoutBuffer[bufKeyVal.Key].Add(bufKeyVal.Value);
                    }
                }


                if (removedClientIDs.Count() > 0 && clients.Count() < 1)
                {
                    Stop();
                }
                // 処理した削除予約クライアントの予約を消す
                removedClientIDs.Clear();

                // Clears what Update would clear before the next collection, then opens it.
                receivedClients.Clear();
                genuineNewClients.Clear();
                recivData.Clear();

                collectStartEvent.Set();
            }

        }

        public bool UpdateAtReconnecting()
        {
            if (timeoutState != WaitTimeOutState.None) return true;

            return true;
        }


        /// <summary>
        /// A port in 1–65535 replaces the stored port; otherwise the stored port must be valid or
        /// false is returned. An existing socket is closed first, so calling this again rebinds,
        /// and the threads are started only if they are not already running.
        /// </summary>
        public bool StartListening(int aPort = 37564)
        {
            // tcp受信待機
            if (aPort > 0 && aPort < 65536) this.port = aPort;
            else if (port <= 0 || port >= 65536) return false;

            lock (sckLock)
            {
                try
                {
                    if (socket != null) socket.Close();
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    WriteLine("Server : Socket Listen Port = {0}", this.port);
                    socket.Bind(new IPEndPoint(IPAddress.Any, this.port));
                    WriteLine("Server : Socket Bind");
                    // Backlog of 10 pending connections; accepts are posted one at a time by
                    // TransThread.
                    socket.Listen(10);
                    changeToListenState();
                    // Lets TransThread post the first BeginAccept.
                    listenEvent.Set();

                    // IsRunning is set before the threads start because both loops exit as soon as
                    // they see it false.
                    if (!IsRunning)
                    {
                        collectStartEvent.Reset();
                        collectCompleteEvent.Reset();

                        transThread = new System.Threading.Thread(TransThread);
                        updateThread = new System.Threading.Thread(UpdateThread);
                        IsRunning = true;
                        transThread.Start();
                        updateThread.Start();
                        listenEvent.Set();
                    }

                    WriteLine("Server : Start Listening");
                }
                catch (SocketException e)
                {
                    // Socket error 10048 means the address is already in use; that returns false,
                    // while any other socket error is rethrown after the socket is closed.
                    StopListening();
                    // already in used
                    if (e.ErrorCode == 10048)
                    {
                        return false;
                    }
                    throw e;
                }

            }

            return true;
        }

        /// <summary>
        /// Closes the listening socket under sckLock; the null check lets this run after a failed
        /// or repeated start. State ends as Connected.
        /// </summary>
        private void StopListening()
        {
            lock (sckLock)
            {
                WriteLine("Server : Stop Listening");
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
            changeToIdleState();
        }

        /// <summary>
        /// Only signals shutdown: both thread loops end, TransThread then runs internalStop, and
        /// setting collectCompleteEvent releases an Update waiting for a round.
        /// </summary>
        public override void Stop()
        {
            IsRunning = false;

            collectCompleteEvent.Set();
        }

        /// <summary>
        /// Runs on TransThread after its loop ends. Each active and pending client is sent
        /// QuitServer as a special operation and stopped, and State is set to Disconnect last,
        /// after StopListening has set Connected.
        /// </summary>
        private void internalStop()
        {
            StopListening();

            lock (clientsLock)
            {
                foreach (var client in clients)
                {
                    if (client != null)
                    {
                        client.Send(BufferController.CreateData(new DataCarrier(-1, DataType.QuitServer, new Byte[0]), BufferType.SpecialOperation));
                        client.Stop();
                    }
                }
                foreach (var client in newClients)
                {
                    if (client != null)
                    {
                        client.Send(BufferController.CreateData(new DataCarrier(-1, DataType.QuitServer, new Byte[0]), BufferType.SpecialOperation));
                        client.Stop();
                    }
                }
                State = ServerState.Disconnect;
            }
        }

        private void changeToListenState()
        {
            State = ServerState.Listening;
        }
        private void changeToListenReconnectionState()
        {
            State = ServerState.ListenReconnection;
        }
        /// <summary>
        /// Sets Connected, which TransThread treats like an idle state and posts no accepts for.
        /// </summary>
        private void changeToIdleState()
        {
            State = ServerState.Connected;
        }

        /// ------------
        /// 無限ループによって, 途中でブロックされないようなスレッド関数内処理
        /// ------------
        public void UpdateThread()
        {
            // Every eleventh pass (the counter must exceed 10) sends RTT probes before the round;
            // Update itself does the blocking, so this loop does not sleep.
            int rttCalcCount = 0;
            while (IsRunning)
            {
                if (++rttCalcCount > 10)
                {
                    MeasureRTT();
                    rttCalcCount = 0;
                }

                Update();
            }

            rttCalcCount = 0;
        }

        /// ------------
        /// 無限ループによって, 途中でブロックされないようなスレッド関数内処理
        /// ------------
        public void TransThread()
        {
            // Loops until Stop: waits up to 30 ms for an event, posts an accept when listening,
            // then reads client buffers and removes dead clients. When the loop ends it shuts the
            // server down.
            while (IsRunning)
            {
                // State is read before the wait, so the switch acts on the state from the start of
                // this pass.
                var stateBuf = State;
                WaitHandle.WaitAny(manualEvents, 30);

                switch (stateBuf)
                {
                case ServerState.Listening:
                    // listenEvent is reset before BeginAccept and set again by OnAcceptRequest, so
                    // only one accept is pending at a time.
                    if (listenEvent.WaitOne(0))
                    {
                        listenEvent.Reset();
                        socket.BeginAccept(OnAcceptRequest, socket);
                    }
                    break;
                case ServerState.Connectiong:
                    break;
                case ServerState.Connected:
                    break;
                case ServerState.ListenReconnection:
                    break;
                }

                CollectBuffer();

                CheckClients();
            }

            internalStop();
        }

        /// <summary>
        /// Handles one connection under sckLock: checks state, blacklist, capacity and auth, reads
        /// the client's ID, assigns a new ID if needed, replies with the ID and the current member
        /// list, and queues the client. Any failure closes the socket, and the next accept is
        /// enabled in every case that passes the first check.
        /// </summary>
        private void OnAcceptRequest(IAsyncResult ar)
        {
            lock (sckLock)
            {
                // Ignores completions for a socket that has since been closed or replaced by
                // StartListening.
                if (socket == null || ar.AsyncState != socket) return;

                Socket client = socket.EndAccept(ar);
                TransTcpServer.InternalTcpClientForServer internalClient = null;
                try
                {
                    if (State != ServerState.Listening) throw (new Exception("Server : now state is " + State + "."));
                    State = ServerState.Connectiong;

                    lock (blackLists)
                    {
                        // The lock on blackLists matches sentBlackList, which may add addresses
                        // from the other threads.
                        if (blackLists.Contains(((IPEndPoint)client.RemoteEndPoint).Address))
                        {
                            throw new Exception("Server : Client IP was on the blacklist.");
                        }
                    }

                    if (IsMaxClient) throw new Exception("Server : Client was max loaded.");

                    // The built-in key check runs first; the optional AuthConnectEventHandler can
                    // only reject further.
                    if (!defaultAuthConnectHandler(client) || (AuthConnectEventHandler != null && !AuthConnectEventHandler(client)))
                    {
                        throw new Exception("Server : Denied. CanConnectEventHandler.");
                    }

                    lock (clientsLock)
                    {

                        // UserIDをクライアントから取得
                        var reciveID = new Byte[4];
                        // The client must send its 4-byte ID within one second; the timeout is
                        // then reset to 0, which means no timeout.
                        client.ReceiveTimeout = 1000;
                        client.Receive(reciveID, 4, SocketFlags.None);
                        client.ReceiveTimeout = 0;
                        int acceptId = BitConverter.ToInt32(reciveID, 0);

                        // When HostID was fixed in the constructor, the first client must carry
                        // that ID.
                        if (ClientCount == 0 && HostID != -1 && acceptId != HostID)
                        {
                            throw new Exception("Server : Denied, client " + acceptId.ToString("x8") + " is not host.");
                        }

                        // A requested ID of -1 or one already taken is replaced by a random ID.
                        // Positive random values are negated, so assigned IDs are zero or
                        // negative, and the loop repeats until the value is neither -1 nor taken.
                        if (acceptId == -1 || clientIDs.Contains(acceptId))
                        {
                            var tmp = new Byte[4];
                            var decided = -1;
                            var serviceProvider = new RNGCryptoServiceProvider();
                            while (decided == -1 || clientIDs.Contains(decided))
                            {
                                serviceProvider.GetBytes(tmp);
                                decided = BitConverter.ToInt32(tmp, 0);
                                if (decided > 0) decided *= -1;
                            }
                            acceptId = decided;
                        }

                        // UserIDをクライアントに返す プラス サーバにいるクライアントの情報
                        var tmpbuf = new Byte[4 + 4 + 12 * this.clients.Count];
                        {
                            // Reply layout is the assigned ID, the active client count, then an
                            // int ID and a long address per active client: with 2 clients, 4 + 4 +
                            // 2 × 12 = 32 bytes.
                            int count = 0;
                            BitConverter.GetBytes(acceptId).CopyTo(tmpbuf, count);
                            count += 4;
                            BitConverter.GetBytes(clients.Count()).CopyTo(tmpbuf, count);
                            count += 4;
                            foreach (var i in this.clients)
                            {
                                BitConverter.GetBytes(i.ID).CopyTo(tmpbuf, count);
                                count += 4;
                                BitConverter.GetBytes((long)i.IPAddress.Address).CopyTo(tmpbuf, count);
                                count += 8;
                            }
                        }
                        // When Key is -1, notifyData returns true without sending the reply.
                        if (!notifyData(client, tmpbuf))
                        {
                            throw new Exception("Server : Denied. Notify ClientID failed.");
                        }

                        // The first client, counting pending ones, becomes host.
                        if (ClientCount == 0) HostID = acceptId;
                        internalClient = new TransTcpServer.InternalTcpClientForServer(acceptId, client, this, ClientCount == 0);
                        internalClient.PrintsDebug = PrintDebug;
                        internalClient.Name = acceptId.ToString("X8") + " in server";
                        AddNewClient(internalClient);
                    }

                }
                catch (Exception e)
                {
                    // Shutdown and Close are each wrapped because the socket may already be closed
                    // or broken.
                    if (client != null)
                    {
                        try
                        {
                            client.Shutdown(SocketShutdown.Both);
                        }
                        catch (Exception) { }
                        try
                        {
                            client.Close();
                        }
                        catch (Exception) { }
                    }

                    if (internalClient != null)
                    {
                        // Only reached if the client object was built before the failure;
                        // RemoveClient also hands on the host role if needed.
                        RemoveClient(internalClient);
                    }

                    WriteLine(e.Message + "\n" + e.TargetSite + "\n" + e.StackTrace);
                }
            }

            // Runs after the lock is released, including after failures, so TransThread posts the
            // next accept; a completion ignored above returns early and does not reach it.
            listenEvent.Set();
            changeToListenState();
        }

        /// <summary>
        /// Accept callback for the ListenReconnection state. The ID comes from
        /// defaultAuthReconnectHandler, and the client is queued as a plain InternalTcpClient, so
        /// it reports RTT 0 and takes no host operations.
        /// </summary>
        private void OnReconnectRequest(IAsyncResult ar)
        {
            lock (sckLock)
            {
                if (State != ServerState.ListenReconnection) return;
                State = ServerState.Reconnectiong;

                // The completion is only processed while State is ListenReconnection; the state is
                // set back to it after success or refusal.
                Socket client = socket.EndAccept(ar);
                var retID = -1;
                if (!defaultAuthReconnectHandler(client, ref retID) || (AuthReconnectEventHandler != null && !AuthReconnectEventHandler(client)))
                {
                    try
                    {
                        client.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception) { }
                    try
                    {
                        client.Close();
                    }
                    catch (Exception) { }

                    State = ServerState.ListenReconnection;

                    WriteLine("Server : Denied. CanConnectEventHandler.");

                    return;
                }

                var acceptId = retID;
                var internalClient = new InternalTcpClient(acceptId, client);
                internalClient.PrintsDebug = PrintDebug;
                internalClient.Name = acceptId + " in server";

                AddNewClient(internalClient);

                State = ServerState.ListenReconnection;
            }
        }

        public void OnDisconnectClient(TransTcpClient o)
        {
            lock (clientsLock)
            {
            }
        }

        /// <summary>
        /// Two strikes: the first offence only records the address as a candidate, the second (or
        /// banNow) blocks it. Locks are always taken blackLists first, then blackListCandedates.
        /// </summary>
        public void sentBlackList(IPAddress addr, bool banNow = false)
        {
            lock (blackLists)
            {
                lock (blackListCandedates)
                {
                    if (blackListCandedates.Contains(addr) || banNow)
                    {
                        blackLists.Add(addr);
                    }
                    else
                    {
                        blackListCandedates.Add(addr);
                    }
                }
            }
        }

        /// <summary>
        /// Sends data with a one-second send timeout; a failed send makes the peer address a
        /// blacklist candidate. When Key is -1 nothing is sent and true is returned.
        /// </summary>
        private bool notifyData(Socket socket, Byte[] data)
        {
            if (Key == -1) return true;

            socket.SendTimeout = 1000;
            socket.ReceiveTimeout = 1000;
            try
            {
                socket.Send(data);
            }
            catch (Exception)
            {
                sentBlackList(((IPEndPoint)socket.RemoteEndPoint).Address);
                WriteLine("Server : Denied. send failed.");
                return false;
            }
            // Timeouts go back to 0 (none) only on success; the failure path returns before this.
            socket.SendTimeout = 0;
            socket.ReceiveTimeout = 0;

            return true;
        }

        /// <summary>
        /// Handshake with one-second timeouts: client sends the 4-byte Key, server echoes it,
        /// client sends a 64-byte SHA-512 digest, server replies with int 0. Skipped entirely when
        /// Key is -1.
        /// </summary>
        private bool defaultAuthConnectHandler(Socket socket)
        {
            if (Key == -1) return true;

            socket.SendTimeout = 1000;
            socket.ReceiveTimeout = 1000;

            try
            {
                var reciveID = new Byte[4];
                socket.Receive(reciveID, 4, SocketFlags.None);
                int recivKey = BitConverter.ToInt32(reciveID, 0);
                // A wrong key makes the address a blacklist candidate, so a second wrong key from
                // the same address blocks it.
                if (Key != recivKey)
                {
                    sentBlackList(((IPEndPoint)socket.RemoteEndPoint).Address);
                    WriteLine("Server : Denied. UID missmatch.");
                    return false;
                }
                socket.Send(BitConverter.GetBytes(Key));

                var sha512 = new SHA512Managed();
                // SHA-512 HashSize is 512 bits, so the digest read is 64 bytes.
                var respHash = new Byte[sha512.HashSize / 8];

                socket.Receive(respHash, respHash.Length, SocketFlags.None);
                // The digest is compared only when AuthData is set; a mismatch refuses the client
                // without adding its address to any list.
                if (AuthData != null && !sha512.ComputeHash(AuthData).SequenceEqual(respHash))
                {
                    WriteLine("Server : Denied. AuthData missmatch.");
                    return false;
                }

                socket.Send(BitConverter.GetBytes(0));
            }
            catch (Exception)
            {
                // Any socket error or timeout during the handshake counts as a blacklist offence.
                sentBlackList(((IPEndPoint)socket.RemoteEndPoint).Address);
                WriteLine("Server : Denied. default auth failed.");
                return false;
            }
            socket.SendTimeout = 0;
            socket.ReceiveTimeout = 0;

            return true;
        }


        /// <summary>
        /// Clears IsHost on every active and pending client, then sets it on the client with this
        /// ID. If no client matches, none is host and HostID keeps its old value; -1 is ignored.
        /// The casts in the foreach need every entry to be an InternalTcpClientForServer.
        /// </summary>
        public void SetHost(int id)
        {
            if (id == -1) return;

            lock (clientsLock)
            {
                foreach (InternalTcpClientForServer client in clients) client.IsHost = false;
                foreach (InternalTcpClientForServer client in newClients) client.IsHost = false;
                // break leaves only this loop; newClients is still searched afterwards.
                foreach (InternalTcpClientForServer client in clients)
                {
                    if (client.ID == id)
                    {
                        client.IsHost = true;
                        HostID = id;
                        break;
                    }
                }
                foreach (InternalTcpClientForServer client in newClients)
                {
                    if (client.ID == id)
                    {
                        client.IsHost = true;
                        HostID = id;
                        break;
                    }
                }
            }
        }

        public void SetAuthData(byte[] data)
        {
            AuthData = data;
        }

        /// <summary>
        /// Stops matching clients but does not remove them from the lists; CheckClients and
        /// CollectBuffer remove them once they report as not connected.
        /// </summary>
        public void DetachClient(int id)
        {
            lock (clientsLock)
            {
                foreach (var c in clients) { if (c.ID == id) c.Stop(); }
                foreach (var c in newClients) { if (c.ID == id) c.Stop(); }
            }
        }

        /// <summary>
        /// Idempotent; called from checkFunc, which already holds clientsLock, so the nested lock
        /// is reentrant.
        /// </summary>
        public void AddWaitingClients(int id)
        {
            lock (clientsLock)
            {
                if (!waitingClientIDs.Contains(id)) waitingClientIDs.Add(id);
            }
        }

        public void AddResumeReadyClients(int id)
        {
            lock (clientsLock)
            {
                if (!resumeReadyClientIDs.Contains(id)) resumeReadyClientIDs.Add(id);
            }
        }

        /// <summary>
        /// Client sends a 4-byte value, server sends Key, client sends its ID XORed with the first
        /// value. With first value 5 and ID 3 the client sends 6, and 6 ^ 5 gives 3. An ID not in
        /// clientIDs bans the address at once.
        /// </summary>
        private bool defaultAuthReconnectHandler(Socket socket, ref int retID)
        {
            if (Key == -1) return true;

            socket.SendTimeout = 1000;
            socket.ReceiveTimeout = 1000;

            try
            {
                var reciveID = new Byte[4];
                socket.Receive(reciveID, 4, SocketFlags.None);
                int readKey = BitConverter.ToInt32(reciveID, 0);
                socket.Send(BitConverter.GetBytes(Key));

                socket.Receive(reciveID, 4, SocketFlags.None);
                int recivKey = BitConverter.ToInt32(reciveID, 0);
                recivKey ^= readKey;
                if (!clientIDs.Contains(recivKey))
                {
                    sentBlackList(((IPEndPoint)socket.RemoteEndPoint).Address, true);
                    WriteLine("Server : Denied. ClientID is invalid.");
                    return false;
                }
                retID = recivKey;
            }
            catch (Exception)
            {
                sentBlackList(((IPEndPoint)socket.RemoteEndPoint).Address, true);
                WriteLine("Server : Denied. ClientID is invalid.");
                return false;
            }
            socket.SendTimeout = 0;
            socket.ReceiveTimeout = 0;

            return true;
        }

        /// ------------
        /// RTT測る
        /// ------------
        public void MeasureRTT()
        {
            // Sends an RTT probe to each active client; replies arrive through OnReturnRTT into
            // the client's onReturnRTT handler, and CreateCommonData reports the averages.
            lock (clientsLock)
            {
                foreach (var client in clients)
                {
                    var buffer = BufferController.Serialize(new RTTData(false));
                    client.Send(buffer);
                }
            }
        }

        /// <summary>
        /// Returns true and leaves buffer untouched; data reaches clients only through the round
        /// loop.
        /// </summary>
        public override bool PopBuffer(ref List<Data> buffer)
        {
            return true;
        }
        public override int GetBufferCount()
        {
            return 0;
        }
        public void ResetReceivedBuffers()
        {
        }

        /// <summary>
        /// Writes to the console only when PrintDebug is true; args use string.Format placeholders.
        /// </summary>
        private void WriteLine(string format, params object[] args)
        {
            if (PrintDebug)
            {
                Console.WriteLine(format, args);
            }
        }


        /// <summary>
        /// Server-side client that keeps RTT statistics, wakes the server when data arrives and
        /// carries out control operations, but only while it is host.
        /// </summary>
        private class InternalTcpClientForServer : InternalTcpClient
        {
            /// <summary>
            /// Ring buffer of the last 16 RTT samples in milliseconds; rttTimePos is the next slot
            /// and rttSamples counts filled slots, up to 16.
            /// </summary>
            int[] rttTimes = new int[16];
            short rttTimePos = 0;
            int rttSamples = 0;
            public int RTTTime
            {
                // Averages only filled slots: after samples 10, 20 and 30 it returns 20; with no
                // samples it returns 0.
                get { return rttSamples == 0 ? 0 : (int)rttTimes.Take(rttSamples).Average(); }
                private set { }
            }

            public TimeSpan TimeDiff { get; private set; }

            private bool isHost;
            private object isHostLock = new object();
            public bool IsHost
            {
                get
                {
                    lock (isHostLock) { return isHost; }
                }
                set
                {
                    lock (isHostLock) { isHost = value; }
                }
            }

            private TransTcpServer server;

            public InternalTcpClientForServer(int id, Socket socket, TransTcpServer server, bool isHost = false) : base(id, socket)
            {
                this.server = server;
                // Subtracting two near-simultaneous DateTime.Now values starts TimeDiff at about
                // zero.
                this.TimeDiff = DateTime.Now - DateTime.Now;
                OnReturnRTT += onReturnRTT;
                IsHost = isHost;
            }

            /// <summary>
            /// PostTime and ReactionTime are read as DateTime binary values. A sample is used only
            /// if it is under 5000 ms old, so stale or delayed replies are left out of the average
            /// and the time difference.
            /// </summary>
            private void onReturnRTT(RTTData rtt)
            {
                var sendClientTime = DateTime.FromBinary(rtt.PostTime);
                var receiveServerTime = DateTime.FromBinary(rtt.ReactionTime);

                var diffTimeInMilliSecSend = DateTime.UtcNow - sendClientTime;
                if (diffTimeInMilliSecSend.TotalMilliseconds < 5000)
                {
                    rttTimes[rttTimePos++] = (int)(DateTime.UtcNow - sendClientTime).TotalMilliseconds;
                    if (rttSamples < rttTimes.Length) rttSamples++;
                    // Wraps the write position after slot 15, so the oldest sample is overwritten
                    // first.
                    if (rttTimePos >= rttTimes.Count()) rttTimePos = 0;
                }
                var diffTimeInMilliSecReceive = DateTime.UtcNow - receiveServerTime;
                if (diffTimeInMilliSecReceive.TotalMilliseconds < 5000)
                {
                    TimeDiff = DateTime.UtcNow - receiveServerTime;
                }
            }

            protected override void OnReceiveComplete(BufferObject buf)
            {
                // Signals the server before the base class handles the buffer, so TransThread
                // wakes to collect it.
                server.SetRecvBufferEvent();
                base.OnReceiveComplete(buf);
            }

            protected override void ExecOp(DataCarrier operation)
            {
                // Control operations from any non-host client are ignored.
                if (!IsHost) return;

                var count = 0;
                switch (operation.DType)
                {
                case DataType.DetachClient:
                    {
                        // DetachClient and SetAuthData also require FromID to match server.HostID
                        // when a host is set.
                        if (server.HostID != -1 && operation.FromID != server.HostID) return;
                        if (operation.Buffer.Length < 4) return;
                        var id = BitConverter.ToInt32(operation.Buffer, count);
                        count += 4;
                        server.DetachClient(id);
                        break;
                    }
                case DataType.SetHost:
                    {
                        if (operation.Buffer.Length < 4) return;
                        var id = BitConverter.ToInt32(operation.Buffer, count);
                        count += 4;
                        server.SetHost(id);
                        break;
                    }
                case DataType.SetAuthData:
                    {
                        if (server.HostID != -1 && operation.FromID != server.HostID) return;
                        if (operation.Buffer.Length < 4) return;

                        // Payload is a 4-byte length then that many bytes: a 7-byte buffer with
                        // length 3 gives 3 bytes of auth data. A negative length is ignored, and a
                        // length longer than the rest of the buffer is refused.
                        var length = BitConverter.ToInt32(operation.Buffer, count);
                        count += 4;
                        if (length < 0) break;
                        if (operation.Buffer.Length < 4 + length) return;
                        byte[] data = new Byte[length];
                        Array.Copy(operation.Buffer, count, data, 0, length);
                        count += length;
                        server.SetAuthData(data);
                    }
                    break;
                case DataType.SetMaxClients:
                    {
                        if (operation.Buffer.Length < 4) return;
                        var max = BitConverter.ToInt32(operation.Buffer, count);
                        count += 4;
                        // Stored as sent, without the constructor's check that it is at least 1.
                        server.maxClients = max;
                    }
                    break;
                case DataType.SetTimeoutSec:
                    {
                        if (operation.Buffer.Length < 4) return;
                        var time = BitConverter.ToInt32(operation.Buffer, count);
                        count += 4;
                        // Stored unchanged into ClientTimeout, which Update passes to WaitOne as
                        // milliseconds.
                        server.ClientTimeout = time;
                    }
                    break;
                case DataType.StopListening:
                    server.StopListening();
                    break;
                case DataType.StartListening:
                    server.StartListening();
                    break;
                }
            }
        }

        /// <summary>
        /// Lag-handling phases in the order Update and ExchangeBuffers cycle through them.
        /// </summary>
        private enum WaitTimeOutState
        {
            None = 0,
            Waiting = 1,
            Resuming = 2,
        }
    }
}
