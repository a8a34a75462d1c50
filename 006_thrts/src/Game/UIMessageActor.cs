/*
 * Shows stacked colored text messages over a dark translucent box anchored at a lower-center
 * point. Callers append groups of lines and get back an IDisposable that removes only that group.
 * OnDraw flattens all groups in append order and draws the last line nearest the anchor, with
 * earlier lines stacked upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Extention;

namespace thrts.Game
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class UIMessageActor : Actor2D
    {
        private readonly LinkedList<IEnumerable<ColorTextLine>> appendList;
        private readonly Vector2D lowerCenterPosition;
        private readonly int Margin;
        private readonly int UpperMargin;
        private readonly Color BackgroundColor;
        private readonly Font font;

        /// <summary>
        /// Runs its action at most once, however many times Dispose is called.
        /// </summary>
        private class ImplementDispose : IDisposable
        {
            Action disposeAction;
            bool disposed;

            public ImplementDispose(Action disposeAction)
            {
                this.disposeAction = disposeAction;
            }

            public void Dispose()
            {
                if (!disposed)
                {
                    this.disposeAction();
                    this.disposed = true;
                }
            }
        }

        /// <param name="lowerCenter">文字を描画する基点。原点からこの引数へのベクトルの分だけ文字は移動し描画される。</param>
        public UIMessageActor(Vector2D lowerCenter, Font font)
            : base()
        {
            this.appendList = new LinkedList<IEnumerable<ColorTextLine>>();
            this.lowerCenterPosition = lowerCenter;
            this.BackgroundColor = new Color(0, 0, 0, 0.8f);
            this.font = font;
            Margin = 8;
            UpperMargin = 5;
        }

        public IDisposable AppendMessage(IEnumerable<ColorTextLine> text)
        {
            if (text == null) throw new ArgumentNullException("text");
            var node = new LinkedListNode<IEnumerable<ColorTextLine>>(text);
            this.appendList.AddLast(node);
            return new ImplementDispose(() =>
            {
                // ClearAllMessage detaches every node, so after a clear this node no longer
                // belongs to the list and disposing its handle does nothing instead of making
                // Remove throw.
                if (node.List == this.appendList) this.appendList.Remove(node);
            });
        }

        /// <summary>
        /// With no arguments, this appends an empty group that draws nothing but still returns a
        /// handle.
        /// </summary>
        public IDisposable AppendMessage(params ColorTextLine[] text)
        {
            return this.AppendMessage(text.AsEnumerable());
        }

        public void ClearAllMessage()
        {
            this.appendList.Clear();
        }

        public override void OnDraw()
        {
            // Box size for n lines: the width is the widest line plus 2 * Margin, and the height
            // is FontSize * n + 2 * Margin + UpperMargin, so font size 16 with 3 lines gives 48 +
            // 16 + 5 = 69.
            base.OnDraw();
            //表示するメッセージ
            var list = this.appendList.SelectMany(a => a).ToList();
            //何か表示する場合
            if (list.Any())
            {
                //背景矩形の座標を左下座標にして描画
                DrawRectangle(
                   lowerCenterPosition + new Vector2D(0, Margin),
                   Vector2D.Zero,
                   CenterPosition.UpperLeft,
                   0,
                   new Vector2D(1, 1),
                   new RectF(
                       lowerCenterPosition.X,
                       lowerCenterPosition.Y,
                       list.Max(s => font.GetTextLength(s.ToString())) + 2 * Margin,
                       font.FontSize * list.Count + Margin * 2 + UpperMargin
                       ),
                       null,
                       BackgroundColor,
                       AlphaBlend.Linear,
                       DrawingPriority);

                //表示するメッセージごとに
                for (int i = 0; i < list.Count; i++)
                {
                    //座標を決定
                    var senterPosition = lowerCenterPosition
                        - new Vector2D(0, (font.FontSize + Margin) * i + Margin);
                    // Running width of the segments already drawn on this line, so each colored
                    // piece starts where the previous one ended.
                    float len = 0;
                    // i counts from the bottom: i = 0 draws the last line Margin above the anchor,
                    // and each further line sits FontSize + Margin higher, giving offsets of 8, 32
                    // and 56 for font size 16.
                    foreach (var t in list[list.Count - 1 - i])
                    {
                        DrawText(
                            senterPosition + new Vector2D(len, 0),
                            Vector2D.Zero,
                            CenterPosition.UpperLeft,
                            t.Text,
                            font.FontSize,
                            new Color(t.Color.R, t.Color.G, t.Color.B, t.Color.A),
                            font,
                            DrawingPriority);

                        len += font.GetTextLength(t.Text);
                    }
                }
            }
        }
    }
}
