namespace thrts
{
    /// <summary>モデルエフェクト用パラメータ</summary>
    public class ModelEffectParameter
    {
        /// <summary>モデルパス</summary>
        public string ObjectPath = string.Empty;

        /// <summary>エフェクトの生存時間（フレーム数）</summary>
        public int Time;
    }
}
