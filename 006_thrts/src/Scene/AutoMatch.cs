/*
 * Runs the automatic matchmaking screen. It shows the player's account summary, lets them pick a
 * faction and three bombs, and uses the start button to enter or leave the matchmaking queue. A
 * background thread polls the matchmaking service about once a second for the waiting count and
 * the match list, and hands the results to the frame loop through fields guarded by chkLock. Two
 * frame counters decide when each poll happens: OnUpdated advances checkingWaitsTime and
 * searchingTime, and the thread wraps them. When a parsed list names a match, OnUpdated creates an
 * AutoMatchConnecting scene, leaves the queue, and follows that scene's state until it reaches
 * Connected, MovingToBattle or Failed. On MovingToBattle the selections are saved, the screen
 * fades out, and the static reloadAccountInfo flag makes the next instance fetch account data
 * again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Runtime.InteropServices;

using umw;
using thrts.Actor;
using thrts.Network;
using thrts.Network.Hasse;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	class AutoMatch : Scene2D
	{
		#region FLASHWINFO
		//<summary>
		//フラッシュ時の動作。これらの値を組み合わせて指定。
		//</summary>
		const int FLASHW_CAPTION = 1;  //タイトルをフラッシュする
		const int FLASHW_TRAY = 2; //タスクバーをフラッシュする
		/// <summary>
		/// Value 3, the bitwise OR of 1 and 2, so both the caption and the taskbar button flash.
		/// </summary>
		const int FLASHW_ALL = (FLASHW_CAPTION | FLASHW_TRAY);   //上の両方

		/// <summary>
		/// Mirrors the Win32 FLASHWINFO layout field by field, in declaration order, because it is
		/// passed by reference to FlashWindowEx; reordering or retyping a field would corrupt the
		/// native call.
		/// </summary>
		public struct FLASHWINFO
		{
			public int cbSize;       //構造体のサイズ
			public IntPtr hWnd;      //フラッシュ対象のウィンドウハンドル
			public int dwFlags;      //フラッシュの動作
			public int uCount;       //フラッシュを繰り返す回数
			public int dwTimeout;    //フラッシュの間隔（ミリ秒単位）
		}

		/// <summary>
		/// Win32 import; FlashWindow ignores its return value.
		/// </summary>
		[DllImport("User32.dll")]
		static extern int FlashWindowEx(ref FLASHWINFO pfwi);

		/// <summary>
		/// Flashes the game window's caption and taskbar button five times when a match connects;
		/// OnUpdated calls it once per connection. cbSize must hold the marshalled size of the
		/// structure, and a zero timeout makes the API use the default cursor blink rate as the
		/// flash interval.
		/// </summary>
		static void FlashWindow()
		{
			FLASHWINFO f;
			f = new FLASHWINFO();
			f.cbSize = Marshal.SizeOf(f);
			f.hWnd = Core.WindowHandle;
			f.dwFlags = FLASHW_ALL;
			f.uCount = 5;
			f.dwTimeout = 0;
			FlashWindowEx(ref f);
		}
		#endregion

		#region シーン管理
		/// <summary>
		/// Screen phases: WaitToStart before the queue is entered, Searching while match lists are
		/// polled, WaitToConnect once an AutoMatchConnecting scene has been started, and Found once
		/// that scene reports Connected. Button enabling, the status label and the start-button
		/// textures are all recomputed from this value every frame.
		/// </summary>
		private enum State
		{
			WaitToStart,
			Searching,
			WaitToConnect,
			Found
		}
		private State state = State.WaitToStart;

		/// <summary>
		/// Static, so it survives this scene. The fade-out callback before a battle sets it, and
		/// the next constructor then calls GetAccountInfo instead of reusing the cached AccountInfo
		/// property.
		/// </summary>
		static bool reloadAccountInfo = false;

		/// <summary>
		/// Frame counter used while Searching. OnUpdated parses the stored list whenever the
		/// counter is a multiple of 30. The checker thread fetches a new list once it reaches 150
		/// and wraps it with %= 150, so a fresh list arrives roughly every 150 frames.
		/// </summary>
		private int searchingTime;
		/// <summary>
		/// Frames since the connection scene was created; drives the beep every 30 frames after
		/// connecting.
		/// </summary>
		private int connectingTime;
		/// <summary>
		/// Incremented every frame by OnUpdated. When the checker thread finds it above 60, it
		/// refreshes the waiting count and wraps it with %= 60, so 61 becomes 1.
		/// </summary>
		private int checkingWaitsTime;

		/// <summary>
		/// Background poller that runs CheckThreadFunc; started in OnFirstUpdate and joined in
		/// OnDestruct.
		/// </summary>
		Thread chkThread;
		/// <summary>
		/// Loop flag for the checker thread. It is cleared before the wait event is set, so the
		/// woken thread leaves its loop instead of polling again.
		/// </summary>
		private bool isChecking = true;
		/// <summary>
		/// Guards the two poll counters, automatchXmlStr and waitsNum_text, which both the frame
		/// loop and the checker thread read or write.
		/// </summary>
		private object chkLock = new object();
		/// <summary>
		/// Lets the checker thread sleep up to a second between polls while still waking at once
		/// when a stop sets the event.
		/// </summary>
		private AutoResetEvent chkThreadWaitEvent = new AutoResetEvent(false);

		/// <summary>
		/// Non-null from the moment a match is taken until it fails, is cancelled or the scene
		/// ends. While it is set, the return, faction and bomb buttons keep themselves disabled.
		/// </summary>
		AutoMatchConnecting connecting;

		/// <summary>
		/// Account data shown by ShowInformation; its rate element is also passed to the
		/// connection. Children such as id, name and rate are looked up with First, which throws if
		/// the element is missing.
		/// </summary>
		XElement accountInfo;
		/// <summary>
		/// Last match-list XML published by the checker thread. An empty value means there is
		/// nothing to parse. It is cleared on entering the queue and after an entry fails to parse.
		/// </summary>
		string automatchXmlStr;
		#endregion

		#region 選択中の陣営・ボム
		/// <summary>
		/// Full faction identifier, or an empty string for random.
		/// </summary>
		private string selectedFaction = string.Empty;
		/// <summary>
		/// Three bomb slots holding bomb identifiers, where an empty string means random.
		/// SelectBomb clears any other slot holding the same bomb, so picking never leaves a
		/// duplicate.
		/// </summary>
		private string[] selectedBombs = new string[3];
		#endregion

		/// <summary>
		/// Restores the last saved faction and bombs, then blanks any value outside the known
		/// identifiers. An unknown saved entry therefore falls back to random instead of reaching
		/// the button textures or the connection.
		/// </summary>
		public AutoMatch()
			: base(false)
		{
			SaveBattleConfig.Load();
			this.selectedFaction = SaveBattleConfig.Faction;
			this.selectedBombs[0] = SaveBattleConfig.Bomb1;
			this.selectedBombs[1] = SaveBattleConfig.Bomb2;
			this.selectedBombs[2] = SaveBattleConfig.Bomb3;

			// 陣営とボム名のチェック
			string[] faction = {
				"LotusCraft.Faction.White",
				"LotusCraft.Faction.Red",
				"LotusCraft.Faction.Green",
				"LotusCraft.Faction.Blue",
				"LotusCraft.Faction.Black",
			};
			string[] bomb = { 
				"LotusCraft.Bomb.Reinforce",
				"LotusCraft.Bomb.Fast",
				"LotusCraft.Bomb.Increase",
				"LotusCraft.Bomb.Attack",
				"LotusCraft.Bomb.Revive",
				"LotusCraft.Bomb.TownPortal"
			};
			if (!faction.Contains(selectedFaction))
				selectedFaction = "";
			// Each slot is checked on its own. For example, an unknown saved Bomb2 becomes an
			// empty string while slots 1 and 3 keep their values.
			for ( int i=0; i<3; ++i )
				if (!bomb.Contains(selectedBombs[i]))
					selectedBombs[i] = "";

			// Beep that OnUpdated plays every 30 frames once the connection is established.
			this.beep = SoundManager.CreateStaticSound(@"System/SoundEffect/Beep11.wav", 10, 1.0f, false);

			// After a battle the flag is set, so the account figures shown on the panel are
			// fetched again rather than taken from the cached copy.
			if (reloadAccountInfo)
				accountInfo = Account.Instance.GetAccountInfo();
			else
				accountInfo = Account.Instance.AccountInfo;
		}

		/// <summary>
		/// Builds the actors, starts the BGM and (re)starts the checker thread. font14 must exist
		/// before SetActors, because ShowInformation and the status label use it.
		/// </summary>
		public override void OnFirstUpdate()
		{
			font14 = GraphicsManager.CreateFont(@"System/Font/FontOutline14.sff");

			SetActors();
			bgm = SoundManager.CreateStreamSound("BGM/Option.ogg", 1.0f);
			// A missing BGM stream aborts the scene with an exception instead of running silently.
			if (bgm == null)
			{
				throw new Exception("BGMが読み込めません。サウンドドライバが存在しない可能性があります。");
			}
			bgm.SetLoop(0.0f, 107.519f);
			bgm.FadeIn(2.0f, 1.0f);
			bgm.Play(0);

			// Stops any earlier checker thread first. Clearing isChecking and setting the event
			// wakes it from its one-second wait, so Join returns promptly. isChecking is set back
			// to true only afterwards; otherwise the new thread would exit its loop at once.
			isChecking = false;
			if (chkThread != null && chkThread.ThreadState == ThreadState.Running)
			{

				this.chkThreadWaitEvent.Set();
				chkThread.Join();
			}

			chkThread = new Thread(new ThreadStart(CheckThreadFunc));

			isChecking = true;
			chkThread.Start();
		}

		/// <summary>
		/// Stops the checker thread the same way as OnFirstUpdate and withdraws from matchmaking. A
		/// pending connection is removed and stopped unless it has reached MovingToBattle, so a
		/// connection moving into battle is left running.
		/// </summary>
		public override void OnDestruct()
		{
			if (bgm != null)
			{
				bgm.Stop();
			}

			isChecking = false;
			if (chkThread != null && chkThread.IsAlive)
			{
				this.chkThreadWaitEvent.Set();
				chkThread.Join();
				this.chkThread = null;
			}

			if ( connecting != null && connecting.State != AutoMatchConnecting.NetworkState.MovingToBattle )
			{
				GameNetwork.Instance.RemoveMatch();
				connecting.Stop();
			}
			// Called in every case, whatever state the screen was in.
			thrts.Network.Hasse.AutoMatch.Instance.Leave();
		}

		#region int matchId;
		/// <summary>
		/// Match id parsed from the list and passed to JoinMatch; TryParse leaves it 0 when parsing
		/// fails.
		/// </summary>
		private int match_id;
		#endregion

		/// <summary>
		/// Set on the first frame the connection reports Connected, so the state change and window
		/// flash happen once while the beep repeats.
		/// </summary>
		bool isConnected = false;
		/// <summary>
		/// Ensures the config save and fade-out run only once, even if the connection keeps
		/// reporting MovingToBattle on later frames.
		/// </summary>
		bool isMovingToBattle = false;

		/// <summary>
		/// フレーム毎の処理
		/// </summary>
		public override void OnUpdated()
		{
			// Per-frame driver. Under chkLock it advances the waits counter and, while Searching,
			// parses the latest match list every 30 frames. Outside the lock it reacts to the
			// connection scene's state. GetMatchXml takes chkLock again on this same thread, which
			// Monitor locks allow.
			lock (this.chkLock)
			{
				this.checkingWaitsTime++;
				if (this.state == State.Searching)
				{
					// Runs on every 30th search frame. GetMatchXml returns null while no list has
					// been published yet, so early checks do nothing.
					if (this.searchingTime % 30 == 0)
					{
						var rXML = this.GetMatchXml();
						if (rXML != null)
						{
							// Only the first match element is used; other children of the root are
							// ignored.
							var matches = rXML.Elements().Where(a => a.Name.LocalName == "match");
							if (matches.Count() > 0)
							{
								// OK、対戦があるようです。
								try
								{
									var result = matches.First();
									// Missing attributes or elements throw on .Value, and failed
									// TryParse calls throw explicitly. Any malformed entry
									// therefore lands in the catch below, which discards the list
									// and puts the player back in the queue.
									var s_matchId = result.Attribute("id").Value;
									this.match_id = 0;
									if (!Int32.TryParse(s_matchId, out this.match_id))
										throw new Exception("対戦IDが不正です");
									var s_key = result.Attribute("key").Value;
									int key = 0;
									if (!Int32.TryParse(s_key, out key))
										throw new Exception("接続キーが不正です");
									var server = result.Element("server").Value;
									var version = result.Element("version").Value;
									var name = result.Element("name").Value;
									var category = result.Element("category").Value;
									var mode = result.Element("mode").Value;
									var note = result.Element("note").Value;
									var s_hostid = result.Element("host_id").Value;
									int hostId = 0;
									if (!Int32.TryParse(s_hostid, out hostId))
										throw new Exception("ホストのIDが不正です");
									var isLocked = result.Element("locked").Value == "true";

									// This client hosts when the match's host_id equals its own
									// UID; the host and the client build the connection with
									// different constructors.
									var isHost = (hostId == GameNetwork.Instance.SelfUID);

									// Resets the search counter, so a resumed search waits a full
									// 150 frames for its next list.
									searchingTime = 0;
									// もし見つかったらコネクションオブジェクトを作成して、
									var parseRate = accountInfo.Elements().Where( a => a.Name == "rate").First().Value;
									// Keeps only the text before the first '('. For example,
									// "A(15)" becomes "A", and a rate with no '(' passes through
									// whole.
									parseRate = parseRate.Split('(')[0];
									// The server value must be "host:port" with a non-empty host
									// and a non-zero integer port. For example, "h:7000" gives
									// host "h" and port 7000, while "h" or "h:0" throws.
									string[] serverAndPort = server.Split(':');
									int userPort = 0;
									if (serverAndPort.Length < 2 || serverAndPort[0].Length < 1 || !Int32.TryParse(serverAndPort[1], out userPort) || userPort == 0)
										throw new Exception("接続先が不正です");
									if (isHost)
									{
										// The host variant takes an extra argument of 3 before the
										// faction, bombs and rate.
										this.connecting = new AutoMatchConnecting(
											serverAndPort[0], userPort, 3, this.selectedFaction, this.selectedBombs, parseRate
										);
										// The connection is added as its own scene before Start is
										// called with the match key.
										Core.AddScene(this.connecting);
										this.connecting.Start(key);
									}
									else
									{
										this.connecting = new AutoMatchConnecting(
											serverAndPort[0], userPort, this.selectedFaction, this.selectedBombs, parseRate
										);
										Core.AddScene(this.connecting);
										this.connecting.Start(key);
									}

									if (this.connecting == null)
										throw new Exception("接続に失敗しました");

									// Registers the match and leaves the queue. Moving to
									// WaitToConnect stops further list parsing, because that only
									// runs in Searching.
									GameNetwork.Instance.JoinMatch(this.match_id);
									thrts.Network.Hasse.AutoMatch.Instance.Leave();

									this.connectingTime = 0;
									this.state = State.WaitToConnect;
									this.isConnected = false;
								}
								catch ( Exception )
								{
									// Stops and drops any partly built connection. Clearing the
									// XML keeps the same bad entry from being parsed again on the
									// next 30-frame check, and Leave followed by Enter re-queues
									// the player.
									if (this.connecting != null)
									{
										this.connecting.Stop();
										this.connecting = null;
									}
									this.automatchXmlStr = string.Empty;
									thrts.Network.Hasse.AutoMatch.Instance.Leave();
									thrts.Network.Hasse.AutoMatch.Instance.Enter();
								}
								
							}
						}
					}

					// Advances only while Searching, so the thread's 150-frame list refresh pauses
					// in every other state.
					this.searchingTime++;
				}
			}
			if (this.connecting != null)
			{
				// 接続待機中
				if (this.connecting.State == AutoMatchConnecting.NetworkState.Connected)
				{
					// First Connected frame only: show Found and flash the window.
					if (isConnected == false)
					{
						this.state = State.Found;
						FlashWindow();
						isConnected = true;
					}
				}
				else if (this.connecting.State == AutoMatchConnecting.NetworkState.MovingToBattle && !this.isMovingToBattle)
				{
					// バトルシーンへ遷移する
					this.isMovingToBattle = true;
					// Persists the current choices, so the constructor restores them the next time
					// this screen opens.
					SaveBattleConfig.Faction = this.selectedFaction;
					SaveBattleConfig.Bomb1 = this.selectedBombs[0];
					SaveBattleConfig.Bomb2 = this.selectedBombs[1];
					SaveBattleConfig.Bomb3 = this.selectedBombs[2];
					SaveBattleConfig.Save();
					// Black full-screen cover at drawing priority 255, starting transparent. When
					// its alpha mover finishes, the callback sets reloadAccountInfo and removes
					// this scene.
					var mask = new Actor2DSprite {
						Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y),
						CenterPosition = CenterPosition.UpperLeft,
						Color = Color.Black,
						DrawingPriority = 255
					};
					mask.Color.A = 0.0f;
					mask.AddMover(
						Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Liner, EasingEnd.Liner), 
						0, 
						15,
						new Actor2DCallback(a => {
							reloadAccountInfo = true;
							this.BeVanished();
                        })
					);
					AddActor(mask);

					if (this.bgm != null)
						this.bgm.FadeOut(0.5f);
					// Disables every button so nothing can be clicked during the fade.
					SetButtonEnabled(false);
				}
				else if(this.connecting.State == AutoMatchConnecting.NetworkState.Failed)
				{
					// On failure the match is removed, the connection scene discarded and the
					// state reset to WaitToStart. startButton_MouseDown then takes its first
					// branch and re-enters the queue in Searching straight away.
					GameNetwork.Instance.RemoveMatch();
					this.connecting.BeVanished();
					this.connecting = null;

					this.state = State.WaitToStart;
					this.isConnected = false;
					this.startButton_MouseDown();
				}

				// connectingTime counts from when the connection scene was created, so beeps fall
				// on its multiples of 30 (30, 60, 90…), not immediately on connecting. isConnected
				// stays true in MovingToBattle, so the beep keeps sounding during the fade.
				if ( isConnected == true && this.connectingTime % 30 == 0 )
					this.beep.Play(false);


				this.connectingTime++;
			}

		}

		/// <summary>
		/// Checker loop. Under chkLock it decides what is due, makes the blocking service calls
		/// with the lock released so the frame loop is not held up, then publishes the results
		/// under the lock. A due flag stays set until its result is published. A failed waits call
		/// publishes -1, and a failed list call publishes an empty string.
		/// </summary>
		private void CheckThreadFunc()
		{
			bool isWaitsUpdateNecessary = false;
			bool isXmlUpdateNecessary = false;
			int waitsContents = 0;
			string xmlContents = string.Empty;

			while (isChecking)
			{
				lock (this.chkLock)
				{
					// For example, at checkingWaitsTime 75 a refresh is due and the counter
					// becomes 15. The thread wakes only about once a second, so the counters
					// usually overshoot their limits before being wrapped.
					if (this.checkingWaitsTime > 60) { isWaitsUpdateNecessary = true; this.checkingWaitsTime %= 60; }
					if (this.searchingTime >= 150) { isXmlUpdateNecessary = true; this.searchingTime %= 150; }
				}

				if (isWaitsUpdateNecessary) waitsContents = GetMatchWaits();
				if (isXmlUpdateNecessary) xmlContents = GetMatchXmlStr();

				lock (this.chkLock)
				{
					// ロック中にGetter,Setterに入るとデッドロック発生するので注意
					// ここなら合法
					if (this.waitsNum_text != null)
						if (isWaitsUpdateNecessary)
						{
							isWaitsUpdateNecessary = false;
							this.waitsNum_text.Text = waitsContents.ToString();
						}

					if(isXmlUpdateNecessary)
					{
						isXmlUpdateNecessary = false;
						this.automatchXmlStr = xmlContents;
					}
				}

				// Sleeps up to 1000 ms; OnFirstUpdate and OnDestruct set the event to cut this
				// short when stopping the thread.
				this.chkThreadWaitEvent.WaitOne(1000);
			}
		}

		/// <summary>
		/// Fetches the match list. A null reply or any exception yields an empty string, which
		/// GetMatchXml treats as no data.
		/// </summary>
		private string GetMatchXmlStr()
		{
			try
			{
				string xmlString = thrts.Network.Hasse.AutoMatch.Instance.Check();
				if (xmlString != null)
				{
					return xmlString;
				}
				return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Parses the stored list under chkLock. It returns null for an empty string or for XML
		/// that fails to parse, so OnUpdated skips that check.
		/// </summary>
		private XElement GetMatchXml()
		{
			try
			{
				lock (this.chkLock)
				{
					string xmlString = this.automatchXmlStr;
					if (xmlString == null || xmlString == string.Empty)
						return null;

					XElement root = XElement.Parse(xmlString);
					return root;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the waiting count, or -1 if the call throws; the panel displays the -1 as it is.
		/// </summary>
		private int GetMatchWaits()
		{
			try
			{
				int rWaits = thrts.Network.Hasse.AutoMatch.Instance.GetWaits();
				return rWaits;
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// 自動対戦ページのシーンアクターを設定する
		/// </summary>
		private void SetActors() {
            // Builds the whole screen. Assets load from a folder named after the display width.
            // Positions use one layout when the width is 1280 and another for any other width. All
            // buttons start disabled and are enabled by the fade-in callback at the end.
            int dispSize = Core.DisplaySize.X;
			int dispSizeY = Core.DisplaySize.Y;

			//各サイズごとの画像
			//地味に重い画像があったので、背景ぐらいDDSにしとく
			
			background = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/Background");
			onmyou = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/Onmyou");
			front = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/Front");
			returnButton = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/Return");
			returnButtonOver = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/Return_Over");
			clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);


 
			//背景
			actorBackground = new Actor2DSprite();
			actorBackground.Texture = background;
			actorBackground.CenterPosition = CenterPosition.UpperLeft;
			this.AddActor(actorBackground);

			//陰陽玉の模様
			actorOnmyou = new Actor2DSprite();
			actorOnmyou.Texture = onmyou;

			//デカイ陰陽玉
			if(dispSize==1280){
				actorOnmyou.Position.X = 1073;
				actorOnmyou.Position.Y = 103;
			}
			else{
				actorOnmyou.Position.X = 690;
				actorOnmyou.Position.Y = 23;
			}

			//陰陽玉を回らせる
			actorOnmyou.Update += a => {
				// Turns 2 units on every update, so the sprite spins continuously.
				a.Angle -= 2;//精霊の陰陽玉って回らないのね。まぁ回させる
			};

			this.AddActor(actorOnmyou);

			//前線ライン
			actorFront = new Actor2DSprite();
			actorFront.Texture = front;
			actorFront.CenterPosition = CenterPosition.UpperLeft;
			this.AddActor(actorFront);

			//戻るボタン
			actorReturnButton = new ImageButtonActor(returnButton, returnButtonOver);

			if(dispSize==1280){//1280の場合の座標
				actorReturnButton.Position.X	= 1164;
				actorReturnButton.Position.Y	= 44;
			}
			else{//800の場合の座標
				actorReturnButton.Position.X	= 704;
				actorReturnButton.Position.Y	= 33;
			}

			//検索中はボタン認識しないように
			actorReturnButton.Update += (a) =>
			{
				// Recomputed on every update, so this button is clickable only while idle with no
				// connection; this overrides SetButtonEnabled on the button's next update.
				if (this.state == State.WaitToStart && this.connecting == null)
					actorReturnButton.Enabled = true;
				else
					actorReturnButton.Enabled = false;
			};

			actorReturnButton.MouseDown += () =>
			{
				// Fades a black cover over the screen and then calls ReturnScene to open the
				// title. The BGM fades and buttons are disabled so no second click lands during
				// the fade.
				var mask = new Actor2DSprite {
					Src = new RectF(0, 0, dispSize, dispSizeY),
					CenterPosition = CenterPosition.UpperLeft,
					Color = Color.Black,
					DrawingPriority = 255
				};
				mask.Color.A = 0.0f;
				mask.AddMover(Actor2DMover.EaseAlphaTo(1.0f, EasingStart.Liner, EasingEnd.Liner), 0, 15,
					new Actor2DCallback(a => {
						this.ReturnScene();
					})
				);
				AddActor(mask);

				if (this.bgm != null)
					this.bgm.FadeOut(0.5f);
				SetButtonEnabled(false);
			};

			actorReturnButton.MouseDownSoundEffect = clickSound;

			this.AddActor(actorReturnButton);

			//外枠
			frame_main = new Actor2DSprite();
			frame_main.Texture = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/frame_main");

			if (dispSize == 1280)
			{
				frame_main.Position.X = 640;
				frame_main.Position.Y = 100;
			}
			else
			{
				frame_main.Position.X = 400;
				frame_main.Position.Y = 35;
			}
			frame_main.CenterPosition = CenterPosition.UpperCenter;
			this.AddActor(frame_main);

			//情報の外枠
			{
				var frame_info = new Actor2DSprite();
				frame_info.Texture = Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/frame_info");
				var frame_info_text = new Actor2DText
				{
					Font = font14,
					CenterPosition = CenterPosition.UpperLeft,
				};
				if (dispSize == 1280)
				{
					frame_info.Position.X = 840;
					frame_info.Position.Y = 200;
					frame_info_text.Position.X = frame_info.Position.X + 30;
					frame_info_text.Position.Y = frame_info.Position.Y + 60;
				}
				else
				{
					frame_info.Position.X = 550;
					frame_info.Position.Y = 135;
					frame_info_text.Position.X = frame_info.Position.X + 20;
					frame_info_text.Position.Y = frame_info.Position.Y + 50;
				}
				frame_info.CenterPosition = CenterPosition.UpperLeft;
				// The label follows the state on each update; WaitToConnect still reads as
				// searching.
				frame_info.Update += a =>
				{
					if (this.state == State.WaitToStart)
						frame_info_text.Text = "検索開始待ち";
					else if (this.state == State.Searching || this.state == State.WaitToConnect)
						frame_info_text.Text = "検索中";
					else if (this.state == State.Found)
						frame_info_text.Text = "発見！";
				};
				this.AddActor(frame_info);
				this.AddActor(frame_info_text);
			}


			//陣営ボタン
			factionButton = new ImageButtonActor(
				Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/random"),
				Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/random"));
			if (dispSize == 1280)
			{
				factionButton.Position.X = 640;
				factionButton.Position.Y = 340;
			}
			else
			{
				factionButton.Position.X = 400;
				factionButton.Position.Y = 230;
			}

			factionButton.CenterPosition = CenterPosition.MiddleCenter;

			// Reapplies enabling and the texture for the chosen faction on every update; an empty
			// selection shows the random image.
			factionButton.Update += a =>
			{
				if (this.state == State.WaitToStart && this.connecting == null)
					factionButton.Enabled = true;
				else
					factionButton.Enabled = false;

				if (this.selectedFaction == "")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/random"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/random"));
				else if (this.selectedFaction == "LotusCraft.Faction.White")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/white"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/white"));
				else if (this.selectedFaction == "LotusCraft.Faction.Red")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/red"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/red"));
				else if (this.selectedFaction == "LotusCraft.Faction.Green")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/green"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/green"));
				else if (this.selectedFaction == "LotusCraft.Faction.Blue")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/blue"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/blue"));
				else if (this.selectedFaction == "LotusCraft.Faction.Black")
					factionButton.SetTextures(
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/black"),
						Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/black"));

			};

			// Opens the faction picker as a child scene and disables this screen's buttons; the
			// picker re-enables them when it closes.
			factionButton.MouseDown += () =>
			{
				var childScene = new SceneSelectFaction(this);
				this.SetChildSceneToButton(childScene);
				Core.AddScene(childScene);
				SetButtonEnabled(false);
			};
			factionButton.MouseDownSoundEffect = clickSound;

			this.AddActor(factionButton);

			//ボムボタン
			{
				var reinforce = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_reinforce");
				var fast = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_fast");
				var increase = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_increase");
				var attack = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_attack");
				var revive = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_revive");
				var returnhome = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_return");
				var bom_random = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_random");

				// Three buttons spaced around the screen centre. At width 1280, x is 560, 640 and
				// 720 (80 px steps); otherwise it is 340, 400 and 460 (60 px steps).
				for (int i = 0; i < 3; ++i)
				{
					var bimg = bom_random;
					var bom = new ImageButtonActor(bimg, bimg);
					bom.CenterPosition = CenterPosition.MiddleCenter;
					if (Core.DisplaySize.X == 1280)
					{
						bom.Position.X = 640 + (i-1) * 80;
						bom.Position.Y = 520;
						bom.Scale = new Vector2D(0.65f, 0.65f);
					}
					else
					{
						bom.Position.X = 400 + (i - 1) * 60;
						bom.Position.Y = 380;
						bom.Scale = new Vector2D(0.5f, 0.5f);
					}
					// Copies the loop variable, because a for-loop variable is shared by all
					// closures and would read 3 once the loop ends.
					int index = i;
					bom.Update += (acter) =>
					{
						if (this.state == State.WaitToStart && this.connecting == null)
							bom.Enabled = true;
						else
							bom.Enabled = false;

						// Maps the slot's identifier to its texture; an empty string maps to the
						// random image.
						if (this.selectedBombs[index] == "LotusCraft.Bomb.Reinforce")
						{
							bimg = reinforce;
						}
						else if (this.selectedBombs[index] == "LotusCraft.Bomb.Fast")
						{
							bimg = fast;
						}
						else if (this.selectedBombs[index] == "LotusCraft.Bomb.Increase")
						{
							bimg = increase;
						}
						else if (this.selectedBombs[index] == "LotusCraft.Bomb.Attack")
						{
							bimg = attack;
						}
						else if (this.selectedBombs[index] == "LotusCraft.Bomb.Revive")
						{
							bimg = revive;
						}
						else if (this.selectedBombs[index] == "LotusCraft.Bomb.TownPortal")
						{
							bimg = returnhome;
						}
						else if (this.selectedBombs[index] == "")
						{
							bimg = bom_random;
						}
						bom.SetTextures(bimg, bimg);
					};
					bom.MouseDown += () =>
					{
						// Opens the bomb picker for this slot; the picker writes the choice back
						// into selectedBombs[index].
						var childScene = new SelectBomb(this, index);
						this.SetChildSceneToButton(childScene);
						Core.AddScene(childScene);
						SetButtonEnabled(false);
					};
					bom.MouseDownSoundEffect = clickSound;
					this.AddActor(bom);
				}
			}

			ShowInformation();

			//開始ボタン
			startButton = new ImageButtonActor(
				Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_start"),
				Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_start_onmouse"));
			if (dispSize == 1280)
			{
				startButton.Position.X = 640;
				startButton.Position.Y = 575;
			}
			else
			{
				startButton.Position.X = 400;
				startButton.Position.Y = 425;
			}
			startButton.CenterPosition = CenterPosition.MiddleCenter;
			startButton.MouseDownSoundEffect = clickSound;
			// A click toggles between entering and leaving the queue; the Update handler swaps
			// between the start and stop textures.
			startButton.MouseDown += this.startButton_MouseDown;
			startButton.Update += this.startButton_Update;
			this.AddActor(startButton);
		

			// 背景初期は黒
            {
                // The screen starts black and fades to transparent. The callback then enables the
                // buttons and removes the cover, and the SetButtonEnabled(false) right after this
                // keeps the buttons off until that happens.
                var fadeA = new Actor2DSprite { 
                    Src = new RectF(0, 0, dispSize, dispSizeY),
                    CenterPosition = CenterPosition.UpperLeft,
                    Color = Color.Black,
                    DrawingPriority = 255
                };
                fadeA.AddMover(Actor2DMover.EaseAlphaTo(0.0f, EasingStart.Liner, EasingEnd.Liner), 0, 15,
					new Actor2DCallback(a => {
                        this.SetButtonEnabled(true);
                        fadeA.BeVanished();
                    })
				);
                this.AddActor(fadeA);
            }
			SetButtonEnabled(false);

		}

		/// <summary>
		/// 情報を画面に表示する
		/// </summary>
		private void ShowInformation()
		{
			// Without account info, neither the panel nor the waiting-count label that the checker
			// thread updates is created.
			if (accountInfo == null)return;
			//情報の背景
			float x=50;
			float y=50;
			// Row counter: row n sits at y + 10 + 20n, so each label is 20 px below the previous
			// one.
			int count=0;
			if(Core.DisplaySize.X==1280){
				x = 50;
				y = 100;
			}
			else{
				x=5;
				y=50;
			}
			var showBackGround=new Actor2DSprite();
			showBackGround.Position=new Vector2D(x,y);
			showBackGround.CenterPosition=CenterPosition.UpperLeft;
			showBackGround.Src=new RectF(0,0,250,180);
			showBackGround.Color=Color.Black;
			showBackGround.Color.A=0.5f;
			AddActor(showBackGround);

			Actor2DText tag1=new Actor2DText();
			tag1.Font=font14;
			tag1.Text="ID";
			tag1.Position.X=x+10;
			tag1.Position.Y=y+10+20*(count++);
			tag1.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag1);

		   Actor2DText actor1=new Actor2DText();
		   actor1.Font=font14;
		   actor1.Position.X=tag1.Position.X+100;
		   actor1.Position.Y=tag1.Position.Y;
		   int intId;
		   // The displayed ID has 1000000 subtracted from values at or above it and is padded to
		   // five digits. For example, 1000042 shows as 00042 and 123 as 00123. A non-numeric id
		   // shows 00000, because TryParse leaves 0.
		   if (Int32.TryParse(accountInfo.Elements().Where(a => a.Name == "id").First().Value, out intId))
		   {
			   if (intId >= 1000000)
				   intId -= 1000000;
		   }

		   actor1.Text = intId.ToString("d5");
		   actor1.CenterPosition = CenterPosition.UpperLeft;
		   AddActor(actor1);

			Actor2DText tag2=new Actor2DText();
			tag2.Font=font14;
			tag2.Text="名前";
			tag2.Position.X=x+10;
			tag2.Position.Y=y+10+20*(count++);
			tag2.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag2);

			Actor2DText actor2=new Actor2DText();
			actor2.Font=font14;
			actor2.Position.X=tag2.Position.X+100;
			actor2.Position.Y=tag2.Position.Y;
			actor2.Text = accountInfo.Elements().Where(a=>a.Name == "name").First().Value;
			actor2.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actor2);

			Actor2DText tag3=new Actor2DText();
			tag3.Font=font14;
			tag3.Text="総ゲーム数";
			tag3.Position.X=x+10;
			tag3.Position.Y=y+10+20*(count++);
			tag3.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag3);

			Actor2DText actor3=new Actor2DText();
			actor3.Font=font14;
			actor3.Position.X=tag3.Position.X+100;
			actor3.Position.Y=tag3.Position.Y;
			actor3.Text = accountInfo.Elements().Where(a=>a.Name == "num_match").First().Value;
			actor3.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actor3);

			Actor2DText tag4=new Actor2DText();
			tag4.Font=font14;
			tag4.Text="総勝利数";
			tag4.Position.X=x+10;
			tag4.Position.Y=y+10+20*(count++);
			tag4.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag4);

			Actor2DText actor4=new Actor2DText();
			actor4.Font=font14;
			actor4.Position.X=tag4.Position.X+100;
			actor4.Position.Y=tag4.Position.Y;
			actor4.Text = accountInfo.Elements().Where(a => a.Name == "num_win").First().Value;
			actor4.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actor4);

			Actor2DText tag5=new Actor2DText();
			tag5.Font=font14;
			tag5.Text="階級";
			tag5.Position.X=x+10;
			tag5.Position.Y=y+10+20*(count++);
			tag5.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag5);

			Actor2DText actor5=new Actor2DText();
			actor5.Font=font14;
			actor5.Position.X=tag5.Position.X+100;
			actor5.Position.Y=tag5.Position.Y;
			actor5.Text = accountInfo.Elements().Where(a => a.Name == "rate").First().Value;
			actor5.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actor5);

			Actor2DText tag6=new Actor2DText();
			tag6.Font=font14;
			tag6.Text="階級内順位";
			tag6.Position.X=x+10;
			tag6.Position.Y=y+10+20*(count++);
			tag6.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag6);

			Actor2DText actor6=new Actor2DText();
			actor6.Font=font14;
			actor6.Position.X=tag6.Position.X+100;
			actor6.Position.Y=tag6.Position.Y;
			actor6.Text = accountInfo.Elements().Where(a => a.Name == "rank").First().Value;
			actor6.CenterPosition = CenterPosition.UpperLeft;
			AddActor(actor6);

			//空白
			count++;

			// The bare count++ above leaves an empty row, so this label lands on row 7.
			Actor2DText tag7=new Actor2DText();
			tag7.Font=font14;
			tag7.Text="書架整理";
			tag7.Position.X=x+10;
			tag7.Position.Y=y+10+20*(count++);
			tag7.CenterPosition = CenterPosition.UpperLeft;
			AddActor(tag7);

			Actor2DText actor7=new Actor2DText();
			actor7.Font=font14;
			actor7.Position.X=tag7.Position.X+100;
			actor7.Position.Y=tag7.Position.Y;
            var wactor = actor7;
			// Filled once synchronously, so the label shows a value before the checker thread's
			// first refresh.
			wactor.Text = GetMatchWaits().ToString();
			actor7.CenterPosition = CenterPosition.UpperLeft;
			this.AddActor(actor7);
			// Published under chkLock because the checker thread writes the count through this
			// field.
			lock (this.chkLock)
			{
				waitsNum_text = actor7;
			}
		}

		

		/// <summary>
		/// Start/stop toggle. From WaitToStart it enters the queue and resets the counters and the
		/// stored list, so stale data is not parsed. From Searching or WaitToConnect it stops any
		/// connection, leaves the queue and returns to WaitToStart. In Found it does nothing.
		/// </summary>
		private void startButton_MouseDown()
		{
			if (this.state == State.WaitToStart)
			{
				thrts.Network.Hasse.AutoMatch.Instance.Enter();
				this.searchingTime = 0;
				this.checkingWaitsTime = 0;
				this.automatchXmlStr = string.Empty;
				this.state = State.Searching;
			}
			else if (this.state == State.Searching || this.state == State.WaitToConnect)
			{
				if (this.connecting != null)
				{
					this.connecting.Stop();
					this.isConnected = false;
					this.connecting = null;
					this.connectingTime = 0;
				}
				thrts.Network.Hasse.AutoMatch.Instance.Leave();
				this.state = State.WaitToStart;
			}
		}

		/// <summary>
		/// Changes textures only in WaitToStart, Searching and WaitToConnect; in Found the last
		/// textures stay.
		/// </summary>
		private void startButton_Update(Actor2D obj)
		{
			int dispSize = Core.DisplaySize.X;

			if (this.state == State.WaitToStart)
			{
				startButton.SetTextures(
					Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_start"),
					Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_start_onmouse"));
			}
			else if (this.state == State.Searching || this.state == State.WaitToConnect)
			{
				startButton.SetTextures(
					Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_stop"),
					Utl.LoadTextureDDSorPNG("System/AutoMatch/" + dispSize + "/button_stop"));
			}
		}

		/// <summary>
		/// ボタンの有効/無効を設定する。
		/// </summary>
		/// <param name="value">有効なら true 、無効なら false 。</param>
		private void SetButtonEnabled(bool value) {
			// Applies to every text and image button among this scene's actors, including the
			// return, faction, bomb and start buttons.
			foreach (TextButtonActor tba in this.AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor)) {
				tba.Enabled = value;
			}
			foreach (ImageButtonActor iba in this.AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor)) {
				iba.Enabled = value;
			}
		}

		/// <summary>
		/// 自分に属するボタンの子シーンを更新する。
		/// </summary>
		/// <param name="childScene">新しい子シーン。</param>
		protected void SetChildSceneToButton(Scene2D childScene) {
			// Stores the given child scene on every text and image button of this scene.
			foreach (TextButtonActor tba in this.AllActors.Where(act => act is TextButtonActor).Select(act => act as TextButtonActor)) {
				tba.ChildScene = childScene;
			}
			foreach (ImageButtonActor iba in this.AllActors.Where(act => act is ImageButtonActor).Select(act => act as ImageButtonActor)) {
				iba.ChildScene = childScene;
			}
		}

		/// <summary>
		///	自動対戦ページからの戻り処理
		/// </summary>
		private void ReturnScene()
        {
			
			// Adds the title scene before removing this one.
			Core.AddScene(new Title());
			this.BeVanished();
		}

		#region 実行ボタン
		ImageButtonActor startButton;
		#endregion

		#region 背景・キャラ
		Texture background;
		Texture onmyou;
		Texture front;

		Actor2DSprite actorBackground;
		Actor2DSprite actorOnmyou;
		Actor2DSprite actorFront;
		#endregion

		#region 戻るボタン
		Texture returnButton;
		Texture returnButtonOver;

		ImageButtonActor actorReturnButton;
		#endregion

		#region SE・BGM
		StaticSound clickSound;	//効果音
		StreamSound bgm;//BGM
		#endregion

		#region 外枠
		Actor2DSprite frame_main;	//画面中央枠


		#endregion

		#region ボタン
		ImageButtonActor factionButton;
		#endregion

		#region 遷移シーン（陣営選択・ボム選択
		/// <summary>
		/// 陣営選択のシーン
		/// </summary>
		private class SceneSelectFaction : Scene2D
		{
			/// <summary>
			/// Faction picker overlay with a dimming mask, a window and six buttons in a 3×2 grid:
			/// white, red and green on top; blue, black and random below. A click writes the choice
			/// into the parent's selectedFaction. Either a click or the right mouse button reaching
			/// LockUp closes the overlay and re-enables the parent's buttons.
			/// </summary>
			AutoMatch parent;
			Font font;
			StaticSound clickSound;	//効果音

			public SceneSelectFaction(AutoMatch parent)
				: base(false)
			{
				// Priority 35 for this overlay scene.
				this.Priority = 35;
				this.parent = parent;
				this.font = GraphicsManager.CreateFont(@"System/Develop/Font.sff");
				clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);
			}
			public override void OnStart()
			{
				// マスク化
				{
					var mask = new Actor2DSprite();
					mask.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
					mask.CenterPosition = CenterPosition.UpperLeft;
					mask.Color = Color.Black;
					mask.Color.A = 0.7f;
					mask.DrawingPriority = 0;
					AddActor(mask);
				}

				// テキストが画像化されたので、座標調整

				// ウィンドウ画像
				string dispSizeStr = Core.DisplaySize.X.ToString();
				Actor2DSprite window = new Actor2DSprite();
				window.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/select_workforce");
				window.Position = new Vector2D(Core.DisplaySize.X / 2, Core.DisplaySize.Y / 2);
				AddActor(window);

				// 白
				var workforce_white_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_white");
				var workforce_white = new ImageButtonActor(workforce_white_texture, workforce_white_texture);
				workforce_white.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_white.Position.X = 351;
					workforce_white.Position.Y = 236;
				}
				else
				{
					workforce_white.Position.X = 166;
					workforce_white.Position.Y = 197;
				}
				workforce_white.MouseDown += () =>
				{
					this.parent.selectedFaction = "LotusCraft.Faction.White";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};
				workforce_white.MouseDownSoundEffect = clickSound;

				AddActor(workforce_white);

				// 赤
				var workforce_red_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_red");
				var workforce_red = new ImageButtonActor(workforce_red_texture, workforce_red_texture);
				workforce_red.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_red.Position.X = 551;
					workforce_red.Position.Y = 236;
				}
				else
				{
					workforce_red.Position.X = 326;
					workforce_red.Position.Y = 197;
				}
				workforce_red.MouseDown += () =>
				{
					this.parent.selectedFaction = "LotusCraft.Faction.Red";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};

				workforce_red.MouseDownSoundEffect = clickSound;
				AddActor(workforce_red);

				// 緑
				var workforce_green_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_green");
				var workforce_green = new ImageButtonActor(workforce_green_texture, workforce_green_texture);
				workforce_green.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_green.Position.X = 751;
					workforce_green.Position.Y = 236;
				}
				else
				{
					workforce_green.Position.X = 486;
					workforce_green.Position.Y = 197;
				}
				workforce_green.MouseDown += () =>
				{
					this.parent.selectedFaction = "LotusCraft.Faction.Green";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};

				workforce_green.MouseDownSoundEffect = clickSound;
				AddActor(workforce_green);

				// 青
				var workforce_blue_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_blue");
				var workforce_blue = new ImageButtonActor(workforce_blue_texture, workforce_blue_texture);
				workforce_blue.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_blue.Position.X = 351;
					workforce_blue.Position.Y = 414;
				}
				else
				{
					workforce_blue.Position.X = 166;
					workforce_blue.Position.Y = 325;
				}
				workforce_blue.MouseDown += () =>
				{
					this.parent.selectedFaction = "LotusCraft.Faction.Blue";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};
				workforce_blue.MouseDownSoundEffect = clickSound;
				AddActor(workforce_blue);

				// 黒
				var workforce_black_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_black");
				var workforce_black = new ImageButtonActor(workforce_black_texture, workforce_black_texture);
				workforce_black.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_black.Position.X = 551;
					workforce_black.Position.Y = 414;
				}
				else
				{
					workforce_black.Position.X = 326;
					workforce_black.Position.Y = 325;
				}
				workforce_black.MouseDown += () =>
				{
					this.parent.selectedFaction = "LotusCraft.Faction.Black";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};
				workforce_black.MouseDownSoundEffect = clickSound;

				AddActor(workforce_black);

				// ランダム
				var workforce_random_texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/workforce_random");
				var workforce_random = new ImageButtonActor(workforce_random_texture, workforce_random_texture);
				workforce_random.CenterPosition = CenterPosition.UpperLeft;
				if (Core.DisplaySize.X == 1280)
				{
					workforce_random.Position.X = 751;
					workforce_random.Position.Y = 414;
				}
				else
				{
					workforce_random.Position.X = 486;
					workforce_random.Position.Y = 325;
				}
				workforce_random.MouseDown += () =>
				{
					// Random is stored as an empty string, matching the constructor's fallback for
					// unknown factions.
					this.parent.selectedFaction = "";
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				};
				workforce_random.MouseDownSoundEffect = clickSound;

				AddActor(workforce_random);
			}

			public override void OnUpdated()
			{
				// Closes without changing the selection.
				if (Mouse.RightState == MouseState.LockUp)
				{
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				}
			}
		}

		/// <summary>
		/// ボムの選択ボタン
		/// </summary>
		private class SelectBomb : umw.Scene2D
		{
			/// <summary>
			/// Bomb picker for slot bomNum. It lists the six bombs in a column with descriptions,
			/// followed by a random entry. Choosing a bomb stores it in the parent's slot and
			/// clears any other slot holding the same bomb; choosing random empties the slot.
			/// </summary>
			AutoMatch parent;
			Font font;
			Font font14;
			StaticSound clickSound;	//効果音
			int bomNum;

			public SelectBomb(AutoMatch parent, int bomNum)
				: base(false)
			{
				this.Priority = 35;
				this.parent = parent;
				this.bomNum = bomNum;
				this.font = GraphicsManager.CreateFont(@"System/Font/Font.sff");
				this.font14 = GraphicsManager.CreateFont(@"System/Font/FontOutline16.sff");
				clickSound = SoundManager.CreateStaticSound("System/SoundEffect/Click.wav", 16, 1.0f, false);
			}
			public override void OnStart()
			{
				// マスク化
				{
					var mask = new Actor2DSprite();
					mask.Src = new RectF(0, 0, Core.DisplaySize.X, Core.DisplaySize.Y);
					mask.CenterPosition = CenterPosition.UpperLeft;
					mask.Color = Color.Black;
					mask.Color.A = 0.7f;
					mask.DrawingPriority = 0;
					AddActor(mask);
				}

				// アクターを物色する
				string dispSizeStr = Core.DisplaySize.X.ToString();
				Actor2DSprite bomWindow = new Actor2DSprite();
				bomWindow.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSizeStr + "/frame_menu");
				bomWindow.CenterPosition = CenterPosition.UpperLeft;
				AddActor(bomWindow);

				int bomWindowPositionX, bomWindowPositionY;

				if (Core.DisplaySize.X == 1280)
				{
					bomWindowPositionX = 480;
					bomWindowPositionY = 70;
				}
				else
				{
					bomWindowPositionX = 280;
					bomWindowPositionY = 40;
				}
				var boudoLabel = new Actor2DText();
				boudoLabel.Font = this.font14;
				boudoLabel.Text = "ボム選択";
				boudoLabel.Position.X = bomWindowPositionX;
				boudoLabel.Position.Y = bomWindowPositionY;
				AddActor(boudoLabel);

				// ボムの初期値
				int bomPositionX, bomPositionY;
				if (Core.DisplaySize.X == 1280)
				{
					bomPositionX = 500;
					bomPositionY = 90;
				}
				else
				{
					bomPositionX = 300;
					bomPositionY = 60;
				}

				string[] BomType = {
					"LotusCraft.Bomb.Reinforce",
					"LotusCraft.Bomb.Fast",
					"LotusCraft.Bomb.Increase",
					"LotusCraft.Bomb.Attack",
					"LotusCraft.Bomb.Revive",
					"LotusCraft.Bomb.TownPortal",
				};

				foreach (string bom in BomType)
				{
					// テクスチャ、説明文の仕分け
					Texture bomTexture = null;
					string bomDescription = "";
					if (bom == "LotusCraft.Bomb.Reinforce")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_reinforce");
						bomDescription = "援軍「千軍万馬」\n\n15secの間生存する増援ユニットを召喚する。" +
							"\n増援ユニットから経験値は得られない。\n\nコスト\n　　酒125" +
							"\n効果\n　　15秒間、増援ユニット(映姫、傭兵×2)を召喚" +
							"\n範囲\n　　初期拠点の近くにいる1stヒロインの周囲に出現。" +
							"\n　　どちらも存在しない場合は使用不可。";
					}
					else if (bom == "LotusCraft.Bomb.Fast")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_fast");
						bomDescription = "俊足「疾風迅雷」\n\n1stヒロインの周囲に居る味方ユニットの移動速度を上昇させる。" +
							"\n1stヒロインが存在しない場合は使用できない。\n\nコスト\n　　酒150" +
							"\n効果\n　　15秒間、味方ユニットの移動速度を1.2倍にする" +
							"\n範囲\n　　1stヒロインの周囲、半径5。";
					}
					else if (bom == "LotusCraft.Bomb.Increase")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_increase");
						bomDescription = "増力「獅子奮迅」\n\n1stヒロインの周囲に居る味方ユニットの攻撃力を上昇させる。" +
							"\n1stヒロインが存在しない場合は使用できない。\n\nコスト\n　　酒150" +
							"\n効果\n　　15秒間、味方ユニットの攻撃力を1.25倍にする" +
							"\n範囲\n　　1stヒロインの周囲、半径5。";
					}
					else if (bom == "LotusCraft.Bomb.Attack")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_attack");
						bomDescription = "霊撃「紫電一閃」\n\n1stヒロインの周囲に範囲ダメージを生じ、" +
							"\n1stヒロインが短時間のあいだ無敵になる。\n1stヒロインが存在しない場合は使用できない。\n\nコスト\n　　酒150" +
							"\n効果\n　　即時、敵兵ユニットに40のダメージを与える。防御力による軽減不可" +
							"\n　　1stヒロイン自身に2秒間、AI・手動問わず敵の攻撃の目標にならない効果" +
							"\n範囲\n　　1stヒロインの周囲、半径5。";
					}
					else if (bom == "LotusCraft.Bomb.Revive")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_revive");
						bomDescription = "再生「百折不撓」\n\n1stヒロインが死亡している場合、" +
							"\n1stヒロインを1stベースから即時に出現させる" +
							"\n1stヒロインを生産していなかったり、\n1stヒロインが死亡していない場合は使用できない。\n\nコスト\n　　酒0" +
							"\n効果\n　　即時、1stヒロインの再生産" +
							"\n範囲\n　　なし";
					}
					else if (bom == "LotusCraft.Bomb.TownPortal")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_return");
						bomDescription = "帰還「神出鬼没」\n\n1stヒロインと自軍のユニットを、最寄りの拠点に瞬間移動させる。\n1stヒロインが存在しない場合は使用できない。\n\nコスト\n　　酒100" +
							"\n効果\n　　即時、自軍ユニットを最寄りの拠点まで瞬間移動させる" +
							"\n範囲\n　　1stヒロインの周囲、半径5。";
					}
					else if (bom == "")
					{
						bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_random");
					}

					// DrawingPriority becomes 45 (Priority 35 plus 10), above the mask at 0.
					var bomButton = new ImageButtonActor(bomTexture, bomTexture);
					bomButton.CenterPosition = CenterPosition.UpperLeft;
					bomButton.Position.X = bomPositionX + 10;
					bomButton.Position.Y = bomPositionY + 25;
					bomButton.DrawingPriority = Priority + 10;
					bomButton.DescriptionFont = this.font;
					bomButton.Description = bomDescription;
					bomButton.MouseDown += () =>
					{
						// For example, slots [Fast, Attack, ""] with Fast chosen for slot 2 become
						// ["", Attack, Fast].
						this.parent.selectedBombs[bomNum] = bom;
						for (int i = 0; i < this.parent.selectedBombs.Length; ++i)
						{
							if ((i != bomNum) && (this.parent.selectedBombs[i] == this.parent.selectedBombs[bomNum]))
							{
								this.parent.selectedBombs[i] = "";
							}
						}
						this.BeVanished();
						this.parent.SetButtonEnabled(true);
					};
					AddActor(bomButton);

					// Each row is 70 px below the last. After six rows the coordinate sits 420 px
					// below the start, and the random button takes that row.
					bomPositionY += 70;
				}

				// ボムランダムの特殊処理
				{
					Texture bomTexture = null;
					string bomDescription = "";
					bomDescription = "ランダムで決定します。";
					bomTexture = Utl.LoadTextureDDSorPNG("System/Bomb/bomb_random");
					var bomButton = new ImageButtonActor(bomTexture, bomTexture);
					bomButton.CenterPosition = CenterPosition.UpperLeft;
					bomButton.Position.X = bomPositionX + 10;
					bomButton.Position.Y = bomPositionY + 25;
					bomButton.DrawingPriority = Priority + 10;
					bomButton.DescriptionFont = this.font;
					bomButton.Description = bomDescription;
					bomButton.MouseDown += () =>
					{
						this.parent.selectedBombs[bomNum] = "";
						this.BeVanished();
						this.parent.SetButtonEnabled(true);
					};
					AddActor(bomButton);
				}
			}

			public override void OnUpdated()
			{
				// Closes without changing the slot.
				if (Mouse.RightState == MouseState.LockUp)
				{
					this.BeVanished();
					this.parent.SetButtonEnabled(true);
				}
			}
		}
		#endregion

		#region 特設ヘッダ
		/// <summary>
		/// Waiting-count label; ShowInformation assigns it and the checker thread writes it, both
		/// under chkLock.
		/// </summary>
		Actor2DText waitsNum_text;
		#endregion


		#region フォント

		/// <summary>
		/// Created in OnFirstUpdate before SetActors runs; null until then.
		/// </summary>
		Font font14;

		#endregion

		StaticSound beep;

	}
}
