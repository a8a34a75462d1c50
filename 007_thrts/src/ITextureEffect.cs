namespace thrts
{
    /// <summary>
    /// 画像エフェクトです。
    /// </summary>
    public interface ITextureEffect : IEffectCommon
    {
    }
}
