/*
 * Builds the roster of joined players on the VS setup screen and runs the countdown that moves
 * everyone to faction selection. AddPlayer creates four actors per player, stacked in 30-pixel
 * rows: name, team label, left arrow and right arrow. Their Update handlers re-read the player
 * record every frame, and team changes are sent as commands through Parent rather than applied
 * locally. readyTime is shared by StartCountDown, StopCountDown, IsExecCountDown, OnUpdating and
 * OnDraw, with int.MaxValue meaning no countdown is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using umw;
using thrts.Actor;
using static thrts.Game.InitializeParameter;

namespace thrts.Scene
{
    using Utl = thrts.Game.Utls;
    using umw;
    abstract partial class VSSelect : Scene2D
    {
        /// <summary>
        /// 参加プレイヤーを表示する
        /// </summary>
        private partial class SceneCorrectingPlayers : Scene
        {
            /// <summary>
            /// プレイヤー情報表示アクターを追加する
            /// </summary>
            private void AddPlayer(int id, int offsetX, int offsetY, VSSelect parent, string dispSize)
            {
                // Only enabled players with the given UserID qualify; if none matches, nothing is
                // added and no row is reserved.
                PlayerInformation p = Parent.initParam.Players.Where(player => player.IsEnable && player.UserID == id).FirstOrDefault();
                if (p == null)
                    return;

                TextButtonActor name = new TextButtonActor();
                name.CenterPosition = CenterPosition.LeftUp;
                name.Position.X = offsetX;
                // The row index is the number of rows already in playerActors, read before this
                // row is added, so the first player sits at offsetY and the second at offsetY +
                // 30.
                name.Position.Y = offsetY + 30 * playerActors.Count;
                name.Font = font14;
                name.Color = Color.White;
                name.DrawingPriority = 20;
                name.Enabled = true;
                if (p.TwitterName != "")
                {
                    name.DescriptionFont = font;
                    name.Description = "TwitterID : @" + p.TwitterName;
                }


                // The label is rebuilt every frame from p, so host status and the ready flag
                // appear without recreating the roster; a ready player is drawn red with "(Ready)"
                // appended.
                name.Update += (Actor2D actor) =>
                {
                    name.Text = p.Name;
                    if (p.UserID == Parent.GetHostID()) name.Text += "(ホスト)";
                    if (p.ReadyToSelectFactions)
                    {
                        name.Color = Color.Red;
                        name.Text += "(Ready)";
                    }
                    else
                    {
                        name.Color = Color.White;
                    }
                };


                TextButtonActor team = new TextButtonActor();
                team.CenterPosition = CenterPosition.Right;
                team.Position.X = offsetX + 225;
                team.Position.Y = offsetY + 30 * playerActors.Count;
                team.Text = "";
                team.Font = GraphicsManager.CreateFont("System/Font/Font.sff");
                team.Color = Color.White;
                team.DrawingPriority = 20;
                team.ColorOver = Color.Red;

                // Team -1 is shown as random and other teams as one-based numbers, so Team 0 reads
                // "チーム1"; only the host gets a clickable label.
                team.Update += (Actor2D actor) =>
                {
                    if (p.IsObserver == true)
                        team.Text = "観戦者";
                    else if (p.Team == -1)
                        team.Text = "ランダム";
                    else
                        team.Text = "チーム" + (p.Team + 1);
                    team.Enabled = (Parent.GetHostID() == Parent.GetSelfID());
                };

                team.MouseDown += () =>
                {
                    // Sends a command to switch this player between playing and observing; p
                    // changes only once the command is processed.
                    Parent.AddCommand(parent.GenerateCommand_ExchangePlayerAndObserver(id));
                };

                team.Description = "対戦と観戦を切り替えます。";
                team.DescriptionFont = font;
                team.Description = "";


                Texture larrowTexture = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" +
                                                                    dispSize +
                                                                    "/arrow_left");
                Texture larrowTextureOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" +
                                                                    dispSize +
                                                                    "/arrow_left");
                ImageButtonActor larrow = new ImageButtonActor(larrowTexture, larrowTextureOver);
                larrow.Position.X = offsetX + 183;
                larrow.Position.Y = offsetY + 30 * playerActors.Count;
                larrow.CenterPosition = CenterPosition.LeftUp;

                // Non-host clients see the arrows but cannot use them; the host check runs once,
                // when the row is created.
                if (parent.GetSelfID() != parent.GetHostID())
                    larrow.Enabled = false;

                larrow.MouseDown += delegate()
                {
                    // Turns the team label red when the team one step left already holds the
                    // maximum number of players; a step to random (-1) is never marked. The check
                    // uses the local roster before the command takes effect.
                    if (parent.initParam.Players.Where(player => player.Team == p.Team - 1).Count() >= parent.mission.TheNumberOfMaximumSelectablePlayersInTeam && p.Team - 1 != -1)
                    {
                        team.Color = Color.Red;
                    }
                    else
                    {
                        team.Color = Color.White;
                    }

                    // Stepping left from random wraps to the last team, so with three selectable
                    // teams the order is 2, 1, 0, -1, then 2 again.
                    if (p.Team - 1 < -1)
                    {
                        Parent.AddCommand(parent.GenerateCommand_SelectTeam(id, parent.mission.TheNumberOfSelectableTeams - 1));
                    }
                    else
                    {
                        Parent.AddCommand(parent.GenerateCommand_SelectTeam(id, p.Team - 1));
                    }
                };

                Texture rarrowTexture = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" +
                                                                    dispSize +
                                                                    "/arrow_right");
                Texture rarrowTextureOver = Utl.LoadTextureDDSorPNG("System/BattleSetting/Setting/" +
                                                                    dispSize +
                                                                    "/arrow_right");
                ImageButtonActor rarrow = new ImageButtonActor(rarrowTexture, rarrowTextureOver);
                rarrow.Position.X = offsetX + 248;
                rarrow.Position.Y = offsetY + 30 * playerActors.Count;
                rarrow.CenterPosition = CenterPosition.LeftUp;

                if (parent.GetSelfID() != parent.GetHostID())
                    rarrow.Enabled = false;

                rarrow.MouseDown += delegate()
                {
                    // Same capacity check toward the next team, skipped when the step would wrap
                    // from the last team to random.
                    if (parent.initParam.Players.Where(player => player.Team == p.Team + 1).Count() >= parent.mission.TheNumberOfMaximumSelectablePlayersInTeam && p.Team != parent.mission.TheNumberOfSelectableTeams - 1)
                    {
                        team.Color = Color.Red;
                    }
                    else
                    {
                        team.Color = Color.White;
                    }

                    // Stepping right past the last team goes to random, so with three teams the
                    // order is -1, 0, 1, 2, then -1 again.
                    if (p.Team + 1 > parent.mission.TheNumberOfSelectableTeams - 1)
                    {
                        Parent.AddCommand(parent.GenerateCommand_SelectTeam(id, -1));
                    }
                    else
                    {
                        Parent.AddCommand(parent.GenerateCommand_SelectTeam(id, p.Team + 1));
                    }
                };


                // Grouping the four actors lets RemovePlayer find and vanish a whole row by user
                // ID.
                PlayerActors actors = new PlayerActors();
                actors.id = id;
                actors.name = name;
                actors.arrowLeft = larrow;
                actors.team = team;
                actors.arrowRight = rarrow;
                playerActors.Add(actors);

                AddActor(actors.name);
                AddActor(actors.team);
                AddActor(actors.arrowLeft);
                AddActor(actors.arrowRight);

                //アイコンをDLする．
                if (p.TwitterID != "" && p.TwitterImageURL != "")
                {
                    // The profile image download starts only when both the Twitter ID and the
                    // image URL are non-empty.
                    TwitterInformation twpro = new TwitterInformation();
                    twpro.downloadProfileImage(p.TwitterID, p.TwitterImageURL);
                }
            }

            /// <summary>
            /// プレイヤー情報表示アクターを削除する
            /// </summary>
            private void RemovePlayer(int id, int offsetX, int offsetY)
            {
                // An unknown ID leaves the roster unchanged.
                PlayerActors actors = playerActors.Where(c => c.id == id).FirstOrDefault();
                if (actors != null)
                {
                    playerActors.Remove(actors);
                    actors.name.BeVanished();
                    actors.arrowLeft.BeVanished();
                    actors.arrowRight.BeVanished();
                    actors.team.BeVanished();

                    // The remaining rows are packed upward in list order, so removing the first of
                    // three rows moves the other two to offsetY and offsetY + 30. Only the name
                    // column's X is reset; the team label and arrows keep their X.
                    int count = 0;
                    foreach (PlayerActors act in playerActors)
                    {
                        act.name.Position.X = offsetX;
                        act.name.Position.Y = offsetY + 30 * count;
                        act.team.Position.Y = offsetY + 30 * count;
                        act.arrowLeft.Position.Y = offsetY + 30 * count;
                        act.arrowRight.Position.Y = offsetY + 30 * count;
                        count++;
                    }
                }
            }

            /// <summary>
            /// 通常実行
            /// </summary>
            public override void OnUpdating()
            {
                base.OnUpdating();

                // 残り時間が10になったら画面遷移させる。
                if (IsExecCountDown() == true)
                {
                    // Decrements only while a countdown runs. From the 180 set by StartCountDown
                    // it reaches 10 after 170 updates, and then only the host queues the move to
                    // faction selection for everyone.
                    readyTime--;

                    if (readyTime == 10)
                    {
                        //ホストならば全員次の画面へ飛ばす
                        if (Parent.IsHost())
                            Parent.AddCommand(Parent.GenerateCommand_MoveToSelectingFanctions());
                    }
                }
            }

            public override void OnDraw()
            {
                int dispX; int dispY;

                // Coordinates are chosen for a 1280-wide display; every other width uses the
                // smaller layout.
                if (Core.DisplaySize.X == 1280)
                {
                    dispX = 778;
                    dispY = 115;
                }
                else
                {
                    dispX = 468;
                    dispY = 95;
                }

                bool tooMany = false;

                // Only teams 0 to TheNumberOfSelectableTeams - 1 are checked, so random (-1)
                // players never put a team over capacity. A team is flagged only when its count
                // exceeds the maximum, not when it equals it.
                for (int team = 0; team < Parent.mission.TheNumberOfSelectableTeams; team++)
                {
                    if (Parent.initParam.Players.Where(a => a.Team == team).Count() > Parent.mission.TheNumberOfMaximumSelectablePlayersInTeam)
                    {
                        tooMany = true;
                    }
                }

                bool observerOnly = false;

                // With no human players, only observers remain.
                if (Parent.GetHumanPlayerCount() == 0)
                {
                    observerOnly = true;
                }


                // Status priority: the countdown comes first, then observers-only, then an
                // over-capacity team, otherwise the collecting message.
                if (IsExecCountDown() == true)
                {
                    DrawText(new Vector2D(dispX - 30, dispY), Vector2D.Zero, CenterPosition.Left, "移動中: 残り", font14.FontSize, Color.White, font14, 10);
                    // readyTime / 30 is integer division, so the start value 180 shows 6 and 29
                    // shows 0.
                    DrawText(new Vector2D(dispX, dispY), Vector2D.Zero, CenterPosition.Left, (readyTime / 30).ToString() + "秒", font14.FontSize, Color.White, font14, 10);
                }
                else
                {
                    if (observerOnly) DrawText(new Vector2D(dispX, dispY), Vector2D.Zero, CenterPosition.Left, "観戦者のみ", font14.FontSize, Color.Red, font14, 10);
                    else if (tooMany) DrawText(new Vector2D(dispX, dispY), Vector2D.Zero, CenterPosition.Left, "定員超過チームあり", font14.FontSize, Color.Red, font14, 10);
                    else DrawText(new Vector2D(dispX, dispY), Vector2D.Zero, CenterPosition.Left, "プレイヤー収集中", font14.FontSize, Color.White, font14, 10);
                }


                int dispX2; int dispY2;

                if (Core.DisplaySize.X == 1280)
                {
                    dispX2 = 669;
                    dispY2 = 172;
                }
                else
                {
                    dispX2 = 390;
                    dispY2 = 170;
                }


                DrawText(new Vector2D(dispX2, dispY2), Vector2D.Zero, CenterPosition.LeftUp, "リプレイ", font14.FontSize, Color.White, font14, 20);
            }

            public override void OnDisposing()
            {
                base.OnDisposing();

                // On leaving, every actor in the scene eases left to a fixed off-screen X chosen
                // by display width, keeping its Y.
                foreach (umw.Actor2D act in this.AllActors)
                {
                    if (Core.DisplaySize.X == 1280)
                        act.AddMover(Actor2DMover.EasePositionTo(new Vector2D(-1480, act.Position.Y), EasingStart.Start, EasingEnd.End), 0, 15);
                    else
                        act.AddMover(Actor2DMover.EasePositionTo(new Vector2D(-900, act.Position.Y), EasingStart.Start, EasingEnd.End), 0, 15);
                }

            }

            /// <summary>
            /// 準備を始める
            /// </summary>
            public void StartCountDown()
            {
                // A call while a countdown is already running leaves readyTime unchanged, so
                // repeated calls don't restart the timer.
                if (!IsExecCountDown())
                {
                    readyTime = 60 * 3;
                }
            }

            /// <summary>
            /// 準備状態を終了し、一切進まない状態にする。
            /// </summary>
            public void StopCountDown()
            {
                // int.MaxValue is the value IsExecCountDown treats as not counting, which also
                // stops OnUpdating from decrementing.
                readyTime = int.MaxValue;
            }


            /// <summary>
            /// 準備状態かどうか
            /// </summary>
            public bool IsExecCountDown()
            {
                if (readyTime == int.MaxValue)
                    return false;
                else
                    return true;
            }

            /**************************************************
            **　動作
            **************************************************/
            private void OnCreateMapSelect()
            {
                // Opens the map chooser as a child scene, ties it to the button, registers it with
                // Core, then disables this scene's buttons.
                SelectMap scene = new SelectMap(this, Parent.selectableMaps);
                SetChildSceneToButton(scene);
                Core.AddScene(scene);
                SetButtonEnabled(false);
            }

            private void OnCreateDifficultySelect()
            {
                // Same sequence as the map chooser, but for the COM difficulty chooser.
                SelectCOMDifficulty scene = new SelectCOMDifficulty(this);
                SetChildSceneToButton(scene);
                Core.AddScene(scene);
                SetButtonEnabled(false);
            }
        }
    }
}
