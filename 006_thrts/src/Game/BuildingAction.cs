namespace thrts.Game
{
    /// <summary>
    /// 建物が何かしているか
    /// </summary>
    enum BuildingAction
    {
        Free,
        Attack,
    }
}
