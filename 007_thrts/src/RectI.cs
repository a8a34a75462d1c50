/*
 * Integer counterpart of RectF: four public int fields, a constructor that sets them all, and a
 * labeled ToString.
 */
namespace thrts
{
    /// <summary>整数位を含む長方形構造体<summary>
    public struct RectI
    {
        /// <summary >X位置</summary>
        public int X;
        /// <summary >Y位置</summary>
        public int Y;
        /// <summary >Widthサイズ</summary>
        public int Width;
        /// <summary >Heightサイズ</summary>
        public int Height;
        /// <summary >RectIのコンストラクタ</summary>
        public RectI(int x, int y, int width, int height) 
        {
            // Values are stored as given, so negative sizes are accepted.
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }
        public override string ToString()
        {
            return string.Format(
                "(X: {0}, Y: {1}, Width: {2}, Height: {3}",
                this.X,
                this.Y,
                this.Width,
                this.Height
            );
        }
    }
}
