/*
 * Part of the faction-selection scene on the versus setup screen. It builds one panel for each
 * enabled, non-observer player in team 0 and team 1, with faction and bomb buttons that open child
 * selection scenes. While online, it counts down a shared readyTime that the click handlers also
 * read. It tears the screen down on removal or disconnect. SaveConfig copies the local player's
 * choices from parent.initParam into SaveBattleConfig and saves them before an optional profile
 * image download.
 */
using System;
using System.Linq;

using umw;

namespace thrts.Scene
{
	using Utl = thrts.Game.Utls;
	using umw;
	// オンライン対戦時、対人待機シーン
	abstract partial class VSSelect : Scene2D
	{		
		private partial class SceneSelectingFactions : Scene
		{
			// 作成されたSelectプロパティをあれこれと参照して設定を保存
			static void SaveConfig(VSSelect parent)
			{
				// Each value comes from the player entry whose UserID equals GetSelfID, and that
				// entry is looked up again for every assignment.
				SaveBattleConfig.Faction = parent.initParam.Players.Where( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().Faction;
				SaveBattleConfig.Map = parent.initParam.MapString;
				SaveBattleConfig.SaveReplay = parent.saveReplay;
				SaveBattleConfig.Cheat = parent.initParam.EnableCheat;
				// Bomb is indexed 0 to 2 here, so it must hold at least three entries; slots 0, 1
				// and 2 map to Bomb1, Bomb2 and Bomb3.
				SaveBattleConfig.Bomb1 = parent.initParam.Players.Where( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().Bomb[0];
				SaveBattleConfig.Bomb2 = parent.initParam.Players.Where( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().Bomb[1];
				SaveBattleConfig.Bomb3 = parent.initParam.Players.Where( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().Bomb[2];
				// The difficulty is stored as its name string; a value outside these five leaves
				// ComDifficulty as it was before.
				if(parent.initParam.Players.Where ( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().COMDifficulty == COMDifficulty.Practice){
					SaveBattleConfig.ComDifficulty = "Practice";
				}else if(parent.initParam.Players.Where ( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().COMDifficulty == COMDifficulty.Easy) {
					SaveBattleConfig.ComDifficulty = "Easy";
				}else if(parent.initParam.Players.Where ( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().COMDifficulty == COMDifficulty.Normal){
					SaveBattleConfig.ComDifficulty = "Normal";
				}else if(parent.initParam.Players.Where ( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().COMDifficulty == COMDifficulty.Hard){
					SaveBattleConfig.ComDifficulty = "Hard";
				}else if(parent.initParam.Players.Where ( a => a.UserID == parent.GetSelfID() ).FirstOrDefault().COMDifficulty == COMDifficulty.Lunatic){
					SaveBattleConfig.ComDifficulty = "Lunatic";
				}
				
				// Save is called only after every field above has been assigned.
				SaveBattleConfig.Save();
					
				// Load refreshes LoadTwitterConfirm.ID, which the check below reads.
				LoadTwitterConfirm.Load();
					
				// Only offline sessions with a non-empty saved ID fetch the profile image;
				// long.Parse throws if the ID is not numeric.
				if( !parent.IsOnline && LoadTwitterConfirm.ID != "" ){
					TwitterInformation twitter = new TwitterInformation();	
					
					// プロフイール画像をダウンロード
					string ext = twitter.getProfileImage( long.Parse( LoadTwitterConfirm.ID ) );
					// An empty extension from getProfileImage skips the download.
					if( ext != "" ){
						twitter.downloadProfileImage( LoadTwitterConfirm.ID, ext );
					}
				}
			}

			/// <summary>
			/// Positions depend on Core.DisplaySize.X: a width of 1280 uses one layout and any
			/// other width uses another, and assets are loaded from a folder named after that
			/// width.
			/// </summary>
			void AddSelectFactionButton( VSSelect parent )
			{
				string dispSize = Core.DisplaySize.X.ToString();

				// Panels include only enabled, non-observer players, and a player's index within
				// each filtered sequence sets its row.
				var team0 = Parent.initParam.Players.Where( a => a.IsEnable && !a.IsObserver && a.Team == 0 );
				var team1 = Parent.initParam.Players.Where( a => a.IsEnable && !a.IsObserver && a.Team == 1 );
				// First throws if the local user is not in Players, so this method needs the local
				// player to be listed.
				var selfTeam = Parent.initParam.Players.Where( a => a.UserID == Parent.GetSelfID() ).First().Team;
				var self = Parent.initParam.Players.Where( a => a.UserID == Parent.GetSelfID() ).First();
				// The human counts exclude COM entries; team1HumanCount lets COM buttons be
				// enabled when team 1 has no human.
				var team0HumanCount = Parent.initParam.Players.Where( a => a.IsEnable && !a.IsObserver && !a.IsCom && a.Team == 0 ).Count();
				var team1HumanCount = Parent.initParam.Players.Where( a => a.IsEnable && !a.IsObserver && !a.IsCom && a.Team == 1 ).Count();

				Texture white = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSize + "/workforce_white_m");
				Texture random = Utl.LoadTextureDDSorPNG( "System/BattleSetting/SelectWorkforce/" + dispSize + "/workforce_random_m" );
				Texture bom_random = Utl.LoadTextureDDSorPNG( "System/Bomb/bomb_random" );
				
				// Running vertical offsets for each column, captured by addPlayer and grown by 150
				// for each button placed, so successive buttons stack downward.
				int outteamHeight0 = 0;
				int outteamHeight1 = 0;

				// Adds the widgets for one player: info is the entry, ind is its row within its
				// team, and outteam is 0 for the left column and 1 for the right.
				Action<thrts.Game.InitializeParameter.PlayerInformation, int, int> addPlayer = ( info, ind, outteam ) =>
				{
					var BackGround = new Actor2DSprite();

					float baseX = 0;
					float baseY = 0;
					// Chooses the column's base corner; for example, team 1 at width 1280 starts
					// at (896, 135).
					if( outteam == 0 )
					{
						if( Core.DisplaySize.X == 1280 )
						{
							baseX = 165;
							baseY = 135;
						}
						else
						{
							baseX = 23;
							baseY = 111;
						}
					}
					else if( Core.DisplaySize.X == 1280 )
					{
						baseX = 896;
						baseY = 135;
					}
					else
					{
						baseX = 599;
						baseY = 111;
					}

					// Players on the local team get a faction button and, if human, three bomb
					// buttons; players on other teams get only a text button.
					if( info.Team == selfTeam )
					{
						BackGround.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSize + "/window_player");

						var img = white;
						// img is captured by the Update delegate below, which reassigns it every
						// update to the current faction texture.
						var btn = new thrts.Actor.ImageButtonActor( img, img );
						btn.CenterPosition = CenterPosition.UpperLeft;
						btn.DrawingPriority = 30;

						if( Core.DisplaySize.X == 1280 )
						{
							// The button starts one screen width to the right and eases to its
							// final X, sliding in, while Y stays fixed.
							btn.Position.X = baseX + 5 + Core.DisplaySize.X;
							btn.Position.Y = baseY + 30;
						}
						else
						{
							btn.Position.X = baseX + 8 + Core.DisplaySize.X;
							btn.Position.Y = baseY + 28;
						}
						// Row offset: the second button in team 0 gets Y plus 150, and the third
						// gets Y plus 300.
						if( outteam == 0 )
						{
							btn.Position.Y += outteamHeight0;
							outteamHeight0 += 150;   // 人数に比例して間をとる
						}
						if( outteam == 1 )
						{
							btn.Position.Y += outteamHeight1;
							outteamHeight1 += 150;
						}

						if( dispSize == "1280" )
							btn.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 7, btn.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );
						else
							btn.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 8, btn.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );

						// Enabled for the local player's own entry when that player is an unlocked
						// non-observer, for a COM on the local team, or for any COM when team 1
						// has no humans.
						if( (!self.IsObserver && !self.IsLocked && !info.IsCom && info.UserID == parent.GetSelfID()) || 
							(info.IsCom && selfTeam == info.Team) || (info.IsCom && team1HumanCount == 0) )
						{
							btn.Enabled = true;
						}
						else
						{
							btn.Enabled = false;
						}

						btn.DescriptionFont = font;
						btn.Description = "クリックで勢力を選択できます";

						btn.Update += delegate(Actor2D acter)
						{
							// A random choice or an empty faction shows the random image; an
							// unknown non-empty name keeps the last texture.
							if( info.IsRandomFaction )
								img = random;
							else if( parent.factionNameToImage.ContainsKey( info.Faction ) )
								img = parent.factionNameToImage[info.Faction];
							else if( info.Faction == "" )
								img = random;
							
							btn.SetTextures( img, img );
						};
						btn.MouseDown += delegate
						{
							// Clicks act only while readyTime is at least 120, and only for the
							// local player's own entry or a COM on the local team.
							if( readyTime >= 120 )
							{
								if( info.UserID == self.UserID || 
									(info.IsCom && selfTeam == info.Team) )
								{
									var s = new SceneSelectFaction( this, info.UserID, Parent.selectableFactions );
									SetChildSceneToButton( s );
									Core.AddScene( s );

									// Disables this scene's buttons after the picker scene is
									// added.
									SetButtonEnabled( false );
								}
							}
						};
						btn.MouseDownSoundEffect = clickSound;

						AddActor(btn);

						if( !info.IsCom )
						{
							for( int i = 0; i < 3; i++ )
							{
								var bimg = bom_random;
								var btnb = new thrts.Actor.ImageButtonActor( bimg, bimg );
								btnb.CenterPosition = CenterPosition.UpperLeft;
								btnb.DrawingPriority = 31;
								if( Core.DisplaySize.X == 1280 )
								{
									btnb.Position.X = btn.Position.X + 156;
									// Bomb slot i stacks beside the faction button; at width 1280
									// each slot is 38 lower, so slot 2 sits at the button's Y plus
									// 64.
									btnb.Position.Y = btn.Position.Y - 12 + i * 38;
									btnb.Scale = new Vector2D( 0.65f, 0.65f );
								}
								else
								{
									btnb.Position.X = btn.Position.X + 130;
									btnb.Position.Y = btn.Position.Y - 7 + i * 30;
									btnb.Scale = new Vector2D( 0.5f, 0.5f );
								}
								if( dispSize == "1280" )
									btnb.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 153, btnb.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );
								else
									btnb.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 130, btnb.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );

								if( (!self.IsObserver && !self.IsLocked && !info.IsCom && info.UserID == parent.GetSelfID()) || 
									(info.IsCom && selfTeam == info.Team) || (info.IsCom && team1HumanCount == 0) )
								{
									btnb.Enabled = true;
								}
								else
								{
									btnb.Enabled = false;
								}

								btnb.DescriptionFont = font;
								btnb.Description = "クリックでボムを選択できます";

								// Copies the loop variable so each delegate keeps its own slot;
								// otherwise all three would read i after the loop, which is 3.
								var index = i;

								btnb.Update += delegate(Actor2D acter)
								{
									if( info.IsRandomBomb[index] )
										bimg = bom_random;
									else if( parent.bombNameToImage.ContainsKey( info.Bomb[index] ) )
										bimg = parent.bombNameToImage[info.Bomb[index] ];
									else if( info.Bomb[index] == "" )
										bimg = bom_random;
									
									btnb.SetTextures( bimg, bimg );
								};
								btnb.MouseDown += delegate
								{
									if( readyTime >= 120 )
									{
										if( info.UserID == self.UserID || 
											(info.IsCom && selfTeam == info.Team) )
										{
											// Opens the bomb picker for this player's slot index.
											var s = new SelectBomb( this, info.UserID , index );
											SetChildSceneToButton(s);
											Core.AddScene( s );
											
											SetButtonEnabled( false );
										}
									}
								};
								btnb.MouseDownSoundEffect = clickSound;
								AddActor(btnb);
							}
						}
					}
					else
					{
						BackGround.Texture = Utl.LoadTextureDDSorPNG("System/BattleSetting/SelectWorkforce/" + dispSize + "/window_other");

						// Text button for players on other teams; its label comes from comC and
						// comBombC, not from info.
						var comB = new thrts.Actor.TextButtonActor();
						comB.CenterPosition = CenterPosition.UpperLeft;
						comB.Font = font14;
						comB.Text = "";

						comB.Position.X = baseX + 10 + Core.DisplaySize.X;
						comB.Position.Y = baseY + 25; 
						if( outteam == 0 )
						{
							comB.Position.Y += outteamHeight0;
							outteamHeight0 += 150;
						}
						if( outteam == 1 )
						{
							comB.Position.Y += outteamHeight1;
							outteamHeight1 += 150;
						}
						
						comB.ColorOver = Color.Red; //色反転：赤

						comB.DrawingPriority = 20;

						comB.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 10, comB.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );

						// Disabled online, so the picker can be opened through this button only
						// offline.
						if( parent.IsOnline )
						{
							comB.Enabled = false;
						}
						else
						{
							comB.Enabled = true;
						}

						comB.Update += delegate(Actor2D acter)
						{
							// The label is +COM or -COM when comC is 1, depending on comBombC, and
							// a dash placeholder otherwise.
							if(comC == 1){
								comB.Text = "+COM";
								if( comBombC == 0 )
								{
									comB.Text = "-COM";
								}
							}else{
								comB.Text = "  ---";
								if( comBombC == 0 )
								{
									comB.Text = "  ---";
								}
							}
							
						};

						comB.MouseDown += delegate
						{
							// Offline, any entry opens the faction picker; online, only the local
							// user's own entry does.
							if( info.UserID == parent.GetSelfID() || !parent.IsOnline )
							{
								var s = new SceneSelectFaction( this, info.UserID , Parent.selectableFactions );
								SetChildSceneToButton(s);
								Core.AddScene( s );
								
								SetButtonEnabled( false );
							}
						};

						AddActor(comB);
					}

					BackGround.CenterPosition = CenterPosition.UpperLeft;
					BackGround.Position.X = baseX + Core.DisplaySize.X;
					// The background row uses ind * 150, the same step as the button offsets, so
					// row 2 starts 300 below baseY.
					BackGround.Position.Y = baseY + ind * 150;
					BackGround.DrawingPriority = 10;
					BackGround.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX, BackGround.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );
					AddActor(BackGround);

					{
						var name = new Actor2DText();
						name.Text = info.Name;
						name.Font = font;
						name.Position.X = baseX + 5 + Core.DisplaySize.X;
						name.Position.Y = baseY + ind * 150 + 5;
						name.CenterPosition = CenterPosition.UpperLeft;
						
						name.DrawingPriority = 20;
						
						name.Update += delegate(Actor2D actor)
						{
							// Once a player locks in, the name turns red and gains "(Ready)";
							// nothing here turns it back.
							if( info.IsLocked )
							{
								name.Color = Color.Red;
								name.Text = info.Name + "(Ready)";
							}
						};
						
						name.AddMover( Actor2DMover.EasePositionTo( new Vector2D( baseX + 5, name.Position.Y ), EasingStart.LinerStart, EasingEnd.LinerFastStart ), 0, 15, null );
						AddActor(name);
					}
				};

				// Select with an index pairs each player with its position in the filtered team,
				// which becomes ind.
				foreach( var tuple in team0.Select( (v,i) => Tuple.Create( v, i ) ) )
				{
					var info = tuple.Item1;
					var ind = tuple.Item2;

					addPlayer( info, ind, 0 );
				}
				foreach( var tuple in team1.Select( (v,i) => Tuple.Create( v, i ) ) )
				{
					var info = tuple.Item1;
					var ind = tuple.Item2;

					addPlayer( info, ind, 1 );
				}
			}

