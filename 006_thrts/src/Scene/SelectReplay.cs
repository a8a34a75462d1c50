/*
 * Replay selection screen. The constructor gathers .rpy files whose header version matches
 * Version.VersionKey, and OnStart builds the background, a return button, page-number buttons and
 * a sort toggle, calling setList to split the files into pages of rows. Clicking a row only
 * records the chosen path and sets replayUserNum. OnUpdated polls that state every update, and
 * once the header loads, toNext fades the screen out and swaps in a BattleReplay scene.
 * isTransiting keeps that swap from starting twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	// ファイル名リスト保持用
	internal class replayList {
		/// <summary>
		/// Pairs the text and the clickable frame of one row so page switching can show, hide and
		/// enable both together.
		/// </summary>
		public umw.Actor2DText filename;
		public Actor.ImageButtonActor listFrame;
	}

	/**
	 * リプレイ表示
	 */
	internal class SelectReplay : umw.Scene2D
	{
		/// <summary>
		/// file_paths and file_names are parallel arrays: index i in both refers to the same
		/// replay, and row click handlers read file_paths by that index.
		/// </summary>
		private string[] file_paths;
		private string[] file_names;

		// 選択されたリプレイ保持用変数
		private string ret_path = string.Empty;
		/// <summary>
		/// -1 means no replay chosen yet; a row click sets it to 0, which is what OnUpdated watches
		/// for.
		/// </summary>
		private int replayUserNum = -1;

		/// <summary>
		/// One inner list per page, each holding at most one_pages rows; setList appends to it and
		/// never clears it.
		/// </summary>
		private List<List<replayList>> contents = new List<List<replayList>>();

		private umw.Actor2DSprite fadeA;
		private umw.Font font;
		private umw.Font font14;
		/// <summary>
		/// Set once the BattleReplay scene is queued so later updates do not queue another.
		/// </summary>
		private bool isTransiting;
		private umw.Texture list_frame;
		private umw.Texture list_frame_over;

		private void SetButtonEnabled( bool value ) {
			// The as-cast filter keeps only TextButtonActor instances, so this enables or disables
			// the page-number buttons.
			IEnumerable<Actor.TextButtonActor> buttons =
					from act in this.AllActors where ( act as Actor.TextButtonActor ) != null select act as Actor.TextButtonActor;
			foreach ( Actor.TextButtonActor button in buttons )
			{
				button.Enabled = value;
			}
		}

		public SelectReplay() : base(false) {
			file_paths = System.IO.Directory.GetFiles("replay/", "*.rpy", System.IO.SearchOption.AllDirectories);

			// バージョンが違うものをリストから排除
			List<string> removed_filess = new List<string>();
			for (int i = 0; i < file_paths.Length; i++)
			{
				Game.Replay temp = new Game.Replay();
				// The && short-circuits, so the version is parsed only when the header loaded;
				// files that pass are kept, all others are dropped.
				if (temp.LoadHeader(file_paths[i])&&int.Parse(temp.VersionKey)==Version.VersionKey)
				{
					removed_filess.Add(file_paths[i]);
				}
			}
			file_paths = removed_filess.ToArray();

			// リプレイ一覧取得
			Array.Reverse(file_paths);
			file_names = new string[file_paths.Length];
			for(int i=0; i<file_paths.Length; i++) {
				file_names[i] = System.IO.Path.GetFileName(file_paths[i]);
			}
			// Asset folders are chosen by display width, e.g. width 1280 loads
			// "System/Replay/1280/list_frame".
			string name = umw.Core.DisplaySize.X.ToString();
			// Loaded here rather than in OnStart because setList needs them and runs again on
			// every sort.
			list_frame      = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/list_frame");
			list_frame_over = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/list_frame_over");

		}

		public override void OnStart()
		{
			font = umw.GraphicsManager.CreateFont("System/Font/Font.sff");
			font14 = umw.GraphicsManager.CreateFont("System/Font/font14.sff");

			string name=umw.Core.DisplaySize.X.ToString();

			umw.Texture Back_Ground = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/Background");

			umw.Texture Onmyou      = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/Onmyou");
			umw.Texture Front       = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/Front");
			umw.Texture Return      = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/Return");
			umw.Texture Return_Over = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/Return_Over");
			umw.Texture frame       = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/frame");
			umw.Texture File_Ascending = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/button_file");
			umw.Texture File_Ascending_over = Utl.LoadTextureDDSorPNG("System/Replay/"+name+"/button_file_over");
			umw.StaticSound SE_click = umw.SoundManager.CreateStaticSound( "System/SoundEffect/Click.wav", 16, 1.0f, false );

			// フェード
			fadeA = new umw.Actor2DSprite();

			// The black sprite covers the whole display and starts opaque; its mover eases alpha
			// to 0, and when that finishes the page-number buttons are enabled.
			fadeA.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
			fadeA.CenterPosition = umw.CenterPosition.UpperLeft;
			fadeA.Color = umw.Color.Black;
			// 255 is above every other priority used on this screen (the highest otherwise is 30),
			// so the fade covers everything.
			fadeA.DrawingPriority = 255;
			fadeA.AddMover(umw.Actor2DMover.EaseAlphaTo(0, umw.EasingStart.InSine, umw.EasingEnd.InSine), 0, 15, delegate(umw.Actor2D a)
			{
				this.SetButtonEnabled( true );
			});

			this.AddActor(fadeA);

			// 背景。
			umw.Actor2DSprite background = new umw.Actor2DSprite();
			background.Texture = Back_Ground;
			background.CenterPosition = umw.CenterPosition.UpperLeft;
			this.AddActor(background);

			umw.Actor2DSprite deco1 = new umw.Actor2DSprite();
			deco1.Texture = Onmyou;
			// Each layout block has one set of coordinates for a 1280-wide display and another for
			// every other width.
			if (umw.Core.DisplaySize.X == 1280)
			{
				deco1.Position.X = 1073;
				deco1.Position.Y = 103;
			}
			else
			{
				deco1.Position.X = 690;
				deco1.Position.Y = 23;
			}
			deco1.Update += new Action<umw.Actor2D>(delegate(umw.Actor2D a)
			{
				// Decreasing the angle by 2 each update keeps the decoration spinning.
				a.Angle -= 2.0f;
			});
			this.AddActor(deco1);

			umw.Actor2DSprite deco2 = new umw.Actor2DSprite();
			deco2.Texture = Front;
			deco2.CenterPosition = umw.CenterPosition.UpperLeft;
			this.AddActor(deco2);

			// もどるボタン
			Actor.ImageButtonActor imgButton = new Actor.ImageButtonActor(Return, Return_Over);
			if (umw.Core.DisplaySize.X == 1280)
			{
				imgButton.Position.X = 1164;
				imgButton.Position.Y = 44;
			}
			else
			{
				imgButton.Position.X = 707;
				imgButton.Position.Y = 33;
			}


			imgButton.MouseDown +=
				new Action(delegate
				{
					// A separate fade sprite is used here, so fadeA stays free for toNext.
					umw.Actor2DSprite fade = new umw.Actor2DSprite();
					fade.Src = new umw.RectF(0, 0, umw.Core.DisplaySize.X, umw.Core.DisplaySize.Y);
					fade.CenterPosition = umw.CenterPosition.UpperLeft;
					fade.Color = umw.Color.Black;
					// Alpha is reset after assigning Black so this fade starts transparent and
					// eases toward opaque.
					fade.Color.A = 0;
					fade.DrawingPriority = 255;

					fade.AddMover(umw.Actor2DMover.EaseAlphaTo(1, umw.EasingStart.InSine, umw.EasingEnd.InSine), 0, 15, delegate(umw.Actor2D a)
					{
						this.ReturnScene();
					});

					this.AddActor(fade);
					// Disabling the page buttons and the return button stops further clicks during
					// the 15-step fade before ReturnScene runs.
					this.SetButtonEnabled( false );
					imgButton.Enabled = false;
				});

			imgButton.MouseDownSoundEffect = SE_click;
			this.AddActor(imgButton);

			// リストの枠
			umw.Actor2DSprite list_frame = new umw.Actor2DSprite();
			list_frame.Texture = frame;
			if (umw.Core.DisplaySize.X == 1280)
			{
				list_frame.Position.X = 474;
				list_frame.Position.Y = 144;
			}
			else
			{
				list_frame.Position.X = 126;
				list_frame.Position.Y = 116;
			}
			list_frame.DrawingPriority = 10;
			list_frame.CenterPosition = umw.CenterPosition.UpperLeft;
			this.AddActor(list_frame);

			// リスト作成
			setList();

			// リスト番号追加
			int list_num_top  = 0;
			int list_num_left = 0;
			if (umw.Core.DisplaySize.X == 1280)
			{
				// 498 + 123 = 621 on a 1280-wide display.
				list_num_top  = 498 + 123;
				list_num_left = 498;
			}
			else
			{
				list_num_top  = 436;
				list_num_left = 145;
			}
			for (int i = 0; i < this.contents.Count(); i++)
			{
				Actor.TextButtonActor list_num = new Actor.TextButtonActor();
				list_num.ColorNormal = umw.Color.White;
				list_num.ColorOver = umw.Color.Blue;
				list_num.Font = font14;
				list_num.Text = (i + 1).ToString();
				// Buttons step 30 pixels apart; on a 1280 display page 3 (i = 2) sits at 498 + 20
				// + 60 = 578.
				list_num.Position.X = list_num_left + 20 + i * 30;
				list_num.Position.Y = list_num_top;
				list_num.CenterPosition = umw.CenterPosition.UpperLeft;
				list_num.DrawingPriority = 20;
				// Copying i gives each delegate its own page index; capturing the loop variable
				// directly would leave every button using the final value.
				int ind = i;
				list_num.MouseDown += new Action(delegate
				{
					// Hides every row on every page, then shows only page ind. contents is read at
					// click time, so after a sort this uses the rebuilt pages.
					foreach (List<replayList> file_list in contents)
					{
						foreach (replayList temp_list in file_list)
						{
							temp_list.filename.IsShown = false;
							temp_list.filename.IsUpdated = false;
							temp_list.listFrame.IsShown = false;
							temp_list.listFrame.IsUpdated = false;
							temp_list.listFrame.Enabled = false;
						}
					}
					foreach (replayList file in contents[ind])
					{
						file.filename.IsShown = true;
						file.filename.IsUpdated = true;
						file.listFrame.IsShown = true;
						file.listFrame.IsUpdated = true;
						file.listFrame.Enabled = true;
					}
				});
				this.AddActor(list_num);
			}
			// A local captured by the sort delegate, so it persists between clicks; the first
			// click sorts ascending, the next descending, and so on.
			bool sort_name_ascending = true;
			// ファイル名を昇順に並び変え
			Actor.ImageButtonActor file_sort = new Actor.ImageButtonActor(File_Ascending, File_Ascending_over);
			if (umw.Core.DisplaySize.X == 1280)
			{
				file_sort.Position.X = 497;
				file_sort.Position.Y = 151;
			}
			else
			{
				file_sort.Position.X = 145;
				file_sort.Position.Y = 121;
			}
			file_sort.DrawingPriority = 30;
			file_sort.CenterPosition = umw.CenterPosition.UpperLeft;
			file_sort.DescriptionFont = umw.GraphicsManager.CreateFont("System/Font/Font.sff");
			file_sort.Description = "ファイル名を昇順・降順で並び替えます。";
			file_sort.MouseDown += new Action(delegate
			{
				foreach (List<replayList> file_list in contents)
				{
					foreach (replayList file in file_list)
					{
						// The old row actors are vanished and contents is replaced with an empty
						// list before setList rebuilds, since setList only appends.
						file.filename.BeVanished();
						file.listFrame.BeVanished();
					}
				}
				contents = new List<List<replayList>>();

				if (sort_name_ascending)
				{
					// リプレイの名前が小さい順にソート
					string[] sorted_names = file_paths.OrderBy(n => n).ToArray(); // 昇順
					file_paths = sorted_names;
					for (int i = 0; i < file_paths.Length; i++)
					{
						// file_names keeps its length, so it is overwritten in place to stay
						// parallel with the re-sorted file_paths.
						file_names[i] = System.IO.Path.GetFileName(sorted_names[i]);
					}
					sort_name_ascending = false;
				}
				else
				{
					// リプレイの名前が大きい順にソート
					string[] sorted_names = file_paths.OrderByDescending(n => n).ToArray(); // 降順
					file_paths = sorted_names;
					for (int i = 0; i < file_paths.Length; i++)
					{
						file_names[i] = System.IO.Path.GetFileName(sorted_names[i]);
					}
					sort_name_ascending = true;
				}

				// リスト作成
				setList();
			});
			file_sort.MouseDownSoundEffect = SE_click;
			this.AddActor(file_sort);

		}

		/// <summary>
		/// Rows are placed by i % one_pages, so every page reuses the same slots. On a 1280
		/// display, i = 14 is slot 1 of page 2, with Y = 182 + 33.5 = 215.5.
		/// </summary>
		private void setList()
		{
			// ボタンの開始位置
			float left = 0, top = 0, space = 0;
			int one_pages = 13;
			if (umw.Core.DisplaySize.X == 1280)
			{
				left = 497;
				top = 182;
				space = 33.5f;
			}
			else
			{
				left = 145;
				top = 148;
				space = 31;
				// Pages hold 13 rows on a 1280-wide display and 9 otherwise.
				one_pages = 9;
			}

			List<replayList> content = new List<replayList>();
			for (int i = 0; i < this.file_paths.Length; i++)
			{
				int ind = i;
				// ボタン作成
				Actor.ImageButtonActor file = new Actor.ImageButtonActor(list_frame, list_frame_over);
				file.Position.X = left;
				file.Position.Y = top + space * (i % one_pages);
				file.CenterPosition = umw.CenterPosition.UpperLeft;
				file.DrawingPriority = 20;
				file.MouseDown += new Action(delegate
				{
					// Only records the choice; the scene change happens in OnUpdated.
					ret_path = file_paths[ind];
					replayUserNum = 0;
				});
				// Every row starts hidden, frozen and disabled; only page 0 is revealed after the
				// loop.
				file.IsShown = false;
				file.IsUpdated = false;
				file.Enabled = false;
				this.AddActor(file);
				// ファイル名　作成
				umw.Actor2DText file_name = new umw.Actor2DText();
				file_name.Color = umw.Color.Gray;
				file_name.Font = this.font;
				file_name.Text = this.file_names[i];
				file_name.Position.X = left + 10;
				file_name.Position.Y = top + 8 + space * (i % one_pages);
				file_name.CenterPosition = umw.CenterPosition.UpperLeft;
				file_name.DrawingPriority = 30;
				file_name.IsShown = false;
				file_name.IsUpdated = false;
				this.AddActor(file_name);

				replayList temp_content = new replayList();
				temp_content.filename = file_name;
				temp_content.listFrame = file;
				content.Add(temp_content);

				// 規定数に達したら次のリストに
				if (content.Count() >= one_pages)
				{
					this.contents.Add(content);
					content = new List<replayList>();
				}
			}
			// The last partial page is kept, so 20 files at 13 per page give pages of 13 and 7.
			if (content.Count() > 0)
			{
				this.contents.Add(content);
			}

			// With no replays there are no pages and nothing is shown.
			if (contents.Count() > 0)
			{
				foreach (replayList file in this.contents[0])
				{
					file.filename.IsShown = true;
					file.filename.IsUpdated = true;
					file.listFrame.IsShown = true;
					file.listFrame.IsUpdated = true;
					file.listFrame.Enabled = true;
				}
			}
		}

		private void ReturnScene()
		{
			umw.Core.AddScene(new Title());
			this.BeVanished();
		}

		public override void OnUpdated()
		{
			if (!this.isTransiting)
			{
				if (this.replayUserNum >= 0)
				{
					Game.Replay temp = new Game.Replay();
					// If the header fails to load, replayUserNum stays at 0, so the load is
					// retried on every update.
					if (temp.LoadHeader(this.ret_path))
					{
						this.toNext(new Game.BattleReplay(this.ret_path, this.replayUserNum,Game.BattleReplay.ReturnTarget.SelectReplay));
						this.isTransiting = true;
					}
				}
			}
		}

		private void toNext(umw.Scene2D s)
		{
			this.SetButtonEnabled( false );
			// Reuses fadeA, which sits at alpha 0 after the opening fade, easing it back to
			// opaque. When that finishes, this scene is removed and s is added unless it is null.
			this.fadeA.AddMover(umw.Actor2DMover.EaseAlphaTo(1, umw.EasingStart.InSine, umw.EasingEnd.InSine), 0, 15, delegate(umw.Actor2D a)
			{
				this.BeVanished();
				if (s != null)
				{
					umw.Core.AddScene(s);
				}
			});
		}
	}
}
