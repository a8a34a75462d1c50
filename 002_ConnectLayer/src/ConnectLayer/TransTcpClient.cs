/*
 * Runs the client end of a frame-by-frame TCP exchange with a relay server. Start resolves the
 * host and begins an asynchronous connect. OnConnectSocket then performs the key, hash and ID
 * handshake and reads the list of peers, after which Update is called once per frame. Each Update
 * sends at most one payload plus any queued operations, records what it sent in sentQueue, and
 * blocks until one frame arrives from the InternalTcpClient. It then dispatches that frame's
 * messages by DataType and dequeues the oldest sent record. Both queues start with Delay
 * placeholder frames, and Timeout and ResumeTimeout messages park and restore sentQueue while
 * peers are stalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace ConnectLayer
{
    public class TransTcpClient : TransportTcp
    {
        /// <summary>
        /// Holds the sentQueue records moved aside when a Timeout message starts a wait;
        /// resumeTimeout puts them back in order and then also keeps the dropped record here.
        /// </summary>
        private ThreadSafeQueue<BufferObject> timeoutBuffer = new ThreadSafeQueue<BufferObject>();
        /// <summary>
        /// IDs of clients the server reports as timed out; Timeout and TimeoutedClients messages
        /// replace the list, while ResumeTimeout appends to it.
        /// </summary>
        private List<int> timeoutedClientIDs = new List<int>();
        /// <summary>
        /// Round-trip time per client ID as reported by ClientRTTs messages; entries are
        /// overwritten on each report and removed when a DelClient message names that client.
        /// </summary>
        public Dictionary<int, int> ClientRTTs = new Dictionary<int, int>();
        /// <summary>
        /// Guards connect, stop and the send and dispatch steps of Update; the 60-second wait in
        /// Update runs outside it so Stop can still get in.
        /// </summary>
        private object lockObj = new object();
        public SetInitializeBuffer SetInitializeBuffer { get; set; }
        public bool PrintsDebug { get; set; }
        public ClientState State { get; protected set; }
        public OnConnect OnConnect { get; set; }
        public OnDisconnect OnDisconnect { get; set; }
        public OnAddClient OnAddClient { get; set; }
        public OnRemoveClient OnRemoveClient { get; set; }
        public OnTimeoutClients OnTimeoutClients { get; set; }
        public OnResumeTimeout OnResumeTimeout { get; set; }
        public OnQuitServer OnQuitServer { get; set; }
        public object UserData { get; set; }
        /// <summary>
        /// Load and None items batched into the next frame as one Data or a DataArray;
        /// changeTimeoutWaiting and setTimeoutedClients add StartWait and RecoverReady here.
        /// </summary>
        private List<Data> reservedSendData = new List<Data>();
        /// <summary>
        /// Operations other than Load and None, each sent as its own SpecialOperation buffer after
        /// the data frame.
        /// </summary>
        private List<Data> reservedSendOp = new List<Data>();
        /// <summary>
        /// One record per Update of what this client sent, plus Delay placeholders; Update dequeues
        /// the head after each received frame, so this client's own Load data reaches
        /// receivedBuffer in step with the received frames.
        /// </summary>
        private ThreadSafeQueue<BufferObject> sentQueue = new ThreadSafeQueue<BufferObject>();
        /// <summary>
        /// Messages handed to the caller from the latest Update; it is cleared at the start of each
        /// dispatch, so it holds one frame's data at a time.
        /// </summary>
        private List<Data> receivedBuffer = new List<Data>();
        /// <summary>
        /// Last blob from a ServerData message; it stays until the next valid one replaces it.
        /// </summary>
        private byte[] receivedServerBuffer = new byte[0];


        /// <summary>
        /// Pending BeginConnect result, kept so PrivateStop can end a connect still in progress.
        /// </summary>
        private IAsyncResult connectResult = null;
        /// <summary>
        /// Created only after the handshake succeeds; null while disconnected. PrivateStop nulls
        /// it, and the Update wait loop watches for that.
        /// </summary>
        private InternalTcpClient client = null;
        /// <summary>
        /// The single payload queued for the next Update; SentData refuses a second one until
        /// Update sends and clears it.
        /// </summary>
        private Data sendData = null;
        /// <summary>
        /// Number of placeholder frames primed into both queues; the Delay setter keeps it at 1 or
        /// more.
        /// </summary>
        private int delay = 1;

        /// <summary>
        /// for client
        /// </summary>
        /// <param name="ipaddress_or_dns"></param>
        /// <param name="port"></param>
        public TransTcpClient(string ipaddress_or_dns = "localhost", int port = 37564)
        {
            // An ID of -1 means none has been assigned. The handshake sends it and replaces it
            // with the server's reply, and PrivateStop raises OnDisconnect only when it is not -1.
            this.host = ipaddress_or_dns;
            this.port = port;
            this.ID = -1;
            PrintsDebug = true;
            State = ClientState.Disconnect;
            // This overrides the field initializer of Int32.MaxValue, since field initializers run
            // before the constructor body.
            timeoutSec = 30;
        }
        private int timeoutSec = Int32.MaxValue;
        private bool timeoutNow = false;
        /// <summary>
        /// Timeout recovery phases: Waiting after a Timeout message, Resuming after the server
        /// reports no timed-out clients and RecoverReady is queued, and None again once
        /// ResumeTimeout arrives.
        /// </summary>
        enum WaitTimeOutState
        {
            None,
            Waiting,
            Resuming
        }
        private WaitTimeOutState timeoutState = WaitTimeOutState.None;
        /// <summary>
        /// Set during the handshake when the server lists no other clients.
        /// </summary>
        private bool isFirstClient = false;
        /// <summary>
        /// The last sentQueue record at the moment ResumeTimeout arrives; Update discards it
        /// together with one received frame once it reaches the head of sentQueue.
        /// </summary>
        private BufferObject dropBuf = null;

        public override void FlushLog() { }
        /// <summary>
        /// The ID can only be changed while disconnected, because the handshake sends the current
        /// ID and then adopts the server's answer.
        /// </summary>
        public bool SetID(int id)
        {
            if (State != ClientState.Disconnect) return false;
            ID = id;
            return true;
        }
        /// <summary>
        /// Returns true once an asynchronous connect has begun, not when it has finished.
        /// Completion shows up as State Connected plus OnConnect; failure shows up as State
        /// Disconnect.
        /// </summary>
        public Boolean Start()
        {
            if (host != string.Empty)
            {
                try
                {
                    bool isFound = false;

                    // IP Address for Host address checking.
                    IPAddress address = null;

                    // A literal IPv4 address is used directly; an IPv6 literal or a host name
                    // falls through to DNS.
                    if (IPAddress.TryParse(host, out address))
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddr = address;
                            isFound = true;
                        }
                    }

                    if (isFound == false)
                    {
                        IPHostEntry ipHostEntry = Dns.GetHostEntry(host);

                        if (ipHostEntry.AddressList.Length == 0)
                            return false;

                        // There is no break, so the last IPv4 address in the list wins. If none is
                        // IPv4, ipAddr keeps its earlier value and the null check below decides.
                        foreach (IPAddress ipTmpAddress in ipHostEntry.AddressList)
                        {
                            if (ipTmpAddress.AddressFamily == AddressFamily.InterNetwork)
                            {
                                ipAddr = ipTmpAddress;
                            }
                        }
                    }
                }
                catch
                {
                    // Resolution failures, such as a host name that does not resolve, end up here
                    // and make Start return false.
                    string strDebug = "P2P Client : Invalid IPAddress or DNS : " + this.host + ".";
                    WriteLine(strDebug);

                    return false;
                }
            }
            else
            {
                string strDebug = "P2P Client : Notfound IPAddress or DNS.";
                WriteLine(strDebug);

                return false;
            }

            if (this.ipAddr == null)
            {
                string strDebug = "P2P Client : Invalid IPAddress.";
                WriteLine(strDebug);

                return false;
            }

            // State must be Connecting before BeginConnect so that PrivateStop can cancel the
            // attempt.
            this.State = ClientState.Connecting;
            StartConnect();

            return true;
        }

        /// <summary>
        /// Always sends a frame, even an empty None one, so the server receives one data frame per
        /// Update from this client.
        /// </summary>
        public override bool Update(bool waitReceive = true)
        {
            return Update(true, waitReceive);
        }
        /// <summary>
        /// Returns false when not connected or when the connection drops while waiting. Returns
        /// true if nothing has arrived and waitReceive is false, though the frame is still sent.
        /// Returns true after a frame is processed, and throws TimeoutException after 60 seconds of
        /// waiting.
        /// </summary>
        public bool Update(bool sentNull = true,bool waitReceive = true)
        {
            if (State != ClientState.Connected) return false;
            lock (lockObj)
            {
                // A dropped connection is noticed here and turned into a full stop, so State
                // becomes Disconnect and later calls return at the first check.
                if (client != null && !client.IsConnected)
                {
                    PrivateStop();
                }
                if (client == null || !client.IsConnected) return false;

                // With sentNull false and nothing pending, no frame is sent, yet a record is still
                // pushed to sentQueue below.
                if (sendData != null || reservedSendData.Count() > 0 || reservedSendOp.Count() > 0 || sentNull)
                {
                    if (sendData == null)
                    {
                        sendData = new DataCarrier(client.ID, DataType.None, new byte[0]);
                    }
                    if (sendData.DType == DataType.Load || sendData.DType == DataType.None)
                    {
                        reservedSendData.Add(sendData);
                    }
                    else
                    {
                        reservedSendOp.Add(sendData);
                    }

                    // When only operations are pending, an empty None item keeps the data frame
                    // from being empty, so the server still gets one data frame ahead of the
                    // operations.
                    if (reservedSendData.Count() == 0)
                    {
                        reservedSendData.Add(new DataCarrier(client.ID, DataType.None, new byte[0]));
                    }
                    BufferObject bufs;
                    // One item goes out as a plain Data buffer. Two or more, for example the
                    // payload plus a StartWait, go out together as one DataArray.
                    if (reservedSendData.Count() == 1)
                    {
                        bufs = BufferController.CreateData(reservedSendData.Last(), BufferType.Data);
                    }
                    else
                    {
                        bufs = BufferController.CreateDataArray(reservedSendData);
                    }

                    client.Send(bufs);

                    reservedSendData.Clear();
                    // Operations follow the data frame, each in its own SpecialOperation buffer,
                    // and the list is emptied once they are sent.
                    if (reservedSendOp.Count() > 0)
                    {
                        foreach (var op in reservedSendOp)
                        {
                            bufs = BufferController.CreateData(op, BufferType.SpecialOperation);
                            client.Send(bufs);
                        }
                        reservedSendOp.Clear();
                    }
                }
                // sendData was already sent above; here it only decides which record is kept in
                // sentQueue.
                if (sendData == null)
                {
                    sendData = new DataCarrier(client.ID, DataType.None, new byte[0]);
                }
                // Only Load data is kept in full; anything else is recorded as an empty carrier,
                // so every call still adds exactly one sentQueue record.
                if (sendData.DType == DataType.Load)
                {
                    sentQueue.Enqueue(BufferController.CreateData(sendData, BufferType.Data));
                }
                else
                {
                    sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(client.ID), BufferType.Data));
                }
                sendData = null;

                if (!client.IsConnected) return false;

                // Non-blocking mode returns before any queue is popped, leaving this call's
                // sentQueue record to be matched by a later call.
                if (client.GetReceivedQueueCount() < 1 && !waitReceive) return true;


                // After a ResumeTimeout, when dropBuf is at the head of sentQueue and a frame has
                // arrived, that frame and dropBuf are discarded together and timeoutNow is
                // cleared, so each queue loses one entry.
                if (client.GetReceivedQueueCount() > 0 && timeoutNow && dropBuf != null)
                {
                    if (dropBuf == sentQueue.First())
                    {
                        Console.WriteLine("Discard buffer");
                        client.PopRecievedQueue().Discard();
                        sentQueue.Dequeue().Discard();
                        timeoutNow = false;
                    }
                    Console.WriteLine("timeoutNow == true");
                }
            }
            // Waits outside lockObj, polling every millisecond, so Stop and SetSentBuffer can run
            // meanwhile; waitClient keeps a reference in case Stop nulls client.
            DateTime swd = DateTime.Now;
            InternalTcpClient waitClient = client;
            if (waitClient == null) return false;
            while (waitClient.GetReceivedQueueCount() == 0)
            {
                Thread.Sleep(1);
                // Same drop check as above, for frames that arrive during the wait.
                if (waitClient.GetReceivedQueueCount() > 0 && timeoutNow && dropBuf != null)
                {
                    if (dropBuf == sentQueue.First())
                    {
                        Console.WriteLine("Discard buffer");
                        waitClient.PopRecievedQueue().Discard();
                        sentQueue.Dequeue().Discard();
                        timeoutNow = false;
                    }
                    Console.WriteLine("timeoutNow == true");
                }

                if (client == null || !waitClient.IsConnected) return false;

                // The wait is capped at 60 seconds; past that, a TimeoutException reaches the
                // caller.
                if ((DateTime.Now - swd).TotalSeconds > 60)
                {
                    throw new System.TimeoutException("クライアントでの受信待ちが60secを超えました");
                }
            }
            BufferObject buf;
            lock (lockObj)
            {
                // Rechecked after the wait, since Stop may have run in between.
                if (client == null || !client.IsConnected) return false;

                receivedBuffer.Clear();

                // Locks client as ResetReceivedBuffers does, so a pop cannot interleave with that
                // reset.
                lock (client)
                {
                    buf = client.PopRecievedQueue();
                }
            }
            // Data and DataArray buffers are dispatched item by item; any other buffer type is
            // discarded without effect.
            if (BufferController.GetBufferType(buf) == BufferType.Data)
            {
                execData((BufferController.ResumeData(buf) as Data), 0);
            }
            if (BufferController.GetBufferType(buf) == BufferType.DataArray)
            {
                List<Data> datas = BufferController.ResumeData(buf) as List<Data>;
                foreach (Data d in datas)
                {
                    execData(d, 0);
                }
            }
            buf.Discard();

            lock (lockObj)
            {
                // One sentQueue record is consumed per received frame. If it holds this client's
                // Load data, that data joins receivedBuffer after the items dispatched from the
                // received frame.
                BufferObject sb = sentQueue.Dequeue();
                if (BufferController.GetBufferType(sb) == BufferType.Data)
                {
                    Data d = BufferController.ResumeData(sb) as Data;
                    if (d.DType == DataType.Load)
                    {
                        receiveData(d, 0);
                    }
                }
                if (BufferController.GetBufferType(sb) == BufferType.DataArray)
                {
                    List<Data> datas = BufferController.ResumeData(sb) as List<Data>;
                    foreach (Data d in datas)
                    {
                        if (d.DType == DataType.Load)
                        {
                            receiveData(d, 0);
                        }
                    }
                }
                sb.Discard();
            }
            return true;
        }
        /// <summary>
        /// Messages whose FromID equals this client's ID are ignored unless they are Load data, so
        /// this client's own control messages have no effect here.
        /// </summary>
        private void execData(Data data, int pos = 0)
        {
            if (data.FromID == ID)
            {
                if (data.DType != DataType.Load)
                {
                    return;
                }
            }
            // Each handler reads data.Buffer from offset 0; DataTypes without a case are ignored.
            switch (data.DType)
            {
                case DataType.Load:
                    receiveData(data, 0);
                    break;
                case DataType.ServerData:
                    receiveServerData(data, 0);
                    break;
                case DataType.DelClient:
                    removeClients(data, 0);
                    break;
                case DataType.AddClient:
                    addNewClients(data, 0);
                    break;
                case DataType.Timeout:
                    changeTimeoutWaiting(data, 0);
                    break;
                case DataType.TimeoutedClients:
                    setTimeoutedClients(data, 0);
                    break;
                case DataType.ResumeTimeout:
                    resumeTimeout(data, 0);
                    break;
                case DataType.ClientRTTs:
                    receivClientRTTs(data, 0);
                    break;
            }
        }
        private void receiveData(Data data, int pos = 0)
        {
            receivedBuffer.Add(data);
        }
        /// <summary>
        /// Layout is an Int32 length followed by that many bytes. For a 10-byte buffer with length
        /// 6, pos becomes 4, the check 6 &lt;= 10 - 4 holds, and bytes 4 to 9 are copied. A
        /// negative length, or one above 6, leaves the old blob in place.
        /// </summary>
        private void receiveServerData(Data data, int pos = 0)
        {
            int serverDataLength = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            if (serverDataLength < 0 || serverDataLength > data.Buffer.Length - pos) return;
            receivedServerBuffer = new byte[serverDataLength];
            Array.Copy(data.Buffer, pos, receivedServerBuffer, 0, serverDataLength);
            pos += serverDataLength;
        }


        /// <summary>
        /// Layout is an Int32 count followed by count Int32 IDs, so 4 + 4n bytes. Each ID is
        /// unlinked from the internal client, dropped from ClientRTTs and reported through
        /// OnRemoveClient.
        /// </summary>
        private void removeClients(Data data, int pos = 0)
        {
            int removeClientCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            for (int i = 0; i < removeClientCount; i++)
            {
                int removeClientID = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                client.removeLinkedClient(removeClientID);
                if (ClientRTTs.ContainsKey(removeClientID)) ClientRTTs.Remove(removeClientID);
                if (OnRemoveClient != null) OnRemoveClient(removeClientID);
            }
        }
        /// <summary>
        /// Layout is an Int32 count followed, per client, by an Int32 ID and an Int64 machine
        /// value, 12 bytes each; two clients therefore need 28 bytes. Each client is linked on the
        /// internal client and reported through OnAddClient.
        /// </summary>
        private void addNewClients(Data data, int pos = 0)
        {
            int newClientDataCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            for (int i = 0; i < newClientDataCount; i++)
            {
                int newClientID = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                long newClientToading = BitConverter.ToInt64(data.Buffer, pos);
                pos += 8;
                client.appendLinkedClient(newClientID, newClientToading);
                if (OnAddClient != null) OnAddClient(newClientID);
            }
        }

        /// <summary>
        /// Layout is an Int32 count followed by Int32 IDs. Only the first Timeout received while in
        /// None queues StartWait, parks every sentQueue record in timeoutBuffer and leaves two
        /// empty records. Later Timeout messages just refresh the ID list and raise the callback
        /// again.
        /// </summary>
        private void changeTimeoutWaiting(Data data, int pos = 0)
        {
            int toClientCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            timeoutedClientIDs.Clear();
            for (int i = 0; i < toClientCount; i++)
            {
                int timeoutClientID = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                timeoutedClientIDs.Add(timeoutClientID);
            }
            if (OnTimeoutClients != null) OnTimeoutClients(timeoutedClientIDs);
            if (timeoutState == WaitTimeOutState.None)
            {
                reservedSendData.Add(new DataCarrier(ID, DataType.StartWait, new byte[0]));
                lock (sentQueue)
                {
                    timeoutBuffer.Clear();
                    while (sentQueue.Count > 0)
                    {
                        timeoutBuffer.Enqueue(sentQueue.Dequeue());
                    }
                    // During the wait, sentQueue is left holding exactly these two empty records
                    // in place of the parked ones.
                    sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(ID), BufferType.Data));
                    sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(ID), BufferType.Data));
                }
            }
            timeoutState = WaitTimeOutState.Waiting;
        }
        /// <summary>
        /// Same layout as changeTimeoutWaiting. An empty list while Waiting moves the state to
        /// Resuming and queues RecoverReady for the next frame. This happens once, because the
        /// state then leaves Waiting.
        /// </summary>
        private void setTimeoutedClients(Data data, int pos = 0)
        {
            lock (timeoutedClientIDs)
            {
                timeoutedClientIDs.Clear();
                int toClientCount = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                for (int i = 0; i < toClientCount; i++)
                {
                    int timeoutClientID = BitConverter.ToInt32(data.Buffer, pos);
                    pos += 4;
                    timeoutedClientIDs.Add(timeoutClientID);
                }
                if (timeoutState == WaitTimeOutState.Waiting && timeoutedClientIDs.Count() == 0)
                {
                    timeoutState = WaitTimeOutState.Resuming;
                    reservedSendData.Add(new DataCarrier(ID, DataType.RecoverReady, new byte[0]));
                }
            }
        }
        /// <summary>
        /// Layout is a first Int32 value, then an Int32 count and that many IDs. The IDs are
        /// appended to timeoutedClientIDs.
        /// </summary>
        private void resumeTimeout(Data data, int pos = 0)
        {
            int toWaitedClientCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            int clientCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            for (int i = 0; i < clientCount; i++)
            {
                int timeoutedClientID = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                timeoutedClientIDs.Add(timeoutedClientID);
            }
            // The newest record becomes dropBuf, and the parked records go back in front of it.
            // With current records X,Y and parked A,B, the queue becomes X,A,B,Y with dropBuf Y.
            // timeoutNow then lets Update discard Y and one received frame when Y reaches the
            // head.
            lock (sentQueue)
            {
                dropBuf = sentQueue.PopBack();
                while (timeoutBuffer.Count > 0)
                {
                    sentQueue.Enqueue(timeoutBuffer.Dequeue());
                }
                sentQueue.Enqueue(dropBuf);
                timeoutBuffer.Enqueue(dropBuf);
            }
            if (OnResumeTimeout != null) OnResumeTimeout();
            timeoutState = WaitTimeOutState.None;
            timeoutNow = true;
        }

        /// <summary>
        /// Layout is an Int32 count followed, per client, by an Int32 ID and an Int32 RTT, 8 bytes
        /// each. Existing entries are overwritten and new IDs are added.
        /// </summary>
        private void receivClientRTTs(Data data, int pos = 0)
        {
            int clientCount = BitConverter.ToInt32(data.Buffer, pos);
            pos += 4;
            for (int i = 0; i < clientCount; i++)
            {
                int id = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                int rtt = BitConverter.ToInt32(data.Buffer, pos);
                pos += 4;
                if (ClientRTTs.ContainsKey(id))
                {
                    ClientRTTs[id] = rtt;
                }
                else
                {
                    ClientRTTs.Add(id, rtt);
                }
            }
        }

        /// <summary>
        /// サーバの終了を含めた終了。
        /// </summary>
        public void Quit()
        {
            // The handler runs before the connection is torn down.
            if (OnQuitServer != null) OnQuitServer();
            Stop();   
        }

        /// <summary>
        /// Is stop communicate.
        /// </summary>
        public override void Stop()
        {
            // Takes lockObj so a stop cannot interleave with Update's locked steps or with the
            // handshake callback.
            lock (lockObj)
            {
                PrivateStop();
            }
        }
        /// <summary>
        /// Both callers hold lockObj when calling this.
        /// </summary>
        private void PrivateStop()
        {
            // To stop connecting process.
            if (State == ClientState.Connecting && this.socket != null)
            {
                // A connect still in progress is ended on a separate thread using local copies,
                // since EndConnect blocks until the attempt completes; socket and dispose errors
                // there are ignored.
                Socket _socket = this.socket;
                IAsyncResult _connectResult = this.connectResult;
                Thread closeThread = new Thread(() =>
                {
                    try
                    {
                        _socket.EndConnect(_connectResult);
                    }
                    catch (System.Net.Sockets.SocketException) { }
                    catch (System.ObjectDisposedException) { }

                    try
                    {
                        _socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (System.Net.Sockets.SocketException) { }
                    catch (System.ObjectDisposedException) { }

                    try
                    {
                        _socket.Close();
                    }
                    catch (System.Net.Sockets.SocketException) { }
                    catch (System.ObjectDisposedException) { }
                }
                );
                closeThread.Start();
                this.socket = null;
                this.connectResult = null;
                // 終了していることをUnityに認識させるためにタイミングを遅らせる。
                Thread.Sleep(33);
            }
            // Runs whether or not a connect was pending, so Stop on an idle client only changes
            // State and logs.
            this.State = ClientState.Disconnect;

            if (client != null)
            {
                client.Stop();
                client = null;
                // OnDisconnect fires only when an internal client existed and the ID is not -1.
                if (ID != -1 && OnDisconnect != null) OnDisconnect(this);
            }
            Console.WriteLine(this.ToString() + "Stop");
        }

        /// <summary>
        /// 送信予約バッファをセットする。呼び出した次のUpdateで送信する。セットはひとつまで。
        /// </summary>
        /// <param name="buf"></param>
        public void SetSentBuffer(byte[] buf)
        {
            // Creates or overwrites the pending payload, so a second call before Update replaces
            // the first rather than queuing; unlike SentData, it never refuses.
            if (sendData == null) sendData = new DataCarrier();
            sendData.DType = DataType.Load;
            sendData.FromID = this.ID;
            sendData.ToID = -1;
            sendData.Buffer = buf;
        }

        /// <summary>
        /// Returns the live list, which the next Update clears; callers must copy it to keep data
        /// across frames.
        /// </summary>
        public List<Data> GetReceivedBuffer()
        {
            return receivedBuffer;
        }

        /// <summary>
        /// Returns the same array until another valid ServerData message replaces it.
        /// </summary>
        public byte[] GetReceivedServerBuffer()
        {
            return receivedServerBuffer;
        }

        private void ReceiveBuffer()
        {

        }

        /// <summary>
        /// The callback OnConnectSocket runs on another thread and also takes lockObj, so it cannot
        /// proceed while this method still holds the lock.
        /// </summary>
        private void StartConnect()
        {
            lock (lockObj)
            {
                // Create socket.
                this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                WriteLine("Client : id = {0}: Socket Create.", ID);

                IPEndPoint remoteEP = new IPEndPoint(this.ipAddr, this.port);

                this.connectResult = this.socket.BeginConnect(remoteEP, new AsyncCallback(OnConnectSocket), null);

                WriteLine("Client : id = {0} : Socket BeginConnect IPAddress = {1} Port = {2}",
                    this.ID, this.ipAddr, this.port);
            }
        }

        /// <summary>
        /// The lock only covers the return. The caller gets the same list instance that later
        /// Timeout, TimeoutedClients and ResumeTimeout messages change.
        /// </summary>
        public List<int> GetTimeoutedClientIDs()
        {
            lock (timeoutedClientIDs)
            {
                return timeoutedClientIDs;
            }
        }
        

        /// <summary>
        /// Socket.Receive may return fewer bytes than requested, so it loops. A zero-byte read
        /// means the peer closed the connection and is raised as ConnectionReset.
        /// </summary>
        private void ReceiveAll(byte[] buff, int size)
        {
            int received = 0;
            while (received < size)
            {
                int n = this.socket.Receive(buff, received, size - received, SocketFlags.None);
                if (n <= 0) throw new SocketException((int)SocketError.ConnectionReset);
                received += n;
            }
        }

        /// <summary>
        /// The handshake runs in order: swap the Int32 Key, send a SHA-512 hash of AuthData and
        /// expect status 0, send the current ID and adopt the one returned, then read the peer
        /// list. Any failure leaves State at Disconnect without raising OnConnect.
        /// </summary>
        private void OnConnectSocket(IAsyncResult ar)
        {
            lock (lockObj)
            {
                try
                {
                    this.connectResult = null;
                    this.socket.EndConnect(ar);
                    // Five-second timeouts bound the key and auth exchange; both are reset to 0,
                    // meaning no timeout, before the ID exchange.
                    this.socket.SendTimeout = 5000;
                    this.socket.ReceiveTimeout = 5000;

                    try
                    {
                        byte[] buff = new byte[4];
                        this.socket.Send(BitConverter.GetBytes(Key));
                        ReceiveAll(buff, 4);
                        if (BitConverter.ToInt32(buff, 0) != Key)
                            throw new Exception("バージョン違い");

                        var sha512 = new SHA512Managed();
                        // SHA-512 gives 64 bytes, so without AuthData a 64-byte array that was
                        // never filled is sent, keeping the message length fixed.
                        var hash = new byte[sha512.HashSize / 8];

                        if (AuthData != null)
                            hash = sha512.ComputeHash(AuthData);
                        this.socket.Send(hash);
                        ReceiveAll(buff, 4);
                        // Any reply other than 0 rejects the credentials.
                        if (BitConverter.ToInt32(buff, 0) != 0)
                            throw new Exception("認証情報違い");
                    }
                    catch (Exception)
                    {
                        this.connectResult = null;
                        this.socket.Close();
                        this.socket = null;
                        this.State = ClientState.Disconnect;
                        return;
                    }

                    this.socket.SendTimeout = 0;
                    this.socket.ReceiveTimeout = 0;

                    int socketID = -1;
                    try
                    {
                        // Sends the current ID, which is -1 unless SetID changed it, and takes the
                        // server's reply as this client's ID.
                        this.socket.Send(BitConverter.GetBytes(this.ID));

                        byte[] buff = new byte[4];
                        ReceiveAll(buff, 4);
                        socketID = BitConverter.ToInt32(buff, 0);
                        this.ID = socketID;
                    }
                    catch (Exception)
                    {
                        this.connectResult = null;
                        this.socket = null;
                        this.State = ClientState.Disconnect;
                        return;
                    }
                    this.client = new InternalTcpClientForClient(socketID, this.socket, this);
                    client.PrintsDebug = PrintsDebug;
                    // The ID in eight hex digits; for example, 26 gives "0000001A in client".
                    client.Name = socketID.ToString("X8") + " in client";

                    try
                    {
                        byte[] buff = new byte[4];
                        byte[] buffMachineID = new byte[8];
                        ReceiveAll(buff, 4);
                        // Peer list layout is an Int32 count followed, per peer, by an Int32 ID
                        // and an Int64 machine value. Entries carrying this client's own ID are
                        // not linked.
                        int clientNunber = BitConverter.ToInt32(buff, 0);

                        int anotherClientID = 0;
                        long anotherMachineID = 0;

                        for (int i = 0; i < clientNunber; i++)
                        {
                            ReceiveAll(buff, 4);
                            anotherClientID = BitConverter.ToInt32(buff, 0);
                            ReceiveAll(buffMachineID, 8);
                            anotherMachineID = BitConverter.ToInt64(buffMachineID, 0);

                            if (anotherClientID != client.ID) client.appendLinkedClient(anotherClientID, anotherMachineID);
                        }
                        if (clientNunber < 1) isFirstClient = true;
                    }
                    catch (Exception)
                    {
                        this.client.Stop();
                        this.client = null;
                        this.socket.Close();
                        this.connectResult = null;
                        this.socket = null;
                        this.State = ClientState.Disconnect;
                        return;
                    }

                    // Primes both queues with delay empty frames, two each when Delay is 2, so the
                    // first Delay calls to Update dequeue placeholders before real frames.
                    for (int i = 0; i < this.delay; i++)
                    {
                        client.InsertLastRecievedQueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                        sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                    }

                    // The internal client starts only after the handshake reads on this socket are
                    // done. State turns Connected before OnConnect, so the handler can call
                    // Update.
                    client.Start();
                    State = ClientState.Connected;
                    if (OnConnect != null) OnConnect(this);
                }
                catch
                {
                    this.connectResult = null;
                    this.socket = null;
                    this.State = ClientState.Disconnect;
                }
            }
        }

        /// <summary>
        /// ID in at least four hex digits; for example, 26 gives 001A and -1 gives FFFFFFFF.
        /// ToString2 prints decimal instead.
        /// </summary>
        public override string ToString()
        {
            return "Client : id = " + this.ID.ToString("X4") + " : ";
        }
        public string ToString2()
        {
            return "Client : id = " + this.ID.ToString() + " : ";
        }

        #region TransProtocol

        /// <summary>
        /// このクライアントに対して送信する。
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public override bool SentData(TransType type, byte[] data, int to = -1)
        {
            // Refuses when type is not TO_OTHERS and no target is given, and when a payload is
            // already pending. The to value is not stored; the payload goes out in the next
            // Update.
            if (type != TransType.TO_OTHERS && to == -1) return false;
            if (sendData != null) return false;
            sendData = new DataCarrier(ID, data);
            return true;
        }
        public override bool SendOperation(Data data, int to = -1)
        {
            // Stamps the sender ID and queues the operation. It goes out in the next Update that
            // reaches the send step, since pending operations alone trigger a send.
            data.FromID = ID;
            reservedSendOp.Add(data);
            return true;
        }
        /// <summary>
        /// 自分が受信したバッファを引き出す。
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public override bool PopBuffer(ref List<Data> buffer)
        {
            // Appends the current frame's items; receivedBuffer itself is left as is.
            buffer.AddRange(receivedBuffer);
            return true;
        }

        /// <summary>
        /// 受信したバッファの数を取得する。
        /// </summary>
        /// <returns></returns>
        public override int GetBufferCount()
        {
            // Counts frames waiting in the internal client's queue, placeholders included; returns
            // 0 when disconnected.
            if (client != null && client != null)
                return client.GetReceivedQueueCount();
            return 0;
        }

        /// <summary>
        /// 送信するクライアントのID番号を取得する。
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, long> GetClientIDs()
        {
            // Copies into a new dictionary, so callers can change the result without touching the
            // internal client's links.
            Dictionary<int, long> resultDic = new Dictionary<int, long>();
            if (client != null)
            {
                if (client.GetLinkedClientsCount() > 0)
                {
                    Dictionary<int, long> linetmp = client.GetLinkedClients();
                    foreach (var k in linetmp)
                    {
                        resultDic.Add(k.Key, k.Value);
                    }
                }
            }
            return resultDic;
        }
        /// <summary>
        /// リンクしているクライアントを文字列で取得する。
        /// </summary>
        /// <returns></returns>
        public List<string> GetLinkedClientsToString()
        {
            List<string> result = new List<string>();
            foreach (var k in GetClientIDs())
            {
                // The Int64 machine value is shown as an address through the IPAddress(long)
                // constructor.
                result.Add("id = " + k.Key.ToString() + " : " + new IPAddress(k.Value).ToString());
            }
            return result;
        }
        /// <summary>
        /// Discards everything queued in both directions and the pending payload. It then re-primes
        /// both queues with Delay placeholders, so sent records and received frames start paired
        /// again. It holds the client lock like Update's pop.
        /// </summary>
        public void ResetReceivedBuffers()
        {
            if (client == null) return;
            lock (client)
            {
                receivedBuffer.Clear();

                while (client.GetReceivedQueueCount() > 0)
                {
                    BufferObject buf = client.PopRecievedQueue();
                    buf.Discard();
                }
                client.ClearRecievedQueue();
                sendData = null;
                sentQueue.Clear();
                for (int i = 0; i < this.Delay; i++)
                {
                    sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                    client.InsertLastRecievedQueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                }
            }
        }

        /// <summary>
        /// A value below 1 is stored as 1. While connected, Delay can only grow, and each step adds
        /// a placeholder to the front of both queues; raising 1 to 3 adds two to each, and lowering
        /// is ignored. While disconnected, the value is only stored and used at the next connect.
        /// </summary>
        public int Delay
        {
            get { return delay; }
            set
            {
                if (value < 1) value = 1;
                if (client != null)
                {
                    if (value < delay) return;
                    for (int i = delay; i < value; i++)
                    {
                        client.InsertFirstRecievedQueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                        sentQueue.PushFront(BufferController.CreateData(new DataCarrier(), BufferType.Data));
                    }
                }
                delay = value;
            }
        }
        /// <summary>
        /// Adds one placeholder to sentQueue alone, which shifts the pairing of sent records to
        /// received frames by one; InsertReceivedQueue does the same on the received side.
        /// </summary>
        public void InsertSentQueue()
        {
            sentQueue.Enqueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
        }
        public void InsertReceivedQueue()
        {
            // Requires a live connection, as it uses client directly.
            client.InsertLastRecievedQueue(BufferController.CreateData(new DataCarrier(), BufferType.Data));
        }
        /// <summary>
        /// Reports both queue lengths on two lines; like InsertReceivedQueue, it requires a live
        /// connection.
        /// </summary>
        public string GetQueueCount()
        {
            string result = String.Empty;
            result += "sentQueue : \t" + sentQueue.Count;
            result += "\n";
            result += "recvQueue : \t" + client.GetReceivedQueueCount();
            return result;
        }
        #endregion
        /// <summary>
        /// Printing is controlled by PrintsDebug, which is also copied to the internal client on
        /// connect.
        /// </summary>
        private void WriteLine(string format, params object[] args)
        {
            if (PrintsDebug)
            {
                Console.WriteLine(format, args);
            }
        }

        /// <summary>
        /// Internal client that hands server operations back to the owning TransTcpClient. A
        /// QuitServer operation calls Quit, which raises OnQuitServer and then stops the
        /// connection.
        /// </summary>
        private class InternalTcpClientForClient : InternalTcpClient
        {
            TransTcpClient transClient;
            public int RTTTime { get; private set; }
            public InternalTcpClientForClient(int id, Socket socket, TransTcpClient client = null)
                : base(id, socket)
            {
                RTTTime = int.MaxValue;
                transClient = client;
            }
            protected override void ExecOp(DataCarrier operation)
            {
                switch (operation.DType)
                {
                    case DataType.QuitServer:
                        if (transClient != null)
                        {
                            transClient.Quit();
                        }
                        break;
                    case DataType.SetTimeoutSec:
                        break;
                }
            }
        }
    }
}
