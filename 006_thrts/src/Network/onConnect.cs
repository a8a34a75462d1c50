/*
 * Connection callback delegates: one returns initialisation bytes, two receive them, and one of
 * those returns bool.
 */
namespace thrts.Network
{
    public delegate void OnConnectNetwork();

    // サーバー専用
    public delegate byte[] GetNetworkInitData();

    // クライアント専用
    public delegate void OnNetworkInit(byte[] data);
    public delegate bool OnNetworkInitRequest(int senderID, byte[] data);
}
