/*
 * Shows a fixed list of background music tracks as clickable titles; clicking one crossfades to
 * that track with its loop range and shows its description text. The constructor fills the track
 * list, and OnFirstUpdate builds every actor with all buttons disabled until a black overlay has
 * faded out. The return button fades to black, then adds a Title scene and vanishes this one.
 * OnUpdated ticks the nested controller so faded tracks are stopped and dropped, and OnDestruct
 * stops whatever the controller still holds.
 */
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Actor;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	class SoundRoom : Scene2D
	{
		Font font;
		/// <summary>
		/// Filled only in the constructor; list order sets both button order and vertical position
		/// (y = 50 + 30 * i), so the sixteenth entry sits at y = 500.
		/// </summary>
		List<SoundInformation> informations = new List<SoundInformation>();
		/// <summary>
		/// Owns every StreamSound it creates; the scene must call its Update each frame and its
		/// Stop on destruct.
		/// </summary>
		BGMController bgmController = new BGMController();

		Texture returnButton;
		Texture returnButtonOver;
		ImageButtonActor actorReturnButton;

		Actor2DSprite fadeA;

		/// <summary>
		/// Display width as text, captured once and used to pick per-resolution texture paths; for
		/// example, a width of 1280 gives "System/Replay/1280/Background".
		/// </summary>
		string windowSizeX;

		StaticSound clickSound;

		public SoundRoom() : base(false)
		{
			windowSizeX = Core.DisplaySize.X.ToString();

			// Each entry holds the asset path, the shown title, the description and the loop start
			// and end later passed to SetLoop.
			informations.Add(new SoundInformation("BGM/Title.ogg", "とうほう☆ストラテジー", "オリジナルのテーマ曲です。\n" + "今回は蟒酒宴と趣を変えてポップで明るい感じということだったので、\n" + "こんな感じになりました。\n" + "実は蟒酒宴テーマ曲のメロディーを使ってます。（わかりますか？）\n\nさうんどや", 15.23f, 133.3846f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Option.ogg", "Adjustment", "作ってから気づいたのですが、友人にペルソナの曲っぽいって言われました。\n" + "実はコード進行が山田さん大好きなアレです。\n\nさうんどや", 0f, 107.519f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Select.ogg", "in Lounge", "イントロ後のウォーキング・ベースが気に入ってます。\n\nさうんどや", 3.555f, 96f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Ending.ogg", "スタッフロール", "よく覚えてないのですが、何かの事情があってとても急いで作った曲です。\n" + "和太鼓とか好きです。\n\nさうんどや", 0f, 141.118f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Hakurei.ogg", "結界の向こう側", "ちょうど博麗神社のマップが出来た頃で、\n" + "サンプルのイラストを見ながら作ってました。\n" + "霧がかかったような幻想郷の風景を思い描いて。\n" + "一度でいいから行ってみたい…。\n\nさうんどや", 16f, 208f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_MahouNoMori.ogg", "人形たちの行軍", "確か一番最初に作ったマップ曲で、\n" + "方向性をかなり悩んでいた記憶があります。\n" + "蟒酒宴と同じでもつまらないし、\n" + "かといってマップ曲まで明るくポップな感じというのも…。\n" + "結果としてこの曲は蟒酒宴の雰囲気に\n" + "引きづられてるんですけどね＞＜\n\nさうんどや", 29.09f, 189.091f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Hitozato.ogg", "Eastern", "全体的に今回は4つ打ちが多いですね＞＜\u3000\n" + "人里の賑やかな感じをイメージして作りました。\n\nさうんどや", 31.384f, 241.846f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Tenkai.ogg", "upper region", "雲の上な感じを出すために安直に空間系のシンセを使ってます。\n" + "うまくいったかな？\n\nさうんどや", 6.62f, 153.931f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_TaiyouNoHatake.ogg", "Helianthus ", "手元の製作ログを見たら、これ、Ver0.5って書いてあるぞ・・・・・・・・・・・・・・・\n" + "・・・・・・・・・・・・・・・きっと製作ログが古いんだ。そうに違いないんだ。\n\nさうんどや", 12.229f, 171.21f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Senkai.ogg", "Spirit", "マップが既に完成していたので、それに合わせて作りました。\n" + "プログレ作ろうとしていた記憶があるんですが、\n" + "これ、今聞いてみるとプログレなのかしら…\n\nさうんどや", 8f, 248f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Chikurin.ogg", "night flight", "この辺からかなり好き勝手やっていました。\n" + "竹林を駆け抜ける疾走感を…ということでムンベに挑戦してみました。\n\nさうんどや", 16.5f, 180f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_YoukaiNoYama.ogg", "in God's Mountain", "とても気に入ってます。原作でも風神録が一番好きなのです。\n\nさうんどや", 19.741f, 238.064f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Kouma.ogg", "十字架", "紅魔館の曲と言えば、前作蟒酒宴の紅魔館組BGMは\n" + "出てくるテーマごとにテンポが違います。\n" + "我ながら無理矢理な試みだったなと…\n\nさうんどや", 35.2f, 236.8f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_Kyuuto.ogg", "KYU-TO Disco", "ノリノリで作りました。\u3000曲名は某STGのパクりです！\u3000\nイントロからの急な盛り上がりが気に入ってます！\n\nさうんどや", 71.111f, 241.777f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_HitozatoYoru.ogg", "My Emotion", "ところで、猫叉Masterが好きです。\n\nさうんどや", 14.222f, 213.3333f));
			informations.Add(new SoundRoom.SoundInformation("BGM/Battle_MugenkanGate.ogg", "Red Bossa", "Bad Apple,有名なので思いっきり方向性を変えてやろうと\n" + "思案した結果ボッサになりました。\n" + "思いの外上手くまとまったかなぁと。\n\nさうんどや", 29.538f, 197.538f));
		}

		public override void OnFirstUpdate()
		{
			var size = windowSizeX;

			// フォント
			font = GraphicsManager.CreateFont("System/Font/Font.sff");

			clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1f, false);

			// BGM
			bgmController.Play("BGM/Option.ogg", 0f, 107.519f);

			// 解説文
			Actor2DText description = new Actor2DText();
			description.Font = font;
			// Stays empty until a title is clicked.
			description.Text = string.Empty;
			// Only a width of exactly 1280 gets the wide layout; any other width falls back to the
			// smaller positions.
			if (Core.DisplaySize.X == 1280)
				description.Position = new Vector2D(620, 220);
			else
				description.Position = new Vector2D(330, 200);
			description.CenterPosition = CenterPosition.LeftUp;
			description.DrawingPriority = 30;

			AddActor(description);

			// 曲リスト
			for (int i = 0; i < informations.Count; i++)
			{
				SoundInformation info = informations[i];

				TextButtonActor textButton = new TextButtonActor();
				textButton.Font = font;
				textButton.Text = info.Title;
				if (Core.DisplaySize.X == 1280)
					textButton.Position = new Vector2D(250, 50 + 30 * i);
				else
					textButton.Position = new Vector2D(100, 50 + 30 * i);
				textButton.CenterPosition = CenterPosition.LeftUp;
				textButton.ColorOver = Color.Red;
				textButton.DrawingPriority = 30;
				// info is declared inside the loop body, so each handler captures its own entry
				// rather than the last one.
				textButton.MouseDown += () =>
				{
					bgmController.Play(info.Path, info.LoopStart, info.LoopEnd);
					description.Text = info.Description;
				};

				AddActor(textButton);
			}
			// テクスチャ
			Texture background = Utl.LoadTextureDDSorPNG("System/Replay/" + size + "/Background");
			Texture bookDeco = Utl.LoadTextureDDSorPNG("System/Replay/" + size + "/Onmyou");
			Texture writingDesk = Utl.LoadTextureDDSorPNG("System/Sound_Gallery/front_" + size);
			returnButton = Utl.LoadTextureDDSorPNG("System/Replay/" + size + "/Return");
			returnButtonOver = Utl.LoadTextureDDSorPNG("System/Replay/" + size + "/Return_Over");

			Texture list = Utl.LoadTextureDDSorPNG("System/Sound_Gallery/sound_list_" + size);

			// FadeA
			fadeA = new Actor2DSprite();
			fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			fadeA.CenterPosition = CenterPosition.LeftUp;
			fadeA.Color = Color.Black;
			fadeA.DrawingPriority = 255;
			// The overlay starts opaque and eases to transparent with mover arguments 0 and 15;
			// only when it finishes are the buttons enabled, so clicks made during the fade-in are
			// ignored.
			fadeA.AddMover(Actor2DMover.EaseAlphaTo(0), 0, 15, (a) =>
			{
				SetButtonEnabled(true);
			});

			AddActor(fadeA);

			// 背景
			var actorBackground = new Actor2DSprite();
			actorBackground.Texture = background;
			actorBackground.CenterPosition = CenterPosition.LeftUp;
			AddActor(actorBackground);

			// 本デコ
			var actorBookDeco = new Actor2DSprite();
			actorBookDeco.Texture = bookDeco;
			if (Core.DisplaySize.X == 1280)
			{
				actorBookDeco.Position.X = 1073;
				actorBookDeco.Position.Y = 103;
			}
			else
			{
				actorBookDeco.Position.X = 690;
				actorBookDeco.Position.Y = 23;
			}
			// Adds -2 to Angle on every update, so the decoration spins continuously.
			actorBookDeco.Update += a => a.Angle -= 2;
			AddActor(actorBookDeco);

			// 前景
			var actorWritingDesk = new Actor2DSprite();
			actorWritingDesk.Texture = writingDesk;
			actorWritingDesk.CenterPosition = CenterPosition.LeftUp;
			AddActor(actorWritingDesk);

			// 戻るボタン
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
			// Disabling the buttons right after the overlay is added stops a second click from
			// starting another fade and adding a second Title scene.
			actorReturnButton.MouseDown += () =>
			{
				var fade = new Actor2DSprite();
				fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fade.CenterPosition = CenterPosition.LeftUp;
				fade.Color = Color.Black;
				// Alpha starts at 0, so this overlay goes from transparent to black, the reverse
				// of fadeA.
				fade.Color.A = 0;
				fade.DrawingPriority = 255;
				fade.AddMover(Actor2DMover.EaseAlphaTo(1), 0, 15, (a) =>
				{
					Core.AddScene(new Title());
					BeVanished();
				});
				AddActor(fade);
				SetButtonEnabled(false);
			};
			actorReturnButton.MouseDownSoundEffect = clickSound;
			AddActor(actorReturnButton);

			// リスト
			var actorList = new Actor2DSprite();
			actorList.Texture = list;
			actorList.CenterPosition = CenterPosition.LeftUp;
			actorList.DrawingPriority = 10;
			AddActor(actorList);

			// All buttons start disabled; only the completion callback of fadeA enables them.
			SetButtonEnabled(false);
		}

		/// <summary>
		/// Crossfades tracks by keeping one entry per started track and marking older entries as
		/// fading out, with a counter that drives their removal.
		/// </summary>
		class BGMController
		{
			List<BGM> bgms = new List<BGM>();

			class BGM
			{
				/// <summary>
				/// Set once a newer track starts; only fading entries advance Count.
				/// </summary>
				public bool Fadeout = false;
				public int Count = 0;
				public StreamSound BGM_ = null;
				public string Path = string.Empty;
			}

			/// <summary>
			/// Stops and removes entries whose counter is above 60, then advances the counter of
			/// each fading entry. Trace: an entry marked fading before call 1 reaches 61 on call 61
			/// and is stopped and removed on call 62.
			/// </summary>
			public void Update()
			{
				foreach (BGM bgm in bgms.Where(a => a.Count > 60))
					bgm.BGM_.Stop();

				bgms.RemoveAll(a => a.Count > 60);

				foreach (BGM bgm in bgms)
				{
					if (bgm.Fadeout)
						bgm.Count += 1;
				}
			}

			public void Play(string path, float start, float end)
			{
				// A click on the track already playing is ignored, so it is not restarted; a path
				// that is still fading out counts as absent and gets a fresh entry.
				if (bgms.Any(a => a.Path == path && !a.Fadeout))
					return;
				BGM bgm = new BGM();
				bgm.BGM_ = SoundManager.CreateStreamSound(path, 1f);
				// The new track starts from position 0 and fades in while the loop below fades out
				// the older entries, giving a crossfade.
				bgm.BGM_.Play(0);
				bgm.BGM_.SetLoop(start, end);
				bgm.BGM_.FadeIn(1, 1);
				bgm.Path = path;

				// Every held entry, including those already fading, is faded again, but Count is
				// not reset, so their removal time is unchanged.
				foreach (BGM oldBgm in bgms)
				{
					oldBgm.BGM_.FadeOut(1);
					oldBgm.Fadeout = true;
				}

				bgms.Add(bgm);
			}

			public void Fadeout()
			{
				foreach (BGM bgm in bgms)
					bgm.BGM_.FadeOut(1);
			}

			public void Stop()
			{
				foreach (BGM bgm in bgms)
					bgm.BGM_.Stop();
			}
		}

		private void ReturnScene()
		{
			Core.AddScene(new Title());
			BeVanished();
		}

		/// <summary>
		/// Toggles every text button and image button among the scene's actors, meaning the song
		/// list and the return button together.
		/// </summary>
		private void SetButtonEnabled(bool value)
		{
			foreach (TextButtonActor actor in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
				actor.Enabled = value;

			foreach (ImageButtonActor actor in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
				actor.Enabled = value;
		}

		/// <summary>
		/// The controller's fade counter advances once per call here, so how long a fading track is
		/// kept depends on how often the scene updates.
		/// </summary>
		public override void OnUpdated()
		{
			this.bgmController.Update();
		}

		/// <summary>
		/// Stops every held entry, including those still fading, so no stream keeps playing after
		/// the scene is gone.
		/// </summary>
		public override void OnDestruct()
		{
			this.bgmController.Stop();
		}

		/// <summary>
		/// Plain data for one list entry; its loop start and end go unchanged to
		/// BGMController.Play.
		/// </summary>
		class SoundInformation
		{
			public string Path = string.Empty;
			public string Title = string.Empty;
			public string Description = string.Empty;
			public float LoopStart;
			public float LoopEnd;
			public SoundInformation(string path, string title, string description, float loopStart, float loopEnd)
			{
				this.Path = path;
				this.Title = title;
				this.Description = description;
				this.LoopStart = loopStart;
				this.LoopEnd = loopEnd;
			}
		}
	}
}
