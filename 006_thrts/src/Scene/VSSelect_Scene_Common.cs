/*
 * Defines small overlay scenes nested in VSSelect. FadeInScene covers the display with a black
 * sprite that eases to transparent, and once that finishes it removes both the sprite and itself.
 * FadeOutScene only stores a callback and a priority of 128 here.
 */
using System;
using System.Xml.Linq;
using umw;

namespace thrts.Scene
{
    using umw;
    /// <summary>
    /// このファイルはバトル処理でしか使わない処理のスクリプトです。
    /// </summary>

    internal abstract partial class VSSelect : Scene2D
    {
        class FadeInScene : Scene2D
        {
            public FadeInScene() : base(false) { this.Priority = 128; }

            public override void OnStart()
            {
                Actor2DSprite fadeA = new Actor2DSprite();
                fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fadeA.CenterPosition = CenterPosition.Center;
                fadeA.Color = Color.Black;
                fadeA.DrawingPriority = 255;
                fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.Slow, EasingEnd.FastSweet),
                    0, 15, new Actor2DCallback((Actor2D a) =>
                    {
                        // This runs when the alpha mover completes, so the fade-in scene goes away
                        // as soon as the screen is clear.
                        fadeA.BeVanished();
                        base.BeVanished();
                    }));
                base.AddActor(fadeA);
            }
        }

        partial class FadeOutScene : Scene2D
        {
            Action action;
            public FadeOutScene(Action action) : base(false) { this.Priority = 128; this.action = action; }
        }
    }
}