			public override void OnUpdating()
			{
				base.OnUpdating();

				// The countdown runs only online, once per update.
				if( Parent.IsOnline )
				{
					// While readyTime is above 180, it drops to 180 as soon as no enabled human
					// non-observer remains unlocked.
					if( readyTime > 180 )
					{
						var team = Parent.initParam.Players.Where( a => a.IsEnable && !a.IsObserver && !a.IsCom && !a.IsLocked );

						if( !team.Any() )
							readyTime = 180;
					}
					
					// readyTime falls by one per update; only the host sends the start command, at
					// the moment readyTime equals 10.
					readyTime--;
					
					if( readyTime == 10 && Parent.IsHost() )
					{
						Parent.AddCommand( Parent.GenerateCommand_MoveToStartingGame() );
					}
				}
			}

			public override void OnDraw()
			{
				if( Parent.IsOnline )
				{
					int x,y;
					if( Core.DisplaySize.X == 1280 )
					{
						x = 560;
						y = 83;
					}else{
						x = 340;
						y = 62;
					}
                    // Shows readyTime / 30 with integer division, so 95 displays as 3.
                    base.DrawText( new Vector2D( x, y ), Vector2D.Zero, CenterPosition.UpperLeft, (readyTime / 30).ToString(), font14.FontSize, Color.White, font14, 20 );
				}
			}

