/*
 * Draws the UI scene's per-frame overlays. These are hover and rectangle-selection markers (with
 * cursor image and help text), group-key labels, the building-placement grid, the resource and
 * population counters, and the HP, MP, level and worker bars above units and buildings, plus a
 * debug readout for one unit. Most methods follow the same path: project a map position with
 * Utl.MapPostoScreenPos, subtract the current scroll position, then skip anything that IsUIArea
 * reports as lying under the interface. They share the Cursor, ViewStatus and World state.
 * DrawTargetedObjectMark writes to Cursor.Image and Cursor.HelpText as a side effect of drawing.
 */
namespace thrts.Game {
	using System.Linq;

	partial class UIScene {
		#region マウスカーソル位置のオブジェクトにマーカーを描画
		/// <summary>
		/// マウスカーソル位置のオブジェクトにマーカーを描画
		/// </summary>
		void DrawTargetedObjectMark() {
			// Builds a deferred query of objects to mark, then draws one marker per object and
			// rewrites cursor image and help text from it. Because each hit overwrites the cursor
			// and help text, the last object enumerated decides what the player sees.
			var mouseinfo = Cursor.MouseInfo;

			// While a drag rectangle is active, the point-under-cursor lookup is skipped entirely,
			// so only rectangle hits are marked.
			var hitObjects = Cursor.EnableRectangleSelect ?
			   Enumerable.Empty<ITargetObject>() :
			   this.World.GetRowObjectsOnPosition(
				   mouseinfo.AbsoluteMousePosition.X,
				   mouseinfo.AbsoluteMousePosition.Y
			   ).Where(t => {
				   var unit_ = t as Unit;
				   var building_ = t as Building;
				   var resource_ = t as Resource;

				   // Units and resources always pass; any other type is dropped unless it is a
				   // building.
				   if (unit_ != null || resource_ != null) {
					   return true;
				   }
				   else {
					   // Buildings of other factions that are still only ConstructionPlanned are
					   // filtered out. Other players' planned sites therefore never get a hover
					   // marker.
					   return building_ != null && (building_.Faction == ViewStatus.Faction || building_.State != BuildingStatus.ConstructionPlanned);
				   }
			   });

			if (Cursor.EnableRectangleSelect) {
				// The rectangle is spanned from the position where the select key was pressed to
				// the current mouse position.
				var rectCenter = Cursor.LastPushPositionThroughKeyInput;
				var rect = GetRectangleInt(rectCenter, Cursor.MouseInfo.AbsoluteMousePosition);
				// Small drags are ignored. The rectangle only selects once its width or height
				// exceeds the DisableReactangleSelectArea threshold on that axis.
				if (Cursor.DisableReactangleSelectArea.X < rect.Width || Cursor.DisableReactangleSelectArea.Y < rect.Height) {
					// Only objects whose faction Index equals the viewing faction's are added.
					// Objects with a null faction are excluded before the Index is read.
					hitObjects = hitObjects.Concat(
						World.GetObjectFromUserRectangle(new thrts.RectI(rect.X, rect.Y, rect.Width, rect.Height))
						.Where(a => a.Faction != null && a.Faction.Index == ViewStatus.Faction.Index)
					);
				}
			}

			// Both filters apply to point and rectangle hits: the object must be visible to the
			// viewing faction, and its projected position must not fall under a UI panel.
			hitObjects = hitObjects
				.Where(ViewStatus.BeSeen)
				.Where(a => {

					// The projected position is made relative to the scrolled view and rounded to
					// whole pixels, which is what IsUIArea takes.
					var screenPosition = Utl.MapPostoScreenPos(a.Pos.X, a.Pos.Y, a.Pos.Z);
					var screenOffset = new Point2D(
						(int)System.Math.Round(screenPosition.X - ViewStatus.ScreenPosition.X),
						(int)System.Math.Round(screenPosition.Y - ViewStatus.ScreenPosition.Y)
					);

					return !IsUIArea(screenOffset.X, screenOffset.Y);
				});


			foreach (var hitObject in hitObjects) {
				float px, py;
				Utl.MapPostoScreenPos(out px, out py, hitObject.Pos.X, hitObject.Pos.Y, hitObject.Pos.Z);

				if (hitObject is IUnit) {
					var hitUnit = (IUnit)hitObject;
					// Units always use the circular selection texture, whatever their size.
					var texture = uiSelectionTextureContainer["SelectionCircle1_pre"];

					// During a drag the cursor and help text are left untouched; only markers are
					// drawn.
					if (!Cursor.EnableRectangleSelect) {
						// In targeting mode the cursor image belongs to the targeting command, so
						// only the help text is updated.
						if (!ViewStatus.EventTarget.IsTargetingMode) {
							// The Stay cursor wins when the hovered unit can station and at least
							// one selected unit can station on it now. Otherwise non-allied
							// objects get Battle and allied ones Normal.
							if (hitUnit.IsStationableObject() && ViewStatus.SelectedUnits.Any(hitUnit.IsNowStationable)) {
								Cursor.Image = CursorActor.CursorImage.Stay;
							}
							else if (!this.World.IsSameTeam(ViewStatus.Faction, hitObject.Faction)) {
								Cursor.Image = CursorActor.CursorImage.Battle;
							}
							else {
								Cursor.Image = CursorActor.CursorImage.Normal;
							}
						}

						// Help text is an optional coloured player-name line, then a line with the
						// object's name, then the lines from the parameter's Description. Empty or
						// null player names omit the first line.
						Cursor.HelpText.ChangeText(
							(string.IsNullOrEmpty(hitObject.Faction.PlayerName) ? Enumerable.Empty<ColorTextLine>() : new ColorTextLine[] {
								new ColorTextLine(new ColorText(hitObject.Faction.PlayerName, hitObject.Faction.Color))
							}).EndWith(
								new[] { new ColorTextLine(new ColorText(" " + hitObject.Name)) }
							).Concat(hitUnit.Parameter.Description(hitUnit)).ToList()
						);
					}

					this.World.FieldScene.DrawMarkers(hitObject.Pos.X, hitObject.Pos.Y, hitObject.Pos.Z, texture);
				}
				else if (hitObject is IBuilding) {
					var hitBuilding = (IBuilding)hitObject;
					// The texture key is built from the building size, so a texture must exist for
					// every Size value in use. For example, Size 2 looks up
					// "SelectionSquare2_pre".
					var texture = uiSelectionTextureContainer["SelectionSquare" + hitBuilding.Size + "_pre"];

					if (!Cursor.EnableRectangleSelect) {
						if (!ViewStatus.EventTarget.IsTargetingMode) {
							if (hitBuilding.IsStationableObject() && ViewStatus.SelectedUnits.Any(hitBuilding.IsNowStationable)) {
								Cursor.Image = CursorActor.CursorImage.Stay;
							}
							else if (!this.World.IsSameTeam(ViewStatus.Faction, hitObject.Faction)) {
								Cursor.Image = CursorActor.CursorImage.Battle;
							}
							else {
								Cursor.Image = CursorActor.CursorImage.Normal;
							}
						}

						Cursor.HelpText.ChangeText(
							(string.IsNullOrEmpty(hitObject.Faction.PlayerName) ? Enumerable.Empty<ColorTextLine>() : new ColorTextLine[] {
								new ColorTextLine(new ColorText(hitObject.Faction.PlayerName, hitObject.Faction.Color))
							}).EndWith(
								new[] { new ColorTextLine(new ColorText(" " + hitObject.Name)) }
							).Concat(hitBuilding.Parameter.Description(hitBuilding)).ToList()
						);
					}

					this.World.FieldScene.DrawMarkers(hitObject.Pos.X, hitObject.Pos.Y, hitObject.Pos.Z, texture);
				}
				else if (hitObject is IResource) {
					var hitResource = (IResource)hitObject;
					var texture = uiSelectionTextureContainer["SelectionSquare" + hitResource.Size + "_pre"];

					if (!Cursor.EnableRectangleSelect) {
						if (!ViewStatus.EventTarget.IsTargetingMode) {
							// Only resource types 0 and 1 change the cursor; any other value keeps
							// the previous image.
							switch (hitResource.ResourceType) {
								case 0:
									Cursor.Image = CursorActor.CursorImage.Sake;
									break;
								case 1:
									Cursor.Image = CursorActor.CursorImage.Maryoku;
									break;
							}
						}

						// Resources show no faction line; the name line is prepended to the
						// description.
						Cursor.HelpText.ChangeText(
							hitResource.Parameter.Description(hitResource).StartWith(
								new[] { new ColorTextLine(new ColorText(" " + hitObject.Name)) }
							).ToList()
						);
					}

					this.World.FieldScene.DrawMarkers(hitObject.Pos.X, hitObject.Pos.Y, hitObject.Pos.Z, texture);
				}
			}
			// With nothing hovered, the help text is cleared. The cursor returns to Normal unless
			// a targeting command owns it.
			if (hitObjects.IsEmpty()) {
				Cursor.HelpText.ChangeText(new ColorTextLine[0]);

				if (!ViewStatus.EventTarget.IsTargetingMode) {
					Cursor.Image = CursorActor.CursorImage.Normal;
				}
			}
		}
		#endregion

