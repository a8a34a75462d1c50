/*
 * Battle-screen cursor actor that holds the latest mouse input and hands its behaviour to a
 * replaceable cursor state. SetMouseInfo stores input from outside. Each OnUpdate then moves the
 * actor to that position, advances the help popup, reports any overshoot past the scroll margin to
 * the state and lets the state update. OnDraw asks the state to draw the drag rectangle while
 * EnableRectangleSelect is set, and draws the help lines once the popup timer reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrts.Game
{
    using RectI = umw.RectI;
    using RectF = umw.RectF;

    /// <summary>
    /// バトル画面のマウスカーソル。最後のマウス入力、カーソルの種類、範囲選択、画面端のスクロール、
    /// オブジェクトの説明のポップアップを持ちます。振る舞いは CursorState (ICursorState) に任せます。
    /// </summary>
    class CursorActor : Actor2D
    {
        public enum CursorImage
        {
            Normal,
            Build,
            Battle,
            Select,
            Stay,
            Maryoku,
            Sake,
        }

        /// <summary>画面端からこの幅に入るとスクロールする</summary>
        const int ScrollEdgeWidth = 2;

        public new UIScene Scene { get; private set; }

        public CursorImage Image { get; set; }

        public ICursorState CursorState { get; set; }

        /// <summary>最後に受け取ったマウス入力</summary>
        public MouseInfo MouseInfo { get; private set; }

        /// <summary>左ボタンを押してから離すまで、範囲選択中かどうか</summary>
        public bool EnableRectangleSelect { get; set; }

        /// <summary>この大きさ以下のドラッグは範囲選択にしない</summary>
        public umw.Point2D DisableReactangleSelectArea { get; private set; }

        /// <summary>左ボタンを押した、離した位置 (絶対スクリーン座標)</summary>
        public umw.Point2D LastPushPositionThroughKeyInput { get; set; }
        public umw.Point2D LastPopPositionThroughKeyInput { get; set; }

        /// <summary>スクロールしない画面の範囲</summary>
        public RectI? ValidArea
        {
            get
            {
                // With the 2-pixel margin on an 800×600 display, this is (2, 2, 796, 596), so
                // columns 2..797 are inside.
                return new RectI(ScrollEdgeWidth, ScrollEdgeWidth, Core.DisplaySize.X - ScrollEdgeWidth * 2, Core.DisplaySize.Y - ScrollEdgeWidth * 2);
            }
        }

        /// <summary>カーソルの下のオブジェクトの説明</summary>
        public PopupText HelpText { get; private set; }

        public CursorActor(UIScene scene)
        {
            Scene = scene;
            Image = CursorImage.Normal;
            CursorState = new NormalCursorState(scene);
            DisableReactangleSelectArea = new umw.Point2D(4, 4);
            // The initial input sits at the origin with no buttons pressed, so the first input
            // elsewhere resets the popup timer.
            MouseInfo = new MouseInfo(MouseState.Free, MouseState.Free, MouseState.Free, 0, false, new umw.Point2D(), new umw.Point2D());
            HelpText = new PopupText(new List<ColorTextLine>(), new umw.Color(0, 0, 0, 0.6f), new umw.Vector2D(16, 0),
                new RectF(0, 0, 240, 0), scene.UIFont, 15, 4);
        }

        public void SetMouseInfo(MouseInfo mouseInfo)
        {
            // Only a change of MousePosition restarts the popup delay; button changes alone do
            // not.
            if (MouseInfo.MousePosition.X != mouseInfo.MousePosition.X || MouseInfo.MousePosition.Y != mouseInfo.MousePosition.Y)
            {
                HelpText.ResetTimer();
            }
            MouseInfo = mouseInfo;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            Position = new umw.Vector2D(MouseInfo.MousePosition.X, MouseInfo.MousePosition.Y);
            HelpText.Update();

            var area = ValidArea.Value;
            var p = MouseInfo.MousePosition;
            // Signed overshoot past the safe area, growing toward the edge: on an 800-wide
            // display, x 0 gives -2, x 798 gives 1 and x 799 gives 2.
            int dx = p.X < area.X ? p.X - area.X : p.X >= area.X + area.Width ? p.X - (area.X + area.Width - 1) : 0;
            int dy = p.Y < area.Y ? p.Y - area.Y : p.Y >= area.Y + area.Height ? p.Y - (area.Y + area.Height - 1) : 0;
            if (dx != 0 || dy != 0)
            {
                CursorState.OutofValidArea(new Point2D(dx, dy));
            }

            // Overshoot is reported before the state's own Update for this frame.
            CursorState.Update(this);
        }

        public override void OnDraw()
        {
            base.OnDraw();
            if (EnableRectangleSelect)
            {
                var p1 = LastPushPositionThroughKeyInput;
                var p2 = MouseInfo.AbsoluteMousePosition;
                var screen = MouseInfo.ScreenPosition;
                // The drag corners are absolute, so subtracting the screen position gives drawing
                // coordinates: press (100, 50), pointer (60, 80) and screen (20, 0) give rect (40,
                // 50, 40, 30).
                CursorState.DrawRectArea(this, new RectI(
                    Math.Min(p1.X, p2.X) - screen.X, Math.Min(p1.Y, p2.Y) - screen.Y,
                    Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y)));
            }
            if (HelpText.RestTimeUntilPopup == 0 && HelpText.Font != null)
            {
                float y = Position.Y + HelpText.LowerLeftPosition.Y;
                // Lines are drawn last to first, each one font size plus upper margin above the
                // previous, so the block grows upward from its lower-left anchor.
                foreach (var line in HelpText.Text.Reverse())
                {
                    y -= HelpText.Font.FontSize + HelpText.UpperMargin;
                    Scene.DrawText(new umw.Vector2D(Position.X + HelpText.LowerLeftPosition.X + HelpText.Margin, y), line.ToString(), HelpText.Font, umw.CenterPosition.UpperLeft, DrawingPriority);
                }
            }
        }
    }
}
