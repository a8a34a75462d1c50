/*
 * Shows the logo screen. On its first update it loads the logo texture and starts the logo BGM,
 * and a full-screen black sprite fades out, waits, then fades back in. When that second fade ends
 * the scene vanishes, OnVanish queues the Title scene, and OnDestruct stops the music.
 */
using System;
using umw;

namespace thrts.Scene
{
    using umw;
    class Logo : Scene2D
    {
        private Texture logo;
        private StreamSound bgm;

        public Logo() : base(false) { }

        public override void OnFirstUpdate()
        {

            // The file name ends with the display width, so a width of 1280 gives
            // "System/Logo1280".
            logo = Game.Utls.LoadTextureDDSorPNG("System/Logo" + Core.DisplaySize.X);

            if (!FileManager.Exists("BGM/Logo.ogg"))
            {
                throw new Exception("ロゴ画面のBGMのファイルが存在しません。ファイルシステムが正しく動作していない可能性があります。");
            }

            bgm = SoundManager.CreateStreamSound("BGM/Logo.ogg", 1f);

            if (bgm == null)
            {
                throw new Exception("ロゴ画面のBGMが読み込めません。サウンドドライバが存在しない可能性があります。");
            }

            bgm.FadeIn(2f, 1f);
            bgm.Play(0);

            var a1 = new Actor2DSprite();
            a1.Texture = logo;
            a1.CenterPosition = CenterPosition.Middle;
            a1.Position.X = Core.DisplaySize.X / 2; 
            a1.Position.Y = Core.DisplaySize.Y / 2; 
            AddActor(a1);

            var a2 = new Actor2DSprite();
            a2.Src = new RectF(0f, 0f, Core.DisplaySize.X, Core.DisplaySize.Y);
            a2.CenterPosition = CenterPosition.UpperLeft;
            a2.Color = Color.Black;

            // The overlay turns clear from time 0 over a span of 15. From 45 it turns opaque over
            // 15, and the callback then ends the scene.
            a2.AddMover(Actor2DMover.EaseAlphaTo(0.0F, EasingStart.StartFast3, EasingEnd.EndSlow3), 0, 15, null);
            a2.AddMover(Actor2DMover.EaseAlphaTo(1.0F, EasingStart.StartFast3, EasingEnd.EndSlow3), 45, 15, a => BeVanished());
            AddActor(a2);

            Information.StartGettingInformation();
        }

        public override void OnVanish()
        {
            //Title画面へ移行
            Core.AddScene(new Title());
        }

        public override void OnDestruct()
        {
            // bgm stays null if OnFirstUpdate threw before creating the sound or never ran.
            if (bgm != null)
            {
                bgm.Stop();
            }
        }

    }
}