		#region 複数グループのキー割当てを表示

		/// <summary>
		/// 複数グループのキー割当てを表示
		/// </summary>
		/// <typeparam name="Target"></typeparam>
		/// <param name="groupedObjects"></param>
		void DrawGroupingKey<Target>(System.Collections.Generic.IDictionary<umw.KeyCode, System.Collections.Generic.LinkedList<Target>> groupedObjects)
			where Target : ITargetObject {
			// Each entry maps a key to the objects assigned to it. An object held in several
			// groups gets one label per group, drawn at the same spot.
			foreach (var key in groupedObjects) {
				var objectList = key.Value;

				foreach (var obj in objectList.Where(
					a => ViewStatus.BeSeen(a))) {
					// The label is centred on the object's projected position minus the scroll
					// position. Unlike the hover markers, there is no UI-area check here.
					var posScreen_ = Utl.MapPostoScreenPos(obj.Pos.X, obj.Pos.Y, obj.Pos.Z);
					var posScreen = new umw.Vector2D(posScreen_.X - ViewStatus.ScreenPosition.X, posScreen_.Y - ViewStatus.ScreenPosition.Y);

					DrawText(posScreen,
					new umw.Vector2D(0, 0), umw.CenterPosition.Middle, key.Key.ToString(),
					 UIFont.FontSize, umw.Color.White, UIFont, otherUIPriority);
				}
			}
		}