			public override void OnRemoving( int id )
			{
				// Removal and disconnect both leave through EscapeSelect.
				EscapeSelect( Parent );
			}

			public override void OnDisconnect()
			{
				EscapeSelect( Parent );
			}

			void EscapeSelect( VSSelect parent )
			{
				// The network is shut down first; a black sprite then fades in, and its completion
				// callback switches scenes.
				Parent.ShutdownNetwork();

				var BlackCurtain = new Actor2DSprite();
				
				BlackCurtain.Src = new RectF( 0, 0, Core.DisplaySize.X, Core.DisplaySize.Y );
				BlackCurtain.CenterPosition = CenterPosition.UpperLeft;
				BlackCurtain.Color = Color.Black;
				// Alpha starts at 0 so EaseAlphaTo fades the sprite to opaque, and the
				// byte.MaxValue priority draws it above this scene's other actors.
				BlackCurtain.Color.A = 0;
				BlackCurtain.DrawingPriority = byte.MaxValue;
				BlackCurtain.AddMover( Actor2DMover.EaseAlphaTo( 1.0f, EasingStart.LinerStart, EasingEnd.LinerEnd ), 0, 15, new Actor2DCallback( delegate(Actor2D a)
				{
					// After the fade, sessions entered from the lobby return to OnlineLounge, and
					// then all select scenes are removed.
					if( parent.From == VSSelectFrom.Lobby )
					{
						Core.AddScene( new OnlineLounge() );
					}

					parent.RemoveAllSelectSecene();
				} ) );

				AddActor( BlackCurtain );

				
				// Buttons are disabled so nothing can be clicked during the fade.
				SetButtonEnabled( false );
			}
			
		}
	}
}
