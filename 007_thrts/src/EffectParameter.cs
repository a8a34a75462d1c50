namespace thrts
{
    /// <summary>エフェクト用パラメータ</summary>
    public class EffectParameter
    {
        /// <summary>システムエフェクトを見れるかどうか</summary>
        public bool IsEnabledInMap = false;
        /// <summary>専用のエフェクトファイルを使用する場合は、その参照パス情報を指定する</summary>
        public string EffectPath = string.Empty;
        /// <summary>ライトエフェクト専用のエフェクトファイルを使用する場合は、その参照パス情報を指定する</summary>
        public string LightEffectPath = string.Empty;
        /// <summary>一番最初にエフェクトを呼び出しするときに指定したパス名</summary>
        public string Name = string.Empty;
    }
}