		#endregion

		#region 建築物を建てる場所を表示
		/// <summary>
		/// 建築物を建てる場所を表示
		/// </summary>
		void DrawBuildingArea() {
			// Draws only while placing a building. Each footprint tile gets a can-build or
			// cannot-build marker taken from the boolean grid of GetEnableBuildingArea.
			if (ViewStatus.EventTarget.IsTargetingMode && isBuildingMode) {
				bool[,] s = GetEnableBuildingArea();
				int size = ViewStatus.EventTarget.Size;

				var mouseinfo = Cursor.MouseInfo;
				var a = new umw.Vector2D(mouseinfo.AbsoluteMousePosition.X, mouseinfo.AbsoluteMousePosition.Y);

				umw.Vector3D buildingCenter;
				// The mouse ray must hit the map; if it misses, nothing is drawn this frame.
				if (!this.World.Map_.RayCastFromScreen(ref a, out buildingCenter)) {
					return;
				}

				var buildingCenterMapPos = new Vector2D(buildingCenter.X, buildingCenter.Y);

				var mapr = new umw.RectF(
					buildingCenterMapPos.X, buildingCenterMapPos.Y,
					size * 32f, size * 32f
				);

				umw.Point2D mp = this.World.Map_.GetMapTipIndex(mapr.X, mapr.Y);
				// Shifts the hit tile back by half the footprint so the grid is centred on the
				// cursor. For example, size 3 moves the start one tile up and left.
				mp.X = mp.X - size / 2;
				mp.Y = mp.Y - size / 2;

				// Clamps the start index into 0..Map_.Count so negative indices near the map edge
				// become 0.
				mp.X = System.Math.Max(System.Math.Min(mp.X, this.World.Map_.Count), 0);
				mp.Y = System.Math.Max(System.Math.Min(mp.Y, this.World.Map_.Count), 0);

				// Loop bounds are the grid size cut down to the tiles remaining before Count, and
				// never below zero. sy advances along the X index and sx along Y, matching s[sy,
				// sx].
				for (int sy = 0; sy < System.Math.Max(0, System.Math.Min(s.GetLength(0), this.World.Map_.Count - mp.X)); sy++) {
					for (int sx = 0; sx < System.Math.Max(0, System.Math.Min(s.GetLength(1), this.World.Map_.Count - mp.Y)); sx++) {
						int PosX = mp.X + sy;
						int PosY = mp.Y + sx;

						// Tiles that OutofMap still rejects are skipped rather than drawn.
						if (this.World.Map_.OutofMap(PosX, PosY)) {
							continue;
						}

						// Markers sit at tile centres; PosX 4 gives (4 + 0.5) * 32 = 144. The
						// height value is scaled by 32 / 2.
						float markerX = (PosX + 0.5f) * 32f;
						float markerY = (PosY + 0.5f) * 32f;
						float markerZ = this.World.Map_.GetHeight(PosX, PosY) * 32f / 2f;


						// Tiles the viewing faction has not opened get no marker at all, so the
						// hidden map is not revealed.
						if (this.World.Map_.BeOpened(ViewStatus.Faction, PosX, PosY)) {
							var texture = canotBuildTexture;
							if (s[sy, sx]) {
								texture = canBuildTexture;
							}
							this.World.FieldScene.DrawMarkers(markerX, markerY, markerZ, texture);
						}
					}
				}
			}
		}
		#endregion

