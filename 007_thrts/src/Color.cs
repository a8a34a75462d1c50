namespace thrts
{
    /// <summary>RGBA（各0～1）の色構造体</summary>
    public struct Color
    {
        /// <summary >赤</summary>
        public float R;
        /// <summary >緑</summary>
        public float G;
        /// <summary >青</summary>
        public float B;
        /// <summary >不透明度</summary>
        public float A;
        /// <summary >Colorのコンストラクタ</summary>
        public Color(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }
    }
}
