namespace thrts.GameCommon
{
    /// <summary>
    /// フィールドシーンのスプライトレンダラーの番号 (FieldSceneBase.SpriteRenderers の添字)。
    /// 番号の小さいものから描かれます。
    /// </summary>
    public enum Scene3DRenderObjectSortKey
    {
        Shadow = 0,
        Unit = 1,
        DebugMarker = 2,
        DebugNonZTest = 3,
    }
}