		#region ステータス情報を表示
		/// <summary>
		/// ステータス情報を表示
		/// </summary>
		void DrawPlayerInformation() {
			// Draws resource 0, resource 1 and "population/supply" at fixed pixel positions chosen
			// by the configured resolution. Resolution values other than the two listed draw
			// nothing.
			switch (Config.Instance.ConfigRoot.BasicSetting.DisplaySetting.Resolution) {
				case 0:
					DrawText(
						new umw.Vector2D(394, 11), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						ViewStatus.Faction.GetResource(0).ToString(),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);

					DrawText(
						new umw.Vector2D(472, 11), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						ViewStatus.Faction.GetResource(1).ToString(),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);

					DrawText(
						new umw.Vector2D(620, 11), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						string.Format("{0}/{1}"
						, ViewStatus.Faction.Population,
						  ViewStatus.Faction.Supply),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);
					break;
				case (Setting_ReaderWriter.Resolution)1:

					DrawText(
						new umw.Vector2D(751, 13), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						ViewStatus.Faction.GetResource(0).ToString(),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);

					DrawText(
						new umw.Vector2D(847, 13), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						ViewStatus.Faction.GetResource(1).ToString(),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);

					DrawText(
						new umw.Vector2D(1048, 13), umw.Vector2D.Zero,
						umw.CenterPosition.UpperLeft,
						string.Format("{0}/{1}",
							ViewStatus.Faction.Population,
							ViewStatus.Faction.Supply),
						UIFont.FontSize, umw.Color.White,
						UIFont, otherUIPriority);
					break;
			}
		}
		#endregion


		#region 体力バーを表示

		/// <summary>
		/// 体力バーを表示
		/// </summary>
		void DrawHPBar() {
			// Each bar is lifted above the sprite by its animation height plus centre Y plus 4
			// pixels. For example, height 40 and centre Y 8 give an offset of -52. The three
			// sequences come from the same DrawnUnits collection, so their elements line up by
			// position.
			DrawHPBarCore(
				this.World.UnitManager_.DrawnUnits,
				this.World.UnitManager_.DrawnUnits.Select((unit) => new Point2D(0, -(unit.Parameter.Animation.Height + unit.Parameter.Animation.Center.Y) - 4)),
				World.UnitManager_.DrawnUnits.Select(a => System.Tuple.Create(a.HP, a.MaxHP))
			);

			DrawHPBarCore(
				this.World.BuildingManager_.DrawnBuildings,
				this.World.BuildingManager_.DrawnBuildings.Select((building) => new Point2D(0, -(building.Parameter.Animation.Height + building.Parameter.Animation.Center.Y) - 4)),
				World.BuildingManager_.DrawnBuildings.Select(a => System.Tuple.Create(a.HP, a.MaxHP))
			);
		}

