/*
 * Declares the shared vocabulary of the connect layer: buffer and data kinds that tag transferred
 * records, server and client connection states, callback signatures for client membership,
 * timeout, connect and initialization events, and the broadcast/unicast send modes.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ConnectLayer {
    public enum BufferType {
        /// <summary>
        /// Being zero, Unknown is what an uninitialized BufferType field holds.
        /// </summary>
        Unknown = 0,
        Data,
        DataArray,
        SendRTT,
        ReturnRTT,
        SpecialOperation,
        LoopBack,
    }

    public enum DataType {
        /// <summary>
        /// None is the first member and so the default DataType value.
        /// </summary>
        None,
        Load,
        SyncIndex,
        RTT,
        ServerData,
        AddClient,
        DelClient,
        Reconnected,
        Timeout,
        TimeoutedClients,
        ResumeTimeout,
        QuitServer,
        ClientRTTs,
        SetMaxClients,
        SetTimeoutSec,
        StopListening,
        StartListening,
        SetHost,
        SetAuthData,
        DetachClient,
        StartWait,
        RecoverReady,
        RecoverEnd,
    }

    public enum ServerState {
        Disconnect,
        Listening,
        Connectiong,
        Connected,
        ListenReconnection,
        Reconnectiong
    }

    public enum ClientState {
        Disconnect,
        Connecting,
        Connected,
        /// <summary>
        /// These aliases share values with Connected and Disconnect, so a comparison against either
        /// spelling matches the same state.
        /// </summary>
        CONNECTED = Connected,
        DISCONNECTED = Disconnect
    }

    public delegate void OnAddClient(int id);

    public delegate void OnRemoveClient(int id);

    public delegate void OnTimeoutClients(List<int> id);

    public delegate void OnResumeTimeout();

    public delegate void OnConnect(TransTcpClient o);

    public delegate void OnDisconnect(TransTcpClient o);

    // サーバーが切断直前に送ってくる
    public delegate void OnQuitServer();

    /// <summary>
    /// The caller supplies the initialization bytes for the given client id; SetInitializeBuffer is
    /// the receiving counterpart that gets the buffer together with the client.
    /// </summary>
    public delegate byte[] GetInitializeBuffer(int id);

    public delegate void SetInitializeBuffer(byte[] buffer, TransTcpClient client);

    // 新しく来たクライアントの認証を受け持つ
    // Trueを返すと、認証成功。FlaseならSocketを破棄する。
    public delegate bool AuthConnectEventHandler(Socket socket);

    public enum TransType {
        Broadcast,
        Unicast,
        /// <summary>
        /// TO_OTHERS is the same value as Broadcast, not a separate mode.
        /// </summary>
        TO_OTHERS = Broadcast,
    }


}
