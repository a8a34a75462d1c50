namespace thrts
{
    /// <summary>
    /// <para>サイズ格納構造体</para>
    /// <para>スクリプトからは、Size.Width , Size.Heightでアクセス可能</para>
    /// </summary>
    public struct Size
    {
        /// <summary >Widthサイズ</summary>
        public int Width;
        /// <summary >Heightサイズ</summary>
        public int Height;

        /// <summary >Size構造体のコンストラクタ</summary>
        public Size(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
