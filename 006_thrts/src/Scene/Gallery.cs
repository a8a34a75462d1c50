/*
 * A character art gallery built from three nested scenes. Gallery shows one text button for each
 * entry of a hard-coded Information table. Clicking one adds a CharactorImage menu scene, and that
 * menu's buttons add an Image scene showing one standing picture or a tiled cut-in for the same
 * entry. Each child scene disables its parent's buttons in OnStart and re-enables them in
 * OnDestruct, and a right click closes the topmost child, so only the front layer reacts to input.
 * Gallery starts behind an opaque black curtain that fades out and then enables its buttons, and
 * its return button fades back to black before adding the Title scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using umw;
using thrts.Actor;

namespace thrts.Scene
{
    using Utl = thrts.Game.Utls;
    using umw;
    /// <summary>
    /// Top-level gallery scene. It owns the character table, the shared font, the looping BGM and
    /// the background actors, and it is the parent whose buttons CharactorImage turns off and on.
    /// </summary>
    class Gallery : Scene2D
    {
        #region Gallery.Imageクラス

        /// <summary>
        /// Full-screen viewer for one picture of one character. The Type passed in chooses the
        /// picture, and the parent is the CharactorImage menu that opened it.
        /// </summary>
        class Image : Scene2D
        {
            /// <summary>
            /// Chooses which Information paths Image.OnFirstUpdate loads: Cutin uses the six cut-in
            /// tile paths, and each of the four Tachie values maps to the field of the same name.
            /// </summary>
            public enum Type
            {
                /// <summary>
                /// カットイン画像
                /// </summary>
                Cutin,
                /// <summary>
                /// 立ち絵(強気)
                /// </summary>
                TachieS,
                /// <summary>
                /// 立ち絵(通常)
                /// </summary>
                TachieN,
                /// <summary>
                /// 立ち絵(弱気)
                /// </summary>
                TachieW,
                /// <summary>
                /// 立ち絵(隠し)
                /// </summary>
                TachieO,
            }

            /// <summary>
            /// Cut-in tile textures, one entry per grid cell in row-major order. The three lists
            /// are filled together, so index i is the same tile in each, and an entry is null
            /// wherever the loader returned null.
            /// </summary>
            private List<Texture> forTextures = new List<Texture>();
            private List<Texture> backTextures = new List<Texture>();
            private List<Texture> mainTextures = new List<Texture>();

            /// <summary>
            /// The menu scene that opened this viewer; its buttons and its right-click check stay
            /// switched off while this viewer is open.
            /// </summary>
            private CharactorImage parent;

            /// <summary>
            /// キャラクター情報
            /// </summary>
            private Information info;

            /// <summary>
            /// 引数で渡される値
            /// </summary>
            private Type type;

            /// <summary>
            /// Stays null for Type.Cutin and whenever the loader returns null, and either case
            /// skips the whole standing-picture block.
            /// </summary>
            private Texture tachieTexture;

            /// <summary>
            /// Only stores its arguments; all loading waits until OnFirstUpdate.
            /// </summary>
            public Image(CharactorImage parent, Information info, Type type)
                : base(false)
            {
                this.parent = parent;
                this.info = info;
                this.type = type;
            }

            /// <summary>
            /// Builds the actors on the first update. The four Tachie types show one texture over
            /// an opaque black backdrop with the artist credit. Cutin loads a grid of 256-pixel
            /// tiles in three layers and places them over a black backdrop.
            /// </summary>
            public override void OnFirstUpdate()
            {
                // Exactly one of these branches matches a Tachie type; Cutin matches none of them
                // and is handled further down.
                if (type == Type.TachieN)
                {
                    tachieTexture = Utl.LoadTextureDDSorPNG(info.TachieN);
                }
                else if (type == Type.TachieS)
                {
                    tachieTexture = Utl.LoadTextureDDSorPNG(info.TachieS);
                }
                else if (type == Type.TachieW)
                {
                    tachieTexture = Utl.LoadTextureDDSorPNG(info.TachieW);
                }
                else if (type == Type.TachieO)
                {
                    tachieTexture = Utl.LoadTextureDDSorPNG(info.TachieO);
                }

                // The backdrop, the picture and the credit are added only when the picture loaded,
                // so a null load leaves this scene without actors. A right click still closes it.
                if (tachieTexture != null)
                {
                    // Screen-sized black sprite with alpha set to 1, so the gallery behind the
                    // picture is fully hidden.
                    Actor2DSprite fade = new Actor2DSprite();
                    fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                    fade.CenterPosition = CenterPosition.UpperLeft;
                    fade.Color = Color.Black;
                    fade.Color.A = 1f;
                    AddActor(fade);

                    // Anchored at its bottom centre and placed at (width/2, height), so the
                    // picture stands on the bottom edge, centred horizontally.
                    Actor2DSprite tachie = new Actor2DSprite();
                    tachie.Texture = tachieTexture;
                    tachie.CenterPosition = CenterPosition.Down;
                    tachie.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y);
                    // Only a width of exactly 800 scales the picture, by 800/960 ≈ 0.833 on both
                    // axes; a 960-pixel-wide image becomes 800 pixels wide. Any other width draws
                    // the image at its own size.
                    if (Core.DisplaySize.X == 800)
                    {
                        tachie.Scale = new Vector2D(800f / 960, 800f / 960);
                    }
                    AddActor(tachie);

                    // Artist credit taken from info.Writer, anchored at its upper left 80 pixels
                    // in from the right and bottom edges; x is 1200 at width 1280. Priority 30 is
                    // the only DrawingPriority set in this scene.
                    Actor2DText writer = new Actor2DText();
                    writer.Text = info.Writer;
                    writer.Font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
                    writer.Color = Color.White;
                    writer.CenterPosition = CenterPosition.UpperLeft;
                    writer.DrawingPriority = 30;
                    writer.Position = new Vector2D(Core.DisplaySize.X - 80, Core.DisplaySize.Y - 80);
                    AddActor(writer);
                }

                // Cut-in path: the grid size depends on the screen width, and each tile is found
                // by appending "_x_y" to the layer's base path.
                if (type == Type.Cutin)
                {
                    // Width 1280 uses CutinCount1280 and every other width uses CutinCount800;
                    // Information gives both a default of 5 columns by 3 rows.
                    Point2D cutinCount = new Point2D();
                    if (Core.DisplaySize.X == 1280)
                    {
                        cutinCount = info.CutinCount1280;
                    }
                    else
                    {
                        cutinCount = info.CutinCount800;
                    }

                    // Walks the cells in row-major order. With 5 columns, i = 7 gives x = 7 % 5 =
                    // 2 and y = 7 / 5 = 1, so Reimu's Main1280 path becomes
                    // "LotusCraft/Image/Cutin/Reimu/Main1280_2_1". Zero columns or zero rows make
                    // the product 0, so the loop body never runs and the modulo never divides by
                    // zero.
                    for (int i = 0; i < cutinCount.X * cutinCount.Y; i++)
                    {
                        int x = i % cutinCount.X;
                        int y = i / cutinCount.X;
                        // Each layer gets an entry for every cell, null or not. This keeps all
                        // three lists as long as the grid, so the index i in the placement loop
                        // below lines up with the same cell.
                        if (Core.DisplaySize.X == 1280)
                        {
                            backTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinBack1280 + "_" + x + "_" + y));
                            forTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinFront1280 + "_" + x + "_" + y));
                            mainTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinMain1280 + "_" + x + "_" + y));
                        }
                        else
                        {
                            backTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinBack800 + "_" + x + "_" + y));
                            forTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinFront800 + "_" + x + "_" + y));
                            mainTextures.Add(Utl.LoadTextureDDSorPNG(info.CutinMain800 + "_" + x + "_" + y));
                        }
                    }

                    // Black backdrop for the cut-in. Unlike the Tachie backdrop, its alpha is left
                    // as Color.Black sets it.
                    Actor2DSprite fade = new Actor2DSprite();
                    fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                    fade.CenterPosition = CenterPosition.UpperLeft;
                    fade.Color = Color.Black;
                    AddActor(fade);

                    // Uses the same row-major walk as the loading loop, so backTextures[i],
                    // mainTextures[i] and forTextures[i] all belong to cell (x, y). Each tile is
                    // anchored at its upper left at (x*256, y*256), so cell (2, 1) lands at (512,
                    // 256), and a 5x3 grid spans 1280x768 pixels.
                    for (int i = 0; i < cutinCount.X * cutinCount.Y; i++)
                    {
                        int x = i % cutinCount.X;
                        int y = i / cutinCount.X;
                        // Null tiles are skipped layer by layer, so a cell can show any subset of
                        // its three layers.
                        if (backTextures[i] != null)
                        {
                            Actor2DSprite back = new Actor2DSprite();
                            back.Texture = backTextures[i];
                            back.CenterPosition = CenterPosition.UpperLeft;
                            back.Position = new Vector2D(x * 256, y * 256);
                            AddActor(back);
                        }

                        // Within a cell the layers are added in the order back, main, front. None
                        // of them sets a DrawingPriority, so the order of the AddActor calls is
                        // the only thing that tells them apart.
                        if (mainTextures[i] != null)
                        {
                            Actor2DSprite main = new Actor2DSprite();
                            main.Texture = mainTextures[i];
                            main.CenterPosition = CenterPosition.UpperLeft;
                            main.Position = new Vector2D(x * 256, y * 256);
                            AddActor(main);
                        }

                        if (forTextures[i] != null)
                        {
                            Actor2DSprite front = new Actor2DSprite();
                            front.Texture = forTextures[i];
                            front.CenterPosition = CenterPosition.UpperLeft;
                            front.Position = new Vector2D(x * 256, y * 256);
                            AddActor(front);
                        }
                    }
                }
            }

            /// <summary>
            /// A right mouse press calls BeVanished; this is the only input the viewer reacts to.
            /// </summary>
            public override void OnUpdated()
            {
                if (Mouse.RightState == MouseState.Down)
                {
                    BeVanished();
                }
            }

            /// <summary>
            /// Switches off the menu's buttons and its right-click close while this viewer is open,
            /// so a right click closes only the viewer and not the menu under it.
            /// </summary>
            public override void OnStart()
            {
                parent.SetButtonEnabled(false);
            }

            /// <summary>
            /// Pairs with OnStart: the menu's buttons and right-click close stay disabled until
            /// this runs.
            /// </summary>
            public override void OnDestruct()
            {
                parent.SetButtonEnabled(true);
            }

            /// <summary>
            /// Scans AllActors twice, once for TextButtonActor and once for ImageButtonActor, and
            /// sets Enabled on each match; actors of other types are left untouched.
            /// </summary>
            public void SetButtonEnabled(bool value)
            {
                foreach (TextButtonActor act in AllActors.Where(act => (act is TextButtonActor)).Select(act => (act as TextButtonActor)))
                {
                    act.Enabled = value;
                }
                foreach (ImageButtonActor act in AllActors.Where(act => (act is ImageButtonActor)).Select(act => (act as ImageButtonActor)))
                {
                    act.Enabled = value;
                }
            }
        }

        #endregion

        #region Gallery.CharactorImageクラス

        /// <summary>
        /// Per-character menu scene: a half-transparent black overlay on top of the gallery with
        /// four text buttons, each opening an Image viewer of one Type for this character.
        /// </summary>
        class CharactorImage : Scene2D
        {
            /// <summary>
            /// False while an Image viewer is open. It gates the right-click close in OnUpdated,
            /// which disabling the buttons alone would not stop.
            /// </summary>
            private bool eventEnabled = true;

            /// <summary>
            /// The gallery that opened this menu. It supplies the shared font, and its buttons are
            /// switched off while this menu is open.
            /// </summary>
            private Gallery parent;
            
            /// <summary>
            /// キャラクターの情報
            /// </summary>
            private Information info;

            /// <summary>
            /// Stores the gallery and the character entry; the actors are built in OnFirstUpdate.
            /// </summary>
            public CharactorImage(Gallery parent, Information info)
                : base(false)
            {
                this.parent = parent;
                this.info = info;
            }

            /// <summary>
            /// The buttons take parent.font. Gallery.OnFirstUpdate sets that font before it creates
            /// the buttons that open this menu, so the font is loaded by the time this runs.
            /// </summary>
            public override void OnFirstUpdate()
            {
                // Alpha 0.5 darkens the gallery behind the menu while leaving it visible.
                Actor2DSprite fade = new Actor2DSprite();
                fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fade.CenterPosition = CenterPosition.UpperLeft;
                fade.Color = Color.Black;
                fade.Color.A = 0.5f;
                AddActor(fade);

                // The buttons sit at x = 10 in a column 30 pixels apart (y = 0, 30, 60, 90). Each
                // MouseDown adds a new Image scene, whose OnStart then disables these buttons.
                TextButtonActor tachieN = new TextButtonActor();
                tachieN.Font = parent.font;
                tachieN.Text = "立ち絵(通常)";
                tachieN.Position = new Vector2D(10, 0);
                tachieN.CenterPosition = CenterPosition.UpperLeft;
                tachieN.ColorOver = Color.Red;
                // The lambda captures this and info, so each viewer gets this menu as its parent
                // and the same character entry.
                tachieN.MouseDown += () =>
                {
                    Image image = new Image(this, info, Image.Type.TachieN);
                    Core.AddScene(image);
                };
                AddActor(tachieN);

                TextButtonActor tachieS = new TextButtonActor();
                tachieS.Font = parent.font;
                tachieS.Text = "立ち絵(強気)";
                tachieS.Position = new Vector2D(10, 30);
                tachieS.CenterPosition = CenterPosition.UpperLeft;
                tachieS.ColorOver = Color.Red;
                tachieS.MouseDown += () =>
                {
                    Image image = new Image(this, info, Image.Type.TachieS);
                    Core.AddScene(image);
                };
                AddActor(tachieS);

                TextButtonActor tachieW = new TextButtonActor();
                tachieW.Font = parent.font;
                tachieW.Text = "立ち絵(弱気)";
                tachieW.Position = new Vector2D(10, 60);
                tachieW.CenterPosition = CenterPosition.UpperLeft;
                tachieW.ColorOver = Color.Red;
                tachieW.MouseDown += () =>
                {
                    Image image = new Image(this, info, Image.Type.TachieW);
                    Core.AddScene(image);
                };
                AddActor(tachieW);

                // Only the normal, strong and weak standing pictures and the cut-in have buttons;
                // this menu never requests Image.Type.TachieO.
                TextButtonActor cutin = new TextButtonActor();
                cutin.Font = parent.font;
                cutin.Text = "カットイン";
                cutin.Position = new Vector2D(10, 90);
                cutin.CenterPosition = CenterPosition.UpperLeft;
                cutin.ColorOver = Color.Red;
                cutin.MouseDown += () =>
                {
                    Image image = new Image(this, info, Image.Type.Cutin);
                    Core.AddScene(image);
                };
                AddActor(cutin);
            }

            /// <summary>
            /// Closes this menu on a right mouse press, but only while eventEnabled is true, that
            /// is, while no Image viewer is open over it.
            /// </summary>
            public override void OnUpdated()
            {
                if (eventEnabled)
                {
                    if (Mouse.RightState == MouseState.Down)
                    {
                        BeVanished();
                    }
                }
            }

            /// <summary>
            /// Disables the gallery's buttons so that clicks reach only this menu; OnDestruct
            /// undoes this.
            /// </summary>
            public override void OnStart()
            {
                parent.SetButtonEnabled(false);
            }

            /// <summary>
            /// Re-enables the gallery's buttons when this menu is torn down.
            /// </summary>
            public override void OnDestruct()
            {
                parent.SetButtonEnabled(true);
            }

            /// <summary>
            /// Called by the Image viewer. Besides toggling this menu's buttons it sets
            /// eventEnabled, so passing false stops both clicks and the right-click close.
            /// </summary>
            public void SetButtonEnabled(bool value)
            {
                eventEnabled = value;
                foreach (TextButtonActor act in AllActors.Where(act => (act is TextButtonActor)).Select(act => (act as TextButtonActor)))
                {
                    act.Enabled = value;
                }
                foreach (ImageButtonActor act in AllActors.Where(act => (act is ImageButtonActor)).Select(act => (act as ImageButtonActor)))
                {
                    act.Enabled = value;
                }
            }
        }

        #endregion

        #region Gallery.Informationクラス

        /// <summary>
        /// Plain data for one gallery entry: display name, artist credit, standing-picture paths,
        /// and the six cut-in base paths with their grid sizes. The paths carry no file extension
        /// and are passed to Utl.LoadTextureDDSorPNG as they are.
        /// </summary>
        class Information
        {
            /// <summary>
            /// Derives all six cut-in base paths from one folder. The front-layer files use the
            /// name "Fore", so "LotusCraft/Image/Cutin/Aya" gives ".../Aya/Fore800" and
            /// ".../Aya/Fore1280". Image later appends "_x_y" to each path.
            /// </summary>
            public void SetCutinPath(string basePath)
            {
                CutinMain800 = basePath + "/Main800";
                CutinBack800 = basePath + "/Back800";
                CutinFront800 = basePath + "/Fore800";
                CutinMain1280 = basePath + "/Main1280";
                CutinBack1280 = basePath + "/Back1280";
                CutinFront1280 = basePath + "/Fore1280";
            }
        
            /// <summary>
            /// Every field starts as an empty string rather than null. Of the entries Gallery
            /// builds, only one sets TachieO.
            /// </summary>
            public string CharactorName = string.Empty;
            public string Writer = string.Empty;
            public string TachieS = string.Empty;
            public string TachieN = string.Empty;
            public string TachieW = string.Empty;
            public string TachieO = string.Empty;
            public string CutinBack800 = string.Empty;
            public string CutinBack1280 = string.Empty;
            public string CutinMain800 = string.Empty;
            public string CutinMain1280 = string.Empty;
            public string CutinFront800 = string.Empty;
            public string CutinFront1280 = string.Empty;

            /// <summary>
            /// Cut-in grid sizes as columns (X) by rows (Y). The default 5x3 means 15 tiles per
            /// layer, which is 45 texture loads for one cut-in.
            /// </summary>
            public Point2D CutinCount800 = new Point2D(5, 3);
            public Point2D CutinCount1280 = new Point2D(5, 3);
        }
                
                #endregion

        /// <summary>
        /// Shared by the character buttons here and by every CharactorImage menu. It is created in
        /// OnFirstUpdate and is null until then.
        /// </summary>
        private umw.Font font;
        Texture returnButton;
        Texture returnButtonOver;
        ImageButtonActor actorReturnButton;
        /// <summary>
        /// The display width as text, captured in the constructor. It picks width-specific texture
        /// folders and file names such as "System/Replay/1280/Background".
        /// </summary>
        string windowSizeX;
        StaticSound clickSound;
        StreamSound bgm;

        /// <summary>
        /// Opening curtain: it starts as opaque black at the top priority and fades out, then
        /// enables the buttons.
        /// </summary>
        Actor2DSprite fadeA;

        /// <summary>
        /// Character table; its order fixes both the order and the vertical position of the
        /// gallery's buttons.
        /// </summary>
        List<Information> informations;

        /// <summary>
        /// Builds only the character table; no textures, sounds or actors exist until
        /// OnFirstUpdate.
        /// </summary>
        public Gallery()
            : base(false)
        {
            //コード初期化
            windowSizeX = Core.DisplaySize.X.ToString();

            informations = new List<Information>();

            #region 立ち絵_通常
            // Every entry follows the same pattern: name, artist credit, the cut-in folder through
            // SetCutinPath, then the three standing-picture paths. Thirty entries are added in
            // all.
            Information reimu = new Information();
            reimu.CharactorName = "博麗霊夢";
            reimu.Writer = "絵師A";
            reimu.SetCutinPath("LotusCraft/Image/Cutin/Reimu");
            reimu.TachieN = "LotusCraft/Image/Tachie/Reimu_N";
            reimu.TachieS = "LotusCraft/Image/Tachie/Reimu_S";
            reimu.TachieW = "LotusCraft/Image/Tachie/Reimu_W";

            informations.Add(reimu);

            Information marisa = new Information();
            marisa.CharactorName = "霧雨魔理沙";
            marisa.Writer = "絵師A";
            marisa.SetCutinPath("LotusCraft/Image/Cutin/Marisa");
            marisa.TachieN = "LotusCraft/Image/Tachie/Marisa_N";
            marisa.TachieS = "LotusCraft/Image/Tachie/Marisa_S";
            marisa.TachieW = "LotusCraft/Image/Tachie/Marisa_W";

            informations.Add(marisa);

            Information sakuya = new Information();
            sakuya.CharactorName = "十六夜咲夜";
            sakuya.Writer = "絵師B";
            sakuya.SetCutinPath("LotusCraft/Image/Cutin/Sakuya");
            sakuya.TachieN = "LotusCraft/Image/Tachie/Sakuya_N";
            sakuya.TachieS = "LotusCraft/Image/Tachie/Sakuya_S";
            sakuya.TachieW = "LotusCraft/Image/Tachie/Sakuya_W";

            informations.Add(sakuya);

            Information erin = new Information();
            erin.CharactorName = "八意永琳";
            erin.Writer = "絵師C";
            erin.SetCutinPath("LotusCraft/Image/Cutin/Erin");
            erin.TachieN = "LotusCraft/Image/Tachie/Eirin_N";
            erin.TachieS = "LotusCraft/Image/Tachie/Eirin_S";
            erin.TachieW = "LotusCraft/Image/Tachie/Eirin_W";

            informations.Add(erin);

            Information hijiri = new Information();
            hijiri.CharactorName = "聖白蓮";
            hijiri.Writer = "絵師C";
            hijiri.SetCutinPath("LotusCraft/Image/Cutin/Hijiri");
            hijiri.TachieN = "LotusCraft/Image/Tachie/Hijiri_N";
            hijiri.TachieS = "LotusCraft/Image/Tachie/Hijiri_S";
            hijiri.TachieW = "LotusCraft/Image/Tachie/Hijiri_W";

            informations.Add(hijiri);

            Information ichirin = new Information();
            ichirin.CharactorName = "雲居一輪";
            ichirin.Writer = "絵師D";
            ichirin.SetCutinPath("LotusCraft/Image/Cutin/Ichirin");
            ichirin.TachieN = "LotusCraft/Image/Tachie/Ichirin_N";
            ichirin.TachieS = "LotusCraft/Image/Tachie/Ichirin_S";
            ichirin.TachieW = "LotusCraft/Image/Tachie/Ichirin_W";

            informations.Add(ichirin);

            Information akyu = new Information();
            akyu.CharactorName = "稗田阿求";
            akyu.Writer = "絵師E";
            akyu.SetCutinPath("LotusCraft/Image/Cutin/Akyu");
            akyu.TachieN = "LotusCraft/Image/Tachie/Akyu_N";
            akyu.TachieS = "LotusCraft/Image/Tachie/Akyu_S";
            akyu.TachieW = "LotusCraft/Image/Tachie/Akyu_W";

            informations.Add(akyu);

            Information remilia = new Information();
            remilia.CharactorName = "レミリア・スカーレット";
            remilia.Writer = "絵師F";
            remilia.SetCutinPath("LotusCraft/Image/Cutin/Remilia");
            remilia.TachieN = "LotusCraft/Image/Tachie/Remilia_N";
            remilia.TachieS = "LotusCraft/Image/Tachie/Remilia_S";
            remilia.TachieW = "LotusCraft/Image/Tachie/Remilia_W";

            informations.Add(remilia);

            Information sanae = new Information();
            sanae.CharactorName = "東風谷早苗";
            sanae.Writer = "絵師G";
            sanae.SetCutinPath("LotusCraft/Image/Cutin/Sanae");
            sanae.TachieN = "LotusCraft/Image/Tachie/Sanae_N";
            sanae.TachieS = "LotusCraft/Image/Tachie/Sanae_S";
            sanae.TachieW = "LotusCraft/Image/Tachie/Sanae_W";

            informations.Add(sanae);

            Information aya = new Information();
            aya.CharactorName = "射命丸文";
            aya.Writer = "絵師A";
            aya.SetCutinPath("LotusCraft/Image/Cutin/Aya");
            aya.TachieN = "LotusCraft/Image/Tachie/Aya_N";
            aya.TachieS = "LotusCraft/Image/Tachie/Aya_S";
            aya.TachieW = "LotusCraft/Image/Tachie/Aya_W";

            informations.Add(aya);

            Information patch = new Information();
            patch.CharactorName = "パチュリー・ノーレッジ";
            patch.Writer = "絵師B";
            patch.SetCutinPath("LotusCraft/Image/Cutin/Patch");
            patch.TachieN = "LotusCraft/Image/Tachie/Patchouli_N";
            patch.TachieS = "LotusCraft/Image/Tachie/Patchouli_S";
            patch.TachieW = "LotusCraft/Image/Tachie/Patchouli_W";

            informations.Add(patch);

            Information mokou = new Information();
            mokou.CharactorName = "藤原妹紅";
            mokou.Writer = "絵師A";
            mokou.SetCutinPath("LotusCraft/Image/Cutin/Mokou");
            mokou.TachieN = "LotusCraft/Image/Tachie/Mokou_N";
            mokou.TachieS = "LotusCraft/Image/Tachie/Mokou_S";
            mokou.TachieW = "LotusCraft/Image/Tachie/Mokou_W";

            informations.Add(mokou);

            Information chilno = new Information();
            chilno.CharactorName = "チルノ";
            chilno.Writer = "絵師F";
            chilno.SetCutinPath("LotusCraft/Image/Cutin/Chilno");
            chilno.TachieN = "LotusCraft/Image/Tachie/Chilno_N";
            chilno.TachieS = "LotusCraft/Image/Tachie/Chilno_S";
            chilno.TachieW = "LotusCraft/Image/Tachie/Chilno_W";

            informations.Add(chilno);

            Information koishi = new Information();
            koishi.CharactorName = "古明地こいし";
            koishi.Writer = "絵師E";
            koishi.SetCutinPath("LotusCraft/Image/Cutin/Koishi");
            koishi.TachieN = "LotusCraft/Image/Tachie/Koishi_N";
            koishi.TachieS = "LotusCraft/Image/Tachie/Koishi_S";
            koishi.TachieW = "LotusCraft/Image/Tachie/Koishi_W";

            informations.Add(koishi);

            Information nitori = new Information();
            nitori.CharactorName = "河城にとり";
            nitori.Writer = "絵師G";
            nitori.SetCutinPath("LotusCraft/Image/Cutin/Nitori");
            nitori.TachieN = "LotusCraft/Image/Tachie/Nitori_N";
            nitori.TachieS = "LotusCraft/Image/Tachie/Nitori_S";
            nitori.TachieW = "LotusCraft/Image/Tachie/Nitori_W";

            informations.Add(nitori);

            Information mystia = new Information();
            mystia.CharactorName = "ミスティア";
            mystia.Writer = "絵師A";
            mystia.SetCutinPath("LotusCraft/Image/Cutin/Mystia");
            mystia.TachieN = "LotusCraft/Image/Tachie/Mystia_N";
            mystia.TachieS = "LotusCraft/Image/Tachie/Mystia_S";
            mystia.TachieW = "LotusCraft/Image/Tachie/Mystia_W";

            informations.Add(mystia);

            Information tenshi = new Information();
            tenshi.CharactorName = "比那名居天子";
            tenshi.Writer = "絵師E";
            tenshi.SetCutinPath("LotusCraft/Image/Cutin/Tenshi");
            tenshi.TachieN = "LotusCraft/Image/Tachie/Tenshi_N";
            tenshi.TachieS = "LotusCraft/Image/Tachie/Tenshi_S";
            tenshi.TachieW = "LotusCraft/Image/Tachie/Tenshi_W";

            informations.Add(tenshi);

            Information yukari = new Information();
            yukari.CharactorName = "八雲紫";
            yukari.Writer = "絵師D";
            yukari.SetCutinPath("LotusCraft/Image/Cutin/Yukari");
            yukari.TachieN = "LotusCraft/Image/Tachie/Yukari_N";
            yukari.TachieS = "LotusCraft/Image/Tachie/Yukari_S";
            yukari.TachieW = "LotusCraft/Image/Tachie/Yukari_W";

            informations.Add(yukari);

            Information alice = new Information();
            alice.CharactorName = "アリス・マーガトロイド";
            alice.Writer = "絵師C";
            alice.SetCutinPath("LotusCraft/Image/Cutin/Alice");
            alice.TachieN = "LotusCraft/Image/Tachie/Alice_N";
            alice.TachieS = "LotusCraft/Image/Tachie/Alice_S";
            alice.TachieW = "LotusCraft/Image/Tachie/Alice_W";
            // The only entry that sets TachieO.
            alice.TachieO = "LotusCraft/Image/Tachie/Alice_A";

            informations.Add(alice);

            Information kasen = new Information();
            kasen.CharactorName = "茨木華扇";
            kasen.Writer = "絵師A";
            kasen.SetCutinPath("LotusCraft/Image/Cutin/Kasen");
            kasen.TachieN = "LotusCraft/Image/Tachie/Kasen_N";
            kasen.TachieS = "LotusCraft/Image/Tachie/Kasen_S";
            kasen.TachieW = "LotusCraft/Image/Tachie/Kasen_W";

            informations.Add(kasen);

            Information lyrica = new Information();
            lyrica.CharactorName = "リリカ・プリズムリバー";
            lyrica.Writer = "絵師B";
            lyrica.SetCutinPath("LotusCraft/Image/Cutin/Lyrica");
            lyrica.TachieN = "LotusCraft/Image/Tachie/Lyrica_N";
            lyrica.TachieS = "LotusCraft/Image/Tachie/Lyrica_S";
            lyrica.TachieW = "LotusCraft/Image/Tachie/Lyrica_W";

            informations.Add(lyrica);

            Information minoriko = new Information();
            minoriko.CharactorName = "秋穣子";
            minoriko.Writer = "絵師F";
            minoriko.SetCutinPath("LotusCraft/Image/Cutin/Minoriko");
            minoriko.TachieN = "LotusCraft/Image/Tachie/Minoriko_N";
            minoriko.TachieS = "LotusCraft/Image/Tachie/Minoriko_S";
            minoriko.TachieW = "LotusCraft/Image/Tachie/Minoriko_W";

            informations.Add(minoriko);

            Information suika = new Information();
            suika.CharactorName = "伊吹萃香";
            suika.Writer = "絵師G";
            suika.SetCutinPath("LotusCraft/Image/Cutin/Suika");
            suika.TachieN = "LotusCraft/Image/Tachie/Suika_N";
            suika.TachieS = "LotusCraft/Image/Tachie/Suika_S";
            suika.TachieW = "LotusCraft/Image/Tachie/Suika_W";

            informations.Add(suika);

            Information yuuka = new Information();
            yuuka.CharactorName = "風見幽香";
            yuuka.Writer = "絵師A";
            yuuka.SetCutinPath("LotusCraft/Image/Cutin/Yuuka");
            yuuka.TachieN = "LotusCraft/Image/Tachie/Yuka_N";
            yuuka.TachieS = "LotusCraft/Image/Tachie/Yuka_S";
            yuuka.TachieW = "LotusCraft/Image/Tachie/Yuka_W";

            informations.Add(yuuka);

            Information miko = new Information();
            miko.CharactorName = "豊聡耳神子";
            miko.Writer = "絵師C";
            miko.SetCutinPath("LotusCraft/Image/Cutin/Miko");
            miko.TachieN = "LotusCraft/Image/Tachie/Miko_N";
            miko.TachieS = "LotusCraft/Image/Tachie/Miko_S";
            miko.TachieW = "LotusCraft/Image/Tachie/Miko_W";

            informations.Add(miko);

            Information seiga = new Information();
            seiga.CharactorName = "霍青娥";
            seiga.Writer = "絵師C";
            seiga.SetCutinPath("LotusCraft/Image/Cutin/Seiga");
            seiga.TachieN = "LotusCraft/Image/Tachie/Seiga_N";
            seiga.TachieS = "LotusCraft/Image/Tachie/Seiga_S";
            seiga.TachieW = "LotusCraft/Image/Tachie/Seiga_W";

            informations.Add(seiga);

            Information utsuho = new Information();
            utsuho.CharactorName = "霊烏路空";
            utsuho.Writer = "絵師G";
            utsuho.SetCutinPath("LotusCraft/Image/Cutin/Utsuho");
            utsuho.TachieN = "LotusCraft/Image/Tachie/Utsuho_N";
            utsuho.TachieS = "LotusCraft/Image/Tachie/Utsuho_S";
            utsuho.TachieW = "LotusCraft/Image/Tachie/Utsuho_W";

            informations.Add(utsuho);

            Information rin = new Information();
            rin.CharactorName = "火焔猫燐";
            rin.Writer = "絵師B";
            rin.SetCutinPath("LotusCraft/Image/Cutin/Rin");
            rin.TachieN = "LotusCraft/Image/Tachie/Rin_N";
            rin.TachieS = "LotusCraft/Image/Tachie/Rin_S";
            rin.TachieW = "LotusCraft/Image/Tachie/Rin_W";

            informations.Add(rin);

            Information yamame = new Information();
            yamame.CharactorName = "黒谷ヤマメ";
            yamame.Writer = "絵師G";
            yamame.SetCutinPath("LotusCraft/Image/Cutin/Yamame");
            yamame.TachieN = "LotusCraft/Image/Tachie/Yamame_N";
            yamame.TachieS = "LotusCraft/Image/Tachie/Yamame_S";
            yamame.TachieW = "LotusCraft/Image/Tachie/Yamame_W";

            informations.Add(yamame);

            Information yuyuko = new Information();
            yuyuko.CharactorName = "西行寺幽々子";
            yuyuko.Writer = "絵師G";
            yuyuko.SetCutinPath("LotusCraft/Image/Cutin/Yuyuko");
            yuyuko.TachieN = "LotusCraft/Image/Tachie/Yuyuko_N";
            yuyuko.TachieS = "LotusCraft/Image/Tachie/Yuyuko_S";
            yuyuko.TachieW = "LotusCraft/Image/Tachie/Yuyuko_W";

            informations.Add(yuyuko);
            #endregion
        }

        /// <summary>
        /// Runs on the first update and builds everything in this order: font, looping BGM, click
        /// sound, one button per character, textures, the fade-in curtain, background and front
        /// sprites, the return button and the list frame. Last, it disables every button until the
        /// curtain finishes.
        /// </summary>
        public override void OnFirstUpdate()
        {
            // Must run before the button loop below and before any CharactorImage opens, since
            // both read this field.
            font = GraphicsManager.CreateFont("System/Font/Font.sff");

            //bgm
            bgm = SoundManager.CreateStreamSound("BGM/Option.ogg", 1f);
            // A null stream stops the scene with an exception saying the BGM could not be loaded
            // and a sound driver may be missing.
            if (bgm == null) throw new Exception("BGMが読み込めません。サウンドドライバが存在しない可能性があります。");
            // Sets the loop between 0 and 107.519 on the stream, fades in, then starts playback.
            bgm.SetLoop(0.0f, 107.519f);
            bgm.FadeIn(2, 1.0f);
            bgm.Play();
            //画像
            string windowSizeX = this.windowSizeX;

            #region SE

            clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f);

            #endregion

            #region 表示テキスト

            // One button per Information entry. At width 1280, button i sits at (250, 50 + 20i),
            // so the last one (i = 29) is at y = 630. At any other width it sits at (100, 20i),
            // with the last at y = 580. Priority 15 against the list frame's 10 sets their
            // relative order.
            for (int i = 0; i < informations.Count; i++)
            {
                Information info = informations[i];
                TextButtonActor act = new TextButtonActor();
                act.Font = font;
                act.Text = info.CharactorName;
                if (Core.DisplaySize.X == 1280)
                {
                    act.Position = new Vector2D(250, 50 + 20 * i);
                }
                else
                {
                    act.Position = new Vector2D(100, 0 + 20 * i);
                }
                act.CenterPosition = CenterPosition.UpperLeft;
                act.ColorOver = Color.Red;
                act.DrawingPriority = 15;
                // info is declared inside the loop body, so each lambda captures its own entry and
                // not the last one.
                act.MouseDown += () =>
                {
                    CharactorImage scene = new CharactorImage(this, info);
                    Core.AddScene(scene);
                };
                AddActor(act);
            }

            #endregion
            #region テクスチャ

            // Background, emblem and return-button images come from width-named folders under
            // System/Replay. The front frame and the list image come from System/Sound_Gallery,
            // with the width as a file-name suffix.
            Texture skyTex = Utl.LoadTextureDDSorPNG("System/Replay/" + windowSizeX + "/Background");
            Texture onmyouTex = Utl.LoadTextureDDSorPNG("System/Replay/" + windowSizeX + "/Onmyou");
            Texture frontTex = Utl.LoadTextureDDSorPNG("System/Sound_Gallery/front_" + windowSizeX);
            Texture returnButton = Utl.LoadTextureDDSorPNG("System/Replay/" + windowSizeX + "/Return");
            Texture returnButtonOver = Utl.LoadTextureDDSorPNG("System/Replay/" + windowSizeX + "/Return_Over");
            Texture listTex = Utl.LoadTextureDDSorPNG("System/Sound_Gallery/gallery_list_" + windowSizeX);

            #endregion

            #region カーテン

            // Full-screen black sprite at priority 255, the highest set in this scene, so it
            // covers the gallery at start.
            fadeA = new Actor2DSprite();
            fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
            fadeA.CenterPosition = CenterPosition.UpperLeft;
            fadeA.Color = Color.Black;
            fadeA.DrawingPriority = 255;
            // Eases alpha to 0 over the mover's 0-to-15 range and then calls
            // SetButtonEnabled(true). This callback is what makes the buttons usable, because the
            // call at the end of this method turns them all off.
            fadeA.AddMover(Actor2DMover.EaseAlphaTo(0f), 0, 15, act => SetButtonEnabled(true));
            AddActor(fadeA);

            #endregion

            #region アクター

            //back_front
            Actor2DSprite back = new Actor2DSprite();
            // Plain background sprite anchored at its upper left, with no priority set.
            back.Texture = skyTex;
            back.CenterPosition = CenterPosition.UpperLeft;
            AddActor(back);

            Actor2DSprite backOnmyou = new Actor2DSprite();
            backOnmyou.Texture = onmyouTex;
            // The emblem's position depends on the width: (1073, 103) at 1280 and (690, 23)
            // otherwise. Its anchor is left at the default.
            if (Core.DisplaySize.X == 1280)
            {
                backOnmyou.Position.X = 1073;
                backOnmyou.Position.Y = 103;
            }
            else
            {
                backOnmyou.Position.X = 690;
                backOnmyou.Position.Y = 23;
            }
            // Lowers Angle by 2 on every update, so the spin speed follows the update rate.
            backOnmyou.Update += (a) =>
            {
                a.Angle -= 2;
            };
            AddActor(backOnmyou);

            Actor2DSprite front = new Actor2DSprite();
            front.Texture = frontTex;
            front.CenterPosition = CenterPosition.UpperLeft;
            AddActor(front);

            // Takes the normal and hover images loaded above; its position depends on the width.
            actorReturnButton = new ImageButtonActor(returnButton, returnButtonOver);
            if (Core.DisplaySize.X == 1280)
            {
                actorReturnButton.Position.X = 1164;
                actorReturnButton.Position.Y = 44;
            }
            else
            {
                actorReturnButton.Position.X = 707;
                actorReturnButton.Position.Y = 33;
            }
            // Return sequence: a new black sprite at priority 255 fades from alpha 0 to 1 over 0
            // to 15, and its completion callback calls ReturnScene.
            actorReturnButton.MouseDown += () =>
            {
                //カーテン

                Actor2DSprite fade = new Actor2DSprite();
                fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fade.CenterPosition = CenterPosition.UpperLeft;
                fade.Color = Color.Black;
                fade.Color.A = 0f;
                fade.DrawingPriority = 255;
                fade.AddMover(Actor2DMover.EaseAlphaTo(1f), 0, 15, a => ReturnScene());
                AddActor(fade);
                // The BGM stops at once instead of fading with the curtain.
                bgm.Stop();

                // Disabling every button right away stops a second click from starting another
                // curtain and adding a second Title scene while the fade runs.
                SetButtonEnabled(false);
            };
            actorReturnButton.MouseDownSoundEffect = clickSound;
            AddActor(actorReturnButton);

            //list
            Actor2DSprite list = new Actor2DSprite();
            list.Texture = listTex;
            list.CenterPosition = CenterPosition.UpperLeft;
            list.DrawingPriority = 10;
            AddActor(list);

            #endregion

            // Must stay last: it acts on the buttons already added, leaving all of them disabled
            // until the curtain's mover re-enables them.
            SetButtonEnabled(false);
        }

        #region メソッド

        /// <summary>
        /// Adds a new Title scene, then calls BeVanished on this one. Only the return curtain's
        /// mover calls this, once its fade to black completes.
        /// </summary>
        private void ReturnScene()
        {
            Core.AddScene(new Title());
            BeVanished();
        }

        /// <summary>
        /// Sets Enabled on every TextButtonActor and ImageButtonActor in this scene, which covers
        /// the character buttons and the return button. CharactorImage calls it from OnStart and
        /// OnDestruct, and both curtains call it here.
        /// </summary>
        public void SetButtonEnabled(bool value)
        {
            // Where filters by type and Select casts; both passes scan every actor, so sprites and
            // other actors are skipped.
            foreach (TextButtonActor act in AllActors.Where(act => (act is TextButtonActor)).Select(act => (act as TextButtonActor)))
            {
                act.Enabled = value;
            }
            foreach (ImageButtonActor act in AllActors.Where(act => (act is ImageButtonActor)).Select(act => (act as ImageButtonActor)))
            {
                act.Enabled = value;
            }
        }
        #endregion
    }
}
