namespace thrts.Game
{
    /// <summary>
    /// マウスクリック時の命令モード
    /// </summary>
    enum MouseClickObjectMode
    {
        NeutralLeft,
    }
}
