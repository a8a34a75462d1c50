/*
 * Four popup scenes nested in VSSelect let the player pick a bomb, a faction, a COM difficulty or
 * a map for the parent VSSelect.Scene. Each one dims the screen with a 70% black sprite and loads
 * a backdrop from the SelectWorkforce folder named after the display width. Buttons are laid out
 * with one set of coordinates for a 1280-wide display and another for every other width. A click
 * queues a command through parent.Parent.AddCommand, built by the matching GenerateCommand_
 * method, then removes the popup and re-enables the parent's buttons. Every OnUpdated also closes
 * the popup without a command on a right-click, or when a SceneSelectingFactions parent's
 * readyTime is below 150.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using thrts.Actor;
using umw;

namespace thrts.Scene
{
    using Utl = thrts.Game.Utls;
    using umw;
    /// <summary>
    /// このファイルはバトルシーンの勢力選択画面処理のスクリプトです。
    /// クリックイベントとか、必要なアクターの用意とかはここでします。
    /// </summary>

    internal abstract partial class VSSelect : Scene2D
    {
        #region バトルシーンでボムを選択するためのシーン
        /// <summary>
        /// Popup listing parent.Parent.selectableBombs plus one extra random entry. It sends the
        /// chosen bomb for the given target and bomb slot.
        /// </summary>
        class SelectBomb : Scene2D
        {
            /// <summary>
            /// The scene that opened this popup. It is the route to the owning VSSelect
            /// (parent.Parent), and it is re-enabled when the popup closes.
            /// </summary>
            VSSelect.Scene parent;
            Font font, font14;
            VSSelect.SceneSelectFaction _parent;
            StaticSound clickSound;
            /// <summary>
            /// target and bomNum are passed unchanged into GenerateCommand_SelectBomb by both kinds
            /// of button.
            /// </summary>
            int bomNum, target = -1;

            public SelectBomb(VSSelect.Scene parent, int target, int bomNum)
                : base(false)
            {
                // All four popups use priority 35. Their buttons are drawn at Priority + 10, which
                // puts them above the dimming sprite at 0.
                this.Priority = 35;
                this.parent = parent;
                this.target = target;
                this.bomNum = bomNum;

                this.font = GraphicsManager.CreateFont("System/Font/Font.sff");
                this.font14 = GraphicsManager.CreateFont("System/Font/FontOutline16.sff");
                this.clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);
            }

            public override void OnStart()
            {
                Actor2DSprite fade = new Actor2DSprite();
                fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                fade.CenterPosition = CenterPosition.Center;
                fade.Color = Color.Black;
                // Alpha is set after Color is assigned because the assignment replaces the whole
                // colour, alpha included; the result is 70% opaque black.
                fade.Color.A = 0.7f;
                fade.DrawingPriority = 0;
                base.AddActor(fade);

                // The display width, for example "1280", picks the asset subfolder, so each
                // supported width needs its own frame_menu image.
                string resolutionstring = Core.DisplaySize.X.ToString();
                Actor2DSprite menubase = new Actor2DSprite();
                menubase.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + resolutionstring + "/frame_menu");
                menubase.CenterPosition = CenterPosition.Center;
                base.AddActor(menubase);

                int positionX, positionY;
                // Heading position: (480, 70) on a 1280-wide display, (280, 40) on any other
                // width.
                if (Core.DisplaySize.X == 1280)
                {
                    positionX = 480;
                    positionY = 70;
                }
                else
                {
                    positionX = 280;
                    positionY = 40;
                }

                Actor2DText text = new Actor2DText();
                text.Font = font14;
                text.Text = "ボム選択";
                text.Position.X = positionX;
                text.Position.Y = positionY;
                base.AddActor(text);
                
                // Column origin for the bomb buttons, which sits 20 pixels right of and 20 or 20
                // pixels below the heading.
                if (Core.DisplaySize.X == 1280)
                {
                    positionX = 500;
                    positionY = 90;
                }
                else
                {
                    positionX = 300;
                    positionY = 60;
                }

                // Builds one image button per selectable bomb, stacked 70 pixels apart. At 1280
                // width the first button is centred at (510, 115) and the second at (510, 185).
                string[] bombstypes = parent.Parent.selectableBombs;
                foreach (string item in bombstypes)
                {
                    // This per-iteration copy is the value the click handler captures and sends as
                    // the bomb name.
                    string bomb = item;
                    Texture bimg = null;
                    string bombdisc = "";
                    // An empty entry gets the random image. A dictionary hit replaces that image,
                    // and when neither applies, bimg stays null for the button.
                    if (bomb == "") bimg = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_random");
                    // Images and descriptions come from lookup tables on the owning VSSelect. A
                    // name missing from the description table leaves the description empty.
                    if (parent.Parent.bombNameToImage.ContainsKey(bomb))
                    {
                        bimg = parent.Parent.bombNameToImage[bomb];
                    }
                    if (parent.Parent.bombNameToDiscription.ContainsKey(bomb))
                    {
                        bombdisc = parent.Parent.bombNameToDiscription[bomb];
                    }


                    ImageButtonActor bom = new ImageButtonActor(bimg, bimg);
                    bom.CenterPosition = CenterPosition.Center;
                    bom.Position.X = positionX + 10;
                    bom.Position.Y = positionY + 25;
                    bom.DrawingPriority = this.Priority + 10;
                    bom.DescriptionFont = font;
                    bom.Description = bombdisc;
                    bom.MouseDown += new Action(() =>
                    {
                        // The command is queued first, then the popup removes itself, then the
                        // parent's buttons are turned back on.
                        parent.Parent.AddCommand(parent.Parent.GenerateCommand_SelectBomb(target, bomNum, bomb));
                        BeVanished();
                        parent.SetButtonEnabled(true);
                    });
                    base.AddActor(bom);
                    positionY += 70;
                }

                // After the loop, one more button is placed below the last bomb, using the already
                // advanced positionY. It always sends an empty bomb name.
                Texture bimg2 = null;
                {
                    string bombdisc = "ランダムで決定します。";
                    bimg2 = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_random");

                    ImageButtonActor bom = new ImageButtonActor(bimg2, bimg2);
                    bom.CenterPosition = CenterPosition.Center;
                    bom.Position.X = positionX + 10;
                    bom.Position.Y = positionY + 25;
                    bom.DrawingPriority = this.Priority + 10;
                    bom.DescriptionFont = font;
                    bom.Description = bombdisc;
                    bom.MouseDown += new Action(() =>
                    {
                        parent.Parent.AddCommand(parent.Parent.GenerateCommand_SelectBomb(target, bomNum, ""));
                        BeVanished();
                        parent.SetButtonEnabled(true);
                    });
                    base.AddActor(bom);
                }
            }

            /// <summary>
            /// Runs every update. The readyTime check comes first, and its return keeps
            /// SetButtonEnabled from being called twice in the same update.
            /// </summary>
            public override void OnUpdated()
            {
                if (parent is SceneSelectingFactions
                && ((parent as SceneSelectingFactions).readyTime < 150))
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                    return;
                }
                // A right-click cancels the popup without queuing any command.
                if (Mouse.RightState == MouseState.Down)
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                }
            }
        }
        #endregion

        #region 勢力を選択するためのシーン
        /// <summary>
        /// Paged popup that shows faction buttons six at a time in a 3×2 grid and sends the chosen
        /// faction for target.
        /// </summary>
        class SceneSelectFaction : Scene2D
        {
            VSSelect.Scene parent;
            Font font;
            string[] factions;
            StaticSound clickSound;
            int target = -1;
            /// <summary>
            /// Six fixed slots on screen. Index 0 to 2 form the top row and 3 to 5 the bottom row,
            /// so a page never holds more than six buttons.
            /// </summary>
            Vector2D[] imagePositions = new Vector2D[6];
            int pageNum;
            /// <summary>
            /// Buttons of the page currently shown, kept so ShowPage can remove them before drawing
            /// another page.
            /// </summary>
            List<ImageButtonActor> shownActors = new List<ImageButtonActor>();

            public SceneSelectFaction(Scene parent, int target, string[] factions)
                : base(false)
            {
                this.Priority = 35;
                this.parent = parent;
                this.target = target;

                this.font = GraphicsManager.CreateFont("System/Develop/Font.sff");
                // An extra empty entry is appended after the given factions. With 7 factions the
                // array holds 8 entries, and the empty one is the last button on the last page.
                this.factions = factions.Concat(new string[] { "" }).ToArray();


                // 選択音
                clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);

                //画像のポジションを指定
                if (Core.DisplaySize.X == 1280)
                {
                    // At 1280 width the slots are 200 pixels apart horizontally and 178
                    // vertically. At other widths they are 160 and 128 apart.
                    this.imagePositions[0].X = 351;
                    this.imagePositions[0].Y = 236;
                    this.imagePositions[1].X = 551;
                    this.imagePositions[1].Y = 236;
                    this.imagePositions[2].X = 751;
                    this.imagePositions[2].Y = 236;
                    this.imagePositions[3].X = 351;
                    this.imagePositions[3].Y = 414;
                    this.imagePositions[4].X = 551;
                    this.imagePositions[4].Y = 414;
                    this.imagePositions[5].X = 751;
                    this.imagePositions[5].Y = 414;
                }
                else
                {
                    this.imagePositions[0].X = 166;
                    this.imagePositions[0].Y = 197;
                    this.imagePositions[1].X = 326;
                    this.imagePositions[1].Y = 197;
                    this.imagePositions[2].X = 486;
                    this.imagePositions[2].Y = 197;
                    this.imagePositions[3].X = 166;
                    this.imagePositions[3].Y = 325;
                    this.imagePositions[4].X = 326;
                    this.imagePositions[4].Y = 325;
                    this.imagePositions[5].X = 486;
                    this.imagePositions[5].Y = 325;
                }
            }

            /// <summary>
            /// Removes the previous page's buttons, then shows entries num*6 up to min(num*6+6,
            /// Length)-1, each in slot i - num*6. With 8 entries, page 1 shows indices 6 and 7 in
            /// slots 0 and 1.
            /// </summary>
            private void ShowPage(int num)
            {
                //前の画像を消す
                foreach (ImageButtonActor item in shownActors)
                    item.BeVanished();
                shownActors.Clear();

                //画像を表示

                string resolutionstring = Core.DisplaySize.X.ToString() ;
                for (int i = num * 6; i < Math.Min(num * 6 + 6, factions.Length); i++)
                {
                    // A faction with a long image in the owner's table uses it. Any other entry,
                    // the appended empty one included, falls through to the workforce_random image
                    // below.
                    if (parent.Parent.factionNameToLongImage.ContainsKey(factions[i]))
                    {
                        Texture img = parent.Parent.factionNameToLongImage[factions[i]];
                        ImageButtonActor actor = new ImageButtonActor(img, img);
                        actor.CenterPosition = CenterPosition.Center;
                        actor.Position = imagePositions[i - num * 6];
                        // This per-iteration copy is what the click handler sends as the faction
                        // name.
                        string f = factions[i];
                        actor.MouseDown += new Action(() =>
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_SelectFaction(target, f));
                            BeVanished();
                            parent.SetButtonEnabled(true);
                        });
                        actor.MouseDownSoundEffect = clickSound;
                        base.AddActor(actor);
                        shownActors.Add(actor);
                    }
                    else
                    {
                        Texture img = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/"+resolutionstring+"/workforce_random");
                        ImageButtonActor actor = new ImageButtonActor(img, img);
                        actor.CenterPosition = CenterPosition.Center;
                        actor.Position = imagePositions[i - num * 6];
                        string f = factions[i];
                        actor.MouseDown += new Action(() =>
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_SelectFaction(target, f));
                            BeVanished();
                            parent.SetButtonEnabled(true);
                        });
                        actor.MouseDownSoundEffect = clickSound;
                        base.AddActor(actor);
                        shownActors.Add(actor);
                    }
                }
            }

            /// <summary>
            /// Builds the dimmed backdrop and one text button per page, then opens page 0.
            /// </summary>
            public override void OnStart()
            {
                Actor2DSprite black = new Actor2DSprite();
                black.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                black.CenterPosition = CenterPosition.Center;
                black.Color = Color.Black;
                black.Color.A = 0.7f;
                black.DrawingPriority = 0;
                AddActor(black);

                string resolutionstring = Core.DisplaySize.X.ToString();

                Actor2DSprite menubase = new Actor2DSprite();
                menubase.Texture
                    = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/"+resolutionstring+"/select_workforce");
                // The backdrop is positioned at the display centre by explicit coordinates rather
                // than through CenterPosition.
                menubase.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
                AddActor(menubase);


                // Rounds up to whole pages of six: 6 entries give 1 page and 8 give 2. Because of
                // the appended empty entry, there is always at least one page.
                int pageNum = (factions.Length + 5) / 6;
                for (int pos = 0; pos < pageNum; pos++)
                {
                    // A for-loop variable is shared across iterations in C#. Without this copy,
                    // every page button would call ShowPage with the final value of pos.
                    int temp_pos = pos;
                    TextButtonActor size = new TextButtonActor();
                    // Each page button loads its own font instance.
                    size.Font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
                    if (Core.DisplaySize.X == 1280)
                    {
                        // Page buttons run left to right, 60 pixels apart, starting at x = 340 on
                        // a 1280-wide display and at 150 otherwise.
                        size.Position.X = 340 + pos * 60;
                        size.Position.Y = 520;
                    }
                    else
                    {
                        size.Position.X = 150 + pos * 60;
                        size.Position.Y = 430;
                    }

                    size.CenterPosition = CenterPosition.Center;
                    size.MouseDown += new Action(() =>
                    {
                        ShowPage(temp_pos);
                    });
                    size.Text = "ページ" + (pos + 1);
                    size.ColorOver = Color.Red;
                    base.AddActor(size);
                }
                // Page 0 is shown when the popup opens. Later pages appear only through the page
                // buttons.
                ShowPage(0);
            }

            /// <summary>
            /// Same closing rules as the bomb popup. A readyTime below 150 on a
            /// SceneSelectingFactions parent, or a right-click, closes it without a command.
            /// </summary>
            public override void OnUpdated()
            {
                if (this.parent is SceneSelectingFactions
                && ((parent as SceneSelectingFactions).readyTime < 150))
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                    return;
                }
                if (Mouse.RightState == MouseState.Down)
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                }
            }
        }
        #endregion

        #region COMレベルを選択するためのシーン
        /// <summary>
        /// Popup with five fixed difficulty labels stacked 50 pixels apart, which sends the
        /// matching COMDifficulty value.
        /// </summary>
        class SelectCOMDifficulty : Scene2D
        {
            VSSelect.Scene parent;
            Font font;
            VSSelect.SceneSelectFaction _parent;
            StaticSound clickSound;

            public SelectCOMDifficulty(VSSelect.Scene parent)
                : base(false)
            {
                this.Priority = 35;
                this.parent = parent;

                this.font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");

                // 選択音
                clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);


            }

            public override void OnStart()
            {
                Actor2DSprite black = new Actor2DSprite();
                black.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                black.CenterPosition = CenterPosition.Center;
                black.Color = Color.Black;
                black.Color.A = 0.7f;
                black.DrawingPriority = 0;
                AddActor(black);

                string resolutionstring = Core.DisplaySize.X.ToString();

                Actor2DSprite menubase = new Actor2DSprite();
                menubase.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + resolutionstring + "/frame_menu");
                menubase.CenterPosition = CenterPosition.Center;
                AddActor(menubase);


                int positionX;
                int positionY;
                if (Core.DisplaySize.X == 1280)
                {
                    positionX = 500;
                    positionY = 80;
                }
                else
                {
                    positionX = 300;
                    positionY = 50;
                }
                // Each label is also the key for the mapping in the click handler, so adding a
                // level means changing both this array and that mapping.
                string[] items = new string[] { "Practice", "Easy", "Normal", "Hard", "Lunatic"};
                foreach (string item in items)
                {
                    string level = item;
                    TextButtonActor size = new TextButtonActor();
                    size.CenterPosition = CenterPosition.Center;
                    size.Font = font;
                    size.Text = item;
                    size.Position.X = positionX + 10;
                    size.Position.Y = positionY + 25;
                    size.ColorOver = Color.Red;
                    size.DrawingPriority = this.Priority + 10;
                    size.MouseDown += new Action(() =>
                    {
                        // Exactly one of these comparisons matches, because level always comes
                        // from the array above. The command is therefore queued once before the
                        // popup closes.
                        if (level == "Practice")
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_ChangeComDifficulty(COMDifficulty.Practice));
                        }
                        if (level == "Easy")
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_ChangeComDifficulty(COMDifficulty.Easy));
                        }
                        if (level == "Normal")
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_ChangeComDifficulty(COMDifficulty.Normal));
                        }
                        if (level == "Hard")
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_ChangeComDifficulty(COMDifficulty.Hard));
                        }
                        if (level == "Lunatic")
                        {
                            parent.Parent.AddCommand(parent.Parent.GenerateCommand_ChangeComDifficulty(COMDifficulty.Lunatic));
                        }
                        BeVanished();
                        parent.SetButtonEnabled(true);
                    });
                    base.AddActor(size);
                    positionY += 50;
                }
            }

            /// <summary>
            /// Same closing rules as the other popups: a readyTime below 150 on a
            /// SceneSelectingFactions parent, or a right-click.
            /// </summary>
            public override void OnUpdated()
            {
                if (this.parent is SceneSelectingFactions
                && ((parent as SceneSelectingFactions).readyTime < 150))
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                    return;
                }
                if (Mouse.RightState == MouseState.Down)
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                }
            }
        }
        #endregion

        #region マップ選択のためのシーン
        /// <summary>
        /// Popup listing map names, each with its description, in a column that can be scrolled by
        /// fixed steps with up and down buttons.
        /// </summary>
        class SelectMap : Scene2D
        {
            VSSelect.Scene parent;
            Font font;
            Font fontd;
            /// <summary>
            /// Maps shown in the given order. The chosen element itself is passed to
            /// GenerateCommand_SelectMap.
            /// </summary>
            Script.MapInformation[] maps;
            VSSelect _parent;
            StaticSound clickSound;

            public SelectMap(VSSelect.Scene parent, Script.MapInformation[] maps)
                : base(false)
            {
                this.Priority = 35;
                this.parent = parent;

                this.font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
                this.fontd = GraphicsManager.CreateFont("System/Font/font14.sff");
                this.maps = maps;
                // 選択音
                clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);
            }

            public override void OnStart()
            {
                Actor2DSprite black = new Actor2DSprite();
                black.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
                black.CenterPosition = CenterPosition.Center;
                black.Color = Color.Black;
                black.Color.A = 0.7f;
                black.DrawingPriority = 0;
                AddActor(black);

                string resolutionstring = Core.DisplaySize.X.ToString();

                Actor2DSprite menubase = new Actor2DSprite();
                menubase.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + resolutionstring + "/frame_menu");
                menubase.CenterPosition = CenterPosition.Center;
                AddActor(menubase);

                int positionX;
                int positionY;
                if (Core.DisplaySize.X == 1280)
                {
                    positionX = 500;
                    positionY = 80;
                }
                else
                {
                    positionX = 300;
                    positionY = 50;
                }

                // The map buttons are kept together so the scroll buttons can shift all of them at
                // once.
                List<TextButtonActor> maptexts = new List<TextButtonActor>();
                // After the loop this holds the Y just past the last map, that is the start Y plus
                // 40 per map. Twenty maps at 1280 width give 80 + 800 = 880.
                int last = 0;
                // Total scroll offset in pixels. The scroll buttons' handlers capture it, so it
                // keeps its value between clicks.
                int scroll = 0;
                int scrollStep = 0;
                // Distance moved per scroll click: 700 pixels on a 1280-wide display and 550
                // otherwise.
                if (Core.DisplaySize.X == 1280)
                {
                    scrollStep = 700;
                }
                else
                {
                    scrollStep = 550;
                }
                foreach (var item in maps)
                {
                    // These per-iteration copies are captured by the click handler and the
                    // description.
                    var map = item;
                    string des = item.Description;
                    TextButtonActor size = new TextButtonActor();
                    size.CenterPosition = CenterPosition.Center;
                    size.Font = font;
                    size.Text = item.Name;
                    size.Position.X = positionX + 10;
                    size.Position.Y = positionY + 25;
                    size.ColorOver = Color.Red;
                    size.DrawingPriority = this.Priority + 10;
                    size.MouseDown += new Action(() =>
                    {
                        parent.Parent.AddCommand(parent.Parent.GenerateCommand_SelectMap(map));
                        BeVanished();
                        parent.SetButtonEnabled(true);
                    });
                    size.DescriptionFont = fontd;
                    size.Description = des;

                    base.AddActor(size);
                    maptexts.Add(size);
                    positionY += 40;
                    last = positionY;
                }

                Texture scrollUpTexture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/"+resolutionstring+"/button_up");
                // The normal and hover states use the same button_up image.
                Texture scrollUpTextureOnMouse = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + resolutionstring + "/button_up");
                ImageButtonActor scrollUpButton = new ImageButtonActor(scrollUpTexture, scrollUpTextureOnMouse);
                if (Core.DisplaySize.X == 1280)
                {
                    scrollUpButton.Position.X = positionX + 300;
                    scrollUpButton.Position.Y = 150;
                }
                else
                {
                    scrollUpButton.Position.X = positionX + 230;
                    scrollUpButton.Position.Y = 125;
                }
                scrollUpButton.CenterPosition = CenterPosition.Center;
                scrollUpButton.MouseDown += new Action(() =>
                {
                    // Scrolling up moves every map button down by one step and lowers the offset.
                    foreach (TextButtonActor ac in maptexts)
                    {
                        ac.Position.Y += scrollStep;
                    }
                    scroll -= scrollStep;
                });
                // The up button is visible only after at least one step down, while scroll is
                // above zero.
                scrollUpButton.Update += new Action<Actor2D>((actor) =>
                {
                    if (scroll <= 0) actor.IsShown = false;
                    else actor.IsShown = true;
                });
                scrollUpButton.MouseDownSoundEffect = clickSound;
                base.AddActor(scrollUpButton);

                Texture scrollDownTexture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/"+resolutionstring+"/button_down");
                Texture scrollDownTextureOnMouse = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + resolutionstring + "/button_down");
                ImageButtonActor scrollDownButton = new ImageButtonActor(scrollDownTexture, scrollDownTextureOnMouse);
                if (Core.DisplaySize.X == 1280)
                {
                    scrollDownButton.Position.X = positionX + 300;
                    scrollDownButton.Position.Y = 250;
                }
                else
                {
                    scrollDownButton.Position.X = positionX + 230;
                    scrollDownButton.Position.Y = 225;
                }
                scrollDownButton.CenterPosition = CenterPosition.Center;
                // Scrolling down moves every map button up by one step and raises the offset.
                scrollDownButton.MouseDown += new Action(() =>
                {
                    foreach (TextButtonActor ac in maptexts)
                    {
                        ac.Position.Y -= scrollStep;
                    }
                    scroll += scrollStep ;
                });
                scrollDownButton.Update += new Action<Actor2D>((actor) =>
                {
                    // The down button hides when the whole list fits in one step, or when another
                    // step would reach past the last map. With last = 880 and step 700 it shows at
                    // scroll 0 and hides after one click, since 700 + 700 ≥ 880.
                    if (scrollStep >= last
                        || scroll + scrollStep >= last)
                        actor.IsShown = false;
                    else actor.IsShown = true;
                });
                scrollDownButton.MouseDownSoundEffect = clickSound;
                base.AddActor(scrollDownButton);
            }

            /// <summary>
            /// Same closing rules as the other popups. Scroll state is local to OnStart, so closing
            /// discards it.
            /// </summary>
            public override void OnUpdated()
            {
                if (this.parent is SceneSelectingFactions
                && ((parent as SceneSelectingFactions).readyTime < 150))
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                    return;
                }
                if (Mouse.RightState == MouseState.Down)
                {
                    BeVanished();
                    parent.SetButtonEnabled(true);
                }
            }
        }
        #endregion
    }
}
