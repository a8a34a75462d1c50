namespace thrts
{
    /// <summary>
    /// 対象の周りに画像が出る。
    /// </summary>
    public class ButtonEffectAroundTarget
    {
        /// <summary>
        /// エフェクトのタイプ。
        /// </summary>
        public ButtonEffectAroundTargetType Type;

        /// <summary>
        /// 対象。
        /// </summary>
        public ITargetObject Target;

        /// <summary>
        /// エフェクトを表示する座標。
        /// Type により値が変わる。
        /// </summary>
        public Vector3D TargetPosition;

        /// <summary>
        /// Type が Circle であれば、
        /// 円の半径。
        /// </summary>
        public float Radius;

        /// <summary>
        /// Type が Rectangle であれば、
        /// 矩形の横幅
        /// </summary>
        public float Width;

        /// <summary>
        /// Type が Rectangle であれば、
        /// 矩形の高さ。
        /// </summary>
        public float Height;

        /// <summary>
        /// エフェクトの色。
        /// </summary>
        public Color Color = new Color(1f, 1f, 1f, 1f);
    }
}
