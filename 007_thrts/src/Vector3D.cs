namespace thrts
{
    /// <summary>スクリプト用の3次元ベクトル構造体</summary>
    public struct Vector3D
    {
        /// <summary >X成分</summary>
        public float X;
        /// <summary >Y成分</summary>
        public float Y;
        /// <summary >Z成分（高さ）</summary>
        public float Z;
        /// <summary >Vector3Dのコンストラクタ</summary>
        public Vector3D(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }
}
