namespace thrts
{
    /// <summary>スクリプト用の2次元ベクトル構造体</summary>
    public struct Vector2D
    {
        /// <summary >X成分</summary>
        public float X;
        /// <summary >Y成分</summary>
        public float Y;
        /// <summary >Vector2Dのコンストラクタ</summary>
        public Vector2D(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
