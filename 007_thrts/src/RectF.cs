/*
 * Mutable value type for a rectangle with float position and size. The constructor sets all four
 * fields, and ToString lists them with their labels.
 */
namespace thrts
{
    /// <summary>小数位を含む長方形構造体</summary>
    public struct RectF
    {
        /// <summary >X位置</summary>
        public float X;
        /// <summary >Y位置</summary>
        public float Y;
        /// <summary >Widthサイズ</summary>
        public float Width;
        /// <summary >Heightサイズ</summary>
        public float Height;
        /// <summary >RectFのコンストラクタ</summary>
        public RectF(float x, float y, float width, float height) 
        {
            // No checks are made, so negative widths or heights are stored as given.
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
