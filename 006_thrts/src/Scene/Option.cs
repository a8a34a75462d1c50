/*
 * Builds and runs the options screen reached from the title. On construction it loads textures for
 * the current width and lays out a spinning emblem, a return button, and two sliding rows of
 * buttons for window mode and resolution. It then fades in from black and only enables input once
 * the fade ends. Layout is keyed on the width string, so any width other than "1280" gets the
 * 800-wide positions. Choosing a resolution stores it, vanishes every actor and rebuilds the
 * layout for the new size. Returning fades to black and fades out the BGM, then swaps in the title
 * scene, whose vanish path saves config.xml.
 */
using System;
using System.Linq;

using Setting_ReaderWriter;
using thrts.Actor;
using umw;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	// タイトルで、オプションボタンを押したとき
    class Option : Scene2D
    {
        // 背景
		private Texture background;
        private Actor2DSprite actorBackground;

        // 陰陽マーク
        private Texture onmyou;
        private Actor2DSprite actorOnmyou;

        // 三色の宝玉
        private Texture front;
        private Actor2DSprite actorFront;

        // オプションから戻るボタン
        private Texture returnButton;
        private Texture returnButtonOver;
        /// <summary>
        /// Built from its normal texture and its _Over counterpart, and rebuilt whenever setActor
        /// runs again.
        /// </summary>
        private ImageButtonActor actorReturnButton;

        // ウィンドウ設定
        private Texture window;
        private Texture window_fullscreen;
        private Texture window_fullscreenOver;
        private Texture window_window;
        private Texture window_windowOver;

        private Actor2DSprite actorWindow;

        private ImageButtonActor actorWindow_Fullscreen;
        private ImageButtonActor actorWindow_Window;

        // 解像度設定
        private Texture resolution;
        private Texture resolution_1280, resolution_1280Over;
        private Texture resolution_800, resolution_800Over;

        private Actor2DSprite actorResolution;

        private ImageButtonActor actorResolution_1280;
        private ImageButtonActor actorResolution_800;

        /// <summary>クリック音</summary>
        StaticSound clickSound;

        /// <summary>
        /// Created only in OnFirstUpdate, so it stays null until the first update; OnDestruct and
        /// the return handler both check for null for that reason.
        /// </summary>
        private StreamSound bgm;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Option() : base(false)
        {
            // The display size is passed as strings because setActor uses the width both as a
            // texture folder name and for the "1280" layout test; e.g. a 1280x720 display loads
            // from System/Option/1280/.
            this.setActor(Core.DisplaySize.X.ToString(), Core.DisplaySize.Y.ToString());
            
        }

        /// <summary>
        /// 最初の1回だけ実行するところ。リソースの読み込みとか
        /// </summary>
        public override void OnFirstUpdate()
        {
            this.bgm = SoundManager.CreateStreamSound(@"BGM/Option.ogg", 1.0f);
            if (this.bgm == null)
            {
                // Thrown when CreateStreamSound returns null, so the scene cannot continue without
                // its BGM.
                throw new Exception("BGMが読み込めません。サウンドドライバが存在しない可能性があります。");
            }
            // Loop points 0.0 to 107.519 and the fade-in are set before Play so playback starts
            // already looping and fading.
            this.bgm.SetLoop(0.0f, 107.519f);
            this.bgm.FadeIn(2.0f, 1.0f);
            this.bgm.Play();
        }

        // 破棄時に実行
        public override void OnDestruct()
        {
            if (this.bgm != null)
            {
                this.bgm.Stop();
            }
        }

        public override void BeVanished()
        {
            // Saving before the base call persists the window mode and resolution values stored in
            // the config on every vanish path of this scene, including ReturnScene.
            Config.Instance.Save("config.xml");
            base.BeVanished();
        }
        
        /// <summary>
        /// アクターセッター
        /// </summary>
        /// <param name="windowSizeX">ウィンドウ横解像度</param>
        /// <param name="windowSizeY">ウィンドウ縦解像度</param>
        public void setActor(string windowSizeX, string windowSizeY)
        {
            // The width string doubles as the asset folder, e.g. "800" gives
            // System/Option/800/Window_Fullscreen_Over; each texture is passed without an
            // extension to LoadTextureDDSorPNG.
            string size = windowSizeX;
            background = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Background");

            // 陰陽
            this.onmyou = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Onmyou");

            // 三宝
            this.front = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Front");


            this.returnButton = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Return"); // オプションから戻るボタン
            this.returnButtonOver = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Return_Over");

            this.window = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Window");
            this.window_fullscreen = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Window_Fullscreen");
            this.window_fullscreenOver = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Window_Fullscreen_Over");
            this.window_window = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Window_Window");
            this.window_windowOver = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Window_Window_Over");
            this.resolution = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Resolution");
            this.resolution_1280 = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Resolution_1280");
            this.resolution_1280Over = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Resolution_1280_Over");
            this.resolution_800 = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Resolution_800");
            this.resolution_800Over = Utl.LoadTextureDDSorPNG("System/Option/" + size + "/Resolution_800_Over");

            this.clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);

            this.actorBackground = new Actor2DSprite();
            this.actorBackground.Texture = background;
            this.actorBackground.CenterPosition = CenterPosition.LeftTop;
            this.AddActor(this.actorBackground);

            this.actorOnmyou = new Actor2DSprite();
            this.actorOnmyou.Texture = this.onmyou;
            // Hard-coded coordinates per layout; only "1280" selects the first set, every other
            // width uses the second.
            if (windowSizeX == "1280")
            {
                this.actorOnmyou.Position.X = 1073.0f;
                this.actorOnmyou.Position.Y = 103.0f;
            }
            else
            {
                this.actorOnmyou.Position.X = 690.0f;
                this.actorOnmyou.Position.Y = 23.0f;
            }
            this.actorOnmyou.Update += delegate(Actor2D a)
            {
                // Lowers the angle by 2.0 on each update, so the emblem turns continuously for as
                // long as the scene lives.
                a.Angle -= 2.0f;
            };
            this.AddActor(this.actorOnmyou);

            this.actorFront = new Actor2DSprite();
            this.actorFront.Texture = this.front;
            this.actorFront.CenterPosition = CenterPosition.LeftTop;
            this.AddActor(this.actorFront);

            this.actorReturnButton = new ImageButtonActor(this.returnButton, this.returnButtonOver);
            if (windowSizeX == "1280")
            {
                this.actorReturnButton.Position.X = 1164.0f;
                this.actorReturnButton.Position.Y = 44.0f;
            }
            else
            {
                this.actorReturnButton.Position.X = 704.0f;
                this.actorReturnButton.Position.Y = 33.0f;
            }
            this.actorReturnButton.MouseDown += delegate()
            {
                // A black overlay the size of the screen, built from the strings captured when
                // this layout was made, with DrawingPriority 255 so it sits above the other actors
                // added here.
                Actor2DSprite fadeA = new Actor2DSprite()
                {
                    Src = new RectF(0, 0, int.Parse(windowSizeX), int.Parse(windowSizeY)),
                    CenterPosition = CenterPosition.LeftTop,
                    Color = Color.Black,
                    DrawingPriority = 255,
                };
                fadeA.Color.A = 0.0f;
                // Alpha starts at 0 and eases to 1 over the mover range 0 to 15, and only when
                // that finishes is ReturnScene called.
                fadeA.AddMover(Actor2DMover.EaseAlphaTo(1.0f), 0, 15, (a) => { ReturnScene(); });
                this.AddActor(fadeA);
                if (this.bgm != null)
                {
                    this.bgm.FadeOut(0.5f);
                }
                // Disabling every button at once stops further clicks, such as a resolution
                // change, from firing while the fade-out runs.
                this.SetButtonEnabled(false);
            };
            this.actorReturnButton.MouseDownSoundEffect = this.clickSound;
            this.AddActor(this.actorReturnButton);

            this.actorWindow = new Actor2DSprite();
            if (windowSizeX == "1280")
            {
                // The label starts off the left edge and eases right; at 1280 it goes from X -200
                // to 100, at 800 from -166 to 43, with Y unchanged.
                this.actorWindow.Position.X = -200.0f;
                this.actorWindow.Position.Y = 100.0f;
            }
            else
            {
                this.actorWindow.Position.X = -166.0f;
                this.actorWindow.Position.Y = 83.0f;
            }
            this.actorWindow.Texture = this.window;
            this.actorWindow.CenterPosition = CenterPosition.LeftTop;
            if (windowSizeX == "1280")
            {
                this.actorWindow.AddMover(Actor2DMover.EasePositionTo(new Vector2D(100.0f, 100.0f), EasingStart.Five, EasingEnd.Quint));
            }
            else
            {
                this.actorWindow.AddMover(Actor2DMover.EasePositionTo(new Vector2D(43.0f, 83.0f), EasingStart.Five, EasingEnd.Quint));
            }

            // ウィンドウ設定：フルスクリーン
            this.actorWindow_Fullscreen = new ImageButtonActor(this.window_fullscreen, this.window_fullscreenOver);
            this.actorWindow_Fullscreen.CenterPosition = CenterPosition.LeftTop;
            // Re-anchored to the sliding label on every update, so it moves with it; e.g. with the
            // label at X 100 at 1280, this button sits at 350 and the window button at 570.
            this.actorWindow_Fullscreen.Update += delegate(Actor2D a)
            {
                if (windowSizeX == "1280")
                {
                    a.Position.X = this.actorWindow.Position.X + 250.0f;
                }
                else
                {
                    a.Position.X = this.actorWindow.Position.X + 208.0f;
                }
                a.Position.Y = this.actorWindow.Position.Y;
                // Reads Core.IsFullScreenMode on every update, drawing the button for the current
                // mode at alpha 1.0 and the other at 0.7.
                if (this.GetWindowMode() == WindowMode.Fullscreen)
                {
                    a.Color.A = 1.0f;
                }
                else
                {
                    a.Color.A = 0.7f;
                }
            };
            this.actorWindow_Fullscreen.MouseDown += delegate()
            {
                // SetWindowMode only records the choice in the config; the highlight above keeps
                // following Core.IsFullScreenMode.
                this.SetWindowMode(WindowMode.Fullscreen);
            };

            // ウィンドウ設定：ウィンドウ
            this.actorWindow_Window = new ImageButtonActor(this.window_window, this.window_windowOver);
            this.actorWindow_Window.CenterPosition = CenterPosition.LeftTop;
            this.actorWindow_Window.Update += delegate(Actor2D a)
            {
                if (windowSizeX == "1280")
                {
                    a.Position.X = this.actorWindow.Position.X + 470.0f;
                }
                else
                {
                    a.Position.X = this.actorWindow.Position.X + 391.0f;
                }
                a.Position.Y = this.actorWindow.Position.Y;
                if (this.GetWindowMode() == WindowMode.Window)
                {
                    a.Color.A = 1.0f;
                }
                else
                {
                    a.Color.A = 0.7f;
                }
            };
            this.actorWindow_Window.MouseDown += delegate()
            {
                this.SetWindowMode(WindowMode.Window);
            };

            // Both window-mode buttons share one click sound with the return button.
            this.actorWindow_Fullscreen.MouseDownSoundEffect = this.clickSound;
            this.actorWindow_Window.MouseDownSoundEffect = this.clickSound;
            this.AddActor(this.actorWindow);
            this.AddActor(this.actorWindow_Fullscreen);
            this.AddActor(this.actorWindow_Window);
            
            this.actorResolution = new Actor2DSprite();
            // Same slide-in pattern as the window row, 70 pixels lower at 1280: -160 to 150 at
            // 1280, -126 to 113 at 800.
            if (windowSizeX == "1280")
            {
                this.actorResolution.Position.X = -160.0f;
                this.actorResolution.Position.Y = 170.0f;
            }
            else
            {
                this.actorResolution.Position.X = -126.0f;
                this.actorResolution.Position.Y = 153.0f;
            }
            this.actorResolution.Texture = this.resolution;
            this.actorResolution.CenterPosition = CenterPosition.LeftTop;
            if (windowSizeX == "1280")
            {
                this.actorResolution.AddMover(Actor2DMover.EasePositionTo(new Vector2D(150.0f, 170.0f), EasingStart.Five, EasingEnd.Quint));
            }
            else
            {
                this.actorResolution.AddMover(Actor2DMover.EasePositionTo(new Vector2D(113.0f, 153.0f), EasingStart.Five, EasingEnd.Quint));
            }

            this.actorResolution_1280 = new ImageButtonActor(resolution_1280, resolution_1280Over);
            this.actorResolution_1280.CenterPosition = CenterPosition.LeftTop;
            // The highlight comes from the captured width, not from GetResolution, which works
            // because choosing a resolution rebuilds the layout with the new width; at 1280 this
            // button is drawn at 1.0 and the 800 button at 0.7.
            this.actorResolution_1280.Update += delegate(Actor2D a)
            {
                if (windowSizeX == "1280")
                {
                    a.Position.X = this.actorResolution.Position.X + 250.0f;
                    a.Color.A = 1.0f;
                }
                else
                {
                    a.Position.X = this.actorResolution.Position.X + 208.0f;
                    a.Color.A = 0.7f;
                }
                a.Position.Y = this.actorResolution.Position.Y;
            };
            this.actorResolution_1280.MouseDown += delegate()
            {
                // Order matters: the resolution is stored and the viewpoint set first, then every
                // actor is vanished through a ToList snapshot so the loop never walks the live
                // collection it is changing, and the layout is rebuilt last. This removes the
                // clicked button itself and a still-running fade-in overlay too.
                this.SetResolution(Resolution.Res1280);

                // アクターを消して、再表示
                foreach (Actor2D act in this.AllActors.ToList())
                {
                    act.BeVanished();
                }
                // Rebuilding reloads every texture and the click sound from the 1280 folder and
                // starts a new fade-in, during which the buttons are disabled again.
                this.setActor("1280", "720");
            };

            this.actorResolution_800 = new ImageButtonActor(resolution_800, resolution_800Over);
            this.actorResolution_800.CenterPosition = CenterPosition.LeftTop;
            this.actorResolution_800.Update += delegate(Actor2D a)
            {
                if (windowSizeX == "1280")
                {
                    a.Position.X = this.actorResolution.Position.X + 470.0f;
                    a.Color.A = 0.7f;
                }
                else
                {
                    a.Position.X = this.actorResolution.Position.X + 391.0f;
                    a.Color.A = 1.0f;
                }
                a.Position.Y = this.actorResolution.Position.Y;
            };
            this.actorResolution_800.MouseDown += delegate()
            {
                this.SetResolution(Resolution.Res800);

                // アクターを消して、再表示
                foreach (Actor2D act in this.AllActors.ToList())
                {
                    act.BeVanished();
                }
                // Same rebuild path as the 1280 button, but for an 800x600 layout.
                this.setActor("800", "600");
            };

            this.actorResolution_1280.MouseDownSoundEffect = this.clickSound;
            this.actorResolution_800.MouseDownSoundEffect = this.clickSound;
            this.AddActor(this.actorResolution);
            this.AddActor(this.actorResolution_1280);
            this.AddActor(this.actorResolution_800);

            // フェードインアクター
            Actor2DSprite fadeIn = new Actor2DSprite();
            // The fade-in overlay eases alpha toward 0 over the mover range 0 to 15, and its
            // callback enables the buttons and removes the overlay. The closing
            // SetButtonEnabled(false) call runs after all buttons have been added, so input stays
            // off until that callback fires.
            fadeIn.Src = new RectF(0, 0, int.Parse(windowSizeX), int.Parse(windowSizeY));
            fadeIn.CenterPosition = CenterPosition.LeftTop;
            fadeIn.Color = Color.Black;
            fadeIn.DrawingPriority = 255;
            fadeIn.AddMover(Actor2DMover.EaseAlphaTo(0.0f), 0, 15, (a) =>
            {
                this.SetButtonEnabled(true);
                fadeIn.BeVanished();
            });
            this.AddActor(fadeIn);

            // ボタンを無効化
            this.SetButtonEnabled(false);
        }

        /// <summary>
        /// ボタンを無効化、有効化するためのメソッド
        /// </summary>
        /// <param name="value">操作可能かどうか</param>
        private void SetButtonEnabled(bool value)
        {
            // テキストボタン
            foreach (TextButtonActor tba in this.AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
            {
                // Scans all actors on each call, so it acts on whatever text and image buttons are
                // in the scene at that moment, including those from a freshly rebuilt layout.
                tba.Enabled = value;
            }
            // イメージボタン
            foreach (ImageButtonActor iba in this.AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
            {
                iba.Enabled = value;
            }
        }

        #region geter/seter
        // タイトルへ戻る
        private void ReturnScene()
        {
            // The title scene is queued before this scene vanishes, and this scene's BeVanished
            // override saves config.xml on the way out.
            Core.AddScene(new Title());
            this.BeVanished();
        }
        
        /// <summary>
        /// 解像度のゲッター
        /// </summary>
        private Resolution GetResolution()
        {
            // The live display width takes precedence; only a width that is neither 1280 nor 800
            // falls back to the value stored in the config.
            if (Core.DisplaySize.X == 1280)
            {
                return Resolution.Res1280;
            }
            else if (Core.DisplaySize.X == 800)
            {
                return Resolution.Res800;
            }
            return Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution;
        }

        /// <summary>
        /// 解像度のセッター
        /// </summary>
        private void SetResolution(Resolution value)
        {
            // The value goes into the config first, then the viewpoint is resized; any value other
            // than Res1280 gets the 800x600 viewpoint.
            Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution = value;

            if (value == Resolution.Res1280)
            {
                base.ViewpointTarget = new RectI(0, 0, 1280, 720);
                // The focus is the centre of the target rectangle, e.g. 1280x720 gives (640, 360),
                // and 800x600 gives (400, 300).
                base.ViewpointForcus = new Vector2D(this.ViewpointTarget.Width / 2.0f, this.ViewpointTarget.Height / 2.0f);
            }
            else
            {
                base.ViewpointTarget = new RectI(0, 0, 800, 600);
                base.ViewpointForcus = new Vector2D(this.ViewpointTarget.Width / 2.0f, this.ViewpointTarget.Height / 2.0f);
            }
        }

        /// <summary>
        /// フルスクリーン、ウィンドウのゲッター
        /// </summary>
        private WindowMode GetWindowMode()
        {
            // Reports the mode from Core's live fullscreen flag, not from the config, so a value
            // stored by SetWindowMode does not show up here.
            if (Core.IsFullScreenMode)
            {
                return WindowMode.Fullscreen;
            }
            return WindowMode.Window;
        }

        /// <summary>
        /// フルスクリーン、ウィンドウのセッター
        /// </summary>
        private void SetWindowMode(WindowMode value)
        {
            // Returns early when the live mode already matches, leaving the config untouched;
            // otherwise the stored WindowMode is overwritten and later written to disk by
            // BeVanished.
            if (GetWindowMode() == value)
            {
                return;
            }
            Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.WindowMode = value;
        }
        #endregion
    }
}
