/*
 * Builds the story-mission selection screen, laid out from assets in a folder named after the
 * display width. The constructor loads story progress and the saved difficulty. It places the
 * background, three difficulty toggles, a return button and up to six faction tabs, and each tab
 * is either clickable or a plain sprite depending on which save keys exist. Clicking a tab sets
 * selectedFaction and calls SetStoryButton, which rebuilds up to four mission buttons from
 * per-faction tables. Starting a mission saves the difficulty, disables every button through
 * SetButtonEnabled, and pushes a FadeOutScene whose callback replaces this scene with a
 * BattleOffline scene. The BGM stream is created in OnFirstUpdate and stopped in OnDestruct, so it
 * exists only after the first update.
 */
using System;
using System.Linq;
using umw;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	/// <summary>
	/// Scene whose state is just two ints, selectedFaction and difficulty, plus the current mission
	/// button actors; every handler reads or writes these fields, and SetStoryButton turns them
	/// back into actors.
	/// </summary>
	class Select_Story : Scene2D
	{
		readonly Texture background;
		readonly Actor2DSprite actorBackground;
		readonly Texture onmyou;
		readonly Actor2DSprite actorOnmyou;
		readonly Texture front;
		readonly Actor2DSprite actorFront;
		readonly Texture returnButton;
		readonly Texture returnButtonOver;
		readonly Actor.ImageButtonActor actorReturnButton;
		/// <summary>
		/// Faction tab index: 0 is the prologue, and 1 to 5 follow the white, red, green, blue and
		/// black tabs. It defaults to 0, so the prologue missions are what the scene shows first.
		/// </summary>
		int selectedFaction;
		/// <summary>
		/// 0 is Easy, 1 is Normal and 2 is Hard. It is seeded from SaveBattleConfig.StoryDifficulty
		/// in the constructor and written back there only when a mission is started.
		/// </summary>
		int difficulty = 0;
        /// <summary>
        /// The four mission button fields are kept so the next SetStoryButton call can vanish the
        /// previous set before building a new one.
        /// </summary>
        Actor.ImageButtonActor button_story_1 = null;
        Actor.ImageButtonActor button_story_2 = null;
        Actor.ImageButtonActor button_story_3 = null;
        Actor.ImageButtonActor button_story_4 = null;
		Actor2DSprite button_unshown = null;
        Font font = null;
		/// <summary>
		/// Display width as text. It serves as an asset folder name, is compared with "1280" to
		/// pick a layout, and is parsed back to an int for the fade sprites' width.
		/// </summary>
		string windowSizeX = "";

		private StaticSound clickSound;
		StreamSound bgm;

		public Select_Story()
			: base(false)
		{
			// The width becomes a path segment; for example, a 1280-wide display makes the
			// background path "System/Story/1280/background".
			windowSizeX = umw.Core.DisplaySize.X.ToString();
			
			// Both loads must come before anything below, because the difficulty seed, the faction
			// unlock checks and the mission lock checks all read the loaded data.
			SaveStory.Load();
			SaveBattleConfig.Load();
			// Any stored value other than the three known strings leaves difficulty at its
			// initializer, 0 (Easy).
			if (SaveBattleConfig.StoryDifficulty == "Easy") difficulty = 0;
			else if (SaveBattleConfig.StoryDifficulty == "Normal") difficulty = 1;
			else if (SaveBattleConfig.StoryDifficulty == "Hard") difficulty = 2;

			string res = windowSizeX;
			
			background = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/background");
			onmyou = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/Onmyou");
			front = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/Front");

			font = GraphicsManager.CreateFont("System/Font/font14.sff");
			this.returnButton = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/Return");
			this.returnButtonOver = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/Return_Over");

			clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f);

			actorBackground = new Actor2DSprite();
			actorBackground.Texture = background;
			actorBackground.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actorBackground);

			actorOnmyou = new Actor2DSprite();
			actorOnmyou.Texture = onmyou;
			// Only an exact width of 1280 gets the first layout; every other width uses the second
			// set of coordinates.
			if (windowSizeX == "1280")
			{
				actorOnmyou.Position.X = 1073f;
				actorOnmyou.Position.Y = 103;
			}
			else
			{
				actorOnmyou.Position.X = 690;
				actorOnmyou.Position.Y = 23;
			}
			// Decrements Angle by 2 on every Update, so this sprite keeps spinning for as long as
			// the scene lives.
			actorOnmyou.Update +=
				(Actor2D a) => { a.Angle -= 2.0f; };
			AddActor(actorOnmyou);

			#region 難易度ボタン

			{
                // Normal and mouse-over textures are the same, so hovering gives no image change;
                // the look of the selected option comes entirely from the Update handler below.
                Texture difficultyButton = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/easy");
				Actor.ImageButtonActor button_difficulty = new Actor.ImageButtonActor(difficultyButton, difficultyButton);
				if (windowSizeX == "1280")
				{
					button_difficulty.Position.X = 122;
					button_difficulty.Position.Y = 680;
				}
				else
				{
					button_difficulty.Position.X = 90;
					button_difficulty.Position.Y = 570;
				}
				button_difficulty.DrawingPriority = 50;
				// Clicking only changes the field. Nothing is saved until a mission button's
				// handler copies difficulty into SaveBattleConfig.
				button_difficulty.MouseDown += () =>
					{
						difficulty = 0;
					};
				// Runs on every update and makes the three toggles act as a radio group. The
				// button matching difficulty is drawn white and disabled, so it cannot be clicked
				// again, and the other two are gray and clickable.
				button_difficulty.Update += (Actor2D actor) => 
				{ 
					if (difficulty == 0)
					{
						button_difficulty.Color = umw.Color.White;
						button_difficulty.Enabled = false;
					}
					else
					{
						button_difficulty.Color = Color.Gray;
						button_difficulty.Enabled = true;
					}
				};
				button_difficulty.MouseDownSoundEffect = this.clickSound;
				button_difficulty.DescriptionFont = font;
				button_difficulty.Description = "難易度をEASYに変更します";
				this.AddActor(button_difficulty);
			}
			{
                // The Normal toggle repeats the Easy block with value 1 and its own texture and
                // position.
                Texture difficultyButton = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/normal");
				Actor.ImageButtonActor button_difficulty = new Actor.ImageButtonActor(difficultyButton, difficultyButton);
				if (windowSizeX == "1280")
				{
					button_difficulty.Position.X = 290;
					button_difficulty.Position.Y = 680;
				}
				else
				{
					button_difficulty.Position.X = 232;
					button_difficulty.Position.Y = 570;
				}
				button_difficulty.DrawingPriority = 50;
				button_difficulty.MouseDown += () =>
					{
						difficulty = 1;
					};
				button_difficulty.Update += (Actor2D actor) =>
				{ 
					if (difficulty == 1)
					{
						button_difficulty.Color = umw.Color.White;
						button_difficulty.Enabled = false;
					}
					else
					{
						button_difficulty.Color = Color.Gray;
						button_difficulty.Enabled = true;
					}
				};
				button_difficulty.DescriptionFont = font;
				button_difficulty.Description = "難易度をNORMALに変更します";
				button_difficulty.MouseDownSoundEffect = this.clickSound;
				this.AddActor(button_difficulty);
			}
			{
                // The Hard toggle repeats the same pattern with value 2.
                Texture difficultyButton = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/hard");
				Actor.ImageButtonActor button_difficulty = new Actor.ImageButtonActor(difficultyButton, difficultyButton);
				if (windowSizeX == "1280")
				{
					button_difficulty.Position.X = 457;
					button_difficulty.Position.Y = 680;
				}
				else
				{
					button_difficulty.Position.X = 382;
					button_difficulty.Position.Y = 570;
				}
				button_difficulty.DrawingPriority = 50;
				button_difficulty.MouseDown += () =>
					{
						difficulty = 2;
					};
				button_difficulty.Update += (Actor2D actor) =>
				{ 
					if (difficulty == 2)
					{
						button_difficulty.Color = umw.Color.White;
						button_difficulty.Enabled = false;
					}
					else
					{
						button_difficulty.Color = Color.Gray;
						button_difficulty.Enabled = true;
					}
				};
				button_difficulty.Description = "難易度をHARDに変更します";
				button_difficulty.DescriptionFont = font;
				button_difficulty.MouseDownSoundEffect = this.clickSound;
				this.AddActor(button_difficulty);
			}
			#endregion

			// Front overlay sprite anchored at the upper left, added after the difficulty toggles.
			actorFront = new Actor2DSprite();
			actorFront.Texture = front;
			actorFront.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actorFront);

			// Unlike the difficulty toggles, the return button has a separate mouse-over texture.
			actorReturnButton =
				new Actor.ImageButtonActor(returnButton, returnButtonOver);
			if (windowSizeX == "1280")
			{
				actorReturnButton.Position.X = 1164;
				actorReturnButton.Position.Y = 44;
			}
			else
			{
				actorReturnButton.Position.X = 704;
				actorReturnButton.Position.Y = 33;
			}
			// Builds a full-screen black sprite at alpha 0, eases its alpha to 1, and calls
			// ReturnScene when that mover completes. The title therefore appears only once the
			// screen is black.
			actorReturnButton.MouseDown +=
				() =>
				{
					Actor2DSprite fadeA = new Actor2DSprite();
					// The width comes from parsing windowSizeX, which holds the same display width
					// read in the constructor.
					fadeA.Src = new umw.RectF(0, 0, int.Parse(windowSizeX), umw.Core.DisplaySize.Y);
					fadeA.CenterPosition = CenterPosition.UpperLeft;
					fadeA.Color = umw.Color.Black;
					fadeA.Color.A = 0;
					// 255 is the highest drawing priority used in this scene; the buttons use 30
					// and 50.
					fadeA.DrawingPriority = 255;
					fadeA.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.In, EasingEnd.Out), 0, 15, (Actor2D a) => { ReturnScene(); });
					AddActor(fadeA);
					// bgm is assigned only in OnFirstUpdate, so it can still be null if this
					// handler runs before the first update.
					if (bgm != null) bgm.FadeOut(0.5f);
					// Disables every button so nothing else can be clicked while the fade-out
					// runs.
					SetButtonEnabled(false);
				};
			actorReturnButton.MouseDownSoundEffect = clickSound;
			AddActor(actorReturnButton);

			{
				// Tabs sit at a negative X, partly off the left edge, and the selected one is
				// moved right in its Update handler. Each row's Y is faction_top + faction_between
				// * row. At 1280 wide, for example, the black tab (row 5) lands at 70 + 97 * 5 =
				// 555.
				int x;
				int faction_top, faction_between;
				if (umw.Core.DisplaySize.X == 1280)
				{
					x = -80;
					faction_top = 70;
					faction_between = 97;
				}
				else
				{
					x = -60;
					faction_top = 55;
					faction_between = 80;
				}

				// プロローグ
				{
                    Texture faction1 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_prologue");
                    Texture faction1_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_prologue_onmouse");
					Actor.ImageButtonActor buttonFaction1 =
						new Actor.ImageButtonActor(faction1, faction1_over);
					buttonFaction1.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction1.DrawingPriority = 30;
					buttonFaction1.Position.X = x;
					buttonFaction1.Position.Y = faction_top;
					// Changing the tab rebuilds the mission grid immediately for the new faction.
					buttonFaction1.MouseDown +=
						() =>
						{
							selectedFaction = 0;
							SetStoryButton();
						};
					// Each update moves this tab to X 0 while the prologue is selected and back to
					// x otherwise. The other tabs use -20 instead of 0, so the selected prologue
					// tab sticks out 20 pixels further.
					buttonFaction1.Update +=
						(Actor2D actor) =>
						{
							//プロローグ選択中だったら
							if (selectedFaction == 0)
								buttonFaction1.Position.X = 0;
							else
								buttonFaction1.Position.X = x;
						};
					buttonFaction1.Description = "プロローグ";
					buttonFaction1.DescriptionFont = font;
					buttonFaction1.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction1);
				}

				// The white tab is clickable only when the save data contains the key
				// "DalteNia.Prologue.03".
				if (SaveStory.SaveData.ContainsKey("DalteNia.Prologue.03"))
				{
                    Texture faction1 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_white");
                    Texture faction1_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_white_onmouse");
					Actor.ImageButtonActor buttonFaction1 =
						new Actor.ImageButtonActor(faction1, faction1_over);
					buttonFaction1.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction1.DrawingPriority = 30;
					buttonFaction1.Position.X = x;
					buttonFaction1.Position.Y = faction_top + faction_between;
					buttonFaction1.MouseDown +=
						() =>
						{
							selectedFaction = 1;
							SetStoryButton();
						};
					buttonFaction1.Update +=
						(Actor2D actor) =>
						{
							//白選択中だったら
							if (selectedFaction == 1)
								buttonFaction1.Position.X = -20;
							else
								buttonFaction1.Position.X = x;
						};
					buttonFaction1.Description = "白勢力";
					buttonFaction1.DescriptionFont = font;
					buttonFaction1.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction1);
				}
				else
				{
                    Texture faction1 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_white_disable");
					Actor2DSprite faction1_disable =
						new Actor2DSprite();
					faction1_disable.Texture = faction1;
					faction1_disable.CenterPosition = CenterPosition.UpperLeft;
					faction1_disable.DrawingPriority = 30;
					faction1_disable.Position.X = x;
					faction1_disable.Position.Y = faction_top + faction_between;
					this.AddActor(faction1_disable);
				}

				// 赤
				if (SaveStory.SaveData.ContainsKey("DalteNia.White.04"))
				{
                    Texture faction2 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_red");
                    Texture faction2_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_red_onmouse");
					Actor.ImageButtonActor buttonFaction2 =
						new Actor.ImageButtonActor(faction2, faction2_over);
					buttonFaction2.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction2.DrawingPriority = 30;
					buttonFaction2.Position.X = x;
					buttonFaction2.Position.Y = faction_top + faction_between * 2;
					buttonFaction2.MouseDown +=
						() =>
						{
							selectedFaction = 2;
							SetStoryButton();
						};
					buttonFaction2.Update +=
						(Actor2D actor) =>
						{
							//赤選択中だったら
							if (selectedFaction == 2)
								buttonFaction2.Position.X = -20;
							else
								buttonFaction2.Position.X = x;
						};
					buttonFaction2.Description = "赤勢力";
					buttonFaction2.DescriptionFont = font;
					buttonFaction2.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction2);
				}
				else
				{
                    Texture faction2 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_red_disable");
					Actor2DSprite faction2_disable =
						new Actor2DSprite();
					faction2_disable.Texture = faction2;
					faction2_disable.CenterPosition = CenterPosition.UpperLeft;
					faction2_disable.DrawingPriority = 30;
					faction2_disable.Position.X = x;
					faction2_disable.Position.Y = faction_top + faction_between * 2;
					this.AddActor(faction2_disable);
				}

				// 緑
				if (SaveStory.SaveData.ContainsKey("DalteNia.White.04"))
				{
                    Texture faction3 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_green");
                    Texture faction3_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_green_onmouse");
					Actor.ImageButtonActor buttonFaction3 =
						new Actor.ImageButtonActor(faction3, faction3_over);
					buttonFaction3.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction3.DrawingPriority = 30;
					buttonFaction3.Position.X = x;
					buttonFaction3.Position.Y = faction_top + faction_between * 3;
					buttonFaction3.MouseDown +=
						() =>
						{
							selectedFaction = 3;
							SetStoryButton();
						};
					buttonFaction3.Update +=
						(Actor2D actor) =>
						{
							//緑選択中だったら
							if (selectedFaction == 3)
								buttonFaction3.Position.X = -20;
							else
								buttonFaction3.Position.X = x;
						};
					buttonFaction3.Description = "緑勢力";
					buttonFaction3.DescriptionFont = font;
					buttonFaction3.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction3);
				}
				else
				{
                    Texture faction3 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_green_disable");
					Actor2DSprite faction3_disable =
						new Actor2DSprite();
					faction3_disable.Texture = faction3;
					faction3_disable.CenterPosition = CenterPosition.UpperLeft;
					faction3_disable.DrawingPriority = 30;
					faction3_disable.Position.X = x;
					faction3_disable.Position.Y = faction_top + faction_between * 3;
					this.AddActor(faction3_disable);
				}
				// 青
				if (SaveStory.SaveData.ContainsKey("DalteNia.Red.04") && SaveStory.SaveData.ContainsKey("DalteNia.Green.04"))
				{
                    Texture faction4 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_blue");
                    Texture faction4_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_blue_onmouse");
					Actor.ImageButtonActor buttonFaction4 =
						new Actor.ImageButtonActor(faction4, faction4_over);
					buttonFaction4.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction4.DrawingPriority = 30;
					buttonFaction4.Position.X = x;
					buttonFaction4.Position.Y = faction_top + faction_between * 4;
					buttonFaction4.MouseDown +=
						() =>
						{
							selectedFaction = 4;
							SetStoryButton();
						};
					buttonFaction4.Update +=
						(Actor2D actor) =>
						{
							//青選択中だったら
							if (selectedFaction == 4)
								buttonFaction4.Position.X = -20;
							else
								buttonFaction4.Position.X = x;
						};
					buttonFaction4.Description = "青勢力";
					buttonFaction4.DescriptionFont = font;
					buttonFaction4.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction4);
				}
				else
				{
                    Texture faction4 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_blue_disable");
					Actor2DSprite faction4_disable =
						new Actor2DSprite();
					faction4_disable.Texture = faction4;
					faction4_disable.CenterPosition = CenterPosition.UpperLeft;
					faction4_disable.DrawingPriority = 30;
					faction4_disable.Position.X = x;
					faction4_disable.Position.Y = faction_top + faction_between * 4;
					this.AddActor(faction4_disable);
				}

				// 黒
				if (SaveStory.SaveData.ContainsKey("DalteNia.Blue.04"))
				{
                    Texture faction5 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_black");
                    Texture faction5_over = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_black_onmouse");
					Actor.ImageButtonActor buttonFaction5 =
						new Actor.ImageButtonActor(faction5, faction5_over);
					buttonFaction5.CenterPosition = CenterPosition.UpperLeft;
					buttonFaction5.DrawingPriority = 30;
					buttonFaction5.Position.X = x;
					buttonFaction5.Position.Y = faction_top + faction_between * 5;
					buttonFaction5.MouseDown +=
						() =>
						{
							selectedFaction = 5;
							SetStoryButton();
						};
					buttonFaction5.Update +=
						(Actor2D actor) =>
						{
							//黒選択中だったら
							if (selectedFaction == 5)
								buttonFaction5.Position.X = -20;
							else
								buttonFaction5.Position.X = x;
						};
					buttonFaction5.Description = "黒勢力";
					buttonFaction5.DescriptionFont = font;
					buttonFaction5.MouseDownSoundEffect = this.clickSound;
					this.AddActor(buttonFaction5);
				}
				else
				{
                    Texture faction5 = Utl.LoadTextureDDSorPNG("System/Story/" + res + "/select_black_disable");
					Actor2DSprite faction5_disable =
						new Actor2DSprite();
					faction5_disable.Texture = faction5;
					faction5_disable.CenterPosition = CenterPosition.UpperLeft;
					faction5_disable.DrawingPriority = 30;
					faction5_disable.Position.X = x;
					faction5_disable.Position.Y = faction_top + faction_between * 5;
					this.AddActor(faction5_disable);
				}

			}
			#region フェードイン
			{
				// The fade-in sprite starts opaque black and eases to transparent. When it
				// completes, it enables all buttons, rebuilds the mission grid and removes itself.
				// The rebuild must come after SetButtonEnabled(true): that call enables every
				// ImageButtonActor, including locked mission buttons, and only SetStoryButton sets
				// Enabled back to false on locked buttons.
				Actor2DSprite fadeA = new Actor2DSprite();
				fadeA.Src = new umw.RectF(0, 0, int.Parse(windowSizeX), umw.Core.DisplaySize.Y);
				fadeA.CenterPosition = CenterPosition.UpperLeft;
				fadeA.Color = umw.Color.Black;
				fadeA.DrawingPriority = 255;
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.In, EasingEnd.Out), 0, 15, (Actor2D a) =>
				{
					SetButtonEnabled(true);
					SetStoryButton();
					fadeA.BeVanished();
				});
				AddActor(fadeA);
			}
			#endregion

			// Builds the first mission grid during construction, so prologue buttons already exist
			// under the black overlay; the fade-in callback replaces them.
			SetStoryButton();
		}

		public override void OnFirstUpdate()
		{
			// A null stream is turned into an exception, so the scene does not run without its
			// BGM.
			bgm = SoundManager.CreateStreamSound("BGM/Option.ogg", 1.0f);
			if (bgm == null)
			{
				throw new Exception("BGMが読み込めません。サウンドドライバが存在しない可能性があります。");
			}
			// The loop range is set before FadeIn and Play start the stream.
			bgm.SetLoop(0.0f, 107.519f);
			bgm.FadeIn(2.0f, 1.0f);
			bgm.Play();
		}

		public override void OnDestruct()
		{
			// The null check covers a scene destroyed before OnFirstUpdate created the stream.
			if (bgm != null) bgm.Stop();
		}

		/// <summary>
		/// Rebuilds the mission grid for the current selectedFaction. It vanishes the old buttons,
		/// chooses four parallel tables, then for each slot loads the textures, places the button,
		/// and either locks it or attaches a start handler. It also writes a tooltip with the clear
		/// state for each difficulty.
		/// </summary>
		public void SetStoryButton()
		{
			//一旦表示をすべて消す（ボタンをすべて削除する）
			if (button_story_1 != null) button_story_1.BeVanished();
			if (button_story_2 != null) button_story_2.BeVanished();
			if (button_story_3 != null) button_story_3.BeVanished();
			if (button_story_4 != null) button_story_4.BeVanished();
			if (button_unshown != null) button_unshown.BeVanished();

			// Slots form a 2x2 grid: slot 1 at (distanceX, topY), slot 2 moved right by betweenX,
			// and slots 3 and 4 moved down by bottomY. At 1280 wide this gives (450,80), (750,80),
			// (450,380) and (750,380). The other layout gives (350,115), (575,115), (350,340) and
			// (575,340).
			int button_distanceX, button_topY, button_bottomY, button_betweenX, button_betweenY;
			if (umw.Core.DisplaySize.X == 1280)
			{
				button_distanceX = 450;
				button_topY = 80;
				button_bottomY = 300;
				button_betweenX = 300;
				button_betweenY = 300;
			}
			else
			{
				button_distanceX = 350;
				button_topY = 115;
				button_bottomY = 225;
				button_betweenX = 225;
				button_betweenY = 225;
			}

			// The four tables are indexed by slot 0 to 3. An empty button name means the slot is
			// not drawn, and an empty previous name means the slot has no prerequisite.
			// selectedFaction is only set to 0 through 5 in this class, so one branch below fills
			// the tables.
			string[] availableButtonName = null;
			string[] availableMissionName = null;		// ストーリー番号(XX)：DalteNia.Story.StoryXX
			string[] previousMissionName = null;		// 前のストーリーをクリアしているか(Story01：DalteNia.Prologue.03)
			string[] availableMissionNameForSave = null;//セーブに記録しているミッション名
			if (selectedFaction == 0)//プロローグ
			{
				// The prologue has three missions, and its fourth slot is empty, so story_4 is
				// skipped.
				availableButtonName = new string[] { "1", "2", "3", "" };
				availableMissionName = new string[] { "01", "02", "03", "" };
				availableMissionNameForSave = new string[] { "DalteNia.Prologue.01", "DalteNia.Prologue.02", "DalteNia.Prologue.03", "" };
				previousMissionName = new string[] { "", "DalteNia.Prologue.01", "DalteNia.Prologue.02", "" };
			}
			else if (selectedFaction == 1)//白
			{
				availableButtonName = new string[] { "4", "5", "6", "7" };
				// The white fourth slot uses suffix "White04", which makes the mission name
				// "DalteNia.Story.StoryWhite04"; story_4 checks for that type to choose a
				// different return target.
				availableMissionName = new string[] { "04", "05", "06", "White04" };
				availableMissionNameForSave = new string[] { "DalteNia.White.01", "DalteNia.White.02", "DalteNia.White.03", "DalteNia.White.04" };
				previousMissionName = new string[] { "DalteNia.Prologue.03", "DalteNia.White.01", "DalteNia.White.02", "DalteNia.White.03" };
			}
			else if (selectedFaction == 2)//赤
			{
				availableButtonName = new string[] { "red1", "red2", "red3", "red4" };
				availableMissionName = new string[] { "Red01", "Red02", "Red03", "Red04" };
				availableMissionNameForSave = new string[] { "DalteNia.Red.01", "DalteNia.Red.02", "DalteNia.Red.03", "DalteNia.Red.04" };
				previousMissionName = new string[] { "DalteNia.White.04", "DalteNia.Red.01", "DalteNia.Red.02", "DalteNia.Red.03" };
			}
			else if (selectedFaction == 3)//緑
			{
				availableButtonName = new string[] { "green1", "green2", "green3", "green4" };
				availableMissionName = new string[] { "Green01", "Green02", "Green03", "Green04" };
				availableMissionNameForSave = new string[] { "DalteNia.Green.01", "DalteNia.Green.02", "DalteNia.Green.03", "DalteNia.Green.04" };
				previousMissionName = new string[] { "DalteNia.White.04", "DalteNia.Green.01", "DalteNia.Green.02", "DalteNia.Green.03" };
			}
			else if (selectedFaction == 4)//青
			{
				availableButtonName = new string[] { "blue1", "blue2", "blue3", "blue4" };
				availableMissionName = new string[] { "Blue01", "Blue02", "Blue03", "Blue04" };
				availableMissionNameForSave = new string[] { "DalteNia.Blue.01", "DalteNia.Blue.02", "DalteNia.Blue.03", "DalteNia.Blue.04" };
				// For blue and black, the first mission has no prerequisite key, so once the tab
				// is unlocked, its first mission can be started.
				previousMissionName = new string[] { "", "DalteNia.Blue.01", "DalteNia.Blue.02", "DalteNia.Blue.03" };
			}
			else if (selectedFaction == 5)//黒
			{
				availableButtonName = new string[] { "black1", "black2", "black3", "black4" };
				availableMissionName = new string[] { "Black01", "Black02", "Black03", "Black04" };
				availableMissionNameForSave = new string[] { "DalteNia.Black.01", "DalteNia.Black.02", "DalteNia.Black.03", "DalteNia.Black.04" };
				previousMissionName = new string[] { "", "DalteNia.Black.01", "DalteNia.Black.02", "DalteNia.Black.03" };
			}

			#region story_1
            // Slot 1 skips the empty-name check the other slots have; every table above has a
            // non-empty first entry.
            Texture button_story_1_texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[0]);
            Texture button_story_1_texture_over = null;
			// A slot named "hide" reuses its normal texture for hover; any other name loads a
			// matching "_onmouse" texture.
			if (availableButtonName[0] != "hide")
			{
                button_story_1_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[0] + "_onmouse");
			}
			else
			{
                button_story_1_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[0]);
			}
			button_story_1 = new Actor.ImageButtonActor(button_story_1_texture, button_story_1_texture_over);
			button_story_1.CenterPosition = CenterPosition.UpperLeft;
			button_story_1.DrawingPriority = 30;
			button_story_1.Position.X = button_distanceX;
			button_story_1.Position.Y = button_topY;
			button_story_1.MouseDownSoundEffect = this.clickSound;
			// disableにする場合
			if (availableButtonName[0] == "hide" || (previousMissionName[0] != string.Empty && !SaveStory.SaveData.ContainsKey(previousMissionName[0])))
			{
				button_story_1.Enabled = false;
				button_story_1.Texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
				button_story_1.MouseOverTexture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
			}
			else
			{
				button_story_1.MouseDown +=
					() =>
					{
						// Finds the cached mission whose FullName is "DalteNia.Story.Story" plus
						// the slot's suffix; slot 1 of the prologue, for example, looks up
						// "DalteNia.Story.Story01". Create is then called on the match to get a
						// fresh Mission.
						Mission miss_op = Script.Cache.MissionInstance.FirstOrDefault(m => m.FullName == "DalteNia.Story.Story" + availableMissionName[0]).Create();
						Game.InitializeParameter ipara = new Game.InitializeParameter();
						ipara.MissionDifficulty = difficulty;
						// Stores the difficulty as a string so the next construction of this scene
						// reads it back into the same toggle.
						if (difficulty == 0) SaveBattleConfig.StoryDifficulty = "Easy";
						else if (difficulty == 1) SaveBattleConfig.StoryDifficulty = "Normal";
						else if (difficulty == 2) SaveBattleConfig.StoryDifficulty = "Hard";
						SaveBattleConfig.Save();
						// FadeOutScene calls this callback only after its overlay is opaque, so
						// this scene stays drawn under the fade and is vanished just before the
						// battle scene is added.
						umw.Core.AddScene(new FadeOutScene(() => 
						{
							BeVanished();//FadeOutScene消した後に遷移
							Game.BattleOffline battleOffline = new Game.BattleOffline(miss_op, ipara, false, Game.BattleOffline.ReturnTarget.SelectStory);
							Core.AddScene(battleOffline);
						}));
						// Disables all buttons at once so a second click cannot queue another
						// fade-out and battle during the transition.
						SetButtonEnabled(false);
					};
			}

			button_story_1.DescriptionFont = font;
			button_story_1.Description = "";
			// The tooltip checks three keys built from the save name plus ".Easy", ".Normal" or
			// ".Hard", such as "DalteNia.Red.02.Normal", and prints a cleared or not-cleared line
			// for each difficulty. Unlock checks elsewhere use the bare name without a suffix.
			if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[0] + ".Easy")) button_story_1.Description += "Easy : クリア済\n";
			else button_story_1.Description += "Easy : 未クリア\n";
			if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[0] + ".Normal")) button_story_1.Description += "Normal : クリア済\n";
			else button_story_1.Description += "Normal : 未クリア\n";
			if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[0] + ".Hard")) button_story_1.Description += "Hard : クリア済\n";
			else button_story_1.Description += "Hard : 未クリア\n";
			AddActor(button_story_1);
			#endregion

			#region story_2
			// An empty name skips the whole slot, so no button is created or added for it.
			if (availableButtonName[1] != "")
			{
                Texture button_story_2_texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[1]);
                Texture button_story_2_texture_over = null;
				if (availableButtonName[1] != "hide")
				{
                    button_story_2_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[1] + "_onmouse");
				}
				else
				{
                    button_story_2_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[1]);
				}
				button_story_2 = new Actor.ImageButtonActor(button_story_2_texture, button_story_2_texture_over);
				button_story_2.CenterPosition = CenterPosition.UpperLeft;
				button_story_2.DrawingPriority = 30;
				// Slot 2 sits one column right of slot 1, on the same row.
				button_story_2.Position.X = button_distanceX + button_betweenX;
				button_story_2.Position.Y = button_topY;
				button_story_2.MouseDownSoundEffect = this.clickSound;
				// disableにする場合
				if (availableButtonName[1] == "hide" || (previousMissionName[1] != string.Empty && !SaveStory.SaveData.ContainsKey(previousMissionName[1])))
				{
					button_story_2.Enabled = false;
					button_story_2.Texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
					button_story_2.MouseOverTexture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
				}
				else
				{
					button_story_2.MouseDown +=
					() =>
					{
						Mission miss_op = Script.Cache.MissionInstance.FirstOrDefault(m => m.FullName == "DalteNia.Story.Story" + availableMissionName[1]).Create();
						Game.InitializeParameter ipara = new Game.InitializeParameter();
						ipara.MissionDifficulty = difficulty;
						if (difficulty == 0) SaveBattleConfig.StoryDifficulty = "Easy";
						else if (difficulty == 1) SaveBattleConfig.StoryDifficulty = "Normal";
						else if (difficulty == 2) SaveBattleConfig.StoryDifficulty = "Hard";
						SaveBattleConfig.Save();
						umw.Core.AddScene(new FadeOutScene(() =>
						{
							BeVanished();//FadeOutScene消した後に遷移
							Game.BattleOffline battleOffline = new Game.BattleOffline(miss_op, ipara, false, Game.BattleOffline.ReturnTarget.SelectStory);
							Core.AddScene(battleOffline);
						}));
						SetButtonEnabled(false);
					};
				}
				button_story_2.DescriptionFont = font;
				button_story_2.Description = "";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[1] + ".Easy")) button_story_2.Description += "Easy : クリア済\n";
				else button_story_2.Description += "Easy : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[1] + ".Normal")) button_story_2.Description += "Normal : クリア済\n";
				else button_story_2.Description += "Normal : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[1] + ".Hard")) button_story_2.Description += "Hard : クリア済\n";
				else button_story_2.Description += "Hard : 未クリア\n";
				AddActor(button_story_2);
			}
			#endregion

			#region story_3
			// Slot 3 follows the same pattern as slot 2, one row down in the left column.
			if (availableButtonName[2] != "")
			{
                Texture button_story_3_texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[2]);
                Texture button_story_3_texture_over = null;
				if (availableButtonName[2] != "hide")
				{
                    button_story_3_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[2] + "_onmouse");
				}
				else
				{
                    button_story_3_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[2]);
				}
				button_story_3 = new Actor.ImageButtonActor(button_story_3_texture, button_story_3_texture_over);
				button_story_3.CenterPosition = CenterPosition.UpperLeft;
				button_story_3.DrawingPriority = 30;
				button_story_3.Position.X = button_distanceX;
				// Slot 3 shares slot 1's X and sits bottomY lower.
				button_story_3.Position.Y = button_topY + button_bottomY;
				button_story_3.MouseDownSoundEffect = this.clickSound;
				// disableにする場合
				if (availableButtonName[2] == "hide" || (previousMissionName[2] != string.Empty && !SaveStory.SaveData.ContainsKey(previousMissionName[2])))
				{
					button_story_3.Enabled = false;
					button_story_3.Texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
					button_story_3.MouseOverTexture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
				}
				else
				{
					button_story_3.MouseDown +=
					() =>
					{
						Mission miss_op = Script.Cache.MissionInstance.FirstOrDefault(m => m.FullName == "DalteNia.Story.Story" + availableMissionName[2]).Create();
						Game.InitializeParameter ipara = new Game.InitializeParameter();
						ipara.MissionDifficulty = difficulty;
						if (difficulty == 0) SaveBattleConfig.StoryDifficulty = "Easy";
						else if (difficulty == 1) SaveBattleConfig.StoryDifficulty = "Normal";
						else if (difficulty == 2) SaveBattleConfig.StoryDifficulty = "Hard";
						SaveBattleConfig.Save();
						umw.Core.AddScene(new FadeOutScene(() =>
						{
							BeVanished();//FadeOutScene消した後に遷移
							Game.BattleOffline battleOffline = new Game.BattleOffline(miss_op, ipara, false, Game.BattleOffline.ReturnTarget.SelectStory);
							Core.AddScene(battleOffline);
						}));
						SetButtonEnabled(false);
					};
				}
				button_story_3.DescriptionFont = font;
				button_story_3.Description = "";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[2] + ".Easy")) button_story_3.Description += "Easy : クリア済\n";
				else button_story_3.Description += "Easy : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[2] + ".Normal")) button_story_3.Description += "Normal : クリア済\n";
				else button_story_3.Description += "Normal : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[2] + ".Hard")) button_story_3.Description += "Hard : クリア済\n";
				else button_story_3.Description += "Hard : 未クリア\n";
				AddActor(button_story_3);
			}
			#endregion

			#region story_4
			// Slot 4 follows the same pattern and also chooses its return target by mission type.
			if (availableButtonName[3] != "")
			{
                Texture button_story_4_texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[3]);
                Texture button_story_4_texture_over = null;
				if (availableButtonName[3] != "hide")
				{
                    button_story_4_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[3] + "_onmouse");
				}
				else
				{
                    button_story_4_texture_over = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_" + availableButtonName[3]);
				}
				button_story_4 = new Actor.ImageButtonActor(button_story_4_texture, button_story_4_texture_over);
				button_story_4.CenterPosition = CenterPosition.UpperLeft;
				button_story_4.DrawingPriority = 30;
				button_story_4.Position.X = button_distanceX + button_betweenX;
				// Slot 4 is offset both right by betweenX and down by bottomY.
				button_story_4.Position.Y = button_topY + button_bottomY;
				button_story_4.MouseDownSoundEffect = this.clickSound;
				// disableにする場合
				if (availableButtonName[3] == "hide" || (previousMissionName[3] != string.Empty && !SaveStory.SaveData.ContainsKey(previousMissionName[3])))
				{
					button_story_4.Enabled = false;
					button_story_4.Texture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
					button_story_4.MouseOverTexture = Utl.LoadTextureDDSorPNG("System/Story/" + windowSizeX + "/story_hide");
				}
				else
				{
					button_story_4.MouseDown +=
					() =>
					{
						Mission miss_op = Script.Cache.MissionInstance.FirstOrDefault(m => m.FullName == "DalteNia.Story.Story" + availableMissionName[3]).Create();
						Game.InitializeParameter ipara = new Game.InitializeParameter();
						ipara.MissionDifficulty = difficulty;
						if (difficulty == 0) SaveBattleConfig.StoryDifficulty = "Easy";
						else if (difficulty == 1) SaveBattleConfig.StoryDifficulty = "Normal";
						else if (difficulty == 2) SaveBattleConfig.StoryDifficulty = "Hard";
						SaveBattleConfig.Save();
						umw.Core.AddScene(new FadeOutScene(() =>
						{
							BeVanished();//FadeOutScene消した後に遷移
							// Compares the runtime type name of the created mission. Only the
							// white fourth mission returns to ReturnTarget.ED; every other mission
							// started from this slot returns to SelectStory.
							if (miss_op.GetType().FullName == "DalteNia.Story.StoryWhite04")
							{
								Game.BattleOffline battleOffline = new Game.BattleOffline(miss_op, ipara, false, Game.BattleOffline.ReturnTarget.ED);
								Core.AddScene(battleOffline);
							}
							else
							{
								Game.BattleOffline battleOffline = new Game.BattleOffline(miss_op, ipara, false, Game.BattleOffline.ReturnTarget.SelectStory);
								Core.AddScene(battleOffline);
							}
						}));
						SetButtonEnabled(false);
					};
				}
				button_story_4.DescriptionFont = font;
				button_story_4.Description = "";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[3] + ".Easy")) button_story_4.Description += "Easy : クリア済\n";
				else button_story_4.Description += "Easy : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[3] + ".Normal")) button_story_4.Description += "Normal : クリア済\n";
				else button_story_4.Description += "Normal : 未クリア\n";
				if (SaveStory.SaveData.ContainsKey(availableMissionNameForSave[3] + ".Hard")) button_story_4.Description += "Hard : クリア済\n";
				else button_story_4.Description += "Hard : 未クリア\n";
				AddActor(button_story_4);
			}
			else button_story_4 = null;
			#endregion
		}

		/// <summary>
		/// Sets Enabled on every TextButtonActor and ImageButtonActor in the scene: faction tabs,
		/// difficulty toggles, the return button and mission buttons. Locked faction tabs are
		/// sprites, so they are untouched. Passing true also enables locked mission buttons, which
		/// is why the fade-in callback rebuilds the grid afterwards.
		/// </summary>
		private void SetButtonEnabled(bool value)
		{
			foreach (var act in AllActors.Where(act => act is Actor.TextButtonActor).Select(act => act as Actor.TextButtonActor))
			{
				act.Enabled = value;
			}
			foreach (var act in AllActors.Where(act => act is Actor.ImageButtonActor).Select(act => act as Actor.ImageButtonActor))
			{
				act.Enabled = value;
			}
		}

		/// <summary>
		/// The title scene is added before this scene vanishes, so there is no frame with neither
		/// scene present.
		/// </summary>
		private void ReturnScene()
		{
            Core.AddScene(new thrts.Scene.Title());
            BeVanished();
		}

		/// <summary>
		/// Standalone fade-in overlay scene at priority 128. It starts fully black, eases to
		/// transparent, then removes both its sprite and itself.
		/// </summary>
		private class FadeInScene : Scene2D
		{
			public FadeInScene()
				: base(false)
			{
				this.Priority = 128;
			}

			// フェードイン開始
			public override void OnStart()
			{
				Actor2DSprite fadeA = new Actor2DSprite();
				fadeA.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
				fadeA.CenterPosition = CenterPosition.UpperLeft;
				fadeA.Color = umw.Color.Black;
				fadeA.DrawingPriority = 255;
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(0, EasingStart.In, EasingEnd.Out), 0, 15, (Actor2D a) =>
				{
					fadeA.BeVanished();
					this.BeVanished();
				});
				AddActor(fadeA);
			}
		}
		/// <summary>
		/// フェードアウトしてから指定の関数を実行し、本シーンはBeVanish()する
		/// </summary>
		private class FadeOutScene : Scene2D
		{
			/// <summary>
			/// Callback run once the screen is black; it may be null, which the completion handler
			/// checks.
			/// </summary>
			private System.Action action;
			public FadeOutScene(System.Action action)
				: base(false)
			{
				this.Priority = 128;
				this.action = action;
			}

			/// <summary>
			/// Starts a full-screen black sprite at alpha 0 and eases it to opaque. On completion
			/// it runs the action first and only then removes the sprite and this scene, so
			/// whatever the action adds appears while the screen is covered.
			/// </summary>
			public override void OnStart()
			{
				Actor2DSprite fadeA = new Actor2DSprite();
				fadeA.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
				fadeA.CenterPosition = CenterPosition.UpperLeft;
				fadeA.Color = umw.Color.Black;
				fadeA.DrawingPriority = 255;
				fadeA.Color.A = 0;
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.In, EasingEnd.Out), 0, 16, (Actor2D a) => 
				{ 
					if(action != null) action(); 
					fadeA.BeVanished(); 
					this.BeVanished(); 
				});
				AddActor(fadeA);
			}
		}
	}
}
