namespace thrts.Game
{
    /// <summary>
    /// 8方向。番号は Utl.GetDirection が返す向きの番号 (北西から時計回り)。
    /// </summary>
    enum Direction2D
    {
        NorthWest = 0,
        North = 1,
        NorthEast = 2,
        East = 3,
        SouthEast = 4,
        South = 5,
        SouthWest = 6,
        West = 7,
    }
}
