using umw;

namespace thrts.Game
{
    /// <summary>
    /// 画面の設定(大きさを司る)
    /// </summary>
    internal class ScreenConfiguration
    {
        /// <summary>
        /// 画面横幅
        /// </summary>
        public static int ScreenWidth { get; private set; }

        /// <summary>
        /// 画面高さ
        /// </summary>
        public static int ScreenHeight { get; private set; }

        /// <summary>
        /// 1280x720に初期化
        /// </summary>
        public static void InitializeAs1280()
        {
            ScreenWidth = 1280;
            ScreenHeight = 720;
        }

        /// <summary>
        /// 800x600に初期化
        /// </summary>
        public static void InitializeAs800()
        {
            ScreenWidth = 800;
            ScreenHeight = 600;
        }
    }
}
