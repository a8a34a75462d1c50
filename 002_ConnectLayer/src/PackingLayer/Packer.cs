/*
 * Thin facade over a Transporter: sends, receives, updates and stops are forwarded, and
 * client-side control requests are encoded as DataCarrier operations whose payload begins with a
 * BitConverter int. Every method returns a neutral value (false, -1, 0, empty) when no transporter
 * is attached. The client queries work only when the transporter is a TransTcpClient, and most
 * also require it to be Connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConnectLayer;

namespace PackingLayer {
    public class Packer {
        public int ID {
            get {
                // -1 signals that no transporter is attached.
                int ret = -1;
                if (transporter != null) {
                    ret = transporter.ID;
                }

                return ret;
            }
            // The empty setter makes assignments to ID do nothing.
            private set { }
        }

        public int UID {
            get {
                if (transporter != null) {
                    return transporter.Key;
                }

                return -1;
            }
            // When no transporter is attached, the assignment is silently dropped.
            set {
                if (transporter != null) {
                    transporter.Key = value;
                }
            }
        }

        /// <summary>
        /// This is only a local record: it starts at 2 and changes only through SetMaxClients,
        /// never from the server.
        /// </summary>
        public int MaxClients { get; private set; }

        public Transporter transporter { get; set; }

        /// <summary>
        /// Payloads accumulate here across ReceiveData calls until GetReceivedData clears the list.
        /// </summary>
        List<byte[]> reciveBuffer = new List<byte[]>();
        /// <summary>
        /// Scratch list passed by ref to PopBuffer and cleared at the start of every ReceiveData.
        /// </summary>
        List<Data> tmp = new List<Data>();
        /// <summary>
        /// The same dictionary instance is cleared and returned by every GetClients call.
        /// </summary>
        Dictionary<int, long> clients = new Dictionary<int, long>();

        public Packer(Transporter trans = null) {
            transporter = trans;

            MaxClients = 2;

            tmp.Clear();
        }

        public bool SendData(TransType type, byte[] data) {
            if (transporter == null) {
                return false;
            }
            transporter.SentData(type, data, -1);
            return true;
        }

        public bool SendData(byte[] data) {
            return SendData(TransType.Broadcast, data);
        }

        /// <summary>
        /// Returns false when nothing was popped. It does not clear reciveBuffer, so calling it
        /// directly appends to earlier payloads.
        /// </summary>
        public bool ReceiveData() {
            tmp.Clear();
            if (transporter == null) {
                return false;
            }
            transporter.PopBuffer(ref tmp);
            if (tmp.Count < 1) {
                return false;
            }

            foreach (var d in tmp) {
                reciveBuffer.Add(d.Buffer);
            }

            return true;
        }

        public List<byte[]> GetReceivedData() {
            // The result holds only this call's payloads, but it is the shared list, so callers
            // must copy it if they keep it past the next call.
            reciveBuffer.Clear();
            ReceiveData();
            return reciveBuffer;
        }

        public bool Update(bool waitReceive = true) {
            if (transporter == null) {
                return false;
            }

            // Returns the transporter's result; false here also means no transporter is attached.
            return transporter.Update(waitReceive);
        }

        public void Stop() {
            if (transporter == null) {
                return;
            }

            transporter.Stop();
        }

        public void FlushLog() {
            if (transporter == null) {
                return;
            }

            transporter.FlushLog();
        }

        /// <summary>
        /// クライアントの機能 Serverの最大接続数を間違えると危険
        /// </summary>
        /// <param name="num">Maxでいくつ繋ぐか</param>
        public void SetMaxClients(int num) {
            if (transporter == null) {
                return;
            }

            // MaxClients is updated before the request is sent. For 4, the payload is
            // BitConverter's 4-byte form, 04 00 00 00 on a little-endian machine.
            MaxClients = num;
            byte[] buffer = new byte[4];
            BitConverter.GetBytes(num).CopyTo(buffer, 0);
            transporter.SendOperation(new DataCarrier(-1, DataType.SetMaxClients, buffer), -1);
        }

        /// <summary>
        /// クライアントの機能
        /// </summary>
        /// <param name="id">ホストにしたいクライアントのID 自分がやれば自分がホストになる。親に渡せば親</param>
        public void SetHost(int id) {
            if (transporter == null) {
                return;
            }

            byte[] buffer = new byte[4];
            BitConverter.GetBytes(id).CopyTo(buffer, 0);
            transporter.SendOperation(new DataCarrier(-1, DataType.SetHost, buffer), -1);
        }

        /// <summary>
        /// クライアントの機能 非同期接続の際のAuthKeyを設定する サーバーの時は無視される
        /// </summary>
        /// <param name="authKey">認証に送るkey 最大256バイトまで</param>
        public void SetAuthKey(byte[] authKey) {
            if (transporter == null || authKey == null) {
                return;
            }

            // The layout is a 4-byte length followed by the key. A 3-byte key gives a 7-byte
            // buffer with the length at offset 0 and the key at offset 4; no size limit is checked
            // here.
            byte[] buffer = new byte[4+authKey.Length];
            BitConverter.GetBytes(authKey.Length).CopyTo(buffer, 0);
            authKey.CopyTo(buffer, 4);
            transporter.SendOperation(new DataCarrier(-1, DataType.SetAuthData, buffer), -1);
        }

        /// <summary>
        /// クライアントの機能
        /// </summary>
        public void DetachClient(int id) {
            if (transporter == null) {
                return;
            }

            byte[] buffer = new byte[4];
            BitConverter.GetBytes(id).CopyTo(buffer, 0);
            transporter.SendOperation(new DataCarrier(-1, DataType.DetachClient, buffer), -1);
        }

        /// <summary>
        /// クライアントの機能
        /// </summary>
        /// <param name="ms">サーバーからのRequestに返事が無い場合の秒数 あまり短くするとタイムアウト時に処理が止まる</param>
        public void SetTimeoutSec(int ms) {
            if (transporter == null) {
                return;
            }

            byte[] buffer = new byte[4];
            // The value is sent unchanged under SetTimeoutSec; no unit conversion happens.
            BitConverter.GetBytes(ms).CopyTo(buffer, 0);
            transporter.SendOperation(new DataCarrier(-1, DataType.SetTimeoutSec, buffer), -1);
        }

        /// <summary>
        /// クライアントの機能
        /// TCP接続に成功していないと常にクリアな値を返す
        /// キーがClientID 値が 00000000XXXXXXXX00000000の64bit値でXXXXの部分がIP
        /// </summary>
        public Dictionary<int, long> GetClients() {
            // The dictionary is empty unless the transporter is a TransTcpClient in the Connected
            // state.
            clients.Clear();
            TransTcpClient tmp = transporter as TransTcpClient;
            if (tmp != null && tmp.State == ClientState.Connected) {
                var list = tmp.GetClientIDs();
                foreach (var l in list) {
                    clients.Add(l.Key, l.Value);
                }
            }
            return clients;
        }

        /// <summary>
        /// クライアントの機能
        /// TCP接続に成功していないと常にクリアな値を返す
        /// </summary>
        public HashSet<int> GetClientIDs() {
            // A new set is built on each call, unlike the shared dictionary from GetClients.
            HashSet<int> ret = new HashSet<int>();
            TransTcpClient tmp = transporter as TransTcpClient;
            if (tmp != null && tmp.State == ClientState.Connected) {
                var list = tmp.GetClientIDs();
                foreach (var l in list) {
                    ret.Add(l.Key);
                }
            }
            return ret;
        }

        /// <summary>
        /// クライアントの機能 接続が出来ていないと 000000000を返す
        /// 0クリアされた後にGetがされるとクリアされた筈
        /// </summary>
        public int GetSelfClientID() {
            // Returns 0 rather than -1 as the ID property does, and it reads the ID without
            // checking the connection state.
            int ret = 0;
            if (transporter != null && transporter is TransTcpClient) {
                ret = (transporter as TransTcpClient).ID;
            }
            return ret;
        }

        /// <summary>
        /// クライアントの機能
        /// </summary>
        public List<int> GetTimeoutClientIDs() {
            List<int> ret = new List<int>();
            TransTcpClient tmp = transporter as TransTcpClient;
            if (tmp != null && tmp.State == ClientState.Connected) {
                // When connected, the transporter's list is returned directly; otherwise a new
                // empty list is returned.
                ret = tmp.GetTimeoutedClientIDs();
            }
            return ret;
        }

        /// <summary>
        /// TCPの機能
        /// </summary>
        public int GetDelayBufferCount() {
            int ret = 0;
            if (transporter != null) {
                // Works for any transporter type, not only TransTcpClient.
                ret = transporter.GetBufferCount();
            }
            return ret;
        }

        public bool GetClientRTTs(ref Dictionary<int, int> rtts) {
            TransTcpClient tmp = transporter as TransTcpClient;
            if (tmp == null) {
                return false;
            }

            // Merges into the caller's dictionary: existing keys are overwritten and new ones
            // added, but stale entries are never removed. rtts must be non-null, and no connection
            // state is checked.
            foreach (KeyValuePair<int, int> d in tmp.ClientRTTs) {
                if (rtts.ContainsKey(d.Key)) {
                    rtts[d.Key] = d.Value;
                } else {
                    rtts.Add(d.Key, d.Value);
                }
            }

            return true;
        }

        public string GetQueueCount() {
            string ret = string.Empty;
            // The result is empty unless the transporter is a TransTcpClient.
            if (transporter is TransTcpClient) {
                ret = (transporter as TransTcpClient).GetQueueCount();
            }
            return ret;
        }
    }

}
