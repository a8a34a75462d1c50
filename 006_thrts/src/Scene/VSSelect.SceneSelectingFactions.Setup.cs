/*
 * Builds the faction-selection screen for a VSSelect parent. It loads fonts, a click sound and
 * textures chosen by display width, then creates each actor one screen width to the right of its
 * final spot and gives it a mover that eases it back, so the layout slides in together. Offline,
 * it reloads SaveBattleConfig and turns the saved faction, bombs and COM difficulty into parent
 * commands, and it sets the replay and cheat fields directly. Labels read parent state in
 * per-frame Update handlers, so they follow later commands and child scenes. The back, start and
 * ready buttons each end the selection in their own way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts.Actor;
using thrts.Game;
using thrts.Script;
using umw;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	abstract partial class VSSelect
	{
		partial class SceneSelectingFactions : Scene
		{
			internal int readyTime = 1800;

			/// <summary>
			/// Reads parent.IsOnline, initParam, selectableFactions, selectableBombs and
			/// selectableMaps while building, so the parent must have these filled before this
			/// scene is constructed. When online, it creates no back or start button, shows the map
			/// as plain text, disables the cheat and COM-level buttons and adds a ready button
			/// instead.
			/// </summary>
			public SceneSelectingFactions(VSSelect parent)
			{
				Priority = 10;
				this.Parent = parent;

				// font14 draws the row labels and the scrolling notice. font draws the buttons and
				// the chat log, and the chat log also measures line widths with it, so changing it
				// moves where chat lines wrap.
				font14 = umw.GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
				font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");

                // ボタン
                string ResolutionPath = umw.Core.DisplaySize.X.ToString();
                // Texture folders are named after the display width as text, so at width 1280
                // these load from "System/BattleSetting/SelectWorkforce/1280/...". The layout code
                // below only tests for 1280 and uses the 800 numbers for any other width.
                umw.Texture textureButtonBack = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/Return");
                umw.Texture textureButtonBackOnMouse = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/Return_Over");
                umw.Texture window = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/frame");
                // This one sound is assigned to every button on this screen that plays a click.
                clickSound = umw.SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1f, false);

                // ウィンドウ、チャット窓
                {
                    // The frame is anchored at its top-left corner and starts at X 1280 or 800,
                    // just past the right edge, then eases to X 0 on its own Y.
                    Actor2DSprite window2 = new umw.Actor2DSprite();
                    window2.Texture = window;
                    window2.CenterPosition = CenterPosition.Left_Top;
                    // Testing ResolutionPath == "1280" picks the same branch as DisplaySize.X ==
                    // 1280, because the path is that width converted to text. Both forms are used
                    // throughout this constructor.
                    if(ResolutionPath == "1280")
                        window2.Position.X = 1280.0f;
                    else
                        window2.Position.X = 800.0f;
                    // Every slide-in below repeats this mover with arguments 0 and 15 and the same
                    // easing values, so all actors arrive together. Retiming the entrance means
                    // editing each call.
                    window2.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(0, window2.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    AddActor(window2);
                }

                // 戻るボタン
                if (!parent.IsOnline)
                {
                    // Everything from here through the cheat setting runs only offline: it creates
                    // the back button and restores saved settings into parent commands.
                    ImageButtonActor buttonBack = new ImageButtonActor(textureButtonBack, textureButtonBackOnMouse);
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        buttonBack.Position.X = 1164.0f;
                        buttonBack.Position.Y = 44.0f;
                    }
                    else
                    {
                        buttonBack.Position.X = 704.0f;
                        buttonBack.Position.Y = 33.0f;
                    }
                    // A click lays a black sprite the size of the display over everything at
                    // drawing priority 255. The sprite starts fully transparent, and its alpha is
                    // faded to 1.
                    buttonBack.MouseDown += () =>
                    {
                        Actor2DSprite screenFader = new umw.Actor2DSprite();
                        screenFader.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
                        screenFader.CenterPosition = CenterPosition.Left_Top;
                        screenFader.Color = umw.Color.Black;
                        screenFader.Color.A = 0.0f;
                        screenFader.DrawingPriority = 255;
                        // The callback runs when the fade finishes. The Title scene is added
                        // first, and only then are the selection scenes removed through the
                        // parent.
                        screenFader.AddMover(
                            Actor2DMover.EaseAlphaTo(1.0f, (EasingStart)0, (EasingEnd)0),
                            0, 15,
                            a =>
                            {
                                umw.Core.AddScene(new Title());
                                parent.RemoveAllSelectSecene();
                            }
                        );
                        AddActor(screenFader);
                        // Buttons are disabled at once, while the fade is still running, not when
                        // it ends.
                        SetButtonEnabled(false);
                    };
                    buttonBack.MouseDownSoundEffect = clickSound;
                    AddActor(buttonBack);

                    // Must come before the reads below, which take the faction, bombs, difficulty,
                    // replay and cheat values from what this call loads.
                    SaveBattleConfig.Load();
                    // 勢力
                    {
                        string name = SaveBattleConfig.Faction;

                        // 所有していない勢力の場合は未選択の扱い
                        if (!parent.selectableFactions.Contains(name))
                        {
                            name = "";
                        }

                        // The command is sent even when the name was cleared, so an empty string
                        // reaches the parent as the selection for GetSelfID rather than leaving it
                        // untouched.
                        parent.AddCommand(parent.GenerateCommand_SelectFaction(parent.GetSelfID(), name));
                    }

                    // マップ
                    parent.initParam.MapString = "";

                    // 使用できない爆弾を設定しないように変更
                    {
                        // Each saved bomb is kept only if parent.selectableBombs contains it;
                        // otherwise its slot becomes empty. For example, if Bomb2 is not
                        // selectable, slots 0 and 2 keep their names and slot 1 is sent as an
                        // empty string. All three commands are always sent, one per slot index 0
                        // to 2.
                        string[] bombs = { SaveBattleConfig.Bomb1, SaveBattleConfig.Bomb2, SaveBattleConfig.Bomb3 };
                        for (int i = 0; i < 3; i++)
                        {
                            if (!parent.selectableBombs.Contains(bombs[i]))
                            {
                                bombs[i] = string.Empty;
                            }
                        }

                        parent.AddCommand(parent.GenerateCommand_SelectBomb(parent.GetSelfID(), 0, bombs[0]));
                        parent.AddCommand(parent.GenerateCommand_SelectBomb(parent.GetSelfID(), 1, bombs[1]));
                        parent.AddCommand(parent.GenerateCommand_SelectBomb(parent.GetSelfID(), 2, bombs[2]));
                    }
                        
                    // COMの難易度
                    {
                        // The saved text must match one of the five names exactly, case included.
                        // Anything else, such as "easy" or an empty string, sends no difficulty
                        // command and leaves the current value in place.
                        string COMDifficulty = SaveBattleConfig.ComDifficulty;
                        if (COMDifficulty == "Practice")
                        {
                            parent.AddCommand(parent.GenerateCommand_ChangeComDifficulty(thrts.COMDifficulty.Practice));
                        }
                        else if (COMDifficulty == "Easy")
                        {
                            parent.AddCommand(parent.GenerateCommand_ChangeComDifficulty(thrts.COMDifficulty.Easy));
                        }
                        else if (COMDifficulty == "Normal")
                        {
                            parent.AddCommand(parent.GenerateCommand_ChangeComDifficulty(thrts.COMDifficulty.Normal));
                        }
                        else if (COMDifficulty == "Hard")
                        {
                            parent.AddCommand(parent.GenerateCommand_ChangeComDifficulty(thrts.COMDifficulty.Hard));
                        }
                        else if (COMDifficulty == "Lunatic")
                        {
                            parent.AddCommand(parent.GenerateCommand_ChangeComDifficulty(thrts.COMDifficulty.Lunatic));
                        }
                    }

                    // リプレイ
                    parent.saveReplay = SaveBattleConfig.SaveReplay;

                    // チート
                    parent.initParam.EnableCheat = SaveBattleConfig.Cheat;
                }

                // 管理人からのお知らせ
				{
					// Sets up a notice that slides in and then scrolls left without end.
					// leftMostPosition is where the slide-in stops, topMostPosition is its row,
					// and resetPosition is the X it jumps back to after leaving the screen.
					float leftMostPosition = 0;
					float topMostPosition = 0;
					int resetPosition = 0;
					if (umw.Core.DisplaySize.X == 1280)
					{
						leftMostPosition = 400;
						topMostPosition = 670;
						resetPosition = 1280;
					}
					else
					{
						leftMostPosition = 250;
						topMostPosition = 560;
						resetPosition = 800;
					}
					Actor2DText textInfomation = new Actor2DText();
					textInfomation.CenterPosition = CenterPosition.Left_Top;
					textInfomation.Font = font14;
					textInfomation.Text = "勢力の選択を行います。　自分の名前の表示されている枠内の画像をクリックすることで勢力の一覧が表示され、そこから使用する勢力を選択することができます。　コンピュータの勢力は自分のチームのもののみ設定できますが、オフライン対戦では相手の勢力も設定できます。　設定が終わったら「Ready」ボタンで確定し、全員が確定するか残り時間がすぎると自動で戦闘画面に移り、対戦が開始します。";
					// Starts one screen width to the right of leftMostPosition and eases to it,
					// for example from 400 + 1280 = 1680 to 400 at width 1280.
					textInfomation.Position.X = leftMostPosition + umw.Core.DisplaySize.X;
					textInfomation.Position.Y = topMostPosition;
                    textInfomation.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(leftMostPosition, textInfomation.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
					textInfomation.DrawingPriority = 40;
					textInfomation.Color = Color.White;
					textInfomation.Update += actor =>
					{
						// Moves 1 unit left on every Update call, in addition to the slide-in
						// mover.
						textInfomation.Position.X -= 1.0f;
						// Wraps only once the whole string is past the left edge. With a text 3000
						// wide, it resets when X reaches -3000 and then re-enters from X 1280, or
						// 800 at the smaller layout.
						if (textInfomation.Position.X <= -textInfomation.Font.GetTextLength(textInfomation.Text))
						{
							textInfomation.Position.X = resetPosition;
						}
					};
                    AddActor(textInfomation);
				}

                // マップ設定
                float MapSelectX = 0.0f;
                float MapSelectY = 0.0f;
                int MapDescriptionYDiff = 0;
                // MapSelectX and MapSelectY anchor the settings rows. The map row sits 10 below
                // MapSelectY, the cheat row 30 lower and the COM-level row 60 lower. The replay
                // row sits MapDescriptionYDiff below MapSelectY, for example 194 + 203 = 397 at
                // width 1280.
                if (umw.Core.DisplaySize.X == 1280)
                {
                    MapSelectX = 441.0f;
                    MapSelectY = 194.0f;
                    MapDescriptionYDiff = 203;
                }
                else
                {
                    MapSelectX = 246.0f;
                    MapSelectY = 152.0f;
                    MapDescriptionYDiff = 168;
                }
                {
                    // "マップ"表示
                    Actor2DText text = new umw.Actor2DText();
                    text.Font = font14;
                    text.Text = "マップ";
                    // Labels start at their final X plus the display width and ease back. Here
                    // that is 441 + 30 + 1280 = 1751, easing to 471 at width 1280.
                    text.Position.X = MapSelectX + 30 + umw.Core.DisplaySize.X;
                    text.Position.Y = MapSelectY + 10 + 0;
                    text.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 30, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    AddActor(text);

                    // 選択中の名前
                    if (parent.IsOnline)
                    {
                        // Online, the map name is fixed text worked out once at construction and
                        // never refreshed.
                        Actor2DText selectedMapText = new umw.Actor2DText();
                        selectedMapText.Font = font;
                        selectedMapText.Color = umw.Color.White;
                        foreach (var map in Parent.selectableMaps)
                        {
                            // A map matches by Key when initParam marks the map as external, and
                            // by Path otherwise. When several maps match, the last one in
                            // selectableMaps wins.
                            if ((Parent.initParam.IsMapExternal && Parent.initParam.MapString == map.Key)
                                || (!Parent.initParam.IsMapExternal && Parent.initParam.MapString == map.Path))
                            {
                                selectedMapText.Text = map.Name;
                            }
                        }
                        // An empty MapString shows the random label and overrides any match. A
                        // non-empty string that matches no map leaves the text unset.
                        if (parent.initParam.MapString == "")
                        {
                            selectedMapText.Text = "ランダム";
                        }
                        selectedMapText.Position.X = MapSelectX + 150 + umw.Core.DisplaySize.X;
                        selectedMapText.Position.Y = MapSelectY + 10 + 0;
                        selectedMapText.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 150, selectedMapText.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                        AddActor(selectedMapText);
                    }
                    else
                    {
                        // ボタン
                        TextButtonActor button = new TextButtonActor();
                        button.Font = font;
                        button.Text = "";
                        button.Position.X = MapSelectX + 150 + umw.Core.DisplaySize.X;
                        button.Position.Y = MapSelectY + 10 + 0;
                        button.ColorNormal = umw.Color.White;
                        button.ColorOver = umw.Color.Red;
                        button.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 150, button.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                        button.MouseDownSoundEffect = clickSound;
                        // Recomputed on every Update, so the label follows MapString after the
                        // SelectMap child scene changes it. If a non-empty MapString matches no
                        // map, the label keeps its previous text.
                        button.Update += acter =>
                        {
                            if (parent.initParam.MapString != "")
                            {
                                foreach (var map in Parent.selectableMaps)
                                {
                                    if ((Parent.initParam.IsMapExternal && Parent.initParam.MapString == map.Key)
                                        || (!Parent.initParam.IsMapExternal && Parent.initParam.MapString == map.Path))
                                    {
                                        button.Text = map.Name;
                                    }
                                }
                            }
                            else
                            {
                                button.Text = "ランダム";
                            }
                        };
                        button.MouseDown += () =>
                        {
                            // Opening a child scene takes the same three steps as the COM-level
                            // button: register it with SetChildSceneToButton, add it to the core,
                            // then disable this scene's buttons.
                            SelectMap sm = new SelectMap(this, Parent.selectableMaps);
                            this.SetChildSceneToButton(sm);
                            umw.Core.AddScene(sm);
                            this.SetButtonEnabled(false);
                        };
                        AddActor(button);
                    }
                }

                // チート
                {
                    Actor2DText text = new umw.Actor2DText();
                    text.Font = font14;
                    text.Text = "チート";
                    text.Position.X = MapSelectX + 30 + umw.Core.DisplaySize.X;
                    text.Position.Y = MapSelectY + 10 + 30;
                    text.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 30, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    AddActor(text);

                    // The value button sits five above its label's row. It eases from MapSelectX +
                    // 125 plus the display width to MapSelectX + 125, which is 566 at width 1280.
                    TextButtonActor button = new TextButtonActor();
                    button.CenterPosition = CenterPosition.Left_Top;
                    button.Font = font;
                    button.Color = umw.Color.White;
                    button.Text = "";
                    button.Position.X = MapSelectX + 50 + 75 + umw.Core.DisplaySize.X;
                    button.Position.Y = MapSelectY + 5 + 30;
                    button.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 50 + 75, button.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    button.Color = umw.Color.White;
                    button.ColorOver = umw.Color.Red;
                    // The label is read back from initParam.EnableCheat each frame. It therefore
                    // shows the state after the toggle command is applied, rather than flipping
                    // locally on click.
                    button.Update += actor =>
                    {
                        if (parent.initParam.EnableCheat) { button.Text = "許可する"; }
                        else { button.Text = "許可しない"; }
                        if (parent.IsOnline) { button.Enabled = false; }
                    };
                    // The command carries no value, so each click asks the parent to toggle.
                    // Online, the click returns early, and the button is also disabled at creation
                    // and again in every Update.
                    button.MouseDown += () =>
                    {
                        if (parent.IsOnline) { return; }
                        parent.AddCommand(parent.GenerateCommand_ChangeEnableCheat());
                    };
                    if (parent.IsOnline) { button.Enabled = false; }
                    AddActor(button);
                }

                // COMレベル
                {

                    // "COMレベル"表示
                    Actor2DText text = new umw.Actor2DText();
                    text.Font = font14;
                    text.Text = "COMレベル";
                    text.Position.X = MapSelectX + 15 + // "4.5"のズレを修正
                        30 + umw.Core.DisplaySize.X;
                    text.Position.Y = MapSelectY + 10 + 60;
                    text.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 15 + 30, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    AddActor(text);

                    // ボタン
                    TextButtonActor button = new TextButtonActor();
                    button.CenterPosition = CenterPosition.Left_Top;
                    button.Font = font;
                    button.Position.X = MapSelectX + 50 + 75 + umw.Core.DisplaySize.X;
                    button.Position.Y = MapSelectY + 10 + 60 - 5;
                    button.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 50 + 75, button.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    button.Color = umw.Color.White;
                    button.ColorOver = umw.Color.Red;
                    // The label reflects the first entry in initParam.Players, and shows Easy when
                    // the list is empty. A difficulty outside the five checked values leaves the
                    // previous text in place.
                    button.Update += actor =>
                    {
                        COMDifficulty COMDifficulty = thrts.COMDifficulty.Easy;
                        if (parent.initParam.Players.Count > 0)
                        {
                            COMDifficulty = parent.initParam.Players[0].COMDifficulty;
                        }
                        if (COMDifficulty == thrts.COMDifficulty.Practice) { button.Text = "Practice"; }
                        else if (COMDifficulty == thrts.COMDifficulty.Easy) { button.Text = "Easy"; }
                        else if (COMDifficulty == thrts.COMDifficulty.Normal) { button.Text = "Normal"; }
                        else if (COMDifficulty == thrts.COMDifficulty.Hard) { button.Text = "Hard"; }
                        else if (COMDifficulty == thrts.COMDifficulty.Lunatic) { button.Text = "Lunatic"; }
                        if (parent.IsOnline) { button.Enabled = false; }
                    };
                    button.MouseDown += () =>
                    {
                        // Online, this action is blocked three ways: the button is disabled at
                        // creation, disabled again in Update, and this early return stops the
                        // click.
                        if (parent.IsOnline) { return; }
                        SelectCOMDifficulty scd = new SelectCOMDifficulty(this);
                        this.SetChildSceneToButton(scd);
                        umw.Core.AddScene(scd);
                        SetButtonEnabled(false);
                    };
                    if (parent.IsOnline) { button.Enabled = false; }
                    AddActor(button);
                }

                // リプレイ
                {
                    // "リプレイ"表示
                    Actor2DText text = new umw.Actor2DText();
                    text.Font = font14;
                    text.Text = "リプレイ";
                    text.Position.X = MapSelectX + 30 + umw.Core.DisplaySize.X;
                    text.Position.Y = MapSelectY + MapDescriptionYDiff;
                    text.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 30, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    AddActor(text);

                    // 保存する
                    TextButtonActor btn_save = new TextButtonActor();
                    // The two replay buttons work as a pair that writes parent.saveReplay
                    // directly, not through a command. The chosen one is drawn white and the other
                    // gray, and both turn white on hover.
                    btn_save.CenterPosition = CenterPosition.Left_Top;
                    btn_save.Font = font;
                    btn_save.Text = "保存する";
                    btn_save.Position.X = MapSelectX + 30 + 80 + umw.Core.DisplaySize.X;
                    btn_save.Position.Y = MapSelectY + MapDescriptionYDiff - 5;
                    btn_save.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 30 + 80, btn_save.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    btn_save.ColorOver = umw.Color.White;
                    btn_save.Update += actor =>
                    {
                        // For example, after the save button is clicked saveReplay is true, so
                        // this button is white and the other is gray.
                        if (parent.saveReplay) { btn_save.ColorNormal = umw.Color.White; }
                        else { btn_save.ColorNormal = umw.Color.Gray; }
                    };
                    btn_save.MouseDown += () =>
                    {
                        parent.saveReplay = true;
                    };
                    AddActor(btn_save);

                    // 保存しない
                    TextButtonActor btn_nosave = new TextButtonActor();
                    btn_nosave.CenterPosition = CenterPosition.Left_Top;
                    btn_nosave.Font = font;
                    btn_nosave.Text = "保存しない";
                    btn_nosave.Position.X = MapSelectX + 30 + 150 + umw.Core.DisplaySize.X;
                    btn_nosave.Position.Y = MapSelectY + MapDescriptionYDiff - 5;
                    btn_nosave.AddMover(
                        Actor2DMover.EasePositionTo(new Vector2D(MapSelectX + 30 + 150, btn_nosave.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                        0, 15
                        );
                    btn_nosave.ColorOver = umw.Color.White;
                    btn_nosave.Update += actor =>
                    {
                        if (parent.saveReplay) { btn_nosave.ColorNormal = umw.Color.Gray; }
                        else { btn_nosave.ColorNormal = umw.Color.White; }
                    };
                    btn_nosave.MouseDown += () =>
                    {
                        parent.saveReplay = false;
                    };
                    AddActor(btn_nosave);

                }

                // チャットログ
                {
                    // Builds the team chat log. width is the pixel limit for one line and col is
                    // the number of lines kept: 389 and 12 at width 1280, 323 and 9 otherwise.
                    Actor2DText text = new umw.Actor2DText();
                    int width = 0;
                    int col = 0;
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        text.Position.X = 440 + umw.Core.DisplaySize.X;
                        text.Position.Y = 437;
                        width = 389;
                        col = 12;
                    }
                    else
                    {
                        text.Position.X = 235 + umw.Core.DisplaySize.X;
                        text.Position.Y = 354;
                        width = 323;
                        col = 9;
                    }
                    if (ResolutionPath == "1280")
                    {
                        // The log slides from 440 or 235 plus the display width to X 440 or 235,
                        // with Y staying at 437 or 354.
                        text.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(440, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    else
                    {
                        text.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(235, text.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    text.Font = font;
                    text.Update += actor =>
                    {
                        // The whole log is rebuilt from parent.messageList on every Update, and
                        // Taunt is reset to false on each pass.
                        text.Text = string.Empty;
                        var updateMessages = Parent.messageList.Messages;
                        Parent.messageList.Taunt = false;
                        var line = "";
                        var logMessage = new List<string>();
                        foreach (Message buf in updateMessages)
                        {
                            List<InitializeParameter.PlayerInformation> message = parent.initParam.Players;
                            var team = parent.GetSelfID();
                            // Finds this player's entry by GetSelfID. If it is absent, no message
                            // is shown; otherwise only messages whose Target equals that player's
                            // Team are kept.
                            var teamData = message.Where(b => b.UserID == team).FirstOrDefault();
                            if (teamData != null && buf.Target == teamData.Team)
                            {
                                line = "[" + buf.Name + "] : " + buf.Content;
                                // Splits the line into pieces that fit the width. i marks the
                                // start of the next piece and advances by each piece's length.
                                for (int i = 0; line.Length > i; )
                                {
                                    int tmp = 0;
                                    // Grows tmp while the next longer prefix, measured with font,
                                    // stays under width, so each piece is the longest prefix
                                    // narrower than width. The tmp == 0 case forces at least one
                                    // character, so a single glyph wider than width still advances
                                    // i instead of looping forever.
                                    for (; (line.Length > (i + tmp)) && (tmp == 0 || font.GetTextLength(line.Substring(i, tmp + 1)) < width); tmp++) ;
                                    logMessage.Add(line.Substring(i, tmp));
                                    // Only the newest col pieces survive. With col 12, adding a
                                    // 13th piece drops the oldest one, even when that cuts an
                                    // earlier message in half.
                                    if (logMessage.Count > col)
                                    {
                                        logMessage.RemoveAt(0);
                                    }
                                    i += tmp;
                                }
                            }
                        }
                        // Each kept piece is followed by a newline, the last one included.
                        foreach (string buf in logMessage)
                        {
                            text.Text += buf + "\n";
                        }
                    };
                    AddActor(text);
                }



                // チャット入力枠
                {
                    // The input box is 393 by 36 at width 1280 and slides to X 440. Otherwise it
                    // is 324 by 29 and slides to X 234.
                    var textBox = new ChatInputActor(Parent);
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        textBox.Position.X = 440 + umw.Core.DisplaySize.X;
                        textBox.Position.Y = 609;
                        textBox.TextBoxSize.X = 393;
                        textBox.TextBoxSize.Y = 36;
                    }
                    else
                    {
                        textBox.Position.X = 234 + umw.Core.DisplaySize.X;
                        textBox.Position.Y = 494;
                        textBox.TextBoxSize.X = 324;
                        textBox.TextBoxSize.Y = 29;
                    }
                    if (ResolutionPath == "1280")
                    {
                        textBox.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(440, textBox.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    else
                    {
                        textBox.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(234, textBox.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    AddActor(textBox);
                }

                // 自分の勢力を選択ボタン
                AddSelectFactionButton(parent);


                // スタート画面に遷移するボタン
                if (!Parent.IsOnline)
                {
                    // Offline only. This button is anchored at its middle, unlike the top-left
                    // anchored actors, so posX and posY give its center. It eases to X 630 at
                    // width 1280, or to 400 otherwise.
                    int posX, posY;
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        posX = 630 + umw.Core.DisplaySize.X;
                        posY = 80;
                    }
                    else
                    {
                        posX = 400 + umw.Core.DisplaySize.X;
                        posY = 65;
                    }
                    var texButtonStart = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/button_start");
                    var texButtonStartOnMouse = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/button_start_onmouse");
                    var btn = new ImageButtonActor(texButtonStart, texButtonStartOnMouse);
                    btn.CenterPosition = CenterPosition.Middle_Middle;
                    btn.DrawingPriority = 30;
                    btn.Position.X = posX;
                    btn.Position.Y = posY;
                    // Saves the config before sending the move-to-start command, then calls
                    // SetButtonEnabled(false).
                    btn.MouseDown += () =>
                    {
                        SaveConfig(parent);
                        parent.AddCommand(parent.GenerateCommand_MoveToStartingGame());
                        this.SetButtonEnabled(false);
                    };
                    if (ResolutionPath == "1280")
                    {
                        btn.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(630, btn.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                        );
                    }
                    else
                    {
                        btn.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(400, btn.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                        );
                    }
                    btn.Description = "戦闘を開始します";
                    btn.DescriptionFont = font;
                    btn.MouseDownSoundEffect = clickSound;
                    AddActor(btn);
                }

                // 仲間の選択が完了したかを表すボタン・画像
                if (parent.IsOnline)
                {
                    // Online only. Here the ready button sends a lock in place of the offline
                    // start command.
                    var readyButtonReady = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/Ready");
                    var readyButtonReadyOnMouse = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/Ready_onmouse");
                    var readyButtonWait = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/Ready_wait");
                    var frameReadyButton = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + ResolutionPath + "/frame_limit");

                    var ReadyButton = new ImageButtonActor(readyButtonReady, readyButtonReadyOnMouse);
                    ReadyButton.CenterPosition = CenterPosition.Left_Top;
                    ReadyButton.DrawingPriority = 40;
                    // Anchored top-left and eased to X 680 at width 1280, or 430 otherwise.
                    if (umw.Core.DisplaySize.X == 1280)
                    {
                        ReadyButton.Position.X = 680 + umw.Core.DisplaySize.X;
                        ReadyButton.Position.Y = 60;
                    }
                    else
                    {
                        ReadyButton.Position.X = 430 + umw.Core.DisplaySize.X;
                        ReadyButton.Position.Y = 45;
                    }
                    if (ResolutionPath == "1280")
                    {
                        ReadyButton.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(680, ReadyButton.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    else
                    {
                        ReadyButton.AddMover(
                            Actor2DMover.EasePositionTo(new Vector2D(430, ReadyButton.Position.Y), (EasingStart)0, (EasingEnd)(-40)),
                            0, 15
                            );
                    }
                    // A click sends the lock command, disables this button and sets the wait
                    // texture for both the normal and hover states. It then saves the config and
                    // disables the scene's buttons.
                    ReadyButton.MouseDown += () =>
                    {
                        Parent.AddCommand(Parent.GenerateCommand_Lock());
                        ReadyButton.Enabled = false;
                        ReadyButton.SetTextures(readyButtonWait, readyButtonWait);

                        SaveConfig(parent);
                        SetButtonEnabled(false);
                    };
                    ReadyButton.Description = "勢力選択を確定します";
                    ReadyButton.DescriptionFont = font;
                    ReadyButton.MouseDownSoundEffect = clickSound;
                    AddActor(ReadyButton);

                    // The frame_limit sprite is added after the button and gets no mover, so it
                    // does not slide in with the rest.
                    Actor2DSprite ReadyButtonFrame = new Actor2DSprite();
                    ReadyButtonFrame.Texture = frameReadyButton;
                    ReadyButtonFrame.CenterPosition = CenterPosition.Left_Top;
                    AddActor(ReadyButtonFrame);
				}
			}
        }
    }
}
