/*
 * Runs one connected TCP socket, framing each message as a 4-byte length followed by that many
 * payload bytes held in a pooled BufferObject. Receiving is a chain of async reads: OnReceiveSize
 * reads the length prefix, then OnReceive reads the payload. OnReceive answers RTT probes, hands
 * RTT replies to OnReturnRTT and special operations to ExecOp, and puts every other message in
 * receiveQueue. Sending goes through sendQueue to a dedicated thread that issues one BeginSend at
 * a time and waits on sendEvent, which OnSend sets. lockObject guards the socket, and CloseSocket
 * setting it to null ends both loops; Start begins them and Stop joins the thread.
 */
using System;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;


namespace ConnectLayer {
	/// <summary>
	/// 内部用TCPクライアント
	/// TcpClient直はできない機能の実装を細かくする。
	/// </summary>
	internal class InternalTcpClient {

		private Socket socket;

		/// <summary> IPアドレス</summary>
		public IPAddress IPAddress { get; private set; }

		/// <summary> ネット接続が行われているかどうか。</summary>
		public bool IsConnected {
			get {
				// True until CloseSocket clears the reference; it does not probe the connection
				// itself.
				return socket != null;
			}
		}
		/// <summary> ID </summary>
		public int ID { get; private set; }
		/// <summary> クライアントの名前 </summary>
		public string Name { get; set; }

		/// <summary>
		/// Reset before each BeginSend and set by OnSend, CloseSocket or a stop request, so the
		/// send thread sends the next buffer only after the last one finishes.
		/// </summary>
		private ManualResetEvent sendEvent = new ManualResetEvent(false);
		private Thread sendThread;
		private bool isRunning = true;
		/// <summary>
		/// Serializes socket use among the receive callbacks, the send thread, OnSend and Stop.
		/// </summary>
		private object lockObject = new object();


		/// <summary> 送信のキュー </summary>
		private GuardedSuspention<BufferObject> sendQueue = new GuardedSuspention<BufferObject>();

		/// <summary> 受信のキュー </summary>
		private ThreadSafeQueue<BufferObject> receiveQueue = new ThreadSafeQueue<BufferObject>();

		/// <summary> クライアントから見たリンクしているクライアント </summary>
		private Dictionary<int, Int64> LinkedClients = new Dictionary<int, Int64>();


		/// <summary> デバッグプリントをするかどうか</summary>
		public bool PrintsDebug { get; set; }


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="socket">TCP用Socketクラス</param>
		/// <param name="id">ID</param>
		public InternalTcpClient(int id, Socket socket) {
			ID = id;
			this.socket = socket;
			// Turns off Nagle batching so small framed messages go out at once.
			socket.NoDelay = true;
			IPAddress = ((IPEndPoint)socket.RemoteEndPoint).Address;
			PrintsDebug = false;
		}

		/// <summary>
		/// IDのセット
		/// </summary>
		/// <param name="id">新しいID</param>
		public void SetID(int id) {
			ID = id;
		}
		/// <summary>
		/// 開始
		/// </summary>
		public void Start() {
			// The send thread starts before the first receive, so replies to incoming RTT probes
			// have a consumer.
			sendThread = new Thread(SendThread);
			isRunning = true;
			sendThread.Start();
			BeginReceive();
		}

		/// <summary>
		/// 終了
		/// </summary>
		public void Stop() {
			if (sendThread != null) {
				StopSendThread();
				// Gives the thread 5 seconds to reach the null sentinel; after that isRunning is
				// cleared and the join waits with no limit.
				var ret = sendThread.Join(5 * 1000);
				if (!ret) {
					ForceStopSendThread();
					sendThread.Join();
				}
				sendThread = null;
			}
			lock (lockObject) {
				CloseSocket();
			}

			WriteLine(ToString() + "Stop.");
		}


		/// <summary>
		/// 受信バッファの最終行に挿入
		/// </summary>
		public void InsertLastRecievedQueue(BufferObject buf) {
			receiveQueue.Enqueue(buf);
		}
		/// <summary>
		/// 受信バッファの先頭行に挿入
		/// </summary>
		public void InsertFirstRecievedQueue(BufferObject buf) {
			receiveQueue.PushFront(buf);
		}

		/// <summary>
		/// 受信バッファをクリアする
		/// </summary>
		public void ClearRecievedQueue() {
			receiveQueue.Clear();
		}

		/// <summary>
		/// 受信バッファの先頭行からか取得する
		/// </summary>
		/// <returns></returns>
		public BufferObject PopRecievedQueue() {
			return receiveQueue.Dequeue();
		}

