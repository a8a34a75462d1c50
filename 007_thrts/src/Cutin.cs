using System;

namespace thrts
{
    /// <summary>
    /// カットインのパラメーター
    /// </summary>
    public class Cutin
    {
        /// <summary>
        /// カットインの種類。
        /// </summary>
        public CutinType Type;

        /// <summary>
        /// カットインの移動する画像。ロード由来のファイル文字列名称。
        /// </summary>
        public string Path800 = string.Empty;

        /// <summary>
        /// カットインの移動する画像。ロード由来のファイル文字列名称。
        /// </summary>
        public string Path1280 = string.Empty;

        /// <summary>
        /// 最初に表示する画像
        /// ※Type == CutinType.SlidinFromRight のみ有効
        /// </summary>
        public string BackgroundPath800 = string.Empty;

        /// <summary>
        /// 最初に表示する画像
        /// ※Type == CutinType.SlidinFromRight のみ有効
        /// </summary>
        public string BackgroundPath1280 = string.Empty;

        /// <summary>
        /// 最後に表示する画像
        /// ※Type == CutinType.FadeIn のみ有効
        /// </summary>
        public string ForegroundPath800 = string.Empty;

        /// <summary>
        /// 最後に表示する画像
        /// ※Type == CutinType.FadeIn のみ有効
        /// </summary>
        public string ForegroundPath1280 = string.Empty;

        /// <summary>
        /// 背景画像のブレンドモード
        /// </summary>
        public AlphaBlend BackgroundAlphaBlend = AlphaBlend.Blend;

        /// <summary>
        /// 前景画像のブレンドモード
        /// </summary>
        public AlphaBlend ForegroundAlphaBlend = AlphaBlend.Blend;

        /// <summary>
        /// 移動する画像がなんこある（800）か。
        /// </summary>
        public Point2D Count800 = new Point2D(0, 0);

        /// <summary>
        /// 移動する画像がなんこある（1280）か。
        /// </summary>
        public Point2D Count1280 = new Point2D(0, 0);

        /// <summary>
        /// 背面の画像を黒くする割合
        /// </summary>
        public float BackgroundBlack = 0;
    }
}
