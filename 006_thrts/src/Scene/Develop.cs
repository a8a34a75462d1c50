/*
 * Builds a developer menu scene from text buttons. Some buttons replace it with another scene, a
 * grid of mission buttons starts an offline battle for a named mission type, and Easy, Normal and
 * Hard set the difficulty those battles use. The single-mode button opens a SceneSelectSingle
 * child over this scene and disables all its buttons until the child is closed by right-click or a
 * mission is picked. A mission picked there goes through ChangeNext, which fades to black before
 * starting the battle and vanishing this scene.
 */
using System;
using System.Linq;

namespace thrts.Scene {
	using Utl = thrts.Game.Utls;
	using umw;
	/// <summary>
	/// 開発用タイトルシーンです
	/// </summary>
	class Develop : umw.Scene2D {
		/// <summary>
		/// 開発ボタンで使用する開発用フォントを使用します
		/// </summary>
		umw.Font developFont;

		/// <summary>
		/// 直近で作ったストーリーミッション用のUI
		/// </summary>
		Game.StoryUI ui;

		/// <summary>
		/// Holds difficulty 0, 1 or 2 from the selector. It is read when a mission button is
		/// clicked, not when the button was made.
		/// </summary>
		int missionDifficulty;

		public Develop() : base(false) {

			developFont = umw.GraphicsManager.CreateFont("System/Font/Font.sff");

			//"通常起動"ボタン
			{
				var b = new thrts.Actor.TextButtonActor();
				b.CenterPosition = umw.CenterPosition.UpperLeft;
				b.Font = developFont;
				b.Text = "通常起動";
				b.Position.X = 50;
				b.Position.Y = 50;
				b.ColorOver = umw.Color.Red;
				// Adds the next scene before BeVanished removes this one.
				b.MouseDown += () => {
					umw.Core.AddScene(new Logo());
					BeVanished();
				};
				AddActor(b);
			}

			//"タイトルへ"ボタン
			{
				var b = new thrts.Actor.TextButtonActor();
				b.CenterPosition = umw.CenterPosition.UpperLeft;
				b.Font = developFont;
				b.Text = "タイトルへ";
				b.Position.X = 50;
				b.Position.Y = 100;
				b.ColorOver = umw.Color.Red;
				b.MouseDown += () => {
					umw.Core.AddScene(new Title());
					BeVanished();
				};
				AddActor(b);
			}


			//"シングルモードへ"ボタン
			{
				var b = new thrts.Actor.TextButtonActor();
				b.CenterPosition = umw.CenterPosition.UpperLeft;
				b.Font = developFont;
				b.Text = "シングルモード";
				b.Position.X = 50;
				b.Position.Y = 200;
				b.ColorOver = umw.Color.Red;
				b.MouseDown += () => {
					// Unlike the other buttons, this one keeps the menu alive: every button gets
					// the child scene and is disabled. The child re-enables them when it closes on
					// right-click.
					var scene = new SceneSelectSingle(this);
					SetChildSceneToButton(scene);
					umw.Core.AddScene(scene);
					SetButtonEnabled(false);
				};
				AddActor(b);
			}

			//"ギャラリー"ボタン
			{
				var b = new thrts.Actor.TextButtonActor();
				b.CenterPosition = umw.CenterPosition.UpperLeft;
				b.Font = developFont;
				b.Text = "ギャラリー";
				b.Position.X = 50;
				b.Position.Y = 250;
				b.ColorOver = umw.Color.Red;
				b.MouseDown += () => {
					umw.Core.AddScene(new Gallery());
					BeVanished();
				};
				AddActor(b);
			}

			//"サウンドルーム"ボタン
			{
				var b = new thrts.Actor.TextButtonActor();
				b.CenterPosition = umw.CenterPosition.UpperLeft;
				b.Font = developFont;
				b.Text = "サウンドルーム";
				b.Position.X = 50;
				b.Position.Y = 300;
				b.ColorOver = umw.Color.Red;
				b.MouseDown += () => {
					umw.Core.AddScene(new SoundRoom());
					BeVanished();
				};
				AddActor(b);
			}

			// Each mission button is keyed by the full type name of a mission in
			// Script.Cache.MissionInstance.
			AddActor(CreateMissionButton("テストミッション(開発者A)へ", new Vector2D(450, 50), "LotusCraft.Test.TestMissionForDeveloperA"));
AddActor(CreateMissionButton("テストミッション(開発者B)へ", new Vector2D(450, 100), "LotusCraft.Test.TestMissionForDeveloperB"));
AddActor(CreateMissionButton("テストミッション(開発者C)へ", new Vector2D(450, 150), "LotusCraft.Test.TestMissionForDeveloperC"));
AddActor(CreateMissionButton("プロローグ１話", new Vector2D(50, 350), "LotusCraft.Story.Story01"));
AddActor(CreateMissionButton("プロローグ２話", new Vector2D(200, 350), "LotusCraft.Story.Story02"));
AddActor(CreateMissionButton("プロローグ３話", new Vector2D(350, 350), "LotusCraft.Story.Story03"));
AddActor(CreateMissionButton("ストーリー白１話", new Vector2D(50, 380), "LotusCraft.Story.Story04"));
AddActor(CreateMissionButton("ストーリー白２話", new Vector2D(200, 380), "LotusCraft.Story.Story05"));
AddActor(CreateMissionButton("ストーリー白３話", new Vector2D(350, 380), "LotusCraft.Story.Story06"));
AddActor(CreateMissionButton("ストーリー白４話", new Vector2D(500, 380), "LotusCraft.Story.StoryWhite04"));
AddActor(CreateMissionButton("ストーリー青１話", new Vector2D(50, 410), "LotusCraft.Story.StoryBlue01"));
AddActor(CreateMissionButton("ストーリー青２話", new Vector2D(200, 410), "LotusCraft.Story.StoryBlue02"));
AddActor(CreateMissionButton("ストーリー青３話", new Vector2D(350, 410), "LotusCraft.Story.StoryBlue03"));
AddActor(CreateMissionButton("ストーリー青４話", new Vector2D(500, 410), "LotusCraft.Story.StoryBlue04"));
AddActor(CreateMissionButton("ストーリー赤１話", new Vector2D(50, 440), "LotusCraft.Story.StoryRed01"));
AddActor(CreateMissionButton("ストーリー赤２話", new Vector2D(200, 440), "LotusCraft.Story.StoryRed02"));
AddActor(CreateMissionButton("ストーリー赤３話", new Vector2D(350, 440), "LotusCraft.Story.StoryRed03"));
AddActor(CreateMissionButton("ストーリー赤４話", new Vector2D(500, 440), "LotusCraft.Story.StoryRed04"));
AddActor(CreateMissionButton("ストーリー緑１話", new Vector2D(50, 470), "LotusCraft.Story.StoryGreen01"));
AddActor(CreateMissionButton("ストーリー緑２話", new Vector2D(200, 470), "LotusCraft.Story.StoryGreen02"));
AddActor(CreateMissionButton("ストーリー緑３話", new Vector2D(350, 470), "LotusCraft.Story.StoryGreen03"));
AddActor(CreateMissionButton("ストーリー緑４話", new Vector2D(500, 470), "LotusCraft.Story.StoryGreen04"));
AddActor(CreateMissionButton("ストーリー黒１話", new Vector2D(50, 500), "LotusCraft.Story.StoryBlack01"));
AddActor(CreateMissionButton("ストーリー黒２話", new Vector2D(200, 500), "LotusCraft.Story.StoryBlack02"));
AddActor(CreateMissionButton("ストーリー黒３話", new Vector2D(350, 500), "LotusCraft.Story.StoryBlack03"));
AddActor(CreateMissionButton("ストーリー黒４話", new Vector2D(500, 500), "LotusCraft.Story.StoryBlack04"));

			{
				var easy = CreateDevelopButton("Easy", new Vector2D(50, 540));
				var normal = CreateDevelopButton("Normal", new Vector2D(150, 540));
				var hard = CreateDevelopButton("Hard", new Vector2D(250, 540));
				// Stores the level and tints only the matching button; for example,
				// setDifficulty(2) tints Hard green and turns Easy and Normal white.
				var setDifficulty = new Action<int>((a) =>
				{
					var color = new umw.Color(0.1f, 1.0f, 0.5f, 1.0f);
					this.missionDifficulty = a;
					easy.ColorNormal = (a == 0 ? color : umw.Color.White);
					normal.ColorNormal = (a == 1 ? color : umw.Color.White);
					hard.ColorNormal = (a == 2 ? color : umw.Color.White);
				});
				easy.MouseDown += () => setDifficulty(0);
				normal.MouseDown += () => setDifficulty(1);
				hard.MouseDown += () => setDifficulty(2);

				// Applied once at start so Easy is highlighted and missionDifficulty is 0 before
				// any click.
				setDifficulty(0);

				AddActor(easy);
				AddActor(normal);
				AddActor(hard);
			}
		}

