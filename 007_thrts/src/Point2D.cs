namespace thrts
{
    /// <summary>整数の2次元座標構造体</summary>
    public struct Point2D
    {
        /// <summary >X位置</summary>
        public int X;
        /// <summary >Y位置</summary>
        public int Y;
        /// <summary >Point2Dのコンストラクタ</summary>
        public Point2D(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