		/// <summary>
		/// 受信バッファのコントを取得する
		/// </summary>
		/// <returns>バッファのカウント</returns>
		public int GetReceivedQueueCount() {
			return receiveQueue.Count;
		}

		#region Receive


		/////////////////////////////////////
		#region receive

		/// <summary>
		/// 受信開始
		/// </summary>
		private void BeginReceive() {
			var obj = BufferObject.Create();
			try {
				// The first read asks for exactly 4 bytes, the length prefix; the buffer travels
				// as the async state.
				socket.BeginReceive(obj.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, obj);
			}
			catch (System.Exception) {
				Stop();
			}
		}

		/// <summary>
		/// サイズを受信する
		/// </summary>
		/// <param name="ar">同期用</param>
		private void OnReceiveSize(IAsyncResult ar) {

			lock (lockObject) {
				if (socket == null) {
					return;
				}
				var obj = (BufferObject)ar.AsyncState;
				int size = GetReceiveSize(ar);
				// Zero means GetReceiveSize already closed the socket, so the buffer goes back to
				// the pool and the receive chain ends.
				if (size == 0) {
					obj.Discard();
					return;
				}
				obj.AvailableSize += size;
				try {
					// The prefix may arrive in pieces, e.g. 3 bytes then 1; the else branch asks
					// for the remaining 4 - AvailableSize bytes at that offset.
					if (obj.AvailableSize == 4) {
						int recvSize = BitConverter.ToInt32(obj.Buffer, 0);

						// A payload longer than BufferSize (8192) could not fit in one pooled
						// buffer, so the connection is closed.
						if (recvSize > BufferObject.BufferSize) {
							if (CloseSocket()) {
								WriteLine(ToString() + "The size of buffer is over {0}.", recvSize);
							}
							return;
						}
						if (recvSize > 0) {
							// Reset sets AvailableSize to 0 so the payload overwrites the prefix
							// at offset 0, and UserData keeps the expected length for OnReceive.
							obj.Reset();
							obj.UserData = recvSize;
							socket.BeginReceive(obj.Buffer, 0, recvSize, SocketFlags.None, OnReceive, obj);
						}
						else {
							// A zero-length message is queued as an empty buffer and a fresh
							// prefix read starts.
							obj.Reset();
							receiveQueue.Enqueue(obj);
							obj = BufferObject.Create();
							socket.BeginReceive(obj.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, obj);
						}
					}
					else {
						socket.BeginReceive(obj.Buffer, obj.AvailableSize, 4 - obj.AvailableSize, SocketFlags.None, OnReceiveSize, obj);
					}

				}
				catch (SocketException e) {
					obj.Discard();
					// The two codes the messages name as abort and reset just close the socket;
					// any other socket error is rethrown.
					if (e.ErrorCode == 10053) {
						if (CloseSocket()) {
							WriteLine(ToString() + "Software caused connection abort.");
						}
					}
					else if (e.ErrorCode == 10054) {
						if (CloseSocket()) {
							WriteLine(ToString() + "SockeError Connection reset by peer.");
						}
					}
					else {
						throw e;
					}
				}
			}
		}