		/// <summary>
		/// Shared layout for developer buttons: anchored upper-left, drawn in the developer font,
		/// red on hover. Callers add their own MouseDown handlers.
		/// </summary>
		private thrts.Actor.TextButtonActor CreateDevelopButton(string text, Vector2D position) {
			return new thrts.Actor.TextButtonActor() {
				CenterPosition = umw.CenterPosition.UpperLeft,
				Font = developFont,
				Text = text,
				Position = new umw.Vector2D(position.X, position.Y),
				ColorOver = umw.Color.Red,
			};
		}

		private thrts.Actor.TextButtonActor CreateMissionButton(string text, Vector2D position, string missionTypeName) {
			var ret = CreateDevelopButton(text, position);
			ret.MouseDown += () => {
				// The name must equal a FullName in the cache; otherwise FirstOrDefault returns
				// null and the Create call throws.
				var m = Script.Cache.MissionInstance.FirstOrDefault(mi => mi.FullName == missionTypeName).Create();
				var p = new Game.InitializeParameter()
				{
					MissionDifficulty = this.missionDifficulty
				};
				// BattleOffline receives the created mission, the current difficulty and
				// ReturnTarget.Title.
				umw.Core.AddScene(new Game.BattleOffline(m, p, true, Game.BattleOffline.ReturnTarget.Title));
				BeVanished();
			};
			return ret;
		}

