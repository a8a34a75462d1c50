/*
 * Plays the staff roll after the final story chapter. The first update loads the roll image and
 * the streaming music, then gives one sprite two movers that each last the song's length in
 * frames. One slides the sprite from just below the screen until it is fully above it. The other
 * does nothing but calls Close when it completes. Close is reached either from that mover or from
 * a right click in OnUpdated; it fades in a black sprite over 30 frames and then vanishes the
 * scene, after which OnVanish queues the title scene and OnDestruct stops the music.
 */
using System;
using umw;
using thrts.Scene;

namespace thrts.Game
{
    using RectF = umw.RectF;
    using Vector2D = umw.Vector2D;
    using Color = umw.Color;
    using CenterPosition = umw.CenterPosition;

    /// <summary>
    /// ストーリーの最終話に勝ったあとのエンディング(スタッフロール)。BGM/Ending.ogg を流しながら
    /// スタッフロールの画像を下から上へ流し、曲が終わるか右クリックで、暗転してタイトルへ戻ります。
    /// </summary>
    class Ending : Scene2D
    {
        /// <summary>曲の長さ(秒)。スタッフロールはこの間に流れ切る。</summary>
        const float SongLength = 141.118f;

        Texture staffRoll;
        StreamSound bgm;
        Actor2DSprite roll;
        bool isEnding;

        public Ending() : base(false) { }

        public override void OnFirstUpdate()
        {
            staffRoll = Utls.LoadTextureDDSorPNG("System/Ending/StaffRoll" + Core.DisplaySize.X);

            bgm = umw.SoundManager.CreateStreamSound("BGM/Ending.ogg", 1f);
            if (bgm != null)
            {
                bgm.Play(0);
            }

            // Scroll length in frames; for example, at a TargetFPS of 60 this is (int)(141.118 *
            // 60) = 8467.
            int frames = (int)(SongLength * Core.TargetFPS);
            roll = new Actor2DSprite();
            roll.Texture = staffRoll;
            roll.CenterPosition = CenterPosition.UpperCenter;
            roll.Position.X = Core.DisplaySize.X / 2;
            // The top edge starts at the bottom of the screen and ends at minus the image height,
            // so the roll is off screen at both ends.
            roll.Position.Y = Core.DisplaySize.Y;
            if (staffRoll != null)
            {
                roll.Src = new RectF(0f, 0f, staffRoll.Size.X, staffRoll.Size.Y);
                roll.AddMover(Actor2DMover.EasePositionTo(new Vector2D(Core.DisplaySize.X / 2, -staffRoll.Size.Y)), 0, frames, null);
            }
            // This mover is added even when the texture failed to load, so the scene still closes
            // after the song length.
            roll.AddMover((actor, count, max) => true, 0, frames, _ => Close());
            AddActor(roll);
        }

        public override void OnUpdated()
        {
            base.OnUpdated();
            if (Mouse.RightState == MouseState.Push)
            {
                Close();
            }
        }

        /// <summary>暗転してからタイトルへ戻ります。</summary>
        void Close()
        {
            // Both the timer and a right click can call Close; this flag keeps a second fade
            // sprite from being added.
            if (isEnding)
            {
                return;
            }
            isEnding = true;

            var black = new Actor2DSprite();
            black.Src = new RectF(0f, 0f, Core.DisplaySize.X, Core.DisplaySize.Y);
            black.CenterPosition = CenterPosition.UpperLeft;
            black.Color = Color.Black;
            // Alpha starts at 0, so EaseAlphaTo fades from transparent to opaque black.
            black.Color.A = 0;
            black.AddMover(Actor2DMover.EaseAlphaTo(1.0f), 0, 30, _ => BeVanished());
            AddActor(black);
        }

        public override void OnVanish()
        {
            Core.AddScene(new Title());
        }

        public override void OnDestruct()
        {
            if (bgm != null)
            {
                bgm.Stop();
            }
            base.OnDestruct();
        }
    }
}
