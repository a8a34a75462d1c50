/*
 * Builds two battle UI layouts, one for 1280x720 and one for 800x600, once in the static
 * constructor, and exposes them through static properties with private setters. Each layout holds
 * the same four named elements: the base image, the menu button, its hovered variant at the same
 * spot, and the 50:50 bar. The bar's position comes from the public position fields declared above
 * the constructor.
 */
using System.Collections.Generic;
using umw;
using Setting_ReaderWriter;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    /// <summary>
    /// ゲーム中のUIの定義を行うクラス
    /// </summary>
    static class UIDefinition
    {
        #region バトルUI名

        /// <summary>
        /// 1280x720のバトルUI
        /// </summary>
        public static UILayout UI_1280x720 { get; private set; }

        /// <summary>
        /// 800x600のバトルUI
        /// </summary>
        public static UILayout UI_800x600 { get; private set; }

        #endregion

        #region 50:50バーの配置

        /// <summary>
        /// 1280x720のバトルUI上での50:50バーの描画位置
        /// </summary>
        public static Vector2D FiftyBarPosition1280 = new Vector2D(600, 500);

        /// <summary>
        /// 800x600のバトルUI上での50:50バーの描画位置
        /// </summary>
        public static Vector2D FiftyBarPosition800 = new Vector2D(390, 400);

        /// <summary>
        /// 1280x720のバトルUI上での50:50バーの大きさ
        /// </summary>
        public static Vector2D FiftyBarSize1280 = new Vector2D(700, 30);

        /// <summary>
        /// 800x600のバトルUI上での50:50バーの大きさ
        /// </summary>
        public static Vector2D FiftyBarSize800 = new Vector2D(320, 20);

        #endregion

        /// <summary>
        /// Static field initializers run before this constructor body, so the 50:50 bar position
        /// fields already hold their values when the layouts read them.
        /// </summary>
        static UIDefinition()
        {
            #region 画像名
            #region 1280x720
            {
                string _baseImageName = "System\\UI\\1280x720\\battle_ui_base_1280";
                string _menuImageName = "System\\UI\\1280x720\\button_menu_1280";
                string _menuOnMouseImageName = "System\\UI\\1280x720\\button_menu_onmouse_1280";
                string _50_50bar = "System\\UI\\1280x720\\5050bar_1280";
                // The menu button and its hovered image share one position, 160 pixels left of the
                // rightmost pixel column (x = 1279 - 160 = 1119, y = 8), so swapping between the
                // two images does not move the button.
                UI_1280x720 = new UILayout(Resolution.HDVideo, new Point2D(40, 40), new List<UIElement>()
                {
                    new UIElement("Base", _baseImageName, new Vector2D(0, 0), CenterPosition.LeftUp),
                    new UIElement("MenueButton", _menuImageName, new Vector2D(1279 - 160, 8), CenterPosition.LeftUp),
                    new UIElement("ClickedMenueButton", _menuOnMouseImageName, new Vector2D(1279 - 160, 8), CenterPosition.LeftUp),
                    new UIElement("5050Bar", _50_50bar, FiftyBarPosition1280, CenterPosition.Center),
                });
            }
            #endregion
            #region 800x600
            {
                string _baseImageName = "System\\UI\\800x600\\battle_ui_base_800";
                string _menuImageName = "System\\UI\\800x600\\button_menu_800";
                string _menuOnMouseImageName = "System\\UI\\800x600\\button_menu_onmouse_800";
                string _50_50bar = "System\\UI\\800x600\\5050bar_800";
                // The same four elements for 800x600: the menu button sits at x = 799 - 137 = 662,
                // y = 6, and the bar is centred at (390, 400).
                UI_800x600 = new UILayout(Resolution.SmallVideo, new Point2D(36, 36), new List<UIElement>()
                {
                    new UIElement("Base", _baseImageName, new Vector2D(0, 0), CenterPosition.LeftUp),
                    new UIElement("MenueButton", _menuImageName, new Vector2D(799 - 137, 6), CenterPosition.LeftUp),
                    new UIElement("ClickedMenueButton", _menuOnMouseImageName, new Vector2D(799 - 137, 6), CenterPosition.LeftUp),
                    new UIElement("5050Bar", _50_50bar, FiftyBarPosition800, CenterPosition.Center),
                });
            }
            #endregion
        }
        #endregion
    }
}