		void DrawHPBarCore(System.Collections.Generic.IEnumerable<ITargetObject> targetSequence, System.Collections.Generic.IEnumerable<Point2D> screenOffset, System.Collections.Generic.IEnumerable<System.Tuple<int, int>> HP_MaxHP) {

			// Walks object, offset and (HP, MaxHP) together by position. Item1 is the object,
			// Item2 the offset and Item3 the HP pair.
			foreach (var a in targetSequence.Zip(screenOffset, HP_MaxHP, System.Tuple.Create)) {

				int wid = 0;
				var a_HP_MaxHP_Item2 = a.Item3.Item2;
				// Bar width grows with MaxHP using integer steps. Below 150 it is 13 pixels; MaxHP
				// 400 gives 13 + 250 / 50 = 18.
				if (a_HP_MaxHP_Item2 < 150) {
					wid = 13;
				}
				else {
					wid = 13 + (a_HP_MaxHP_Item2 - 150) / 50;
				}

				var t = a.Item1;
				if (t is Unit) {
					var ene = t as Unit;
			// Transparent units are drawn without a bar unless they belong to a team allied with
			// the current player.
			if (ene.IsTransparent && !this.World.IsSameTeam(ene.Faction, this.World.Factions_[CurrentPlayerID])) { continue; }
				}

				// HPバーを描画
				var pos = Utl.MapPostoScreenPos(a.Item1.Pos);
				pos = new Vector2D(pos.X + a.Item2.X, pos.Y + a.Item2.Y);
			// p is the bar's top-left corner in screen space: projected position plus offset,
			// minus scroll, and moved left by half the width to centre it.
			var p = new umw.Vector2D(pos.X - World.Factions_[CurrentPlayerID].FactionStatus.ScreenPosition.X - wid / 2, pos.Y - World.Factions_[CurrentPlayerID].FactionStatus.ScreenPosition.Y);
			// Integer fill length. With HP 200 of MaxHP 400 and width 18, 18 * 200 / 400 = 9
			// pixels.
			var per = wid * a.Item3.Item1 / a.Item3.Item2;

				// UIの後ろに描かないように
			if (!IsUIArea((int)p.X, (int)p.Y)) {

					#region ** 体力バーの色 **
					// 残基によって色を変えて見やすくしてみる
					var ut = TargetObjectType.None;
					// Fill colour follows only the first entry of the unit's UnitType array.
					// Buildings and units without a type keep LifeBarNone.
					if (a.Item1 is Unit) {
						var u = a.Item1 as Unit;
						if (u.Parameter.UnitType.Length > 0) {
							ut = u.Parameter.UnitType[0];
						}
					}


					var hp_color = Define.LifeBarNone;
					if (ut == TargetObjectType.Cloth) {
						hp_color = Define.LifeBarCloth;
					}
					else if (ut == TargetObjectType.Clay) {
						hp_color = Define.LifeBarClay;
					}
					else if (ut == TargetObjectType.Hero) {
						hp_color = Define.LifeBarHero;
					}

					umw.Color frame_color;
					// Frame colour marks ownership: the current player, an allied team, or anyone
					// else.
					if (a.Item1.Faction.Index == CurrentPlayerID) {
						frame_color = Define.LifeBarSelf;
					}
					else if (this.World.IsSameTeam(a.Item1.Faction, this.World.Factions[this.CurrentPlayerID])) {
						frame_color = Define.LifeBarAlly;
					}
					else {
						frame_color = Define.LifeBarEnemy;
					}
					#endregion
					// pd is the frame thickness. Each frame is a background rectangle one pixel
					// wider than the frame on every side, then top, bottom and side strips pd
					// thick.
					int pd = 2;

					if (t is Unit && (t as Unit).IsMPBarShown) {
						var mt = t as Unit;

						// The two-row layout places HP in rows 0-1 and MP in rows 4-5, with frame
						// strips at rows -2, 2 and 6. That gives a background 4 + 6 + 2 = 12
						// pixels high.
						DrawRectangle(
							new umw.Vector2D(p.X - (pd + 1), p.Y - (pd + 1)),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + (pd + 1) * 2, 4 + (pd + 1) * 2 + pd),
							null, Define.LifeBarBack, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y - pd),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + pd * 2, pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y + 2),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + pd * 2, pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y + 2 + pd + 2),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + pd * 2, pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, pd, 4 + pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X + wid, p.Y),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, pd, 4 + pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							p,
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, per, 2),
							null, hp_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X, p.Y + 2 + pd),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid * (mt.MPBarCurrent / mt.MPBarMax), 2),
							null, Define.MPBar, umw.AlphaBlend.Transparent, hpBarUIPriority
						);
					}
					else {
						// The single-row layout has only an HP row at rows 0-1, with frame strips
						// at rows -2 and 2.
						DrawRectangle(
							new umw.Vector2D(p.X - (pd + 1), p.Y - (pd + 1)),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + (pd + 1) * 2, 2 + (pd + 1) * 2),
							null, Define.LifeBarBack, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y - pd),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + pd * 2, pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y + 2),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, wid + pd * 2, pd),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X - pd, p.Y),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, pd, 2),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							new umw.Vector2D(p.X + wid, p.Y),
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, pd, 2),
							null, frame_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);

						DrawRectangle(
							p,
							umw.Vector2D.Zero, umw.CenterPosition.UpperLeft,
							0f, new umw.Vector2D(1, 1),
							new umw.RectF(0, 0, per, 2),
							null, hp_color, umw.AlphaBlend.Transparent, hpBarUIPriority
						);
					}
					// Unique units get a level badge to the right of the bar, 8 pixels up. It is
					// drawn as two 20x20 cells from heroineBarImg, spaced 22 pixels apart.
					if (t is Unit && (t as Unit).Parameter.IsUnique) {
						var hero = t as Unit;
						int level = hero.GetLevel();
						int nowExp = 0;
						int levelExp = 0;
						if (hero.SpellManager != null) {
							// At the last level the progress is forced to 100/100, which selects
							// the full progress cell. Otherwise progress is experience gained
							// since this level's threshold over the span to the next one.
							if (level == hero.SpellManager.LevelUpExp.Length - 2) {
								// 最大レベル
								nowExp = 100;
								levelExp = 100;
							}
							else {
								nowExp = hero.SpellManager.ExperiencePoint - hero.SpellManager.LevelUpExp[level];
								levelExp = hero.SpellManager.LevelUpExp[level + 1] - hero.SpellManager.LevelUpExp[level];
							}
							// The progress cell is chosen from the second row in tenths. For
							// example, 30 of 100 exp gives (int)(0.3 * 10) * 22 = 66.
							this.DrawRectangle(
								new umw.Vector2D((int)(p.X + wid + 3), (int)(p.Y - 8)),
								umw.Vector2D.Zero,
								umw.CenterPosition.UpperLeft,
								0.0f,
								new umw.Vector2D(1.0f, 1.0f),
								new umw.RectF((int)((float)nowExp / (float)levelExp * 10) * 22, 22, 20, 20),
								heroineBarImg,
								umw.Color.White,
								umw.AlphaBlend.Transparent, hpBarUIPriority
							);
							// The level number cell comes from the first row at column level - 1.
							this.DrawRectangle(
								new umw.Vector2D((int)(p.X + wid + 3), (int)(p.Y - 8)),
								umw.Vector2D.Zero,
								umw.CenterPosition.UpperLeft,
								0.0f,
								new umw.Vector2D(1.0f, 1.0f),
								new umw.RectF(((level - 1) * 22), 0, 20, 20),
								heroineBarImg,
								umw.Color.White,
								umw.AlphaBlend.Transparent,
								hpBarUIPriority
							);
						}
					}
					// Buildings below their bar show worker and collection info. With
					// showDetailResources on it is shown as text lines; otherwise as a row of
					// icons.
					if (t is Building) {
						if (this.showDetailResources) {

							var b = t as Building;
							float bar_y = p.Y + 2 + pd * 3;
							// 作業者数を表示
							if (b.WorkerCountRequired > 0) {
								base.DrawText(new umw.Vector2D(p.X + wid / 2, bar_y), "作業者数 : " + b.WorkerCount + " / " + b.WorkerCountRequired, FontOutline14, umw.CenterPosition.Middle, hpBarUIPriority);
								// Moves the next line down by the font size plus two frame
								// thicknesses so the lines do not overlap.
								bar_y += pd * 2 + FontOutline14.FontSize;
							}

							// 収集速度を表示
							if (b.IsCollectingResources) {
								base.DrawText(new umw.Vector2D(p.X + wid / 2, bar_y), "収集速度 : " + b.SpeedToCorrectResource.ToString("0.0") + "/s", FontOutline14, umw.CenterPosition.Middle, hpBarUIPriority);
							}
						}
						else {
							var b = t as Building;
							float bar_y = p.Y + 2 + pd * 3;
							// 作業者数を表示
							if (b.WorkerCountRequired > 0) {
								int ImgSize = 16;
								// The icon row is centred on the bar: 3 required workers make a
								// 48-pixel row that starts 24 pixels left of the centre.
								int AllImgSize = b.WorkerCountRequired * ImgSize;
								// Present workers use the icon at source x 16; the remaining
								// required slots use the icon at source x 0.
								for (int i = 0; i < b.WorkerCount; i++) {
									this.DrawRectangle(
										  new umw.Vector2D(p.X + wid / 2 - AllImgSize / 2 + ImgSize * i, bar_y), workerCountTexture, hpBarUIPriority, null, umw.CenterPosition.UpperLeft, 0, null, new umw.RectF(16, 0, 16, 16), null, umw.AlphaBlend.Transparent);
								}

								for (int i = b.WorkerCount; i < b.WorkerCountRequired; i++) {
									this.DrawRectangle(
										  new umw.Vector2D(p.X + wid / 2 - AllImgSize / 2 + ImgSize * i, bar_y), workerCountTexture, hpBarUIPriority, null, umw.CenterPosition.UpperLeft, 0, null, new umw.RectF(0, 0, 16, 16), null, umw.AlphaBlend.Transparent);
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region 選択しているユニットのパラメータを表示
		/// <summary>
		/// 選択しているユニットのパラメータを表示
		/// </summary>
		void DrawUnitDebugParameters(Unit target, Point2D screenOffset) {
			// Debug readout beside a unit, 20 pixels right of its projected position, with one
			// 15-pixel line per item. The scroll position here comes from
			// Cursor.MouseInfo.ScreenPosition.
			var t = Utl.MapPostoScreenPos(target.Pos);
			t = new Vector2D(t.X + screenOffset.X, t.Y + screenOffset.Y);

			umw.Vector2D pos;
			pos = new umw.Vector2D(t.X - Cursor.MouseInfo.ScreenPosition.X, t.Y - Cursor.MouseInfo.ScreenPosition.Y);
			pos.X += 20;

			base.DrawText(
				pos,
				"POS: " + target.Pos.X + "," + target.Pos.Y + "," + target.Pos.Z,
				UIFont, umw.CenterPosition.UpperLeft, hpBarUIPriority);
			pos.Y += 15;

			// Shows the order being engaged, or "Free" when there is none.
			base.DrawText(
				pos,
				"O--: " + (target.OrderEnagaging != null ? target.OrderEnagaging.ToString() : "Free"),
				UIFont, umw.CenterPosition.UpperLeft, hpBarUIPriority);
			pos.Y += 15;

			// Each queued order gets its own line, so the readout grows with the queue.
			foreach (var order in target.Orders) {
				base.DrawText(pos,
					"---: " + (order.ToString()), UIFont,
					umw.CenterPosition.UpperLeft, hpBarUIPriority);
				pos.Y += 15;
			}

			// Shows the current action, or "None" when ActionNow is null, then the ActualAction
			// value.
			base.DrawText(
				pos,
				"A  : " + (target.ActionManager_.ActionNow != null ? target.ActionManager_.ActionNow.ToString() : "None"),
				UIFont, umw.CenterPosition.UpperLeft, hpBarUIPriority);
			pos.Y += 15;

			base.DrawText(
				pos,
				"AA : " + target.ActionManager_.ActualAction,
				UIFont, umw.CenterPosition.UpperLeft, hpBarUIPriority);
			pos.Y += 15;

			// Lists every ability key held by the unit's AbilityManager_, one per line.
			foreach (var ab in target.AbilityManager_.Abilities) {
				base.DrawText(
				pos,
					"AB : " + ab.Key,
					UIFont, umw.CenterPosition.UpperLeft, hpBarUIPriority);
				pos.Y += 15;
			}
		}
		#endregion
	}
}
