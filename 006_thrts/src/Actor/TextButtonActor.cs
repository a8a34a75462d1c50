/*
 * A text actor that works as a clickable button. Each update it counts how long the mouse has
 * stayed still, rebuilds its hit rectangle from the font metrics and anchor, switches colour on
 * hover, and on left-button release plays a sound and raises MouseDown. Hover and click are
 * suppressed while a live child scene exists. Drawing adds a multi-line description box next to
 * the cursor once the cursor has rested long enough over the enabled button. DrawActor reads the
 * pause counter and position that OnUpdate writes, so the box follows the state left by the last
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using umw;

namespace thrts.Actor
{
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    /// <summary>
    /// 文字列で表示されたボタン
    /// </summary>
    internal class TextButtonActor : Actor2DText
    {
        /// <summary>
        /// ボタンが押された時に鳴る音
        /// </summary>
        public StaticSound MouseDownSoundEffect;

        /// <summary>
        /// このボタンが有効かどうか取得、設定します
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// 文字色(通常時)
        /// </summary>
        public Color ColorNormal { get; set; }

        /// <summary>
        /// 文字色(カーソルがボタンに重なっている時)
        /// </summary>
        public Color ColorOver { get; set; }

        /// <summary>
        /// ボタンが押された時のイベント
        /// </summary>
        private Action onMouseDown = delegate { };

        /// <summary>
        /// ボタンが押された時に発生するイベント
        /// </summary>
        public event Action MouseDown
        {
            // Lock-free add: the current delegate is read, combined with the new handler and
            // swapped in only if no other thread changed it meanwhile; otherwise the loop retries,
            // so no subscription is lost.
            add
            {
                Action nd, od;
                do
                {
                    od = onMouseDown;
                    nd = (Action)Delegate.Combine(od, value);
                } while (Interlocked.CompareExchange<Action>(
                    ref onMouseDown, nd, od) != od);
            }
            // Removal uses the same retry loop. Callers can't name the initial empty delegate, so
            // removing handlers never leaves onMouseDown null, and the click call needs no null
            // check.
            remove
            {
                Action nd, od;
                do
                {
                    od = onMouseDown;
                    nd = (Action)Delegate.Remove(od, value);
                } while (Interlocked.CompareExchange<Action>(
                    ref onMouseDown, nd, od) != od);
            }
        }

        /// <summary>
        /// シーンを持つボタンならシーンのインスタンス
        /// </summary>
        public Scene2D ChildScene { get; set; }

        /// <summary>
        /// ボタンの機能の説明を表示するかどうか取得、変更します
        /// </summary>
        public bool ShowMouseoverDescription { get; set; }

        /// <summary>
        /// ボタンの機能の説明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// カーソルが重なってから説明が表示されるまでの時間(初期値は15)
        /// </summary>
        public int TimeUntilShowingDescription { get; set; }

        /// <summary>
        /// 説明の表示する優先度
        /// </summary>
        public int DescriptionDrawingPriority { get; set; }

        /// <summary>
        /// 説明のフォント
        /// </summary>
        public Font DescriptionFont;
        /// <summary>
        /// 説明の文字色
        /// </summary>
        public Color DescriptionColor;
        /// <summary>
        /// 説明の背景色
        /// </summary>
        public Color DescriptionBackgroundColor;

        /// <summary>
        /// ボタンの処理を行うためのRectF
        /// </summary>
        private RectF rect = new RectF();


        /// <summary>
        /// 文字列で表示されたボタンのインスタンスを生成します
        /// </summary>
        public TextButtonActor()
        {
            this.ColorNormal = Color.White;
            this.ColorOver = Color.White;
            this.Enabled = true;
            this.ShowMouseoverDescription = true;
            this.Description = string.Empty;
            // With 15 the description shows on the 16th consecutive still update, because the
            // later test uses a strict greater-than.
            this.TimeUntilShowingDescription = 15;
            // This evaluates to 536870911 (0x1FFFFFFF), the drawing priority used for both the box
            // and its text.
            this.DescriptionDrawingPriority = 0x10000000 * 2 - 1;
            this.DescriptionColor = Color.White;
            this.DescriptionBackgroundColor = Color.Black;
            // Only the background's alpha is lowered, to 0.8; the text colour stays fully opaque.
            this.DescriptionBackgroundColor.A = 0.8f;
        }
        /// <summary>
        /// Counts consecutive updates in which the cursor has not moved; any movement sets it back
        /// to 0.
        /// </summary>
        int mousePauseTime;//カーソルが静止している時間
        umw.Point2D mousePositionBefore;
        /// <summary>
        /// アクターの更新時に呼ばれる処理
        /// </summary>
        public override void OnUpdate()
        {
            mousepos = Mouse.Position;
            if (mousePositionBefore == mousepos)
            {
                mousePauseTime++;
            }
            else
            {
                mousePauseTime = 0;
            }
            mousePositionBefore = mousepos;
            //フォントにnullを入れたらボタンの当たり判定を消すときがある(あるのか？)
            if (this.Font != null)
            {
                // Text length is measured at the font's own size and scaled to FontSize. For
                // example, 100 pixels at font size 20 drawn at size 30 gives 150. The height is
                // 1.2 × FontSize.
                rect.Width = this.Font.GetTextLength(this.Text) * this.FontSize / this.Font.FontSize;
                rect.Height = this.FontSize * 1.2f;
            }
            else
            {
                // Without a font the rectangle has zero size, and IsOnButton can never be true.
                rect.Width = 0.0f;
                rect.Height = 0.0f;
            }

            //ボタンの中心位置を調べて左上の頂点座標を取る
            if (this.CenterPosition == CenterPosition.LeftUpper)
            {
                rect.X = this.Position.X;
                // Every anchor shifts the rectangle up by 0.1 × FontSize. Other CenterPosition
                // values leave X and Y as they were from the last update, or zero at first.
                rect.Y = this.Position.Y - FontSize * 0.1f;
            }
            else if (this.CenterPosition == CenterPosition.Center)
            {
                rect.X = this.Position.X - rect.Width / 2;
                rect.Y = this.Position.Y - rect.Height / 2 - FontSize * 0.1f;
            }
            else if (this.CenterPosition == CenterPosition.UpperCenter)
            {
                rect.X = this.Position.X - rect.Width / 2;
                rect.Y = this.Position.Y - FontSize * 0.1f;
            }
            else if (this.CenterPosition == CenterPosition.Right)
            {
                rect.X = this.Position.X - rect.Width;
                rect.Y = this.Position.Y - rect.Height / 2 - FontSize * 0.1f;
            }


            if (this.IsOnButton(mousepos) && this.Enabled)//ボタンの上にカーソルがあるかどうか
            {
                // While a live child scene exists, neither hover colour nor click applies, and the
                // colour stays as it was.
                if (this.ChildScene == null || (this.ChildScene != null && !this.ChildScene.IsAlive))//子供にシーンがある場合は走らせない
                {
                    this.Color = ColorOver;
                    // The click fires on release, not on press.
                    if (Mouse.LeftState == MouseState.PushedUp)//マウスが放たれたかどうか
                    {
                        if (MouseDownSoundEffect != null)
                        {
                            this.MouseDownSoundEffect.Play();
                        }

                        onMouseDown();
                    }
                }
            }
            else
            {
                this.Color = ColorNormal;
            }

        }


        /// <summary>
        /// 最後に呼び出した位置
        /// </summary>
        umw.Point2D mousepos;

        /// <summary>
        /// アクターに描画処理が命令された時に呼ばれる処理
        /// </summary>
        protected override void DrawActor()
        {
            //根っこの描画
            base.DrawActor();
            // mousePositionBefore equals the position read in the last update, so the box and the
            // hit test use the same cursor point.
            if (ShowMouseoverDescription && TimeUntilShowingDescription < mousePauseTime && DescriptionFont != null && Description != string.Empty && IsOnButton(mousePositionBefore) && Enabled)
            {
                // Each '\n' starts a new line of the box.
                var strings = Description.Split('\n');
                var normalCorrection = 5;
                var boxCorrection = 8;
                var textWidth = 0;
                var textHeight = 0;
                foreach (var s in strings)
                {
                    // The box width follows the widest line.
                    textWidth = Math.Max(textWidth, DescriptionFont.GetTextLength(s));
                }
                textWidth += boxCorrection + boxCorrection;
                textHeight = strings.Length * DescriptionFont.FontSize + normalCorrection + boxCorrection;

                var adjustPos = mousePositionBefore;

                // When the cursor is in the right or lower half of the screen, the box is placed
                // to the left of or above the cursor, so it grows toward the centre.
                if (adjustPos.X > Core.DisplaySize.X / 2)
                {
                    adjustPos.X -= textWidth;
                }
                if (adjustPos.Y > Core.DisplaySize.Y / 2)
                {
                    adjustPos.Y -= textHeight;
                }

                // The background is drawn before the lines at the same priority, so the text lands
                // on top of it.
                this.Scene.DrawRectangle(new umw.Vector2D(adjustPos.X, adjustPos.Y), umw.Vector2D.Zero, CenterPosition.LeftUpper, 0, new umw.Vector2D(1.0f, 1.0f), new RectF(0, 0, textWidth, textHeight),
                    null, DescriptionBackgroundColor, AlphaBlend.Default, DescriptionDrawingPriority);
                // The first line starts 5 pixels below the box top and 8 pixels in from its left
                // edge; each following line sits one FontSize lower.
                var y = normalCorrection;
                foreach (var s in strings)
                {
                    this.Scene.DrawText(new umw.Vector2D(adjustPos.X + boxCorrection, adjustPos.Y + y), umw.Vector2D.Zero, CenterPosition.LeftUpper, s, DescriptionFont.FontSize, DescriptionColor, DescriptionFont, DescriptionDrawingPriority);
                    y += DescriptionFont.FontSize;
                }
            }
        }

        /// <summary>
        /// 描画されたボタンをクリックしたかどうか調べる
        /// </summary>
        /// <param name="mousepos">マウスカーソルの位置</param>
        private bool IsOnButton(umw.Point2D mousepos)
        {
            // All comparisons are strict, so a cursor exactly on an edge counts as outside.
            return rect.X + rect.Width > mousepos.X && mousepos.X > rect.X && rect.Y + rect.Height > mousepos.Y && mousepos.Y > rect.Y;
        }
    }
}
