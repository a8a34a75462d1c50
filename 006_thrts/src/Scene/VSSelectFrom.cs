/*
 * Where a versus match is selected from; Offline is the zero value.
 */
namespace thrts.Scene
{
    // VS選択
    enum VSSelectFrom
    {
        Offline,

        IPAddress,
        Lobby,

        // 指定なし (接続シーンでは受け付けない)
        None,
    }
}