		/// <summary>
		/// パケットを受信する
		/// </summary>
		/// <param name="ar">同期用</param>
		private void OnReceive(IAsyncResult ar) {

			BufferObject obj = null;
			bool isEnd = false;
			int recvSize = -1;
			lock (lockObject) {
				if (socket == null) {
					return;
				}
				obj = (BufferObject)ar.AsyncState;
				int size = GetReceiveSize(ar);
				if (size == 0) {
					obj.Discard();
					return;
				}
				obj.AvailableSize += size;

				recvSize = (int)obj.UserData;
				// E.g. an expected 100 bytes with 60 read so far is not the end, so the later
				// branch requests 40 more at offset 60.
				isEnd = obj.AvailableSize == recvSize;
			}
			// Dispatch runs outside lockObject, so handlers, Send and ExecOp do not hold the
			// socket lock.
			if (isEnd) {
				var type = BufferController.GetBufferType(obj);
				if (type == BufferType.ReturnRTT) {
					if (OnReturnRTT != null) {
						var data = BufferController.ResumeData(obj) as RTTData;
						if (data != null) {
							OnReturnRTT(data);
						}
					}
					obj.Discard();
				}
				else if (type == BufferType.SendRTT) {
					var data = BufferController.ResumeData(obj) as RTTData;
					if (data != null) {
						// StampReactionTime sets IsReturn, so Serialize frames the echo as
						// ReturnRTT for the sender to measure.
						data.StampReactionTime();
						Send(BufferController.Serialize(data));
					}
					obj.Discard();
				}
				else if (type == BufferType.SpecialOperation) {
					var data = BufferController.ResumeData(obj) as DataCarrier;
					if (data != null) {
						ExecOp(data);
					}
					obj.Discard();
				}
				else {
					// The buffer stays queued for PopRecievedQueue, and OnReceiveComplete then
					// notifies subclasses.
					receiveQueue.Enqueue(obj);
					OnReceiveComplete(obj);
				}
			}

			lock (lockObject) {
				try {
					if (isEnd) {
						if (IsConnected) {
							// A new pooled buffer is taken because the finished one now sits in
							// the queue or has been discarded.
							var newBuf = BufferObject.Create();
							socket.BeginReceive(newBuf.Buffer, 0, 4, SocketFlags.None, OnReceiveSize, newBuf);
						}
					}
					else if (IsConnected) {
						socket.BeginReceive(obj.Buffer, obj.AvailableSize, recvSize - obj.AvailableSize, SocketFlags.None, OnReceive, obj);
					}
				}
				catch (SocketException e) {
					obj.Discard();

					if (e.ErrorCode == 10053) {
						if (CloseSocket()) {
							WriteLine(ToString() + "Software caused connection abort.");
						}
					}
					else if (e.ErrorCode == 10054) {
						if (CloseSocket()) {
							WriteLine(ToString() + "SockeError Connection reset by peer.");
						}
					}
					else {
						throw e;
					}
				}
			}
		}
		/// <summary>
		/// 受信データのサイズを調べる
		/// </summary>
		/// <param name="ar">同期用</param>
		/// <returns></returns>
		private int GetReceiveSize(IAsyncResult ar) {
			var size = 0;
			try {
				// A throw or a zero-byte read closes the socket and returns 0, which both receive
				// callbacks treat as the end of the chain.
				size = socket.EndReceive(ar);
			}
			catch {
				if (CloseSocket()) {
					WriteLine(ToString() + "Disconnect. Exception in OnReceive.");
				}
				return 0;
			}
			if (size < 1) {
				if (CloseSocket()) {
					WriteLine(ToString() + "Disconnect. The size of received buffer is zero.");
				}
				return 0;
			}
			return size;
		}
		#endregion

		#endregion

		#region Send

		//////////////////////////////////////			
		#region send

		public void Send(BufferObject buffer) {
			sendQueue.Enqueue(buffer);
		}

		public Action<RTTData> OnReturnRTT;
		public Action<int> OnArriveData;

