/*
 * Builds the title menu: the constructor loads each texture from a folder chosen by the display
 * width, then adds a fade-in overlay, the background, the news panel and the image buttons, with
 * positions for width 1280 or one other layout. Buttons start disabled and are enabled only when
 * the fade-in mover finishes. Most buttons call ChangeNext, which fades the music and screen to
 * black and then runs an action that adds the next scene and vanishes this one. Two buttons
 * instead open an overlay scene listing missions from Cache; right-clicking it closes it and
 * re-enables the title buttons.
 */
using System;
using System.Linq;
using umw;
using thrts.Game;
using thrts.Actor;
using thrts.Script;
using System.Reflection;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	/// <summary>
	/// Title scene; it passes false to the Scene2D base, as the overlay scenes below also do.
	/// </summary>
	class Title : Scene2D
	{
		//メインシーン部分
		Font font;

		/// <summary>
		/// Each screen element keeps its loaded texture in one field and the actor that draws it in
		/// the next field.
		/// </summary>
		Texture background;
		Actor2DSprite actorBackground;

		Texture news;
		Actor2DSprite actorNews;

		Texture newstext;
		Actor2DSprite actorNewsText;

		/// <summary>
		/// Every image button has a normal texture and an "Over" texture, both passed to
		/// ImageButtonActor; some buttons also load a separate "disable" texture.
		/// </summary>
		Texture profileButton;
		Texture profileButtonOver;
		ImageButtonActor actorProfileButton;

		Texture profileDisable;
		Actor2DSprite actorProfileDisable;

		Texture storyButton;
		Texture storyButtonOver;
		ImageButtonActor actorStoryButton;

		Texture storyDisable;
		Actor2DSprite actorStoryDisable;

		Texture VSComButton;
		Texture VSComButtonOver;
		ImageButtonActor actorVSComButton;

		Texture LobbyButton;
		Texture LobbyButtonOver;
		ImageButtonActor actorLobbyButton;

		Texture AutomatchButton;
		Texture AutomatchButtonOver;
		ImageButtonActor actorAutomatchButton;

		Texture replayButton;
		Texture replayButtonOver;
		ImageButtonActor actorReplayButton;

		Texture soundroomButton;
		Texture soundroomButtonOver;
		ImageButtonActor actorSoundroomButton;

		Texture galleryButton;
		Texture galleryButtonOver;
		ImageButtonActor actorGalleryButton;

		Texture modButton;
		Texture modButtonOver;
		ImageButtonActor actorModButton;

		Texture replayDisable = null;
		Actor2DSprite actorReplayDisable;

		Texture optionButton;
		Texture optionButtonOver;
		ImageButtonActor actorOptionButton;

		Texture exitButton;
		Texture exitButtonOver;
		ImageButtonActor actorExitButton;

		StaticSound clickSound;		//クリックボタンの音

		// BGM
		StreamSound bgm;


		/// <summary>
		/// Each asset path is "System/Title/" plus the display width plus a file name, so each
		/// supported width needs its own folder of images.
		/// </summary>
		public Title()
			:base(false)
		{
			// Turns off window clipping while the title screen is shown.
			Program.IsWindowClipping = false;

			string displaySize;
			// The width is kept as a string both to build folder paths and to choose between the
			// two layouts below.
			displaySize = Core.DisplaySize.X.ToString ();

			font = GraphicsManager.CreateFont("System/Font/Font.sff");

			background = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/background");

			news = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/news");

			newstext = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/newstext");

			profileButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/profile");
			profileButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/profile_onmouse");
			profileDisable = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/profile_disable");

			storyButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/story");
			storyButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/story_onmouse");
			storyDisable = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/story_disable");

			VSComButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/vscom");
			VSComButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/vscom_onmouse");

			soundroomButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/sound");
			soundroomButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/sound_onmouse");

			galleryButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/gallery");
			galleryButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/gallery_onmouse");

			modButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/mod");
			modButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/mod_onmouse");

			LobbyButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/lobby");
			LobbyButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/lobby_onmouse");

			AutomatchButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/automatch");
			AutomatchButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/automatch_onmouse");

			replayButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/replay");
			replayButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/replay_onmouse");
			replayDisable = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/replay_disable");

			optionButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/option");
			optionButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/option_onmouse");

			exitButton = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/exit");
			exitButtonOver = Utl.LoadTextureDDSorPNG("System/Title/" + displaySize + "/exit_onmouse");

			// A single click sound is shared by every button that sets MouseDownSoundEffect.
			clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1f, false);

			// When there is no information text, the constructing thread blocks for 1000
			// milliseconds before the actors are built.
			if (!Information.HasInformation)
			{
				System.Threading.Thread.Sleep(1000);
			}

			//フェード部分ここから
			Actor2DSprite fadeA = new Actor2DSprite();
			// A black sprite covers the whole display; the mover eases its alpha to 0, and its
			// callback enables the buttons and removes the overlay, so no button responds until
			// the fade-in completes.
			fadeA.Src = new umw.RectF (0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			fadeA.CenterPosition = umw.CenterPosition.UpperLeft;
			fadeA.Color = Color.Black;
			// 255 is the highest DrawingPriority used in this file; the overlay scenes below use 0
			// for their dimming layer.
			fadeA.DrawingPriority = 255;
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, 15,
				delegate(Actor2D a)
				{
					SetButtonEnabled(true);
					fadeA.BeVanished();
				});
			AddActor(fadeA);

			actorBackground = new Actor2DSprite(); ;
			actorBackground.Texture = background;
			actorBackground.CenterPosition = umw.CenterPosition.UpperLeft;
			AddActor(actorBackground);

			actorNews = new Actor2DSprite(); ;
			actorNews.Texture = news;
			actorNews.CenterPosition = umw.CenterPosition.UpperLeft;

			// Only an exact width of 1280 picks the first coordinates; any other width falls
			// through to the second layout.
			if (displaySize == "1280")
			{
				actorNews.Position.X = 20;
				actorNews.Position.Y = 437;
			}
			else
			{
				actorNews.Position.X = 25;
				actorNews.Position.Y = 324;
			}

			AddActor(actorNews);

			// The delegate below captures this local, so its value persists between updates
			// instead of resetting each frame.
			double sine = 0.0;

			actorNewsText = new Actor2DSprite(); ;
			actorNewsText.Texture = newstext;
			actorNewsText.CenterPosition = umw.CenterPosition.UpperLeft;

			if ( displaySize == "1280" )
			{
				actorNewsText.Position.X = 37; 
				actorNewsText.Position.Y = 451;
			}
			else
			{
				actorNewsText.Position.X = 38; 
				actorNewsText.Position.Y = 334;
			}

            sine = 0;
			actorNewsText.Update += delegate (Actor2D a) 
			{

                // Alpha follows sin + 1, giving a pulse between 0 and 2; after the first update
                // sine = 0.1, sin ≈ 0.0998, alpha ≈ 1.0998, and the cycle repeats about every 63
                // updates (2π / 0.1).
                sine += 0.1; 
				double b = System.Math.Sin(sine);
				a.Color.A = (float)b + 1;
			};

			AddActor(actorNewsText);

			actorStoryButton = new ImageButtonActor(storyButton, storyButtonOver);
			actorStoryButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorStoryButton.Position.X = 434;         
				actorStoryButton.Position.Y = 411;
			}
			else
			{
				actorStoryButton.Position.X = 305;         
				actorStoryButton.Position.Y = 346;
			}

			// ChangeNext disables the buttons too, so calling SetButtonEnabled after it changes
			// nothing in the result.
			actorStoryButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.AddScene(new Select_Story());
					BeVanished();
				});
				SetButtonEnabled(false);
			};
			AddActor(actorStoryButton);

			actorVSComButton = new ImageButtonActor(VSComButton, VSComButtonOver);
			actorVSComButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorVSComButton.Position.X = 705;
				actorVSComButton.Position.Y = 462;
			}
			else
			{
				actorVSComButton.Position.X = 450;
				actorVSComButton.Position.Y = 382;
			}

			// Opens the VS mission list as an overlay while the title stays alive underneath. Each
			// button gets the overlay as its ChildScene before the overlay is added, and the title
			// buttons stay disabled until a right-click closes it.
			actorVSComButton.MouseDown += delegate
			{
				SceneSelectOffline selectScene = new SceneSelectOffline(this);
				SetChildSceneToButton(selectScene);
				Core.AddScene(selectScene);
				SetButtonEnabled(false);
			};
			actorVSComButton.MouseDownSoundEffect = clickSound;
			actorVSComButton.Description = "オフラインでCOMと対戦を行います。";
			actorVSComButton.DescriptionFont = font;
			AddActor(actorVSComButton);

			actorAutomatchButton = new ImageButtonActor(AutomatchButton, AutomatchButtonOver);
			actorAutomatchButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorAutomatchButton.Position.X = 434;
				actorAutomatchButton.Position.Y = 507;
			}
			else
			{
				actorAutomatchButton.Position.X = 305;
				actorAutomatchButton.Position.Y = 428;
			}

			// Here buttons are disabled before ChangeNext starts; the outcome is the same as
			// calling it afterwards.
			actorAutomatchButton.MouseDown += delegate
			{
				SetButtonEnabled(false);
				ChangeNext(
                () => {
					Core.AddScene(new AutoMatch());
					BeVanished();
				});
			};
			actorAutomatchButton.MouseDownSoundEffect = clickSound;
			actorAutomatchButton.Description = "オンラインでオートマッチの対戦を行います。";
			actorAutomatchButton.DescriptionFont = font;
			AddActor(actorAutomatchButton);

			actorLobbyButton = new ImageButtonActor(LobbyButton, LobbyButtonOver);
			actorLobbyButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorLobbyButton.Position.X = 705;
				actorLobbyButton.Position.Y = 558;
			}
			else
			{
				actorLobbyButton.Position.X = 450;
				actorLobbyButton.Position.Y = 464;
			}

			actorLobbyButton.MouseDown += delegate
			{
				SetButtonEnabled(false);
				ChangeNext(
				() =>
				{
					Core.AddScene(new OnlineLounge());
					BeVanished();
				});
			};
			actorLobbyButton.MouseDownSoundEffect = clickSound;
			actorLobbyButton.Description = "オンラインラウンジで対戦を行います。";
			actorLobbyButton.DescriptionFont = font;
			AddActor(actorLobbyButton);

			actorReplayButton = new ImageButtonActor(replayButton, replayButtonOver);
			actorReplayButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorReplayButton.Position.X = 976;
				actorReplayButton.Position.Y = 513;
			}
			else
			{
				actorReplayButton.Position.X = 600;
				actorReplayButton.Position.Y = 418;
			}

			actorReplayButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.AddScene(new SelectReplay());
					BeVanished();
				});
				SetButtonEnabled(false);
			};
			actorReplayButton.Description = "リプレイを閲覧します。";
			AddActor(actorReplayButton);

			actorOptionButton = new ImageButtonActor(optionButton, optionButtonOver);
			actorOptionButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorOptionButton.Position.X = 434;
				actorOptionButton.Position.Y = 603;
			}
			else
			{
				actorOptionButton.Position.X = 305;
				actorOptionButton.Position.Y = 510;
			}

			// This handler does not call SetButtonEnabled itself; ChangeNext disables all buttons.
			actorOptionButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.AddScene(new Option());
					BeVanished();
				}); 
			};
			actorOptionButton.MouseDownSoundEffect = clickSound;
			actorOptionButton.Description = "各種設定を行います。";
			actorOptionButton.DescriptionFont = font;
			AddActor(actorOptionButton);

			actorExitButton = new ImageButtonActor(exitButton, exitButtonOver);
			actorExitButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280") {
				actorExitButton.Position.X = 976;
				actorExitButton.Position.Y = 609;
			} else {
				actorExitButton.Position.X = 600;
				actorExitButton.Position.Y = 500;
			}

			// Unlike the other actions, this one exits the program instead of adding a scene and
			// vanishing the title.
			actorExitButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.Exit();
				});
				SetButtonEnabled(false);
			};
			AddActor(actorExitButton);

			//mod入る所
			actorModButton = new ImageButtonActor(modButton, modButtonOver);
			actorModButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorModButton.Position.X = 220;
				actorModButton.Position.Y = 660;
			}
			else 
			{
				actorModButton.Position.X = 140;
				actorModButton.Position.Y = 550;
			}

			// Opens the CPU mission list overlay the same way the VS button does, using
			// SceneSelectSingle.
			actorModButton.MouseDown += delegate
			{
				SceneSelectSingle selectScene = new SceneSelectSingle(this);
				SetChildSceneToButton(selectScene);
				Core.AddScene(selectScene);
				SetButtonEnabled(false);
			};
			actorModButton.Description = "ゲーム中の曲を聞けます。";
			actorModButton.DescriptionFont = font;
			actorModButton.MouseDownSoundEffect = clickSound;
			AddActor(actorModButton);

			actorSoundroomButton = new ImageButtonActor(soundroomButton, soundroomButtonOver);
			actorSoundroomButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorSoundroomButton.Position.X = 550;         
				actorSoundroomButton.Position.Y = 660;
			}
			else
			{
				actorSoundroomButton.Position.X = 350;         
				actorSoundroomButton.Position.Y = 550;
			}

			actorSoundroomButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.AddScene(new SoundRoom());
					BeVanished();
				});
				SetButtonEnabled(false);
			};
			actorSoundroomButton.Description = "ゲーム中の曲を聞けます。";
			actorSoundroomButton.DescriptionFont = font;
			actorSoundroomButton.MouseDownSoundEffect = clickSound;
			AddActor(actorSoundroomButton);

			actorGalleryButton = new ImageButtonActor(galleryButton, galleryButtonOver);
			actorGalleryButton.CenterPosition = umw.CenterPosition.UpperLeft;

			if (displaySize == "1280")
			{
				actorGalleryButton.Position.X = 880; 
				actorGalleryButton.Position.Y = 660;
			}
			else
			{
				actorGalleryButton.Position.X = 560; 
				actorGalleryButton.Position.Y = 550;
			}

			actorGalleryButton.MouseDown += delegate
			{
				ChangeNext(
				() =>
				{
					Core.AddScene(new Gallery());
					BeVanished();
				});
				SetButtonEnabled(false);
			};
			actorGalleryButton.Description = "キャラクターの立ち絵、カットインを閲覧出来ます。";
			actorGalleryButton.DescriptionFont = font;
			actorGalleryButton.MouseDownSoundEffect = clickSound;
			AddActor(actorGalleryButton);

			// The information text is added only when Information.HasInformation is true, which is
			// also the case in which the earlier one-second pause is skipped.
			if (Information.HasInformation)
			{
				var informationText = new Actor2DText();
				informationText.Font = font;
				informationText.Text = Information.InformationText;
				informationText.CenterPosition = umw.CenterPosition.UpperLeft;
				if (displaySize == "1280")
				{
					informationText.Position = new Vector2D(37, 489);
				}
				else
				{
					informationText.Position = new Vector2D(39, 370);
				}
				AddActor(informationText);
			}
			// Ensures every button, including those created after the fade actor, starts disabled
			// until the fade-in callback enables them.
			SetButtonEnabled(false);
		}

		/// <summary>
		/// タイトルのBGMを鳴らす
		/// </summary>
		public override void OnFirstUpdate()
		{
			// BGM
			bgm = SoundManager.CreateStreamSound("BGM/Title.ogg", 1f);
			// A null stream is treated as fatal and the title cannot continue.
			if (bgm == null)
				throw new Exception("タイトル画面のBGMが読み込めません。サウンドドライバが存在しない可能性があります。");
			bgm.SetLoop(15.23f, 133.384615f);
			bgm.FadeIn(2,1);
			bgm.Play(0);
		}

		/// <summary>
		/// bgm is still null if the scene is destroyed before its first update, so it is stopped
		/// only after the null check passes.
		/// </summary>
		public override void OnDestruct()
		{
			// BGM
			if (bgm != null)
			{
				bgm.Stop();
			}
		}

		/// <summary>
		/// VS作戦Info
		/// </summary>
		/// <returns></returns>
		MissionInformation[] GetVSMissions()
		{
			// Builds a new array on each call; it is empty when no cached mission has mode VS.
			return Cache.MissionInformations.Where(a => a.Mode == MissionMode.VS).ToArray();
		}

		/// <summary>
		/// Scans this scene's actors on every call and sets Enabled on both text and image buttons.
		/// Buttons owned by an overlay scene are not in this list and are not affected.
		/// </summary>
		void SetButtonEnabled(bool value)
		{
			foreach (var item in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
			{
				item.Enabled = value;
			}
			foreach (var item in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
			{
				item.Enabled = value;
			}
		}
		/// <summary>
		/// ButtonActorを置いて子シーンが動いている間　操作できなようにする関数
		/// </summary>
		/// <param name="childScene"></param>
		void SetChildSceneToButton(Scene2D childScene)
		{
			// The child scene is assigned here and is never cleared in this file; closing an
			// overlay only calls SetButtonEnabled(true).
			foreach (var item in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
			{
				item.ChildScene = childScene;
			}
			foreach (var item in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
			{
				item.ChildScene = childScene;
			}
		}

		/// <summary>
		/// Uses bgm, so it needs OnFirstUpdate to have run first. Buttons call it only after the
		/// fade-in has enabled them, which happens once updates are running. The action runs in the
		/// mover callback, so the next scene appears only once the screen is fully black.
		/// </summary>
		void ChangeNext(Action action)
		{
			bgm.FadeOut(0.5f);
			var fade = new Actor2DSprite();
			fade.Src = new umw.RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			fade.CenterPosition = umw.CenterPosition.UpperLeft;
			fade.Color = Color.Black;
			fade.DrawingPriority = 255;
			fade.Color.A = 0;
			// This fade uses the same mover arguments as the fade-in, but eases alpha from 0 up to
			// 1.
			fade.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 15,
				delegate(Actor2D a)
				{
					action();
				});
			AddActor(fade);
			SetButtonEnabled(false);
		}

		/// <summary>
		/// CPU作戦Info
		/// </summary>
		/// <returns></returns>
		MissionInformation[] GetMissions()
		{
			// Filters Cache in the same way as GetVSMissions, but for mode CPU; it returns an
			// empty array when none match.
			return Cache.MissionInformations.Where(a => a.Mode == MissionMode.CPU).ToArray();
		}

		/// <summary>
		/// Overlay listing VS missions. It captures the mission list when it is constructed and
		/// calls back into the title through parent.
		/// </summary>
		class SceneSelectOffline : Scene2D
		{

			Title parent;
			MissionInformation[] missions;

			Font font;
			Font fontd;

			public SceneSelectOffline(Title parent)
				: base(false)
			{
				this.parent = parent;
				missions = parent.GetVSMissions();
				this.font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
				this.fontd = GraphicsManager.CreateFont("System/Font/font14.sff");
			}

			/// <summary>
			/// The overlay is drawn as a layer at alpha 0.7 covering the whole display, then a
			/// frame loaded by display width, then one text button per mission.
			/// </summary>
			public override void OnStart()
			{
				var black = new Actor2DSprite();
				black.Src = new umw.RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				black.CenterPosition = umw.CenterPosition.UpperLeft;
				black.Color = Color.Black;
				black.Color.A = 0.7f;
				black.DrawingPriority = 0;
				AddActor(black);


				string displaySize = Core.DisplaySize.X.ToString();
				var frame = new Actor2DSprite();
				frame.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + displaySize + "/frame_menu");
				frame.CenterPosition = umw.CenterPosition.UpperLeft;
				AddActor(frame);

				float x, y;

				// Buttons start at (500, 120) on width 1280, or at (300, 80) otherwise, and each
				// one is placed 50 lower. For example, the third mission on 1280 sits at y = 220.
				if (Core.DisplaySize.X == 1280)
				{
					x = 500;
					y = 120;
				}
				else
				{
					x = 300;
					y = 80;
				}
				foreach (var mission in missions)
				{
					// First throws InvalidOperationException if no cached instance has this
					// mission's FullName, so every listed mission must have a matching entry.
					var attribute = Cache.MissionInstance.Where(a => a.FullName == mission.FullName).First().Assembly.GetCustomAttributes(true).ToArray();
					var name = mission.Name;
					var description = mission.Description;

					var button = new TextButtonActor();
					button.CenterPosition = umw.CenterPosition.UpperLeft;
					button.Font = font;
					button.Text = name;
					button.Position.X = x;
					button.Position.Y = y;
					button.ColorOver = Color.Red;
					// Each handler captures its own mission, because a foreach variable is a fresh
					// variable on each iteration. The overlay vanishes at once, while the parent
					// runs its fade-out and only then adds VSComSelect and vanishes.
					button.MouseDown += delegate
					{
						parent.ChangeNext(
						() =>
						{
							Core.AddScene(new VSComSelect(mission.FullName));
							parent.BeVanished();
						});
						BeVanished();
					};
					button.DescriptionFont = fontd;
					button.Description = description;

					AddActor(button);

					y += 50;
				}
			}

			public override void OnUpdated()
			{
				// A right-click closes the overlay without choosing a mission and re-enables the
				// title buttons so the menu can be used again.
				if (Mouse.RightState == MouseState.Down)
				{
					this.BeVanished();
					parent.SetButtonEnabled(true);
				}
			}

			public override void OnVanish()
			{
			}
		}

		/// <summary>
		/// Overlay listing CPU missions, built the same way as SceneSelectOffline except for what
		/// happens when a mission is chosen.
		/// </summary>
		class SceneSelectSingle : Scene2D
		{

			Title parent;
			MissionInformation[] missions;

			Font font;
			Font fontd;


			public SceneSelectSingle(Title parent)
				: base(false)
			{
				this.parent = parent;
				missions = parent.GetMissions();
				this.font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
				this.fontd = GraphicsManager.CreateFont("System/Font/font14.sff");
			}

			public override void OnStart()
			{
				var black = new Actor2DSprite();
				black.Src = new umw.RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				black.CenterPosition = umw.CenterPosition.UpperLeft;
				black.Color = Color.Black;
				black.Color.A = 0.7f;
				black.DrawingPriority = 0;
				AddActor(black);
				string displaySize = Core.DisplaySize.X.ToString();
				var frame = new Actor2DSprite();
				frame.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + displaySize + "/frame_menu");
				frame.CenterPosition = umw.CenterPosition.UpperLeft;
				AddActor(frame);

				float x, y;

				if (Core.DisplaySize.X == 1280)
				{
					x = 500;
					y = 120;
				}
				else
				{
					x = 300;
					y = 80;
				}

				// Button layout follows the same rule as the VS overlay: the start point depends
				// on width, then each button is placed 50 lower.
				foreach (var mission in missions)
				{
					var attribute = Cache.MissionInstance.Where(a => a.FullName == mission.FullName).First().Assembly.GetCustomAttributes(true).ToArray();
					var name = mission.Name;
					var description = mission.Description;

					var button = new TextButtonActor();
					button.CenterPosition = umw.CenterPosition.UpperLeft;
					button.Font = font;
					button.Text = name;
					button.Position.X = x;
					button.Position.Y = y;
					button.ColorOver = Color.Red;
					button.MouseDown += delegate
					{
						parent.ChangeNext(
						() =>
						{
							// After the fade, a fresh mission object is created from the cached
							// instance with the matching FullName. BattleOffline starts with
							// default InitializeParameter, true, and ReturnTarget.Title; First
							// throws if no instance matches.
							var missionInstance = Cache.MissionInstance.Where(a => a.FullName == mission.FullName).First().Create();
							var parameter = new thrts.Game.InitializeParameter();
							Core.AddScene(new BattleOffline(missionInstance, parameter, true, BattleOffline.ReturnTarget.Title));
							parent.BeVanished();
						});
						BeVanished();
					};
					button.DescriptionFont = fontd;
					button.Description = description;

					AddActor(button);

					y += 50;
				}

			}

			/// <summary>
			/// Same right-click rule as the VS overlay: vanish and re-enable the parent's buttons.
			/// </summary>
			public override void OnUpdated()
			{
				if (Mouse.RightState == MouseState.Down)
				{
					this.BeVanished();
					parent.SetButtonEnabled(true);
				}
			}

			public override void OnVanish()
			{
			}
		}
	}
}
