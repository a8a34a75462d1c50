/*
 * Runs the online lounge screen. It fetches the list of open matches as XML from the HasseMatch
 * lounge, shows each match as a scrollable row with an enter button, and lets the player either
 * join a match or host a new one. Joining works as an IEnumerator<EnterCode> coroutine that each
 * row advances by one step per frame: it may open an InputPassword child scene, then hands off to
 * a VSOnlineSelectConnecting scene. Hosting opens a BuildRoom child scene, which can open
 * SelectMission and finally calls StartBuildRoom. Child scenes talk back through shared fields
 * (password, Mission), and the lounge's buttons stay disabled until a child scene re-enables them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Actor;
using thrts.Script;
using System.Xml.Linq;
using HasseMatch = thrts.Network.Hasse.Match;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	/// <summary>
	/// Each layout value is chosen from one of two sets: one when the display width is exactly
	/// 1280, and one for every other width.
	/// </summary>
	class OnlineLounge : Scene2D
	{
		/// <summary>
		/// These codes are yielded once per frame by EnterMatch and
		/// EnterMatchWithoutGettingPassword, and Match.OnUpdate acts on each one. OK leaves for the
		/// next scene. Connecting advances the retry counter. WaitPasword does nothing. Cancel
		/// re-enables the buttons quietly. AlreadyStart and Failed end the attempt and show the
		/// failure dialog.
		/// </summary>
		enum EnterCode
		{
			OK,
			Cancel,
			AlreadyStart,
			Failed,
			Connecting,
            WaitPasword,
		}

        // 対戦リスト項目に関して
        private const int matchDrawingPriority = 10;
        /// <summary>
        /// Row buttons and row text use 11. That puts them above the list background at 10 and
        /// below the list front frame at 50, so the frame covers rows that have scrolled past the
        /// list's edges.
        /// </summary>
        private const int matchButtonDrawingPriority = 11;
		private readonly int matchWidth;
		private readonly int matchHeight;
		/// <summary>
		/// This is the height in pixels of the band inside which rows count as visible, measured
		/// down from matchListY.
		/// </summary>
		private readonly int matchListVisibleAreaHeight;
		private readonly int matchListX;	// 対戦リストのX座標
		private readonly int matchListY;	// 対戦リストのY座標
		/// <summary>
		/// The offset ranges from 0 to matchHeight * count - matchListVisibleAreaHeight, or stays
		/// at 0 if the list is shorter than the band. The ScrollBar writes it while its button is
		/// dragged, and UpdateMatchList resets it to 0.
		/// </summary>
		private int matchListOffset;		// 対戦リストのスクロール値(0が最上部)

		#region Actor

		// 対戦情報を取得した後に対戦を作成
		class Match : Actor2D
		{
			/// <summary>
			/// Stands for one row of the match list. The row itself draws the texts and the lock
			/// icon, while a separate ImageButtonActor that it adds to the scene handles the
			/// clicks.
			/// </summary>
			OnlineLounge scene;
			ImageButtonActor enterButton;
			MatchInfomation info;
            /// <summary>
            /// Set in OnStart, and true for a row that fails the enterable check. Such a row draws
            /// the in-battle label in red and leaves out its category text.
            /// </summary>
            bool InBattle;
			Font font;
			Point2D pos;
			readonly Point2D matchButtonOffset;
			Texture locked;

			/// <summary>
			/// The join coroutine for this row. It stays null while nothing is running, is set on a
			/// click, and is set back to null when it reaches a terminal code.
			/// </summary>
			IEnumerator<EnterCode> events;
			/// <summary>
			/// Counts the frames on which the coroutine yielded Connecting. It goes back to 0 on
			/// each click and each retry.
			/// </summary>
			int connectingTime;	//IPアドレスが分からずデータベースからMatchInformationを再度取得し直している時間

			/// <summary>
			/// pos is the row's position relative to the top of the list, not to the screen.
			/// UpdateMatchList passes (0, matchHeight * index).
			/// </summary>
			public Match(OnlineLounge scene, MatchInfomation info, Point2D pos)
			{
				this.scene = scene;
				this.info = info;
				this.pos = pos;

				if (Core.DisplaySize.X == 1280)
				{
					matchButtonOffset = new Point2D(0, 0);
				}
				else
				{
					matchButtonOffset = new Point2D(0, 0);
				}

				font = GraphicsManager.CreateFont("System/Font/font14.sff");
			}

			/// <summary>
			/// A row is enterable only if Server is not the empty string, Version equals "2.23",
			/// and Category matches the FullName of a cached mission. Otherwise the row gets a
			/// disabled "notenter" frame.
			/// </summary>
			public override void OnStart()
            {
                string size = Core.DisplaySize.X.ToString();

				locked = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Locked");
				StaticSound clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1, false);

				// Takes the first cached mission whose FullName equals the category, or null if no
				// mission matches.
				MissionInformation matchingMission = Cache.MissionInformations.Where(a => a.FullName == info.Category).FirstOrDefault();

				if ((info.Server != string.Empty) && (info.Version == "2.23") && (matchingMission != null))//"2.23" -> ESC.Idの汎用化の必要
				{
					Texture _enterButton = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_frame");
					Texture _onMouseEnterButton = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_frame_onmouse");
					enterButton = new ImageButtonActor(_enterButton, _onMouseEnterButton);
					enterButton.DrawingPriority = matchButtonDrawingPriority;
					enterButton.CenterPosition = CenterPosition.UpperLeft;

					// Every frame, the button's screen position is rebuilt from the current scroll
					// offset. It is shown while its top edge lies between one button height above
					// the band and the band's bottom. Example at 1280 wide: the row at index 3 has
					// pos.Y 141, so with offset 0 its Y is 190 + 141 = 331, which lies inside
					// 148..545, and the button is shown.
					enterButton.Update += (a) =>
					{
						enterButton.Position.X = scene.matchListX + matchButtonOffset.X;
						enterButton.Position.Y = scene.matchListY + pos.Y - scene.matchListOffset + matchButtonOffset.Y;

						if (scene.matchListY - _enterButton.Size.Y <= enterButton.Position.Y && enterButton.Position.Y <= scene.matchListY + scene.matchListVisibleAreaHeight)
						{
							enterButton.IsShown = true;
							enterButton.MouseDownSoundEffect = clickSound;
						}
						else
						{
							enterButton.IsShown = false;
						}
					};

					// A click only counts when the whole button lies inside the band, so a row
					// that is partly clipped cannot be entered. The click disables every lounge
					// button and creates the coroutine, which OnUpdate then advances.
					enterButton.MouseDown += () =>
					{
						if (scene.matchListY <= enterButton.Position.Y && enterButton.Position.Y + _enterButton.Size.Y <= scene.matchListY + scene.matchListVisibleAreaHeight)
						{
							scene.SetButtonEnabled(false);

							connectingTime = 0;//ロビーのINFOタグからIP情報を取り寄せたいので、繋げない時間
							events = scene.EnterMatch(info);
						}
					};

					scene.AddActor(enterButton);

				    InBattle = false;
				}
				else
				{
					Texture _enterButton = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_frame_notenter");
					Texture _onMouseEnterButton = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_frame_notenter");
					// Both states use the same "notenter" texture, and the button is disabled, so
					// the row gives no hover feedback and cannot be clicked.
					enterButton = new ImageButtonActor(_enterButton, _onMouseEnterButton);
					enterButton.DrawingPriority = matchButtonDrawingPriority;
					enterButton.CenterPosition = CenterPosition.UpperLeft;
					enterButton.Enabled = false;

					enterButton.Update += (a) =>
					{
						enterButton.Position.X = scene.matchListX + matchButtonOffset.X;
						enterButton.Position.Y = scene.matchListY + pos.Y - scene.matchListOffset + matchButtonOffset.Y;
						enterButton.IsShown = scene.matchListY - _enterButton.Size.Y <= enterButton.Position.Y && enterButton.Position.Y <= scene.matchListY + scene.matchListVisibleAreaHeight;
					};

					enterButton.MouseDown += () => { };

					// Sets the first visibility before the Update handler has run even once.
					if (scene.matchListY - _enterButton.Size.Y <= enterButton.Position.Y && enterButton.Position.Y <= scene.matchListY + scene.matchListVisibleAreaHeight)
					{
						enterButton.IsShown = true;
					}
					else
					{
						enterButton.IsShown = false;
					}

					scene.AddActor(enterButton);

                    InBattle = true;
				}
			}

			public override void OnUpdate()
			{
				// The same visibility test as the button's, but worked in list coordinates: the
				// row is shown while pos.Y lies within [offset - matchHeight, offset + visible
				// height].
				if (scene.matchListOffset - scene.matchHeight <= pos.Y && pos.Y <= scene.matchListOffset + scene.matchListVisibleAreaHeight)
				{
					IsShown = true;
				}
				else
				{
					IsShown = false;
				}

				// Advances the coroutine by exactly one step per frame. Each branch below that
				// ends the attempt sets events to null, so the coroutine is never advanced again.
				if (events != null)
				{
					var failed = false;
					if (events.MoveNext())
					{
						switch (events.Current)
						{
							case EnterCode.OK:
								scene.StartToLogin();	//ここから新シーンへ。このシーンに戻る間もconnectingTimeを更新し続けるが、events.MoveNextが働かないので失敗してもタイムリミットが短くならない
								events = null;			//先にここを終わらせておくことで、events.MoveNextを呼ばないようにする
								break;

							// Only this case increases connectingTime, so the timeout counts
							// Connecting steps and ignores the time spent waiting on the password.
							case EnterCode.Connecting:
								connectingTime++;
								break;

							// Stays idle while the InputPassword scene is still alive.
							case EnterCode.WaitPasword:
								break;

							// The password entry was cancelled, so the buttons come back without
							// any failure dialog.
							case EnterCode.Cancel:
								events = null;
								scene.SetButtonEnabled(true);
								break;

							case EnterCode.AlreadyStart:
							case EnterCode.Failed:
								failed = true;
								events = null;
								break;

							default:
								break;
						}

						//IPアドレスが微妙で繋げない場合…たまにINFOタグから得たIP情報が間違っていることがあるので
						//特定のSleep以内に繋げなかった場合、データベースからMatchInformationを再度取得してIPなどを一から調べ直す。
						if (connectingTime > 30 * 3)
						{
							// After more than 30 * 3 Connecting steps, the attempt is dropped and
							// restarted on the next address. Each attempt has already advanced
							// ServerIndex. Example: with the addresses "h1:100,h2:200", the first
							// attempt uses h1 and sets the index to 1. A timeout then retries with
							// h2 and sets the index to 2. A further timeout finds Server null and
							// fails.
							if (info.Server != null)
							{
								//調べ直すと、一から繰り返すのと同義なので、EnterMatchを使いたいけどEnterCode.Okになると新シーンへ行ってしまう
								scene.CancelToEnterMatch();
								events = null;
								connectingTime = 0;
								// The retry skips the password prompt and reuses the password
								// already held by the lounge.
								events = scene.EnterMatchWithoutGettingPassword(info);
							}
							else
							{
								scene.CancelToEnterMatch();
								events = null;
								failed = true;
							}
						}
					}
					else
					{
						// If the coroutine runs out of codes without producing a terminal one,
						// that also counts as a failure.
						events = null;
						failed = true;
					}

					//接続に失敗したというダイアログを表示する
					if (failed)
					{
						// The failure dialog is its own scene at priority 5, made of a
						// half-transparent black cover and a centered message.
						var scn = new Scene2D(false);
						scn.Priority = 5;
						Core.AddScene(scn);

						var dialog = new Actor2DSprite();
						dialog.CenterPosition = CenterPosition.UpperLeft;
						dialog.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
						dialog.Color = Color.Black;
						dialog.Color.A = 0.5f;
						scn.AddActor(dialog);

						var dText = new Actor2DText();
						dText.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
						dText.Text = "接続に失敗しました。";
						dText.Font = font;
						dText.Update += (a_) => 
						{
							// Any left-click closes the dialog scene and re-enables the lounge
							// buttons. The check reads the mouse state and does not hit-test the
							// text.
							if (Mouse.LeftState == MouseState.Push)
							{
								a_.Scene.BeVanished();
								scene.SetButtonEnabled(true);
							}
						};
						dText.DrawingPriority = matchButtonDrawingPriority;
						scn.AddActor(dText);
					}
				}
			}

			public override void OnDraw()
			{
				// IsShown comes from OnUpdate, so rows outside the band skip all drawing.
				if (!IsShown)
					return;

                if (this.InBattle)
                {
                    int battleTextPosX;
                    int battleTextPosY;

                    if (Core.DisplaySize.X == 1280)
                    {
                        battleTextPosX = scene.matchListX + 269;
                        battleTextPosY = scene.matchListY + pos.Y - scene.matchListOffset + 12;
                    }
                    else
                    {
                        battleTextPosX = scene.matchListX + 258;
                        battleTextPosY = scene.matchListY + pos.Y - scene.matchListOffset + 12;
                    }

					if (info.Version == "2.23")
					{
						DrawText(new Vector2D(battleTextPosX, battleTextPosY), Vector2D.Zero, CenterPosition.UpperLeft, "対戦中", font.FontSize, Color.Red, font, matchButtonDrawingPriority);
					}
					else
					{
						DrawText(new Vector2D(battleTextPosX, battleTextPosY), Vector2D.Zero, CenterPosition.UpperLeft, "対戦中", font.FontSize, Color.Red, font, matchButtonDrawingPriority);
					}
				}

				// 対戦名の描画
				int textPosX;
				int textPosY;

				if (Core.DisplaySize.X == 1280)
				{
					textPosX = scene.matchListX + 69;
					// Every text position uses the same row Y formula as the enter button
					// (matchListY + pos.Y - matchListOffset), plus a fixed inset for each
					// resolution.
					textPosY = scene.matchListY + pos.Y - scene.matchListOffset + 12;
				}
				else
				{
					textPosX = scene.matchListX + 58;
					textPosY = scene.matchListY + pos.Y - scene.matchListOffset + matchDrawingPriority;
				}

				DrawText(new Vector2D(textPosX, textPosY), Vector2D.Zero, CenterPosition.UpperLeft, info.Name, font.FontSize, Color.Gray, font, matchButtonDrawingPriority);

				//対戦設定名を決めて描画する。
				if (!this.InBattle)
				{
					int categoryTextPosX;
					int categoryTextPosY;

					if (Core.DisplaySize.X == 1280)
					{
						categoryTextPosX = scene.matchListX + 419;
						categoryTextPosY = scene.matchListY + pos.Y - scene.matchListOffset + 12;
					}
					else
					{
						categoryTextPosX = scene.matchListX + 308;
						categoryTextPosY = scene.matchListY + pos.Y - scene.matchListOffset + matchDrawingPriority;
					}

					// The mission lookup runs again every frame. A category that matches no cached
					// mission is drawn as the "unknown match" text.
					MissionInformation matchingMission = Cache.MissionInformations.Where(a => a.FullName == info.Category).FirstOrDefault();

					if (matchingMission != null)
					{
						DrawText(new Vector2D(categoryTextPosX, categoryTextPosY), Vector2D.Zero, CenterPosition.UpperLeft, matchingMission.Name, font.FontSize, Color.Gray, font, matchButtonDrawingPriority);
					}
					else
					{
						DrawText(new Vector2D(categoryTextPosX, categoryTextPosY), Vector2D.Zero, CenterPosition.UpperLeft, "不明な対戦", font.FontSize, Color.Gray, font, matchButtonDrawingPriority);
					}
				}

				// パスワード付き対戦のロックアイコン
				if (info.Locked)
				{
					int lockY;
					int lockX;

					if (Core.DisplaySize.X == 1280)
					{
						lockX = scene.matchListX + 35;
						lockY = scene.matchListY + pos.Y - scene.matchListOffset + 22;
					}
					else
					{
						lockX = scene.matchListX + 31;
						lockY = scene.matchListY + pos.Y - scene.matchListOffset + 18;
					}

					// The lock icon is drawn centered on (lockX, lockY) at its full texture size.
					DrawRectangle(new Vector2D(lockX, lockY), Vector2D.Zero, CenterPosition.Center, 0, new Vector2D(1, 1),
								  new RectF(0, 0, locked.Size.X, locked.Size.Y), locked, Color.White, AlphaBlend.Trans, matchButtonDrawingPriority);
				}
			}

			public override void OnDestruct()
			{
				// The enter button is a separate actor in the scene, so it has to be removed here.
				// Otherwise it would stay behind when UpdateMatchList vanishes this row.
				if (enterButton != null)
				{
					enterButton.BeVanished();
				}
			}
		}


		// パスワード入力用のシーン
		class InputPassword : Scene2D
		{
			/// <summary>
			/// The lounge whose password field this scene writes before closing. EnterMatch polls
			/// IsAlive on this scene and then reads that field.
			/// </summary>
			OnlineLounge parent;

			Actor2DSprite background;
			ImageButtonActor buttonOK;
			ImageButtonActor buttonCancel;
			Actor2DInputMethod password;
			Font font;

			public InputPassword(OnlineLounge parent)
				: base(false)
			{
				this.parent = parent;

				string size = Core.DisplaySize.X.ToString();

				var clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1, false);

				Actor2DSprite fade = new Actor2DSprite();
				fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fade.CenterPosition = CenterPosition.UpperLeft;
				fade.Color = Color.Black;
				fade.Color.A = 0.7f;
				// Priority 0 places the dimming cover behind the frame and the controls of this
				// scene.
				fade.DrawingPriority = 0;
				AddActor(fade);// 手前部分黒くするためのフェード


				background = new Actor2DSprite();
				background.Texture = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Password");
				background.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
				AddActor(background);// 背景となるパスワード入力フレーム


				// OKボタン
				buttonOK = new ImageButtonActor(Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/OK"),
													  Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/OKOver"));
				buttonOK.Position = background.Position;
				buttonOK.Position.X -= 90;
				buttonOK.Position.Y += 60;
				// Copies the typed text to the lounge and closes the scene, which ends
				// EnterMatch's wait loop.
				buttonOK.MouseDown += () =>
				{
					parent.password = password.Text;
					BeVanished();
				};
				// OK stays disabled while the box is empty. So an empty password on close can only
				// come from Cancel, and EnterMatch treats it as a cancel.
				buttonOK.Update += (a) =>
				{
					if (password.Text == string.Empty)
					{
						buttonOK.Enabled = false;
					}
					else
					{
						buttonOK.Enabled = true;
					}
				};
				buttonOK.MouseDownSoundEffect = clickSound;
				AddActor(buttonOK);

				// キャンセルボタン
				buttonCancel = new ImageButtonActor(Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Cancel"),
												  Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/CancelOver"));
				buttonCancel.Position = background.Position;
				buttonCancel.Position.X += 90;
				buttonCancel.Position.Y += 60;
				buttonCancel.MouseDown += () =>
				{
					// Clearing the password is the signal for a cancel that EnterMatch checks for.
					parent.password = string.Empty;
					BeVanished();
				};
				buttonCancel.MouseDownSoundEffect = clickSound;
				AddActor(buttonCancel);


				// フォント
				font = GraphicsManager.CreateFont("System/Font/Font.sff");

				// インプットメソッド
				password = new Actor2DInputMethod();

				if (Core.DisplaySize.X == 1280)
				{
					password.Position.X = 495;
					password.Position.Y = 340;
				}
				else
				{
					password.Position.X = 255;
					password.Position.Y = 280;
				}

				password.TextBoxSize.X = 287;
				password.TextBoxSize.Y = 30;
				password.Font = font;
				// An alpha of 0 hides the text box fill, so the password frame texture shows
				// through.
				password.TextBoxBackgroundColor.A = 0;
				password.DoAlwaysShowsCursor = false;
				AddActor(password);
			}
		}

		// 対戦を作成するシーン
		class BuildRoom : Scene2D
		{
			/// <summary>
			/// The lounge that hosts the room. Cancel re-enables its buttons.
			/// </summary>
			OnlineLounge parent;

			Actor2DSprite background;
			Actor2DText error;
			ImageButtonActor buttonOK;
			ImageButtonActor buttonCancel;
			Actor2DInputMethod roomname; //部屋名
			Actor2DInputMethod port;
			Actor2DInputMethod password;
			/// <summary>
			/// Holds 9 buttons for delays 1 to 9. The observer array holds 5 buttons for the values
			/// 0 to 4.
			/// </summary>
			TextButtonActor[] delays;
			TextButtonActor[] observers;
			Font font;

            /// <summary>
            /// Delay, Mission and Observer hold the current choices, which the OK handler reads.
            /// SelectMission writes Mission as a FullName. Port only seeds the text of the port
            /// box.
            /// </summary>
            public int Delay { get; set; }
            public string Mission { get; set; }
            public int Port { get; set; }
            public int Observer { get; set; }

            /// <summary>
            /// Enables or disables every text and image button in this dialog. It is used while
            /// SelectMission is open on top.
            /// </summary>
            public void SetButtonEnabled(bool value)
            {
                foreach (var i in this.AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
                {
                    i.Enabled = value;
                }

                foreach (var i in this.AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
                {
                    i.Enabled = value;
                }
            }

			public BuildRoom(OnlineLounge parent)
				: base(false)
			{
				// Defaults come from the saved battle config. The observer count always starts at
				// 0.
				SaveBattleConfig.Load();
				Delay = SaveBattleConfig.Delay;
				Port = SaveBattleConfig.ServerPort;

				Mission = SaveBattleConfig.Mission;
				Observer = 0;

				// A saved mission that is no longer in Cache.MissionInstance is cleared. OK then
				// stays disabled until a mission is picked.
				if (Cache.MissionInstance.FirstOrDefault(m => m.FullName == this.Mission) == null)
				{
					Mission = string.Empty;
				}

                var clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1, false);

				this.parent = parent;

                string size = Core.DisplaySize.X.ToString();

				// The last failure message from StartBuildRoom. Both OK handlers capture it, and
				// it is only reset when a build succeeds.
				string errorText = string.Empty;	// StartBuildRoomでエラーが起きた場合、具体的に記述する


				Actor2DSprite fade = new Actor2DSprite();
				fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fade.CenterPosition = CenterPosition.UpperLeft;
				fade.Color = Color.Black;
				fade.Color.A = 0.7f;
				fade.DrawingPriority = 0;
				AddActor(fade);// 手前部分黒くするためのフェード


				background = new Actor2DSprite();
				background.Texture = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/BuildRoomBackground");
				background.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2 + 30);
				AddActor(background);// 背景となる対戦作成フレーム



				// OKボタン
				buttonOK = new ImageButtonActor(Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/OK"),
													  Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/OKOver"));
				buttonOK.Position = background.Position;
				buttonOK.Position.X -= 100;
				buttonOK.Position.Y += 150;
				buttonOK.MouseDown += () =>
				{
					int port = 0;
					// Update keeps OK disabled unless the port text passes int.TryParse, so this
					// parse sees text that already parsed that frame.
					port = int.Parse(this.port.Text);

					bool portIsUsed;
					bool portUnReachable;
					// StartBuildRoom blocks until the host scene leaves the Connecting state or
					// its poll limit runs out. When it succeeds, the lounge fades itself out, and
					// this dialog only has to close.
					if (parent.StartBuildRoom(roomname.Text, port, Delay, password.Text, Mission, Observer, out portIsUsed, out portUnReachable))
					{
						errorText = string.Empty;
						BeVanished();
						return;
					}

					// Port in use is checked before port unreachable. The generic message covers
					// any other reason.
					if (portIsUsed)
					{
						errorText = "ポートが既に使用されています。";
					}
					else if (portUnReachable)
					{
						errorText = "ポートが解放されていません。";
					}
					else
					{
						errorText = "部屋を建てるのに失敗しました。";
					}

					// サーバ起動可能であった場合は、queueが残留する。(おそらく、対戦作成シーンで処理が終わっていないパケットのキュー)
					// ロビーのシーンに戻ると働かなくなるので、ここでストップしておく。
					// 対戦シーンでstartがある場合、それが発火する。
					thrts.Network.GameNetwork.Instance.Stop();
				};
				// Every frame, the button is first reset to enabled with no error, and then the
				// rules are checked in order: room name, mission, port syntax, last failure. The
				// first rule that fails sets the message and dims the button to 0.7 alpha. A
				// stored failure only dims the button and leaves it enabled, so the same inputs
				// can be tried again.
				buttonOK.Update += (a) =>
				{
					buttonOK.Enabled = true;
					error.Text = string.Empty;
					a.Color.A = 1;

					int a_port = 0;

					if (roomname.Text == string.Empty)
					{
						buttonOK.Enabled = false;
						error.Text = "部屋名を入力してください。";
						a.Color.A = 0.7f;
					}
					else if (Mission == "")
					{
						buttonOK.Enabled = false;
						error.Text = "対戦設定を選択してください。";
						a.Color.A = 0.7f;
					}
					else if (!int.TryParse(port.Text, out a_port))
					{
						buttonOK.Enabled = false;
						error.Text = "不正なポート番号です。";
						a.Color.A = 0.7f;
					}
					else if (errorText != string.Empty)
					{
						error.Text = errorText;
						a.Color.A = 0.7f;
					}
				};
				buttonOK.MouseDownSoundEffect = clickSound;
				AddActor(buttonOK);

				// キャンセルボタン
				buttonCancel = new ImageButtonActor(Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Cancel"),
												  Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/CancelOver"));
				buttonCancel.Position = background.Position;
				buttonCancel.Position.X += 100;
				buttonCancel.Position.Y += 150;
				// Closing the dialog also re-enables the lounge's buttons, which were disabled
				// when it opened.
				buttonCancel.MouseDown += () =>
				{
					BeVanished();
                    parent.SetButtonEnabled(true);
				};
				buttonCancel.MouseDownSoundEffect = clickSound;
				AddActor(buttonCancel);


				// フォント
				font = GraphicsManager.CreateFont("System/Font/Font.sff");

				// 部屋名インプットメソッド
				roomname = new Actor2DInputMethod();

				if (Core.DisplaySize.X == 1280)
				{
					roomname.Position.X = 572;
					roomname.Position.Y = 261;
				}
				else
				{
					roomname.Position.X = 332;
					roomname.Position.Y = 200;
				}

				roomname.TextBoxSize.X = 206;
				roomname.TextBoxSize.Y = 21;
				roomname.Font = font;
				roomname.TextBoxBackgroundColor.A = 0;
				roomname.DoAlwaysShowsCursor = false;
				AddActor(roomname);


				// ポートインプットメソッド
				port = new Actor2DInputMethod();

				if (Core.DisplaySize.X == 1280)
				{
					port.Position.X = 572;
					port.Position.Y = 302;
				}
				else
				{
					port.Position.X = 332;
					port.Position.Y = 243;
				}
				port.TextBoxSize.X = 206;
				port.TextBoxSize.Y = 21;
				port.Font = font;
				port.TextBoxBackgroundColor.A = 0;
				// The box starts out with the saved port.
				port.Text = Port.ToString();
				port.DoAlwaysShowsCursor = false;
				AddActor(port);

				// 遅延設定の作成
				delays = new TextButtonActor[9];

				//座標の設定
				int defDelayX;
				int defDelayY;

				if (Core.DisplaySize.X == 1280)
				{
					defDelayX = 572;
					defDelayY = 447;
				}
				else
				{
					defDelayX = 332;
					defDelayY = 386;
				}

				// ind is copied for each pass, so every lambda captures its own index. Button i is
				// labelled i + 1, sets Delay to i + 1, and sits 30 px to the right of the previous
				// button. Example at 1280: i = 2 shows "3" at x = 632 and sets Delay to 3.
				for (int i = 0; i < 9; i++)
				{
					int ind = i;
					delays[i] = new TextButtonActor();
					delays[i].Position.X = defDelayX + i * 30;
					delays[i].Position.Y = defDelayY;
					delays[i].Text = ((int)(i + 1)).ToString();
					delays[i].Font = font;
					delays[i].CenterPosition = CenterPosition.UpperLeft;
					delays[i].ColorNormal = Color.White;
					delays[i].ColorOver = Color.Red;
					delays[i].Update += (a) =>
					{
						// Only the button matching the current Delay is drawn white. All the
						// others are gray.
						if (Delay == ind + 1)
						{
							a.Color = Color.White;
						}
						else
						{
							a.Color = Color.Gray;
						}
					};
					delays[i].MouseDown += () => Delay = ind + 1;
				    this.AddActor(delays[i]);
				}

				//観戦設定の作成
				observers = new TextButtonActor[5];

				//座標の設定
				int defObserverX;
				int defObserverY;
					
				if(Core.DisplaySize.X == 1280)
				{
					defObserverX = 572;
					defObserverY = 477;
				}
				else
				{
					defObserverX = 332;
					defObserverY = 416;
				}

				// The observer buttons start at 0: button i is labelled i and sets Observer to i.
				for(int i = 0; i < 5; i++)
				{
					int ind = i;
					observers[i] = new TextButtonActor();
					observers[i].Position.X = defObserverX + i * 30;
					observers[i].Position.Y = defObserverY;
					observers[i].Text = ((int)(i)).ToString();
					observers[i].Font = font;
					observers[i].CenterPosition = CenterPosition.UpperLeft;
					observers[i].ColorNormal = Color.White;
					observers[i].ColorOver = Color.Red;
					observers[i].Update += (a) =>
					{
					    if (Observer == ind)
					    {
					        a.Color = Color.White;
					    }
					    else
					    {
					        a.Color = Color.Gray;
					    }
                    };
                    observers[i].MouseDown += () => Observer = ind;
				    this.AddActor(observers[i]);
				}


				//「対戦」設定ウィンドウを表示するためのアクター
				{
					//座標の設定

					int textPosX;
					int textPosY;
						
					if (Core.DisplaySize.X == 1280)
					{
						textPosX = 572;
						textPosY = 411;
					}
					else
					{
						textPosX = 332;
						textPosY = 352;
					}

					//アクター本体
					TextButtonActor mission = new TextButtonActor();
					mission.CenterPosition = CenterPosition.UpperLeft;
					mission.Font = font;


					//初期化処理
					if (Mission != "")
					{
						// Shows the display Name of the chosen mission, or the "click to select"
						// prompt when no mission is chosen or it is not cached.
						if (Cache.MissionInformations.Where(x=>x.FullName == Mission).FirstOrDefault() != null)
						{
							mission.Text = Cache.MissionInformations.Where(x => x.FullName == Mission).FirstOrDefault().Name;
						}
						else
						{
							mission.Text = "クリックで選択してください";
						}
					}
					else
					{
						mission.Text = "クリックで選択してください";
					}

					mission.Position.X = textPosX;
					mission.Position.Y = textPosY;

					mission.ColorOver = Color.Red;

					// Priority is the scene's value plus 10.
					mission.DrawingPriority = Priority + matchDrawingPriority;

					mission.MouseDown += () =>
					{
                        // Opens the mission picker above this dialog and disables this dialog's
                        // buttons. SelectMission re-enables them when it closes.
                        SelectMission dialog = new SelectMission(this);
                        this.SetChildSceneToButton(dialog);
                        Core.AddScene(dialog);
                        SetButtonEnabled(false);
					};


					//表示名などを、シーンを切り替えた後も最新の状態に保つ
					mission.Update += (actor) =>
					{
						// The text is rebuilt every frame, so a Mission written by SelectMission
						// shows up as soon as the picker closes.
						if (Mission != "")
						{
							if (Cache.MissionInformations.Where(b => b.FullName == Mission).FirstOrDefault() != null)
							{
								mission.Text = Cache.MissionInformations.Where(b => b.FullName == Mission).FirstOrDefault().Name;
							}
							else
							{
								mission.Text = "クリックで選択してください";
							}
						}
						else
						{
							mission.Text = "クリックで選択してください";
						}
					};

					


					this.AddActor(mission);
				}



				// パスワードインプットメソッド
				password = new Actor2DInputMethod();

				if (Core.DisplaySize.X == 1280)
				{
					password.Position.X = 572;
					password.Position.Y = 374;
				}
				else
				{
					password.Position.X = 332;
					password.Position.Y = 315;
				}

				password.TextBoxSize.X = 206;
				password.TextBoxSize.Y = 21;
				password.Font = font;
				password.TextBoxBackgroundColor.A = 0;
				password.DoAlwaysShowsCursor = false;
				AddActor(password);



				// エラー
				error = new Actor2DText();
				// Holds the message that OK's Update writes every frame, drawn in red below the
				// inputs.
				error.CenterPosition = CenterPosition.UpperLeft;

				if (Core.DisplaySize.X == 1280)
				{
					error.Position.X = 473;
					error.Position.Y = 501;
				}
				else
				{
					error.Position.X = 231;
					error.Position.Y = 437;
				}

				error.Font = font;
				error.Color = Color.Red;
				AddActor(error);
			}


			private void SetChildSceneToButton(Scene2D childScene)
            {
                // Gives every text and image button in this dialog the same ChildScene reference.
                foreach (var i in this.AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
                {
                    i.ChildScene = childScene;
                }

                foreach (var i in this.AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
                {
                    i.ChildScene = childScene;
                }
            }

		}


		// 使うミッション名と、表示される説明文を選ぶシーン
		class SelectMission : Scene2D
		{
			/// <summary>
			/// font draws the mission names and fontd draws their descriptions.
			/// </summary>
			Font font;
			Font fontd;
			OnlineLounge.BuildRoom parent;
			StaticSound clickSound;

			public SelectMission(OnlineLounge.BuildRoom _parent)
				: base(false)
			{
				// Priority 55 is set on the scene, and its buttons are placed 10 above it.
				this.Priority = 55;
				this.parent = _parent;
				font = GraphicsManager.CreateFont("System/Font/fontOutline14.sff");
				fontd = GraphicsManager.CreateFont("System/Font/font14.sff");
				clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1, false);
			}

			public override void OnStart()
			{
				Actor2DSprite fade = new Actor2DSprite();
				fade.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fade.CenterPosition = CenterPosition.UpperLeft;
				fade.Color = Color.Black;
				fade.Color.A = 0.7f;
				fade.DrawingPriority = 0;
				AddActor(fade);


				string s = Core.DisplaySize.X.ToString();

				int xpos;
				int ypos;

				if (Core.DisplaySize.X == 1280)
				{
					xpos = 500;
					ypos = 80;
				}
				else
				{
					xpos = 300;
					ypos = 50;
				}


				// Rows start at ypos + 25 and move 50 px down per mission. At 1280 wide the first
				// mission is at y 105 and the second at y 155, with x at 510.
				foreach (var mission in Cache.MissionInformations.Where(a => (a.Mode == MissionMode.Single || a.Mode == MissionMode.Double)))//対戦モードのミッションを絞り込む
				{
					string des = mission.Description;

					TextButtonActor button = new TextButtonActor();
					button.CenterPosition = CenterPosition.UpperLeft;
					button.Font = font;
					button.Text = mission.Name;
					button.Position.X = xpos + matchDrawingPriority;
					button.Position.Y = ypos + 25;
					button.ColorOver = Color.Red;
					button.DrawingPriority = Priority + matchDrawingPriority;
					button.MouseDown += () =>
					{
						// Writes the chosen FullName back to BuildRoom, closes the picker, and
						// re-enables BuildRoom's buttons.
						parent.Mission = mission.FullName;
						BeVanished();
                        parent.SetButtonEnabled(true);
					};
					button.DescriptionFont = fontd;
					button.Description = des;

					AddActor(button);

					ypos += 50;
				}
			}

			public override void OnUpdated()
			{
				// A right-click closes the picker without changing the mission.
				if(Mouse.RightState == MouseState.Push)
				{
					this.BeVanished();
                    parent.SetButtonEnabled(true);
				}

			}


		}

		// スクロールバー
		class ScrollBar : Actor2D
		{
			/// <summary>
			/// The bar texture is drawn by this actor. The draggable button is a separate actor
			/// that it adds to the scene in OnStart, where Scene is available.
			/// </summary>
			Texture scrollBar;
			OnlineLounge scene;

			public ImageButtonActor ScrollBarButton { get; private set; }

			public ScrollBar(OnlineLounge scene, Texture scrollBar, Texture scrollBarButton, Texture scrollBarButtonOver)
			{
				this.scene = scene;
				this.scrollBar = scrollBar;
				this.ScrollBarButton = new ImageButtonActor(scrollBarButton, scrollBarButtonOver);
			}

			public override void OnStart()
			{
				// This flag is shared only by the three lambdas below. It is set on mouse down and
				// cleared on mouse up, so dragging continues while the cursor stays within the
				// button's range.
				bool mouseHolding = false;

				ScrollBarButton.CenterPosition = CenterPosition.Center;
				// The list and scroll heights are computed again every frame, so they follow a
				// list rebuilt by UpdateMatchList.
				ScrollBarButton.Update += (a) =>
				{
					// 対戦の総描画領域
					int matchListOffsetMax = scene.matchHeight * scene.matchInformations.Length;
					// 描画対象領域の高さ
					int viewableHeight = matchListOffsetMax - scene.matchListVisibleAreaHeight;
					// MatchListOffsetMaxの負かOffsetを足しても対象領域の高さより下になる場合はOffsetを0にする
					if (viewableHeight < 0)
					{
						// When every row fits, the scroll range is 0 and the list cannot move.
						viewableHeight = 0;
					}

					if (mouseHolding)
					{
						// min and max are the highest and lowest centers the button can take, each
						// half a button height inside the ends of the bar.
						float min = this.Position.Y + ScrollBarButton.Texture.Size.Y / 2;	// ボタンの描画領域上限
						float max = this.Position.Y + scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y / 2;	// ボタンの描画領域下限

						// The cursor Y is clamped to [min, max] and turned into a rate from 0 to 1
						// along the free travel of the bar. Example at 1280 wide with 20 matches:
						// the total is 940, the range is 940 - 355 = 585, and a rate of 0.5 gives
						// an offset of 292.
						int mouseY = Mouse.Position.Y;	// マウスの座標
						mouseY = Math.Min((int)max, mouseY);
						mouseY = Math.Max((int)min, mouseY);

						// マウスの場所からボタンのポジションを得る
						float rate = (float)(mouseY - min) / (scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y);

						// ポジションから描画のオフセットを決定
						scene.matchListOffset = (int)(viewableHeight * rate);
					}

					// Maps the offset back to a rate, so the button follows the offset even when
					// the offset changes elsewhere, such as the reset in UpdateMatchList. With a
					// range of 0, the button stays at the top.
					float onePx = 0.0f;
					if (viewableHeight > 0)
					{
						onePx = (float)scene.matchListOffset / viewableHeight;
					}

					a.Position.X = this.Position.X + scrollBar.Size.X / 2;
					a.Position.Y = this.Position.Y + ScrollBarButton.Texture.Size.Y / 2 + (scrollBar.Size.Y - ScrollBarButton.Texture.Size.Y) * onePx; ;
					// The button is drawn one priority above the bar.
					a.DrawingPriority = this.DrawingPriority + 1;
				};
				ScrollBarButton.MouseDown += () => mouseHolding = true;
				ScrollBarButton.MouseUp += () => mouseHolding = false;
				this.Scene.AddActor(ScrollBarButton);
			}

			protected override void DrawActor()
			{
				// The bar texture is drawn from Position as its upper-left corner.
				Scene.DrawRectangle(Position, new Vector2D(0, 0), CenterPosition.UpperLeft, 0.0f, new Vector2D(1, 1), 
					new RectF(0, 0, scrollBar.Size.X, scrollBar.Size.Y), scrollBar, Color.White, AlphaBlend.Trans, DrawingPriority);
			}
		}

		#endregion

		// 対戦情報
		class MatchInfomation
		{
			/// <summary>
			/// The unique ID is what JoinMatch receives after a connection succeeds.
			/// </summary>
			public int ID { get; private set; }

			public string Server
			{
				// Returns the address at ServerIndex from the comma-separated list, or null once
				// ServerIndex has passed its end.
				get
				{
					if (adress == null || adress.Length <= ServerIndex)
					{
						return null;
					}

					return adress[ServerIndex];
				}
			}
			private string[] adress { get; set; }
			/// <summary>
			/// Passed to the connecting scene as the key.
			/// </summary>
			public int Key { get; set; }
			public string Name { get; private set; }
			public bool Locked { get; private set; }
			public string Category { get; private set; }
			public string Mode { get; private set; }
			public string Note { get; private set; }
			public string Version { get; private set; }
			/// <summary>
			/// EnterMatch resets this to 0, and each connection attempt advances it by one.
			/// </summary>
			public int ServerIndex { get; set; }

			public MatchInfomation(int id, int key, string server, string version, string name, string category, string mode, string note, bool locked)
			{
				ID = id;
				Key = key;
				// An empty server string splits into a single empty entry, so Server returns ""
				// rather than null. The row is then not enterable, and the join code treats it as
				// AlreadyStart.
				adress = server.Split(',');
				Version = version;
				Name = name;
				Category = category;
				Mode = mode;
				Note = note;
				Locked = locked;
				ServerIndex = 0;
			}
		}

		/// <summary>
		/// Set when a join attempt starts. CancelToEnterMatch clears it unless the connection has
		/// already been made.
		/// </summary>
		VSOnlineSelectConnecting connectingScene;	// 対戦に入室する際のシーン

		/// <summary>
		/// Starts out empty, so the ScrollBar math and UpdateMatchList work before the first fetch.
		/// </summary>
		MatchInfomation[] matchInformations = new MatchInfomation[0];

		string password = string.Empty;	// パスワード(空だとキャンセル)

		/// <summary>
		/// Holds the rows that are alive now, so that UpdateMatchList can vanish them before
		/// rebuilding.
		/// </summary>
		List<Match> matchList = new List<Match>();	// 作成された対戦のボタン等

		StreamSound bgm;							// BGM

		public OnlineLounge()
			: base(false)
        {
			// Fixes the size and origin of the list for each resolution. Every row and scroll
			// calculation uses these values.
			if (Core.DisplaySize.X == 1280)
			{
				matchWidth = 646;
				matchHeight = 47;
				matchListVisibleAreaHeight = 355;
				matchListX = 534;
				matchListY = 190;
			}
			else
			{
				matchWidth = 538;
				matchHeight = 38;
				matchListVisibleAreaHeight = 260;
				matchListX = 145;
				matchListY = 153;
			}
        }

		public override void OnStart()
		{
		}

		public override void OnDestruct()
		{
			// Stops the music when the scene is removed.
			if (bgm != null)
			{
				bgm.Stop();
			}
		}

		public override void OnFirstUpdate()
		{
            string size = Core.DisplaySize.X.ToString();

			Texture background = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Background");
			Texture object_onmyou = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Onmyou");
			Texture object_front = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Front");
			Texture menu_return = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Return");
			Texture menu_return_over = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Return_Over");
			Texture list_front = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_front");
			Texture list_back = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_back");
			Texture list_frame = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/list_frame");
			Texture build_room = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/BuildRoom");
			Texture build_room_over = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/BuildRoomOver");
			Texture scrollBar = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/ScrollBar");
			Texture scrollBarButton = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/ScrollBarButton");
			Texture scrollBarButtonOver = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/ScrollBarButton");
			Texture update_room = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/Renew");
			Texture update_room_over = Utl.LoadTextureDDSorPNG("System/OnlineLounge/" + size + "/RenewOver");

			StaticSound clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1, false);
			bgm = SoundManager.CreateStreamSound("BGM/Option.ogg");
			// A missing BGM throws here and aborts the scene setup.
			if(bgm == null)
			{
				throw new Exception("BGMが読み込めません。サウンドドライバが存在しない可能性があります。");
			}
			// Sets the stream's loop range from 0 to 107.519, then fades the music in and plays
			// it.
			bgm.SetLoop(0, 107.519f);
			bgm.FadeIn(2, 1);
			bgm.Play();

			// 背景
			Actor2DSprite a_background = new Actor2DSprite();
			a_background.Texture = background;
			a_background.CenterPosition = CenterPosition.UpperLeft;
			AddActor(a_background);

			// 陰陽師
			Actor2DSprite a_object_onmyou = new Actor2DSprite();
			a_object_onmyou.Texture = object_onmyou;

			if (Core.DisplaySize.X == 1280)
			{
				a_object_onmyou.Position.X = 1073;
				a_object_onmyou.Position.Y = 103;
			}
			else
			{
				a_object_onmyou.Position.X = 690;
				a_object_onmyou.Position.Y = 23;
			}

			// Turns 2 degrees per frame.
			a_object_onmyou.Update += (a) => a.Angle -= 2.0f;
			AddActor(a_object_onmyou);

			// バックフレーム
			Actor2DSprite a_object_front = new Actor2DSprite();
			a_object_front.Texture = object_front;
			a_object_front.CenterPosition = CenterPosition.UpperLeft;
			AddActor(a_object_front);

			// 戻るボタン
			ImageButtonActor b_menu_return = new ImageButtonActor(menu_return, menu_return_over);

			if (Core.DisplaySize.X == 1280)
			{
				b_menu_return.Position.X = 1164;
				b_menu_return.Position.Y = 44;
			}
			else
			{
				b_menu_return.Position.X = 704;
				b_menu_return.Position.Y = 33;
			}
			
			// Return fades to black over 15 frames and then goes back to the title. The buttons
			// are disabled during the fade, so the fade cannot be started twice.
			b_menu_return.MouseDown += () =>
			{
				Actor2DSprite fadeA = new Actor2DSprite();
				fadeA.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fadeA.CenterPosition = CenterPosition.UpperLeft;
				fadeA.Color = Color.Black;
				fadeA.Color.A = 0;
				fadeA.DrawingPriority = 255;
				fadeA.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Decay, EasingEnd.Liner), 0, 15, a =>
				{
					this.ReturnScene();
				});
				this.AddActor(fadeA);

				if (bgm != null)
				{
					bgm.FadeOut(0.5f);
				}

				SetButtonEnabled(false);
			};
			b_menu_return.MouseDownSoundEffect = clickSound;
			AddActor(b_menu_return);


			// 対戦一覧の後ろの画像。ここに書くと、スクロールしても一定の位置にいるので、ここに書きます
			Actor2DSprite a_list_back = new Actor2DSprite();
			a_list_back.Texture = list_back;

			if (Core.DisplaySize.X == 1280)
			{
				a_list_back.Position.X = 511;
				a_list_back.Position.Y = 144;
			}
			else
			{
				a_list_back.Position.X = 126;
				a_list_back.Position.Y = 116;
			}

			// Priority 10 keeps this background under the rows at 11.
			a_list_back.DrawingPriority = matchDrawingPriority;
			a_list_back.CenterPosition = CenterPosition.UpperLeft;
			AddActor(a_list_back);


			// 対戦一覧の前の画像。ここに書くと、スクロールバー隠れるので、ここに書きます
			Actor2DSprite a_list_front = new Actor2DSprite();
			a_list_front.Texture = list_front;

			if (Core.DisplaySize.X == 1280)
			{
				a_list_front.Position.X = 511;
				a_list_front.Position.Y = 144;
			}
			else
			{
				a_list_front.Position.X = 126;
				a_list_front.Position.Y = 116;
			}

			// Priority 50 puts the frame above the rows, hiding the rows that are scrolled past
			// the band. The scroll bar at 61 sits above the frame.
			a_list_front.DrawingPriority = 50;
			a_list_front.CenterPosition = CenterPosition.UpperLeft;
			AddActor(a_list_front);


			// 部屋リストを更新するボタン
			ImageButtonActor b_update_room = new ImageButtonActor(update_room, update_room_over);

			if (Core.DisplaySize.X == 1280)
			{
				b_update_room.Position.X = 836;
				b_update_room.Position.Y = 74;
			}
			else
			{
				b_update_room.Position.X = 394;
				b_update_room.Position.Y = 57;
			}

			// Refreshing keeps the old match data if the fetch fails, and still rebuilds the rows
			// from it.
			b_update_room.MouseDown += () =>
			{
				UpdateMatchInformations();
				UpdateMatchList();
			};
			b_update_room.CenterPosition = CenterPosition.UpperLeft;
			b_update_room.MouseDownSoundEffect = clickSound;

			b_update_room.DescriptionFont = GraphicsManager.CreateFont("System/Font/Font.sff");
			b_update_room.Description = "部屋のリストを更新します。";

			AddActor(b_update_room);


			// 部屋を建てるボタン
			ImageButtonActor b_build_room = new ImageButtonActor(build_room, build_room_over);

			if (Core.DisplaySize.X == 1280)
			{
				b_build_room.Position.X = 524;
				b_build_room.Position.Y = 74;
			}
			else
			{
				b_build_room.Position.X = 134;
				b_build_room.Position.Y = 57;
			}

			b_build_room.MouseDown += () =>
			{
				// The lounge buttons stay disabled until BuildRoom is cancelled. A successful
				// build fades the lounge out instead.
				OnlineLounge.BuildRoom scn = new OnlineLounge.BuildRoom(this);
				this.SetChildSceneToButton(scn);
				Core.AddScene(scn);
                this.SetButtonEnabled(false);
			};
			b_build_room.CenterPosition = CenterPosition.UpperLeft;
			b_build_room.MouseDownSoundEffect = clickSound;

			b_build_room.DescriptionFont = GraphicsManager.CreateFont("System/Font/Font.sff");
			b_build_room.Description = "対戦者募集用の部屋を建てます。建てた人がホストになります。";

			AddActor(b_build_room);

			//スクロールバー

			var scrollbar = new ScrollBar(this, scrollBar, scrollBarButton, scrollBarButtonOver);

			if (Core.DisplaySize.X == 1280)
			{
				scrollbar.Position.X = 1188;
				scrollbar.Position.Y = 180;
			}
			else
			{
				scrollbar.Position.X = 687;
				scrollbar.Position.Y = 138;
			}

			scrollbar.DrawingPriority = 61;
			AddActor(scrollbar);

			// フェードアクター
			Actor2DSprite fadeActor = new Actor2DSprite();
			// The scene opens fully black and fades in over 15 frames. Only after that are the
			// buttons enabled (they are disabled at the end of this method) and the list fetched
			// and built.
			fadeActor.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			fadeActor.CenterPosition = CenterPosition.UpperLeft;
			fadeActor.Color = Color.Black;
			fadeActor.DrawingPriority = 255;
			fadeActor.AddMover(Actor2DMover.EaseAlphaTo(0.0f, EasingStart.Decay, EasingEnd.Liner), 0, 15, (Actor2D a) =>
			{
				this.SetButtonEnabled(true);
				fadeActor.BeVanished();
				this.UpdateMatchInformations();
				this.UpdateMatchList();
			});
			AddActor(fadeActor);

			this.SetButtonEnabled(false);
		}

		private void UpdateMatchList()
		{
			// The old rows are vanished first, and their OnDestruct also removes their enter
			// buttons. Then one row is created for each entry, at Y = matchHeight * index, and the
			// scroll goes back to the top.
			matchListOffset = 0;

			foreach (var match in matchList)
			{
				match.BeVanished();
			}

			matchList.Clear();

			for (int i = 0; i < this.matchInformations.Length; i++)
			{
				Match m = new Match(this, this.matchInformations[i], new Point2D(0, matchHeight * i));
				AddActor(m);
				matchList.Add(m);
			}

			matchListOffset = 0;
		}

		private bool UpdateMatchInformations()
		{
			// Returns false and leaves matchInformations unchanged when no XML is available.
			// Otherwise it replaces the whole array.
			XElement xml = this.GetLoungeXml();

			if (xml == null)
			{
				return false;
			}

			// Only direct child elements named "match" are read. The entries are sorted by the
			// length of the current server string, longest first, which puts the matches with an
			// empty server last.
			matchInformations = xml.Elements().Where(a => a.Name.LocalName == "match").Select(a => new MatchInfomation(
					int.Parse((a.Attribute("id").Value)),
					int.Parse(a.Attribute("key").Value),
					a.Element("server").Value,
					a.Element("version").Value,
					a.Element("name").Value,
					a.Element("category").Value,
					a.Element("mode").Value,
					a.Element("note").Value,
					a.Element("locked").Value == "true")).OrderByDescending(a => a.Server.Length).ToArray();

			return true;
		}

		private IEnumerator<EnterCode> EnterMatch(MatchInfomation matchInfo)
		{
		    // Each new join starts from the first address in the list.
		    matchInfo.ServerIndex = 0;
			if (matchInfo.Server == null)
			{
				CancelToEnterMatch();
				yield return EnterCode.Failed;
				yield break;
			}

			if (matchInfo.Server == string.Empty)
			{
				yield return EnterCode.AlreadyStart;
			}

			password = string.Empty;
			// For a locked match, the password scene opens and the coroutine yields WaitPasword
			// every frame until that scene has vanished. An empty password afterwards yields
			// Cancel.
			if (matchInfo.Locked)
			{
				InputPassword scn = new InputPassword(this);
				SetChildSceneToButton(scn);
				Core.AddScene(scn);
				while (scn.IsAlive)
				{
					yield return EnterCode.WaitPasword;
				}

				if (password == string.Empty)
				{
					yield return EnterCode.Cancel;
				}
			}

			// Passes every code from the connection stage through unchanged.
			var rets = EnterMatchWithoutGettingPassword(matchInfo);
			while (rets.MoveNext())
			{
				yield return rets.Current;
			}
		}

		private IEnumerator<EnterCode> EnterMatchWithoutGettingPassword(MatchInfomation matchInfo)
		{
		    if (matchInfo.Server == null)
			{
			    CancelToEnterMatch();
			    yield return EnterCode.Failed;
			    yield break;
			}

			if (matchInfo.Server == string.Empty)
			{
				yield return EnterCode.AlreadyStart;
			}

			string server = string.Empty;
			int port = 0;
			int key = 0;
			// The current address is split as "host:port". For example "h1:5000" gives server h1
			// and port 5000. ServerIndex is advanced before connecting, so a timeout retry moves
			// to the next address.
			var servers = matchInfo.Server.Split(':');
			matchInfo.ServerIndex += 1;
			server = servers[0];
			port = int.Parse(servers[1]);
			key = matchInfo.Key;

			// The connecting scene is started and added, then polled once per step. Connected
			// sends JoinMatch with the match ID and yields OK. Any other end state is cancelled
			// and yields Failed.
			connectingScene = new VSOnlineSelectConnecting(server, port, key, password, VSSelectFrom.Lobby);
			connectingScene.Start();
			Core.AddScene(connectingScene);

			while (connectingScene.State == VSOnlineSelectConnecting.NetworkState.Connecting)
			{
				yield return EnterCode.Connecting;
			}

			if (connectingScene.State == VSOnlineSelectConnecting.NetworkState.Connected)
			{
				HasseMatch.Instance.JoinMatch(matchInfo.ID);
				yield return EnterCode.OK;
				yield break;
			}
            
			CancelToEnterMatch();
			yield return EnterCode.Failed;
		}

		private bool CancelToEnterMatch()
		{
			// Returns false when there is nothing to stop, or when the connection has already been
			// made and is kept for what follows. Otherwise it stops and removes the connecting
			// scene and returns true.
			if (connectingScene == null)
			{
				return false;
			}

			if (connectingScene.State == VSOnlineSelectConnecting.NetworkState.Connected)
			{
				return false;
			}

			connectingScene.Stop();
			connectingScene.BeVanished();
			connectingScene = null;

			return true;
		}

		private bool StartBuildRoom(string roomname, int port, int delay, string password, string mission, int observer, out bool portIsUsed, out bool portUnReachable)
		{
			// Builds the room description and a host-side connecting scene, then starts the scene.
			VSOnlineRoomInformation room = new VSOnlineRoomInformation(roomname, mission, port, delay, observer, false, false, password);
            VSOnlineSelectConnecting hostScene = new VSOnlineSelectConnecting(port, delay, VSSelectFrom.Lobby, mission, 0, false, observer, room);

			hostScene.Start();
			


			portIsUsed = false;
			portUnReachable = false;
			// This loop blocks the calling frame. It polls State with Thread.Sleep(1) and gives up
			// after more than 3000 polls, which takes at least about 3 seconds.
			int count = 0;
			while (hostScene.State == VSOnlineSelectConnecting.NetworkState.Connecting)
			{
				count++;
				System.Threading.Thread.Sleep(1);
				if (count > 3000)
				{
					break;
				}
			}

            if (hostScene.State == VSOnlineSelectConnecting.NetworkState.Connected)
			{
				// On success the buttons are disabled and the screen fades out over 15 frames.
				// When the fade ends, the chosen delay, mission and port are saved and the lounge
				// removes itself.
				SetButtonEnabled(false);

				Actor2DSprite fadeActor = new Actor2DSprite();
				fadeActor.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
				fadeActor.CenterPosition = CenterPosition.UpperLeft;
				fadeActor.Color = Color.Black;
				fadeActor.Color.A = 0;
				fadeActor.DrawingPriority = 255;
				fadeActor.Update += (a) => { };
				fadeActor.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Decay, EasingEnd.Liner), 0, 15, a => 
				{
					SaveBattleConfig.Delay = delay;
					SaveBattleConfig.Mission = mission;
					SaveBattleConfig.ServerPort = port;
					SaveBattleConfig.Save();
					// 戦闘が始まるので、相手の参戦をまたずにフェードアウト終了時にシーンを消してよい。
					BeVanished();
				});
				AddActor(fadeActor);

				if(bgm != null)
				{
					bgm.FadeOut(0.5f);
				}

				return true;
			}

			// On failure, the out flags are set from FailedReason and false is returned. When
			// neither flag is set, the caller shows the generic message.
			if (hostScene.FailedReason == VSOnlineSelectConnecting.FailedReasonType.PortIsUsed)
			{
				portIsUsed = true;
			}

			if (hostScene.FailedReason == VSOnlineSelectConnecting.FailedReasonType.PortUnReachable)
			{
				portUnReachable = true;
			}

			return false;
		}

		private void StartToLogin()
		{
			// Fades to black over 15 frames and then removes the lounge. The music fades out and
			// the buttons are disabled in the meantime.
			Actor2DSprite fadeActor = new Actor2DSprite();
			fadeActor.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
			fadeActor.CenterPosition = CenterPosition.UpperLeft;
			fadeActor.Color = Color.Black;
			fadeActor.Color.A = 0;
			fadeActor.DrawingPriority = 255;
			fadeActor.Update += (a) => { };
			fadeActor.AddMover(Actor2DMover.EaseAlphaTo(1, EasingStart.Decay, EasingEnd.Liner), 0, 15, a => 
			{
				this.BeVanished();
			});
			AddActor(fadeActor);

			if (bgm != null)
			{
				bgm.FadeOut(0.5f);
			}

			SetButtonEnabled(false);
		}

		// ネットワーク通信で得てきた文字列をXElementにする
		private XElement GetLoungeXml()
		{
			// Returns null for null or empty lounge text, and for any exception thrown while
			// fetching or parsing.
			try
			{
				string loungeText = HasseMatch.Instance.GetLoungeXml();

				if (loungeText == null || loungeText == string.Empty)
				{
					return null;
				}

				return XElement.Parse(loungeText);
			}
			catch
			{
				return null;
			}
		}

		private void ReturnScene()
		{
			// The title scene is added before the lounge vanishes.
			Core.AddScene(new Title());
			BeVanished();
		}

		// 子シーンを選択するとき使って欲しい
		private void SetChildSceneToButton(Scene2D childScene)
		{
			// Gives every text and image button in the lounge, including the row enter buttons,
			// the same ChildScene reference.
			foreach (var i in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
			{
				i.ChildScene = childScene;
			}

			foreach (var i in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
			{
				i.ChildScene = childScene;
			}
		}

		private void SetButtonEnabled(bool value)
		{
			// Works on every button currently in the lounge, including the row enter buttons and
			// the scroll bar button. It is used to block input while child scenes and transitions
			// are running.
			foreach (var i in AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor))
			{
				i.Enabled = value;
			}

			foreach (var i in AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor))
			{
				i.Enabled = value;
			}
		}
	}
}