		private void StopSendThread() {
			// Null is the sentinel that makes SendThread return, and setting the event wakes a
			// thread blocked in WaitOne.
			sendQueue.Enqueue(null);
			sendEvent.Set();
			WriteLine(ToString() + "Stop SendThread.");
		}
		private void ForceStopSendThread() {
			if (isRunning) {
				isRunning = false;
				StopSendThread();
			}
		}
		/// <summary>
		/// 送信するスレッド
		/// </summary>
		private void SendThread() {
			int cnt = 0;
			// A new buffer is dequeued only when the previous WaitOne was signaled; after a 100 ms
			// timeout the loop only runs the health check.
			bool isReset = true;
			while (isRunning) {
				if (isReset) {
					BufferObject buffer = sendQueue.Dequeue();

					if (buffer == null) {
						WriteLine(ToString() + "Exit SendThread.");
						return;
					}

					lock (lockObject) {
						sendEvent.Reset();
						if (socket != null && socket.Connected) {
							try {
								// The frame written here is the length in machine byte order and
								// then the payload, the layout OnReceiveSize and OnReceive read
								// back.
								byte[] buff = new byte[buffer.AvailableSize + 4];
								BitConverter.GetBytes(buffer.AvailableSize).CopyTo(buff, 0);
								Array.Copy(buffer.Buffer, 0, buff, 4, buffer.AvailableSize);
								// The pooled buffer is the async state so OnSend can discard it
								// once the send completes.
								socket.BeginSend(buff, 0, 4 + buffer.AvailableSize, SocketFlags.None, OnSend, buffer);
							}
							catch (SocketException e) {
								if (e.ErrorCode == 10053) {
									if (CloseSocket()) {
										WriteLine(ToString() + "Software caused connection abort.");
									}
								}
								else if (e.ErrorCode == 10054) {
									if (CloseSocket()) {
										WriteLine(ToString() + "SockeError Connection reset by peer.");
									}
								}
								else {
									throw e;
								}
							}
						}
						else {
							// A socket that reports not connected is closed; with no socket at all
							// the loop stops.
							if (socket != null) {
								CloseSocket();
							}
							else {
								break;
							}
						}
					}
				}
				isReset = sendEvent.WaitOne(100);
				if (!isRunning) {
					return;
				}
				lock (lockObject) {
					if (socket != null) {
						// The check runs when cnt passes 10, so about every 11 idle waits (roughly
						// 1.1 s); an error state or a throwing Poll closes the socket.
						if (++cnt > 10) {
							cnt = 0;
							bool res = false;
							try {
								res = socket.Poll(1, SelectMode.SelectError);
							}
							catch (Exception) {
								res = true;
							}
							if (res) {
								if (CloseSocket()) {
									WriteLine(ToString() + "SockeError Connection closed.");
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// ソケット送信スレッド
		/// </summary>
		/// <param name="ar">非同期</param>
		private void OnSend(IAsyncResult ar) {
			lock (lockObject) {
				if (socket == null) {
					// Each exit path sets the event so the send thread does not wait on a send
					// that will not complete.
					sendEvent.Set();
					return;
				}
				int size = 0;
				try {
					size = socket.EndSend(ar);
				}
				catch {
					if (CloseSocket()) {
						WriteLine(ToString() + "Disconnect. Exception in OnSend.");
					}
					sendEvent.Set();
					return;
				}
				if (size < 1) {
					if (CloseSocket()) {
						WriteLine(ToString() + "Disconnect. The size of sent buffer is zero.");
					}
					sendEvent.Set();
					return;
				}
				var buf = (BufferObject)ar.AsyncState;
				// The buffer returns to the pool only after a successful send.
				buf.Discard();
				sendEvent.Set();
			}
		}
		/// <summary>
		/// ソケットを安全に、強制的に閉じる
		/// </summary>
		/// <returns>ソケットのクローズに成功すれば真。失敗すれば偽（すでに終了しているなど）</returns>
		private bool CloseSocket() {
			// Each call queues a stop sentinel; the return value is true only for the call that
			// actually closed the socket, which keeps disconnect messages from repeating.
			StopSendThread();
			if (socket != null) {
				if (socket.Connected) {
					try {
						socket.Shutdown(SocketShutdown.Both);
					}
					catch (Exception) { }
				}
				try {
					socket.Close();
				}
				catch (Exception) { }
				// Clearing the field is what the callbacks and the send loop check to stop
				// touching the socket.
				socket = null;
				return true;
			}
			return false;
		}
		#endregion


		#endregion


		/////////////////////////////////



		/// <summary> リンクしているクライアントを追加する。</summary>
		/// <param name="clientID">クライアントID</param>
		/// <param name="ipAddr">クライアントのアドレス</param>
		public void appendLinkedClient(int clientID, Int64 ipAddr) {
			lock (LinkedClients) {
				// A repeated clientID overwrites the stored address instead of throwing.
				if (!LinkedClients.ContainsKey(clientID)) {
					LinkedClients.Add(clientID, ipAddr);
				}
				else {
					LinkedClients[clientID] = ipAddr;
				}
			}
		}
		/// <summary> リンクしているクライアントを削除する </summary>
		/// <param name="clientID">削除するクライアントのID</param>
		public void removeLinkedClient(int clientID) {
			lock (LinkedClients) {
				if (LinkedClients.ContainsKey(clientID)) {
					LinkedClients.Remove(clientID);
				}
			}
		}
		public void clearLinkedClient() {
			lock (LinkedClients) {
				LinkedClients.Clear();
			}
		}
		/// <summary> リンクしているクライアントを取得する</summary>
		/// <returns>リンクしているクライアント</returns>
		public Dictionary<int, Int64> GetLinkedClients() {
			Dictionary<int, Int64> ret;
			lock (LinkedClients) {
				// Hands back the same dictionary the add, remove and clear methods change, so the
				// lock covers only reading the reference.
				ret = LinkedClients;
			}
			return ret;
		}
		/// <summary> リンクしているクライアントの数をカウンとする</summary>
		/// <returns>リンクの数</returns>
		public int GetLinkedClientsCount() {
			int ret;
			lock (LinkedClients) {
				ret = LinkedClients.Count;
			}
			return ret;
		}

		/// <summary>
		/// Subclass hook for SpecialOperation messages, called on the receive callback thread
		/// outside lockObject.
		/// </summary>
		protected virtual void ExecOp(DataCarrier data) {

		}

		protected virtual void OnReceiveComplete(BufferObject buf) {

		}

		////////////////////////


		/// <summary>
		/// デバッグプリントに使用するFormatted文
		/// </summary>
		public override string ToString() {
			return "InternalClient : " + Name + " : ";
		}

		/// <summary>
		/// デバッグプリント
		/// </summary>
		private void WriteLine(string format, params object[] args) {
			// Output appears only when PrintsDebug is set; args fill the format placeholders.
			if (PrintsDebug) {
				Console.WriteLine(format, args);
			}
		}
	}
}
