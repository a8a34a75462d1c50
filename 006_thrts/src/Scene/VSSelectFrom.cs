namespace thrts.Scene
{
    // VS選択
    enum VSSelectFrom
    {
        Offline,

        IPAddress,
        Lobby,
    }
}
