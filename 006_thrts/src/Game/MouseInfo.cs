/*
 * Holds one snapshot of mouse input: the left, right and wheel button states, the wheel rotation,
 * a left double-click flag, the cursor position and the screen position. The constructor fills all
 * fields at once, and the properties only read them back. AbsoluteMousePosition adds the two
 * positions on each read. ToString turns the snapshot into multi-line debug text and runs the
 * absolute position through Utl.ScreenPostoMapPos.
 */
using System.Text;
using umw;

namespace thrts.Game
{
    using Point2D = umw.Point2D;
    /// <summary>
    /// Every field is readonly and set only in the constructor, so a value cannot change after it
    /// is built; a new MouseInfo is needed to report new input.
    /// </summary>
    internal struct MouseInfo
    {
        private readonly MouseState leftState;
        private readonly MouseState rightState;
        private readonly MouseState wheelState;
        private readonly float wheelRotate;
        private readonly bool doubleClickedLeft;
        private readonly Point2D mousePosition, screenPosition;
        /// <summary>
        /// Holds the same X and Y as mousePosition, converted to the thrts.Point2D type when the
        /// struct is built.
        /// </summary>
        private readonly thrts.Point2D mousePositionModFormat;

        public MouseState LeftState
        {
            get
            {
                return this.leftState;
            }
        }

        public MouseState RightState
        {
            get
            {
                return this.rightState;
            }
        }

        public MouseState WheelState
        {
            get
            {
                return this.wheelState;
            }
        }

        public float WheelRotate
        {
            get
            {
                return this.wheelRotate;
            }
        }

        public bool DoubleClickedLeft
        {
            get
            {
                return this.doubleClickedLeft;
            }
        }

        public Point2D MousePosition
        {
            get
            {
                return this.mousePosition;
            }
        }

        public Point2D ScreenPosition
        {
            get
            {
                return this.screenPosition;
            }
        }

        public thrts.Point2D MousePositionModFormat
        {
            get
            {
                return this.mousePositionModFormat;
            }
        }

        /// <summary>
        /// Built on every read as screenPosition plus mousePosition, per axis. For example, screen
        /// (100, 50) plus mouse (20, 30) gives (120, 80).
        /// </summary>
        public Point2D AbsoluteMousePosition
        {
            get
            {
                return new Point2D(
                    this.screenPosition.X + this.mousePosition.X,
                    this.screenPosition.Y + this.mousePosition.Y);
            }
        }

        public MouseInfo(
            MouseState leftState,
            MouseState rightState,
            MouseState wheelState,
            float wheelRotate,
            bool doubleClickedLeft,
            Point2D mousePosition,
            Point2D screenPosition)
        {
            this.leftState = leftState;
            this.rightState = rightState;
            this.wheelState = wheelState;
            this.wheelRotate = wheelRotate;
            this.doubleClickedLeft = doubleClickedLeft;
            this.mousePosition = mousePosition;
            this.screenPosition = screenPosition;
            // Converted once here from mousePosition's X and Y, so it always matches
            // mousePosition.
            this.mousePositionModFormat = new thrts.Point2D(mousePosition.X, mousePosition.Y);
        }

        #region 実装
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Reads AbsoluteMousePosition twice, once per axis, and prints the result of
            // converting it to a map position rather than the raw cursor position.
            sb.AppendLine("FieldPos:" + Utl.ScreenPostoMapPos(AbsoluteMousePosition.X,
                AbsoluteMousePosition.Y));
            sb.AppendLine("leftState:" + leftState);
            sb.AppendLine("rightState:" + rightState);
            sb.AppendLine("wheelState:" + wheelState);
            sb.AppendLine("WheelRotate:" + wheelRotate);
            sb.AppendLine("DoubleClickedLeft:" + doubleClickedLeft);
            sb.AppendLine("ScreenPosition:" + screenPosition);
            sb.AppendLine("MousePositionModFormat:" + mousePositionModFormat);

            return sb.ToString();
        }
        #endregion
    }
}
