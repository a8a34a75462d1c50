/*
 * Holds the screen rectangles of the in-game UI for the chosen resolution and answers hit tests
 * against them. The constructor fixes the top bar and the three bottom panels for 1280x720 or
 * 800x450, and it throws for any other resolution. The third bottom panel is the button area,
 * which ButtonPoint divides into a grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Extention;

namespace thrts.Game
{
    using RectI = umw.RectI;
    class UILayout
    {
        private readonly Setting_ReaderWriter.Resolution resolution;
        private readonly RectI topBar;
        private readonly RectI buttom1;
        private readonly RectI buttom2;
        private readonly RectI buttom3;
        public Dictionary<string, UIElement> UIElements { get; private set; }

        public Point2D ButtonSize { get; private set; }

        public UILayout(Setting_ReaderWriter.Resolution resolution,Point2D buttonSize, IEnumerable<UIElement> uiElements)
        {
            this.resolution = resolution;
            this.ButtonSize = buttonSize;
            // Keyed by element name; duplicate names make ToDictionary throw ArgumentException.
            this.UIElements = uiElements.ToDictionary(a => a.Name);
            switch (resolution)
            {
                case Setting_ReaderWriter.Resolution.Resolution1280x720:
                    topBar = new RectI(642, 8, 456, 30);
                    buttom1 = new RectI(0, 504, 203, 216);
                    buttom2 = new RectI(203, 536, 800, 184);
                    buttom3 = new RectI(1002, 477, 278, 243);
                    break;
                case Setting_ReaderWriter.Resolution.Resolution800x450:
                    topBar = new RectI(215, 5, 430, 31);
                    buttom1 = new RectI(0, 390, 210, 210);
                    buttom2 = new RectI(210, 422, 360, 178);
                    buttom3 = new RectI(569, 390, 231, 210);
                    break;
                default:
                    throw new Exception("内部エラー:不正な画面サイズ");
            }
        }

        public bool IsUIArea(int screenX, int screenY)
        {
            // The menu button's rectangle is built from its current position and texture size, so
            // an element named MenueButton must exist and must have a texture.
            var menu = new RectI((int)this.UIElements["MenueButton"].Position.X, (int)this.UIElements["MenueButton"].Position.Y, this.UIElements["MenueButton"].Texture.Size.X, this.UIElements["MenueButton"].Texture.Size.Y);
            return topBar.Contains(screenX, screenY) || buttom1.Contains(screenX, screenY) || buttom2.Contains(screenX, screenY) || buttom3.Contains(screenX, screenY) || menu.Contains(screenX, screenY);
        }
        public bool IsButtonArea(int screenX, int screenY)
        {
            return this.buttom3.Contains(screenX, screenY);
        }

        /// <summary>ボタン欄を 5x5 の枡に分け、その列と行の枡の中央に置くボタンの左上</summary>
        public Point2D ButtonPoint(ButtonPosition column, ButtonPosition row)
        {
            // The integer math is evaluated left to right. At 1280x720 the panel has X 1002 and
            // width 278, so column value 2 with a 48-pixel button gives 1002 + 556/5 + (55 - 48)/2
            // = 1002 + 111 + 3 = 1116.
            return new Point2D(
                buttom3.X + (int)column * buttom3.Width / 5 + (buttom3.Width / 5 - ButtonSize.X) / 2,
                buttom3.Y + (int)row * buttom3.Height / 5 + (buttom3.Height / 5 - ButtonSize.Y) / 2);
        }

        public override string ToString()
        {
            return string.Format("UI{0} layout", resolution);
        }
    }
}