		public override void OnStart() {


		}

		public override void OnUpdating() {

		}


		public override void OnUpdated() {

		
		}

		/// <summary>
		/// Only missions whose Mode is Single are listed in the selection scene.
		/// </summary>
		private Script.MissionInformation[] GetMissions() {
			return Script.Cache.MissionInformations.Where(a => a.Mode == MissionMode.Single).ToArray();
		}

		/// <summary>
		/// Covers the display with a black sprite whose alpha starts at 0 and eases to 1.0, and
		/// runs action from the mover's callback. Buttons are disabled right away so another click
		/// cannot start a second transition during the fade.
		/// </summary>
		private void ChangeNext(Action action) {
			var scn = new umw.Actor2DSprite();
			scn.Src = new umw.RectF(0.0f, 0.0f, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
			scn.CenterPosition = umw.CenterPosition.UpperLeft;
			scn.Color = umw.Color.Black;
			scn.DrawingPriority = 255;
			scn.Color.A = 0.0f;
			scn.AddMover(umw.Actor2DMover.EaseAlphaTo(1.00f, umw.EasingStart.Constant, umw.EasingEnd.Constant), 0, 15, new umw.Actor2DCallback((a) =>
			{
				action();
			}));
			AddActor(scn);
			SetButtonEnabled(false);
		}

		/// <summary>
		/// Walks every actor and sets Enabled on both text and image buttons; other actor kinds are
		/// left alone.
		/// </summary>
		private void SetButtonEnabled(bool value) {
			foreach(var i in AllActors.Where(act => act is Actor.TextButtonActor).Select(act => act as Actor.TextButtonActor)) {
				i.Enabled = value;
			}
			foreach (var i in AllActors.Where(act => act is Actor.ImageButtonActor).Select(act => act as Actor.ImageButtonActor))
			{
				i.Enabled = value;
			}
		}

		/// <summary>
		/// Gives every text and image button the same child scene reference.
		/// </summary>
		private void SetChildSceneToButton(umw.Scene2D childScene) {
			foreach (var i in AllActors.Where(act => act is Actor.TextButtonActor).Select(act => act as Actor.TextButtonActor)) {
				i.ChildScene = childScene;
			}
			foreach (var i in AllActors.Where(act => act is Actor.ImageButtonActor).Select(act => act as Actor.ImageButtonActor)) {
				i.ChildScene = childScene;
			}
		}

		/// <summary>
		/// A modal mission list shown over Develop. It reads the parent's missions and difficulty
		/// and controls the parent's buttons.
		/// </summary>
		class SceneSelectSingle : umw.Scene2D {
			Develop parent;

			Script.MissionInformation[] missions;

			umw.Font font;
			umw.Font fontd;

			public SceneSelectSingle(Develop parent) : base(false) {
				this.parent = parent;
				// The mission list is fixed at construction; OnStart builds one button per entry.
				this.missions = parent.GetMissions();
				font = umw.GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
				fontd = umw.GraphicsManager.CreateFont("System/Font/font14.sff");
			}

			public override void OnStart() {
				{
					var bg = new umw.Actor2DSprite();
					bg.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
					bg.CenterPosition = umw.CenterPosition.UpperLeft;
					bg.Color = umw.Color.Black;
					bg.Color.A = 0.7f;
					bg.DrawingPriority = 0;
					AddActor(bg);
				}

				// The display width, for example 1280, picks the folder of the frame texture.
				var fn = umw.Core.DisplaySize.X.ToString();
				{
					var bg = new umw.Actor2DSprite();
					bg.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + fn + "/frame_menu");
					bg.CenterPosition = umw.CenterPosition.UpperLeft;
					AddActor(bg);
				}

				float y;
				float x;
				// A 1280-wide display starts the list at (500,120); any other width starts it at
				// (300,80).
				if (umw.Core.DisplaySize.X == 1280) {
					x = 500;
					y = 120;
					}else {
					x = 300;
					y = 80;
				}

				foreach (var i in missions) {
					// Each MouseDown lambda captures this local, so every button starts its own
					// mission.
					var mission = i;
					{
var attributes = Script.Cache.MissionInstance.Where(a => a.FullName == mission.FullName).First().Assembly.GetCustomAttributes(true).ToArray();
var name = i.Name;
var description = i.Description;
						var b = new thrts.Actor.TextButtonActor();
						b.CenterPosition = umw.CenterPosition.UpperLeft;
						b.Font = font;
						b.Text = name;
						b.Position.X = x;
						b.Position.Y = y;
						b.ColorOver = umw.Color.Red;
						b.MouseDown += () => {
							// The battle is created inside the fade callback and reads
							// parent.missionDifficulty at that moment. This child vanishes at
							// once, so only the parent's fade remains on screen.
							parent.ChangeNext(() => {
                                var m = Script.Cache.MissionInstance.Where(a => a.FullName == mission.FullName).First().Create();
								var p = new Game.InitializeParameter()
								{
									MissionDifficulty = parent.missionDifficulty
								};
								
								umw.Core.AddScene(new Game.BattleOffline(m, p, true, Game.BattleOffline.ReturnTarget.Title));
								parent.BeVanished();
							});
							BeVanished();
						};
						b.DescriptionFont = fontd;
						b.Description = description;
						AddActor(b);
					}

					// Buttons step down 50 pixels; on a 1280-wide display the third mission sits
					// at y 220.
					y += 50;
				}
			}

			public override void OnUpdated() {
				// A right-click closes the list and re-enables the parent's buttons, which were
				// disabled when it opened.
				if (umw.Mouse.RightState == umw.MouseState.On) {
					BeVanished();
					parent.SetButtonEnabled(true);
				}
			}

			public override void OnVanish() {

			}
		}
	}
}
