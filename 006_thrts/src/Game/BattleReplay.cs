/*
 * Plays back a recorded battle instead of running a live match. The constructor loads a replay
 * file and reads, in order, the mission name and the InitializeParameter from its buffer. It then
 * initializes the base Battle with the viewer in observer mode. On each frame, SendAndReceive
 * reads that frame's recorded command block from the same importer and appends it to the received
 * buffer, so every read must follow the order in which the data was written. OnUpdating handles
 * viewer keys: Ctrl for turbo, the number keys to switch the viewed faction, and F1 to toggle the
 * fixed camera. OnUpdated and OnDraw keep the camera in sync and handle leaving the replay once a
 * winner is judged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using umw;
using thrts.Network;
using thrts.Game;

namespace thrts.Game
{
	using Point2D = umw.Point2D;
	// 通常の対戦とはそもそもの成立過程が違う
	internal class BattleReplay : Battle
	{
		#region フィールド
		/// <summary>
		/// One cursor over the whole replay buffer: the constructor consumes the header, then
		/// SendAndReceive consumes one frame block per call, so nothing else may read from it out
		/// of turn.
		/// </summary>
		private BufferImporter replayImporter;
		/// <summary>
		/// Frame numbers read from ExportedFrames.txt; OnUpdating dumps the full world state
		/// whenever the current time is one of them.
		/// </summary>
		private HashSet<int> exportedFrames = new HashSet<int>();
		private StreamWriter commandWriter;
		private bool exportCommands;
		/// <summary>
		/// Chosen by the caller; OnUpdated uses it once the world reaches WorldState.Escaped, and a
		/// value matching neither case leaves the scene in place.
		/// </summary>
		private ReturnTarget returnTarget;
		#endregion

		#region 外部に公開しているフィールド
		public Action OnEscape;
		#endregion

		/// <summary>
		/// Counts OnUpdated calls after HasJudgedWinner turns true; a right click ends the replay
		/// only once this exceeds Core.TargetFPS.
		/// </summary>
		private int timeAfterJudged = 0;

		#region コンストラクタとデストラクタ
		/// <summary>
		/// The base is built with null arguments; the world is instead set up later from the replay
		/// header through Initialize.
		/// </summary>
		public BattleReplay( string path, int playerIndex, ReturnTarget target ) : base( null, null )
		{
			this.returnTarget = target;
			this.World.UIScene.CurrentPlayerID = playerIndex;
			this.World.UIScene.IsObserverMode = true;

			if( this.exportCommands )
			{
				this.commandWriter = new StreamWriter( "commands.txt" );
				this.commandWriter.AutoFlush = true;
			}

			var replay = new Replay();
			replay.Load( path );
			var buffer = (byte[])replay.Data;

			this.replayImporter = new BufferImporter( buffer, 0 );

			//マップ読込
			var missionName = replayImporter.ImportAsString();
			// First() throws InvalidOperationException when no cached mission has the recorded
			// FullName, so such a replay cannot be opened.
			var mission = Script.Cache.MissionInstance.Where( a => a.FullName == missionName ).First().Create();

			//初期化パラメータ読込
			var initializeParameter = new InitializeParameter();
			// Must come right after the mission name, because the importer reads sequentially.
			initializeParameter.Deserialize( this.replayImporter );

			foreach (var player in initializeParameter.Players)
			{
				var twitterIDTrim = player.TwitterID.Trim();
				var imageURLTrim = player.TwitterImageURL.Trim();
				// A profile image is fetched only when both the trimmed ID and the trimmed image
				// URL are non-empty.
				if (twitterIDTrim != "" && imageURLTrim != "")
				{
					var twitter = new TwitterInformation();
					twitter.downloadProfileImage(twitterIDTrim, imageURLTrim);
				}
			}

			this.Initialize( mission, initializeParameter );

			if( this.exportCommands )
			{
				this.commandWriter.Write( initializeParameter.ToString() );
				this.commandWriter.WriteLine();
			}

			// フレームステートを出力するフレームテキストファイル読み込み
			if( File.Exists( "ExportedFrames.txt" ) )
			{
				string[] arrLine = File.ReadAllLines( "ExportedFrames.txt" );
				foreach( string l in arrLine )
				{
					// int.Parse throws a FormatException on any line that is not an integer,
					// including a blank line, which aborts construction.
					exportedFrames.Add( int.Parse( l ) );
				}
			}
		}
		#endregion

		#region メソッド
		//メイン処理、ESCキーでタイトルに戻る処理
		public override void OnUpdating()
		{
			// Turbo is recomputed every frame, so it stays on only while either Ctrl key is held.
			if( Keyborad.GetState( KeyCode.CONTROL_L ) == KeyState.Press || Keyborad.GetState( KeyCode.CONTROL_R ) == KeyState.Press )
			{
				RefreshRateController.TurboMode = true;
			}
			else
			{
				RefreshRateController.TurboMode = false;
			}

			// 閲覧プレイヤー切り替え / change viewing player
			if( Keyborad.GetState( KeyCode.Num1 ) == KeyState.Push && 0 < this.World.Factions_.Count() ) { this.World.PlayerID = 0; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num2 ) == KeyState.Push && 1 < this.World.Factions_.Count() ) { this.World.PlayerID = 1; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num3 ) == KeyState.Push && 2 < this.World.Factions_.Count() ) { this.World.PlayerID = 2; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num4 ) == KeyState.Push && 3 < this.World.Factions_.Count() ) { this.World.PlayerID = 3; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num5 ) == KeyState.Push && 4 < this.World.Factions_.Count() ) { this.World.PlayerID = 4; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num6 ) == KeyState.Push && 5 < this.World.Factions_.Count() ) { this.World.PlayerID = 5; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num7 ) == KeyState.Push && 6 < this.World.Factions_.Count() ) { this.World.PlayerID = 6; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num8 ) == KeyState.Push && 7 < this.World.Factions_.Count() ) { this.World.PlayerID = 7; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num9 ) == KeyState.Push && 8 < this.World.Factions_.Count() ) { this.World.PlayerID = 8; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }
			else if( Keyborad.GetState( KeyCode.Num0 ) == KeyState.Push && 9 < this.World.Factions_.Count() ) { this.World.PlayerID = 9; this.World.ForceToUpdateVision(); this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition; }

			// F1 toggles between following the recorded camera (fixedSite) and free viewing;
			// writing screenPosition back keeps the view where it was at the moment of the switch.
			if(Keyborad.GetState(KeyCode.F1) == KeyState.Push)
			{
				this.fixedSite = !fixedSite;

				this.World.ForceToUpdateVision();
				this.World.Factions_[this.World.PlayerID].FactionStatus.ScreenPosition = screenPosition;
			}

			// For example, a line "300" in ExportedFrames.txt writes FrameData_300.txt when
			// World.CurrentTime is 300.
			if( exportedFrames.Contains( this.World.CurrentTime ) )
			{
				this.World.ExportAllState( "FrameData_" + this.World.CurrentTime + ".txt" );
			}

			base.OnUpdating();
		}

		public override bool SendAndReceive()
		{
			// Once the recorded data is used up the world is paused; the read below is still
			// guarded by IsPlaying.
			if( replayImporter.IsEnd() )
			{
				this.World.Pause();
			}

			if( this.IsPlaying() )
			{
				// Frame block layout: an int count, then that many buffers, each deserialized into
				// an InputParameter.
				int commandCount = this.replayImporter.ImportAsInt();

				if( this.exportCommands )
				{
					this.commandWriter.WriteLine( string.Format( "Frame : {0}, CommandCount : {1}", this.World.CurrentTime, commandCount ) );
				}

				//Clear -1で一時処理をする
				GetReceivedBuffer().Clear( -1 );

				for( int i = 0; i < commandCount; i++ )
				{
					byte[] buffer = replayImporter.ImportAsBuffer();
					InputParameter param = InputParameter.Deserialize(buffer);
					// Recorded inputs are appended to the buffer from GetReceivedBuffer, after the
					// Clear(-1) above.
					GetReceivedBuffer().appendInputsByParam(param);

					if( this.exportCommands )
					{
						this.commandWriter.WriteLine( string.Format( "Command : {0}, Frame : {1}", i, param.FrameNum ) );

						foreach( var payload in param.Inputs )
						{
							this.commandWriter.Write( "PlayerID : {0}, UserID : {1} Buffer = ", payload.PlayerID, payload.UserID );

							foreach( var b in payload.InputData )
							{
								this.commandWriter.Write( b.ToString( "X2" ) );
							}

							this.commandWriter.WriteLine();
						}
					}
				}

				if( this.exportCommands )
				{
					this.commandWriter.WriteLine();
				}
			}

			// Always reports success, whether or not data was read.
			return true;
		}

		/// <summary>
		/// Nothing is exchanged while loading, so this always succeeds.
		/// </summary>
		public override bool SendAndReceiveInLoading()
		{
			return true;
		}

		/// <summary>
		/// The base vanish runs first; then OnEscape, if set, tells the owner that playback has
		/// ended.
		/// </summary>
		public override void OnVanish()
		{
			base.OnVanish();

			// リプレイ再生終了
			if(  OnEscape != null )
			{
				OnEscape();
			}
		}
		#endregion

		#region ハッシュエラー
		/// <summary>
		/// Writes the world state to replay/replay_vs_hasherror_&lt;PlayerName&gt;_ followed by
		/// year, month, day, hour, minute and second with a .state extension, then throws, which
		/// stops playback.
		/// </summary>
		protected override void OnCausedHashError( string hashStr )
		{
			Directory.CreateDirectory( "replay/" );

			var replayName = "replay_vs_hasherror_" + Config.Instance.ConfigRoot.BasicSetting.WholeSetting.PlayerName + "_";
			var reader = DateTime.Now;
			var path = "replay/" + replayName + reader.Year.ToString( "0000" ) + "_" + reader.Month.ToString( "00" ) + "_" + reader.Day.ToString( "00" ) + "_" + reader.Hour.ToString( "00" ) + "_" + reader.Minute.ToString( "00" ) + "_" + reader.Second.ToString( "00" );

			this.World.ExportAllState(path + ".state");
			throw new Exception("何故かリプレイでハッシュエラーが発生しました。");
		}
		#endregion




		#region OnUpdated, OnDraw

		/// <summary>
		/// Shared by OnUpdated, OnDraw and the viewer-key handling, so the camera carries over when
		/// the viewed faction changes.
		/// </summary>
		private Point2D screenPosition = new Point2D();

		/// <summary>
		/// Starts in fixed mode, following the recorded camera.
		/// </summary>
		private bool fixedSite = true;
		public override void OnUpdated()
		{
			base.OnUpdated();

			if( this.fixedSite )
			{
				// Applied in both OnUpdated and OnDraw, so the recorded position overrides any
				// camera movement made in between.
				this.screenPosition = this.World.Factions_[ this.World.PlayerID ].FactionStatus.ReplayScreenPosition;
				this.World.Factions_[ this.World.PlayerID ].FactionStatus.ScreenPosition = this.screenPosition;
			}
			else
			{
				// In free mode the viewer's own position is remembered so it can be reapplied
				// after a faction switch.
				this.screenPosition = this.World.Factions_[ this.World.PlayerID ].FactionStatus.ScreenPosition;
			}

			if( this.World.HasJudgedWinner() ) { ++timeAfterJudged; }

			// Right click is ignored until more than TargetFPS updates have passed since the
			// winner was judged.
			if( this.timeAfterJudged > Core.TargetFPS && Mouse.RightState == MouseState.Push )
			{
				this.World.StartEscape();
			}

			if( this.World.State == WorldState.Escaped )
			{
				if( this.returnTarget == ReturnTarget.SelectReplay )
				{
					umw.Core.AddScene( new thrts.Scene.SelectReplay() );
					// The replay-select scene is added before this scene vanishes.
					this.BeVanished();
				}
				else if( this.returnTarget == ReturnTarget.Exit )
				{
					// Vanishes before Core.Exit is called.
					this.BeVanished();
					Core.Exit();
				}
			}
		}

		public override void OnDraw()
		{
			if( this.fixedSite )
			{
				this.screenPosition = this.World.Factions_[ this.World.PlayerID ].FactionStatus.ReplayScreenPosition;
				this.World.Factions_[ this.World.PlayerID ].FactionStatus.ScreenPosition = this.screenPosition;
			}

			base.OnDraw();
		}

		#endregion


		/// <summary>
		/// Where the viewer goes after escaping: back to replay selection, or out of the
		/// application.
		/// </summary>
		public enum ReturnTarget
		{
			SelectReplay,
			Exit,
		}
	}
}
