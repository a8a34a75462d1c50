/*
 * Draws the game's HUD layer: the team roster panel, the double-buffered minimap, the elapsed-time
 * and FPS text, and the per-frame overlays. The minimap uses two texture pairs. LockMinimap locks
 * a back texture and starts minimapWorker, whose DrawMinimap fills it. UnlockMinimap unlocks that
 * texture and swaps it with the displayed one, but only once the worker is idle. The
 * selected-object minimap swaps and relocks on every LockMinimap call. DrawFrame unlocks both
 * pairs first and then draws the Rendering textures, so it always shows the last finished buffer.
 */
using System;
using System.Linq;
using umw;
using System.ComponentModel;
using thrts.Network;

namespace thrts.Game
{
	using RectI = umw.RectI;
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using Color = umw.Color;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	sealed partial class UIScene : Scene2D
	{
		/// <summary>
		/// Rebuilds teamLines from scratch on each call, then draws it as a right-aligned panel
		/// whose bottom-right corner sits at a fixed point for the display width.
		/// </summary>
		public void DrawTeams()
		{
			this.teamLines.Clear();
			// Only team numbers 0 to 7 are scanned, so factions on any other team number get no
			// line.
			for (var teamIndex = 0; teamIndex < 8; teamIndex++)
			{
				var chara = 0;
				foreach (var fac in World.Factions_)
				{
					if (!fac.IsNeutral)
					{
						if (fac.Team == teamIndex)
						{
							chara++;
						}
					}
				}
				// A header line is added only for teams with at least one non-neutral faction. Its
				// null Faction is what the drawing loop below uses to tell headers apart from
				// player lines.
				if (chara > 0)
				{
					// ここはﾁｰﾑを1,2,3...と書き出した行
					this.teamLines.Add(new Tuple<string, Faction>(("チーム" + (teamIndex + 1) + "　"), null));
				}
				foreach (var fac in World.Factions_)
				{
					if (!fac.IsNeutral)
					{
						if (fac.Team == teamIndex)
						{
							// ここはプレイヤー名の文字列
							var text = fac.PlayerName;
							if (fac.State == FactionState.Lose)
							{
								// 負けてたら×を先頭につける
								text = "× " + text;
							}
							// Network.GameNetworkが処理時間の情報を保存していたら
							if (Network.GameNetwork.Instance.ComputationTimeWithUID.ContainsKey(fac.NetworkUserID))
							{
								// このユーザーの処理時間情報を取得
								var compTimeWithUID = Network.GameNetwork.Instance.ComputationTimeWithUID[fac.NetworkUserID];
								// Marks the player when the stored computation time times 30 is
								// over 1100. For example, 40 gives 1200 and is marked, while 36
								// gives 1080 and is not.
								if (compTimeWithUID * 30 > 1100)
								{
									// 処理時間が長すぎたらPlayerNameに"(C)"をつける
									text += "(C)";
								}
							}
							// pingだよ！
							if (Network.GameNetwork.Instance.
								RoundTripTimeWithUID.ContainsKey(fac.NetworkUserID))
							{
								// pingが遅いとき、PlayerNameに"(N)"をつける
								var defaultPing = Network.GameNetwork.Instance.
									RoundTripTimeWithUID[fac.NetworkUserID];
								// The threshold grows with Delay. With Delay 2, the limit is 2200,
								// so a stored round-trip time of 74 (giving 2220) is marked and 73
								// (giving 2190) is not.
								if (defaultPing * 30 > Network.GameNetwork.Instance.Delay * 1100)
								{
									text += "(N)";
								}
							}
							this.teamLines.Add(new Tuple<string, Faction>(text, fac));
						}
					}
				}
			}

			var centerSpacing = 2;
			// 範囲の計算
			var rectWidth = 0;
			// The panel is as wide as the longest line plus centerSpacing. It is as tall as the
			// line count times (FontSize + 2), plus 2.
			foreach (var line in this.teamLines)
			{
				rectWidth = Math.Max(
					this.UIFont.GetTextLength(line.Item1),
					rectWidth);
			}
			// 範囲(横)の計算
			rectWidth += centerSpacing;
			var rectHeight =
				this.teamLines.Count *
				(this.UIFont.FontSize + centerSpacing) + centerSpacing;
			// 範囲(縦)の計算
			// 右側に表示(右端の座標)
			var initPosX = 0;
			// 縦方向の位置
			var initPosY = 0;
			// Only display widths of 1280 and 800 set an anchor. For any other width, both
			// coordinates stay 0.
			if (Core.DisplaySize.X == 1280)
			{
				initPosX = 1280;
				initPosY = 460;
			}
			if (Core.DisplaySize.X == 800)
			{
				initPosX = 800;
				initPosY = 380;
			}
			// 半透明の黒で背景をひいている
			DrawRectangle(
				pos: new Vector2D(
					initPosX - rectWidth, initPosY - rectHeight),
				rotateCenter: Vector2D.Zero,
				center: CenterPosition.LeftUp,
				rotate: 0,
				scale: new Vector2D(1, 1),
				srcRect: new RectF(0, 0, rectWidth, rectHeight),
				texture: null,
				color: new Color(0, 0, 0, 0.4f),
				alpha: AlphaBlend.Transparent,
				priority: this.hpBarUIPriority);
			// 文字部分の描画
			for (var i = 0; i < this.teamLines.Count; i++)
			{
				// Row i is drawn right-aligned, i line heights below the panel's top edge, which
				// is initPosY minus rectHeight.
				var line = this.teamLines[i];
				// チーム分けの部分はアイテム2がnull
				if (line.Item2 == null)
				{
					DrawText(
						new Vector2D(
							initPosX - centerSpacing,
							initPosY - rectHeight +
								i * (this.UIFont.FontSize + centerSpacing)),
						line.Item1,
						this.UIFont,
						CenterPosition.RightUp,
						this.hpBarUIPriority,
						null,
						null,
						null);
				}
				else
				{
					// それ以外(人の名前部分)
					var team_color = Define.ColorsUMW[line.Item2.Index];
					// Brightens each channel as c * 1.2 + 0.2, capped at 1. For example, 0.5
					// becomes 0.8, and 0.7 becomes 1.04 and is capped to 1.
					team_color.R = Math.Min(team_color.R * 1.2f + 0.2f, 1);
					team_color.G = Math.Min(team_color.G * 1.2f + 0.2f, 1);
					team_color.B = Math.Min(team_color.B * 1.2f + 0.2f, 1);
					// ↑倍にして僅かばかりと少しで、上限は1
					if (line.Item1.StartsWith("×"))
					{
						// 負け
						team_color.A = 0.5f;
					}

					// The "×" prefix added above for a lost faction is how this loop recognises
					// the loss and draws that name at half alpha.
					var textColor = team_color;
					DrawText(
						new Vector2D(
							initPosX - centerSpacing,
							initPosY - rectHeight +
								i * (this.UIFont.FontSize + centerSpacing)),
						line.Item1,
						this.UIFont,
						CenterPosition.RightUp,
						this.hpBarUIPriority,
						null,
						null,
						textColor);
				}
			}
		}

		#region 実装
		/// <summary>
		/// 描画処理
		/// </summary>
		public override void OnDraw()
		{
			base.OnDraw();
			// Raises DrawFrameObservable with 0 after the base scene has drawn.
			this.DrawFrameObservable.Nortify(0);
		}

		/// <summary>
		/// ミニマップの描画をロック解除
		/// </summary>
		public void UnlockMinimap()
		{
			//変数flagでロックされていたら
			if (this.isLockedMinimap &&
				//ミニマップ描画のワーカーが動いていないことを確認して
				!this.minimapWorker.IsBusy)
			{
				//Tex毎ロックを解除
				this.MiniMapLocked.Unlock();

				// Swaps the pair so the texture the worker just finished becomes MiniMapRendering,
				// the one drawn on screen. The old displayed texture becomes the next lock target.
				var s = this.MiniMapLocked;
				this.MiniMapLocked = this.MiniMapRendering;
				this.MiniMapRendering = s;

				this.isLockedMinimap = false;
			}
		}

		/// <summary>
		/// 選択されている物のミニマップの描画をロック解除
		/// </summary>
		public void UnlockMinimapSelected()
		{
			//変数flagでロックされていたら
			if (this.isLockedMinimapSelected)
			{
				//Tex毎ロックを解除
				this.MiniMapSelectedLocked.Unlock();
				// Unlike UnlockMinimap, there is no worker to wait for here, and the swap happens
				// in LockMinimap instead.
				this.isLockedMinimapSelected = false;
			}
		}

		/// <summary>
		/// ミニマップの描画ロック
		/// </summary>
		public void LockMinimap()
		{
			// The flag is set on every minimapDrawingTimes-th call and stays set until a redraw
			// starts. With minimapDrawingTimes = 3, calls with a count of 2, 5, 8 and so on
			// trigger it.
			DrawsMinimap = DrawsMinimap ||
				minimapDrawingCount % minimapDrawingTimes == minimapDrawingTimes - 1;
			minimapDrawingCount++;

			//段階的に落として描画タイミングのフラグが立っていれば
			if (DrawsMinimap)
			{
				//ミニマップのロックが済んでいなければすでに描画中なので終了まで待つ
				if (this.isLockedMinimap)
				{
					// Blocks this thread until the previous worker run ends, so that UnlockMinimap
					// can swap buffers before the next lock.
					while (this.minimapWorker.IsBusy)
					{
						System.Threading.Thread.Sleep(1);
					}
					//アンロック
					this.UnlockMinimap();
				}
				//Tex毎のRT情報をいれてロックする
				if (!this.MiniMapLocked.Lock(ref this.MiniMapInfo))
					this.World.WriteLine(ViewStatus.Faction.Index,
						"ミニマップロック失敗");

				// The worker is started even when the lock failed; the failure is only logged.
				this.minimapWorker.RunWorkerAsync();

				this.DrawsMinimap = false;

				this.isLockedMinimap = true;
			}

			//選択されたオブジェクトのミニマップ描画をロック
			this.UnlockMinimapSelected();

			// The selected-object pair is unlocked, swapped and relocked on every call, whatever
			// the value of DrawsMinimap, so it is redrawn each time.
			var tmp = this.MiniMapSelectedLocked;
			this.MiniMapSelectedLocked = this.MiniMapSelectedRendering;
			this.MiniMapSelectedRendering = tmp;

			if (this.MiniMapSelectedLocked.Lock(ref this.MiniMapSelectedInfo))
				this.isLockedMinimapSelected = true;
			else
				System.Console.WriteLine("選択ミニマップロック失敗");
		}

		void DrawMinimap(object sender, DoWorkEventArgs e)
		{
			// Clears the whole locked texture to 0x00000000 first, so nothing from the previous
			// buffer contents remains. The four layers are then drawn in this order: map,
			// resources, units, buildings.
			MiniMapInfo.FillRectangle(
				new RectI(0, 0, MiniMap.MiniMapTexSizeX, MiniMap.MiniMapTexSizeY),
				0x00000000);
			this.World.Map_.DrawMiniMap(this.World.UIScene.CurrentPlayerID);
			this.World.ResourceManager_.DrawMiniMap();
			this.World.UnitManager_.DrawMiniMap();
			this.World.BuildingManager_.DrawMiniMap();
		}

		/// <summary>
		/// ミニマップの描画核
		/// </summary>
		/// <param name="texture"></param>
		void MiniMapDrawCore(Texture texture)
		{
			DrawRectangle(
				pos: new Vector2D(MiniMap.MiniMapX, MiniMap.MiniMapY),
				rotateCenter: Vector2D.Zero,
				center: CenterPosition.LeftUp,
				rotate: 0f,
				scale: new Vector2D(1f, 1f),
				srcRect: new RectF(0, 0, texture.Size.X, texture.Size.Y),
				texture: texture,
				color: Color.White,
				alpha: AlphaBlend.Transparent,
				priority: this.buttonPriority);
		}

		/// <summary>
		/// メッセージログの描画
		/// </summary>
		void MessageDraw()
		{
			ViewStatus.Faction.point.Draw(this.buttonPriority);
		}

		void DrawFrame(int a)
		{
			// When ShowUI is off, nothing below runs, including the two unlocks, so locked minimap
			// textures stay locked until a later frame.
			if (!ShowUI)
				return;

			//ミニマップ上の選択矩形の描画
			drawingFrame++;
			World.MiniMap.DrawSelect(World.UIScene.CurrentPlayerID, drawingFrame);

			// Unlock
			this.UnlockMinimap();
			// Unlocking before drawing makes sure the swapped-in textures are the ones drawn at
			// the end of this method.
			this.UnlockMinimapSelected();

			//フォーカスオブジェクトのマーク表示
			DrawForcusObjectMark(
				ViewStatus.ForcusedUnits.Concat<ITargetObject>(
				ViewStatus.ForcusedBuildings).Concat(
				(ViewStatus.SingleSelectObject != null) ?
				new[] { ViewStatus.SingleSelectObject } :
				Enumerable.Empty<ITargetObject>()));
			//選択オブジェクトのマーク表示
			DrawSelectedObjectMark(
				ViewStatus.SelectedUnits.Concat<ITargetObject>(ViewStatus.
				SelectedBuildings));
			DrawTargetedObjectMark();
			//グループ化キーの描画
			DrawGroupingKey(ViewStatus.GroupedUnits);
			DrawGroupingKey(ViewStatus.GroupedBuildings);

			//ビルド範囲
			DrawBuildingArea();

			//UIの下地
			BackGroundUIDraw();
			//五分五分バーの描画
			Draw5050Bar();
			//プレイヤー情報
			DrawPlayerInformation();
			//HpBar描画
			DrawHPBar();
			if (isVSorCoop)
			{
				this.DrawTeams();
			}

			// fpsを左下に描画
			base.DrawText(new Vector2D(10, ScreenConfiguration.ScreenHeight),
				Vector2D.Zero, CenterPosition.LeftDown, "FPS : " + Core.FPS,
				UIFont.FontSize, Color.White, UIFont, this.otherUIPriority);
			// ゲーム上の時間から経過時間を計算
			var hour = World.CurrentTime / 30 / 3600;
			var minute = (World.CurrentTime / 30 / 60) % 60;
			var second = (World.CurrentTime / 30) % 60;
			base.DrawText(new Vector2D(120, ScreenConfiguration.ScreenHeight),
				new Vector2D(0, 0), CenterPosition.LeftDown,
				"経過時間 : " + hour.ToString("0") + ":" + minute.ToString("00")
				+ ":" + second.ToString("00"),
				UIFont.FontSize, Color.White, UIFont, this.otherUIPriority);

			//ボタンマウスオーバー時文字描画(ユニット)
			this.DrawButtonAndMouseOverTextOnButton(
				this.ViewStatus.ForcusedUnits, this.ViewStatus.SelectedUnits);
			//文字描画(ビルディング)
			this.DrawButtonAndMouseOverTextOnButtonCore(ViewStatus.ForcusedBuildings,
				ViewStatus.SelectedBuildings);

			//ミニマップの描画
			this.MiniMapDrawCore(this.MiniMapRendering);
			// The selected-object texture is drawn at the same position and priority as the
			// minimap texture, overlaying it.
			this.MiniMapDrawCore(this.MiniMapSelectedRendering);
			World.MiniMap.DrawFrame(this.buttonPriority);

			MessageDraw();
		}
		#endregion
	}
}
