/*
 * Button sprite that swaps between a normal and a selected texture while hovered, raises MouseDown
 * and MouseUp handlers, and draws a multi-line tooltip once the cursor has rested on it long
 * enough. Each update, OnUpdate counts how many updates the mouse has stayed still, rebuilds the
 * hit rectangle from texture size, scale and position, then picks the texture and raises events.
 * DrawActor reads that same rectangle, the pause counter and the last mouse position to decide
 * whether to draw the tooltip. A child scene that is alive suppresses highlighting and presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using umw.Extention;

namespace thrts.Actor
{
    using Point2D = umw.Point2D;
    using Vector2D = umw.Vector2D;
    using CenterPosition = umw.CenterPosition;
    using Color = umw.Color;
    using AlphaBlend = umw.AlphaBlend;
    using RectF = umw.RectF;
    class ImageButtonActor : Actor2DSprite
    {

        Texture texture;
        Texture textureSelected;
        public StaticSound MouseDownSoundEffect;
        public Texture DisableButtonTexture { get; set; }
        public Texture MouseOverTexture { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// 子シーン
        /// </summary>
        public Scene2D ChildScene { get; set; }

        /// <summary>
        /// Backing delegates for the MouseDown and MouseUp events; the accessors below hide the
        /// base events, so handlers land here and OnUpdate invokes them directly.
        /// </summary>
        Action MouseDownAction;
        Action MouseUpAction;
        public new event Action MouseDown
        {
            add
            {
                Action before, after;
                // Lock-free add: combine onto a snapshot and retry if another thread swapped the
                // delegate between the read and CompareExchange, so concurrent subscriptions are
                // not lost.
                do
                {
                    before = this.MouseDownAction;
                    after = (Action)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.MouseDownAction, after, before) != before);
            }
            remove
            {
                Action before, after;
                // Same retry loop as add, removing the handler from the snapshot.
                do
                {
                    before = this.MouseDownAction;
                    after = (Action)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.MouseDownAction, after, before) != before);
            }
        }
        public new event Action MouseUp
        {
            add
            {
                Action before, after;
                // Same lock-free retry pattern as MouseDown, applied to the MouseUp delegate.
                do
                {
                    before = this.MouseUpAction;
                    after = (Action)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.MouseUpAction, after, before) != before);
            }
            remove
            {
                Action before, after;
                do
                {
                    before = this.MouseUpAction;
                    after = (Action)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref this.MouseUpAction, after, before) != before);
            }
        }

        /// <summary>
        /// Set by a press over the button and cleared once the left button reads Release, so
        /// MouseUp fires even if the cursor has left the button by then.
        /// </summary>
        bool mouseHolding;
        RectF rect = new RectF();


        /// <summary>
        /// マウスオーバー時に説明表示をするかどうか
        /// </summary>
        public bool ShowMouseoverDescription { get; set; }
        /// <summary>
        /// マウスオーバー時の説明
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// マウスオーバー時に説明表示するまでの時間
        /// </summary>
        public int TimeUntilShowingDescription { get; set; }
        /// <summary>
        /// Count of consecutive updates with an unchanged mouse position; DrawActor compares it
        /// with TimeUntilShowingDescription.
        /// </summary>
        int mousePauseTime;
        /// <summary>
        /// Mouse position from the last update; DrawActor tests and anchors the tooltip at this
        /// point.
        /// </summary>
        Point2D mousePositionBefore;
        /// <summary>
        /// 説明表示の描画優先度
        /// </summary>
        public int DescriptionDrawingPriority { get; set; }
        /// <summary>
        /// 説明表示の描画に使用するフォント
        /// </summary>
        public Font DescriptionFont;
        /// <summary>
        /// 説明表示の描画に使用する文字色
        /// </summary>
        public Color DescriptionColor;
        /// <summary>
        /// 説明表示の背景色
        /// </summary>
        public Color DescriptionBackgroundColor;

        public ImageButtonActor(Texture texture, Texture textureSelected)
        {
            this.texture = texture;
            this.textureSelected = textureSelected;
            // Both textures are required and must share a size, because the hit rectangle is
            // computed from the normal texture alone and serves both states.
            if (this.texture == null || this.textureSelected == null)
            {
                throw new System.Exception();
            }
            if (texture.Size != textureSelected.Size)
            {
                throw new System.Exception();
            }
            this.Enabled = true;
            this.ShowMouseoverDescription = true;
            this.Description = string.Empty;
            // With 15, the tooltip appears after 16 still updates, since DrawActor needs
            // mousePauseTime to exceed this value.
            this.TimeUntilShowingDescription = 15;
            this.DescriptionDrawingPriority = (1 << 29) - 1;  // アクターの描画優先度よりも高い
            this.DescriptionColor = Color.White;
            this.DescriptionBackgroundColor = Color.Black;
            // Alpha 0.8 leaves the tooltip background slightly see-through.
            this.DescriptionBackgroundColor.A = 0.8f;
        }

        public override void OnUpdate()
        {
            Point2D position = Mouse.Position;
            // Any movement resets the counter, so the tooltip needs the cursor fully still.
            if (mousePositionBefore == position)
            {
                mousePauseTime++;
            }
            else
            {
                mousePauseTime = 0;
            }
            mousePositionBefore = position;

            // The hit rectangle follows the anchor: UpperLeft uses Position directly, Center
            // shifts back by half the scaled size; e.g. a 64x32 texture at scale 1 centered at
            // (100,100) spans X 68 to 132 and Y 84 to 116. Other anchors keep the previous
            // rectangle.
            if (this.CenterPosition == CenterPosition.UpperLeft)
            {
                rect.Width = this.texture.Size.X * this.Scale.X;
                rect.Height = this.texture.Size.Y * this.Scale.Y;
                rect.X = this.Position.X;
                rect.Y = this.Position.Y;
            }
            else if (this.CenterPosition == CenterPosition.Center)
            {
                rect.Width = this.texture.Size.X * this.Scale.X;
                rect.Height = this.texture.Size.Y * this.Scale.Y;
                rect.X = this.Position.X - rect.Width / 2;
                rect.Y = this.Position.Y - rect.Height / 2;
            }

            // A disabled button never highlights or reacts to presses.
            if (this.IsOnButton(position) && this.Enabled)
            {
                // Only when no child scene is set or it is no longer alive does the button
                // highlight and accept presses.
                if (this.ChildScene == null || (this.ChildScene != null && !this.ChildScene.IsAlive))
                {
                    this.Texture = this.textureSelected;
                    // The sound, MouseDown and mouseHolding are all driven by the left state being
                    // On while over the button.
                    if (Mouse.LeftState == MouseState.On)
                    {
                        if (this.MouseDownSoundEffect != null)
                        {
                            this.MouseDownSoundEffect.Play(false);
                        }
                        if (this.MouseDownAction != null)
                        {
                            this.MouseDownAction();
                        }
                        this.mouseHolding = true;
                    }
                }
                else
                {
                    this.Texture = this.texture;
                }
            }
            else
            {
                this.Texture = this.texture;
            }

            // Checked even when the cursor is off the button or the button is disabled, so a press
            // begun on the button still gets its MouseUp.
            if (this.mouseHolding && Mouse.LeftState == MouseState.Release)
            {
                if (this.MouseUpAction != null)
                {
                    this.MouseUpAction();
                }
                this.mouseHolding = false;
            }
        }

        protected override void DrawActor()
        {
            base.DrawActor();
            // The disabled and mouse-over overlays use the sprite's own transform, colour and
            // priority; the disabled one is drawn only while not Enabled, the mouse-over one whenever set.
            if (this.DisableButtonTexture != null && !this.Enabled)
            {
                DrawRectangle(Position, this.CenterOffset, CenterPosition, Angle, Scale, Src, this.DisableButtonTexture, new Color[] { this.Color, this.Color, this.Color, this.Color }, AlphaBlend, DrawingPriority);
            }
            if (this.MouseOverTexture != null)
            {
                DrawRectangle(Position, this.CenterOffset, CenterPosition, Angle, Scale, Src, this.MouseOverTexture, new Color[] { this.Color, this.Color, this.Color, this.Color }, AlphaBlend, DrawingPriority);
            }

            // The tooltip needs the feature on, a rest longer than TimeUntilShowingDescription, a
            // font, non-empty text, the last mouse position over the button, and the button
            // enabled.
            if (this.ShowMouseoverDescription && this.TimeUntilShowingDescription < this.mousePauseTime && this.DescriptionFont != null && this.Description != string.Empty && this.IsOnButton(this.mousePositionBefore) && this.Enabled)
            {
                // Each '\n' in Description starts a new tooltip line.
                var lines = this.Description.Split('\n');
                int margin = 5, padding = 8;
                int dst_width = 0, dst_height = 0;
                foreach (var line in lines)
                {
                    dst_width = Math.Max(dst_width, this.DescriptionFont.GetTextLength(line));
                }
                // Width is the widest line plus padding on both sides; height is lines times font
                // size plus top margin and bottom padding. E.g. two lines at size 16, widest 100,
                // give a 116 by 45 box.
                dst_width += padding + padding;
                dst_height = lines.Length * this.DescriptionFont.FontSize + margin + padding;
                Point2D mouse_point = this.mousePositionBefore;
                // In the right or lower half of the display the box flips to the left of or above
                // the cursor, keeping it toward the screen centre.
                if (mouse_point.X > Core.DisplaySize.X / 2)
                {
                    mouse_point.X -= dst_width;
                }
                if (mouse_point.Y > Core.DisplaySize.Y / 2)
                {
                    mouse_point.Y -= dst_height;
                }
                this.Scene.DrawRectangle(new Vector2D(mouse_point.X, mouse_point.Y), Vector2D.Zero,
                                        CenterPosition.UpperLeft, 0, new Vector2D(1, 1),
                                        new RectF(0, 0, dst_width, dst_height), null, this.DescriptionBackgroundColor, AlphaBlend.Default, this.DescriptionDrawingPriority);
                // Lines start margin pixels below the box top and step down by the font size.
                int tempheight = margin;
                foreach (var line in lines)
                {
                    this.Scene.DrawText(new Vector2D(mouse_point.X + padding, mouse_point.Y + tempheight), Vector2D.Zero, CenterPosition.UpperLeft, line, this.DescriptionFont.FontSize, this.DescriptionColor, this.DescriptionFont, this.DescriptionDrawingPriority);
                    tempheight += this.DescriptionFont.FontSize;
                }
            }
        }

        private bool IsOnButton(Point2D mousepos)
        {
            // Strict comparisons: a point exactly on an edge counts as outside.
            return this.rect.X + this.rect.Width > mousepos.X && mousepos.X > this.rect.X && this.rect.Y + this.rect.Height > mousepos.Y && mousepos.Y > this.rect.Y;
        }

        /// <summary>
        /// テクスチャを変更する
        /// </summary>
        public void SetTextures(Texture texture, Texture textureSelected)
        {
            // Unlike the constructor this accepts any pair; the hit rectangle takes the new normal
            // texture's size from the next update on.
            this.texture = texture;
            this.textureSelected = textureSelected;
        }
    }
}
