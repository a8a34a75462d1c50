/*
 * Tracks per-tile state for a square map of Count × Count tiles: terrain height, per-team seen
 * counters and explored flags, one shared array of special-area lifetimes with per-team display
 * flags, and coarse reconnaissance counters on 16-tile blocks. Loading has two steps. Preload
 * opens the map file, advances its loader one step and builds the resource and obstacle parameter
 * lists. Load drains the loader, allocates every array from Count and the faction count, and
 * prepares the terrain. Field coordinates become tiles by dividing by 32, and blocks by a further
 * 16. UpdateVision, UpdateSpecialMaterial and DrawMiniMap copy the arrays into the terrain vision
 * buffer, a terrain texture and the minimap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using umw;

using thrts.Script;
using thrts.GameCommon;

///<summary>マップファイルとマップ上のカウンタの情報を保持するクラス</summary>
namespace thrts.Game
{
	using RectI = umw.RectI;
	using RectF = umw.RectF;
	///<summary>マップ本体と何となく必要なものをつくるクラス</summary>
	internal class Map : IMap
	{
		/// <summary>
		/// Per-team explored flags, indexed x + y * Count. Only ChangeSight with a positive value
		/// and OpenAll set them, and nothing after Load clears them.
		/// </summary>
		private bool[][] isOpened;
		///<summary>タイル単位の視界カウンタ</summary>
		private short[][] seenCount;

		///<summary>高さ</summary>
		private int[] height;
		///<summary>探知用カウンタ</summary>
		private short[][] reconnaissanceCount;

		///<summary>特殊エリアのカウント(通常は0。値が残っているのは、効果時間を示す。)</summary>
		private int[] isSpecialArea;
		///<summary>特殊エリアの描画設定</summary>
		private bool[][] isSpecialAreaShown;

		/// <summary>
		/// Preload advances this enumerator once and Load runs it to the end, so Preload must come
		/// before Load.
		/// </summary>
		private IEnumerator<object> mapFileLoader;

		/// <summary>
		/// Set in Load from MapFile.Terrain. The ray casts, vision, special-material and height
		/// methods all need Load to have run first.
		/// </summary>
		private TerrainObject3D terrainObject;

		///<summary>マップファイル</summary>
		public MapFile MapFile { get; private set; }
		///<summary>マップファイル名</summary>
		public string Name { get; private set; }
		///<summary>一辺のタイル数</summary>
		public int Count { get; private set; }

		/// <summary>
		/// One entry per distinct resource Kind in the map file, filled in PreloadUsingPath.
		/// </summary>
		public ResourceParameterValue[] ResourceParameters { get; private set; }
		public UnselectableObstacleParameterValue[] UnselectableParameters { get; private set; }
		public World World { get; private set; }

		public umw.ShallowFogObject3D ShallowFog { get; private set; }

		///<summary>Map クラスのコンストラクタ</summary>
		public Map(World world)
		{
			// Name stays empty until PreloadUsingPath runs. Count stays 0 until Load runs, and
			// while it is 0 OutofMap returns true for every tile.
			this.Name = "";
			this.World = world;
		}

		///<summary>引数が Map からはみ出すのかどうかを調べる。</summary>
		public bool OutofMap(int tipX, int tipY) { return tipX < 0 || Count <= tipX || tipY < 0 || Count <= tipY; }

		///<summary>引数に指定された値が特殊エリアにかかっているのかを調べる。</summary>
		public bool IsSpecialArea(int mapTipX, int mapTipY)
		{
			// Tiles outside the map always count as not special.
			if (OutofMap(mapTipX, mapTipY))
			{
				return false;
			}

			// Row-major tile index, used by every per-tile array: on a 128-tile map, tile (3, 2)
			// gives 3 + 2 * 128 = 259.
			int index = mapTipX + (mapTipY * Count);
			if (index < 0)
			{
				return false;
			}
			if (index >= isSpecialArea.Count())
			{
				return false;
			}

			// A positive value is a remaining lifetime. int.MaxValue marks a permanent area.
			return isSpecialArea[index] > 0;
		}

		/// <summary>
		/// Permanent variant. int.MaxValue is skipped by UpdateSpecialArea, so the area lasts until
		/// RemoveSpecialArea or DecreaseSpecialArea changes it.
		/// </summary>
		public void AddSpecialArea(int mapTipX, int mapTipY)
		{
			if (OutofMap(mapTipX, mapTipY))
			{
				return;
			}
			int index = mapTipX + (mapTipY * Count);
			if (index < 0)
			{
				return;
			}
			if (index >= isSpecialArea.Count())
			{
				return;
			}

			// The display flag is updated only for the team of the faction shown in the UI, and
			// only if that team sees the tile now. Other teams' flags are refreshed when
			// ChangeSight passes over the tile.
			int team = this.World.Factions_[this.World.UIScene.ViewStatus.Faction.Index].Team;
			if (seenCount[team][index] > 0)
			{
				isSpecialAreaShown[team][index] = true;
			}

			isSpecialArea[index] = int.MaxValue;
		}

		public void AddSpecialArea(int mapTipX, int mapTipY, int lifeTime)
		{
			if (OutofMap(mapTipX, mapTipY))
			{
				return;
			}
			int index = mapTipX + (mapTipY * Count);
			if (index < 0)
			{
				return;
			}
			if (index >= isSpecialArea.Count())
			{
				return;
			}
			// An existing longer lifetime is never shortened. With 50 remaining, lifeTime 30
			// changes nothing and lifeTime 80 sets 80. A permanent area is never overwritten here.
			if (isSpecialArea[index] >= lifeTime)
			{
				return;
			}

			int team = this.World.Factions_[this.World.UIScene.ViewStatus.Faction.Index].Team;
			if (seenCount[team][index] > 0)
			{
				isSpecialAreaShown[team][index] = true;
			}

			isSpecialArea[index] = lifeTime;
		}

		public void RemoveSpecialArea(int mapTipX, int mapTipY)
		{
			if (OutofMap(mapTipX, mapTipY))
			{
				return;
			}
			int index = mapTipX + (mapTipY * Count);
			if (index < 0)
			{
				return;
			}
			if (index >= isSpecialArea.Count())
			{
				return;
			}

			int team = this.World.Factions_[this.World.UIScene.ViewStatus.Faction.Index].Team;
			if (seenCount[team][index] > 0)
			{
				// As in the add methods, only the viewed team's flag changes, and only on a tile
				// it currently sees.
				isSpecialAreaShown[team][index] = false;
			}

			isSpecialArea[index] = 0;
		}

		public void DecreaseSpecialArea(int mapTipX, int mapTipY)
		{
			if (OutofMap(mapTipX, mapTipY))
			{
				return;
			}
			int index = mapTipX + (mapTipY * Count);
			if (index < 0)
			{
				return;
			}
			if (index >= isSpecialArea.Count())
			{
				return;
			}

			// A single step with no lower bound, so repeated calls go below zero. A negative value
			// still reads as inactive.
			isSpecialArea[index]--;

			int team = this.World.Factions_[this.World.UIScene.ViewStatus.Faction.Index].Team;
			if (seenCount[team][index] > 0)
			{
				// For the viewed team, the display follows whether any lifetime remains.
				isSpecialAreaShown[team][index] = (isSpecialArea[index] > 0);
			}
		}

		/// <summary>
		/// 特殊エリアの寿命を減らして、描画を決定する。
		/// </summary>
		public void UpdateSpecialArea()
		{
			// Meant to be called once per tick as the countdown for timed areas.
			int team = this.World.Factions_[this.World.UIScene.ViewStatus.Faction.Index].Team;

			for (int index = 0; index < isSpecialArea.Length; index++)
			{
				if (isSpecialArea[index] == int.MaxValue) continue;

				// Inactive tiles are decremented too and fall below zero. IsSpecialArea still
				// reports them inactive, and any positive lifeTime in AddSpecialArea exceeds them,
				// so they can be set again.
				isSpecialArea[index]--;

				// Only the step that lands exactly on zero clears the viewed team's flag. The
				// assigned expression is always false here, and it is applied whether or not the
				// team sees the tile.
				if (isSpecialArea[index] == 0)
				{
					isSpecialAreaShown[team][index] = (isSpecialArea[index] > 0);
				}
			}
		}

		///<summary>索敵が必要なのかを判定する</summary>
		public bool RequiresReconnaissance(IFaction faction, float posX, float posY)
		{
			// The float is cast to int before dividing, giving block coordinates of 512 field
			// units. For example, posX 1100 gives 1100 / 32 = 34, then 34 / 16 = block 2.
			int tMapTipX = (int)posX / 32 / 16;
			int tMapTipY = (int)posY / 32 / 16;

			// Blocks per side: Count 128 gives 8.
			int tLayerCount = Count / 16;

			tMapTipX = Math.Min(Math.Max(0, tMapTipX), tLayerCount - 1);
			tMapTipY = Math.Min(Math.Max(0, tMapTipY), tLayerCount - 1);

			// The count is positive when a faction of another team has called AddReconnaissance in
			// this block or a neighbouring one.
			return reconnaissanceCount[faction.Team][tMapTipX + (tMapTipY * tLayerCount)] > 0;
		}

		///<summary>索敵を増やす命令を発行する</summary>
		public void AddReconnaissance(IFaction faction, float posX, float posY)
		{
			int tMapTipX = (int)posX / 32 / 16;
			int tMapTipY = (int)posY / 32 / 16;

			int tLayerCount = Count / 16;

			// A 3 × 3 block neighbourhood clipped at the map edge. Block (0, 5) on a 128-tile map
			// covers x 0..1 and y 4..6.
			int tLeft = Math.Max(0, tMapTipX - 1);
			int tTop = Math.Max(0, tMapTipY - 1);
			int tRight = Math.Min(tLayerCount - 1, tMapTipX + 1);
			int tBottom = Math.Min(tLayerCount - 1, tMapTipY + 1);

			int tTeam = faction.Team;

			// Every team except the caller's own gets the increment, so a unit marks its
			// surroundings as needing reconnaissance for its opponents.
			for (int tTeamIndex = 0; tTeamIndex < this.World.TeamCount; tTeamIndex++)
			{
				if (tTeamIndex != tTeam)
				{
					for (int y = tTop; y <= tBottom; y++)
					{
						for (int x = tLeft; x <= tRight; x++)
						{
							reconnaissanceCount[tTeamIndex][x + (y * tLayerCount)]++;
						}
					}
				}
			}
		}

		///<summary>索敵を減らす命令を発行する</summary>
		public void RemoveReconnaissance(IFaction faction, float posX, float posY)
		{
			// Undoes AddReconnaissance exactly only when given the same team and a position in the
			// same block as the matching add. The short counters have no floor.
			int tMapTipX = (int)posX / 32 / 16;
			int tMapTipY = (int)posY / 32 / 16;

			int tLayerCount = Count / 16;

			int tLeft = Math.Max(0, tMapTipX - 1);
			int tTop = Math.Max(0, tMapTipY - 1);
			int tRight = Math.Min(tLayerCount - 1, tMapTipX + 1);
			int tBottom = Math.Min(tLayerCount - 1, tMapTipY + 1);

			int tTeam = faction.Team;

			for (int tTeamIndex = 0; tTeamIndex < this.World.TeamCount; tTeamIndex++)
			{
				if (tTeamIndex != tTeam)
				{
					for (int y = tTop; y <= tBottom; y++)
					{
						for (int x = tLeft; x <= tRight; x++)
						{
							reconnaissanceCount[tTeamIndex][x + (y * tLayerCount)]--;
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves one registration from an old team and position to a new one.
		/// </summary>
		public void ChangeReconnaissance(IFaction oldFaction, float oldPosX, float oldPosY, IFaction newFaction, float newPosX, float newPosY)
		{
			int oMapTipX = (int)oldPosX / 32 / 16;
			int oMapTipY = (int)oldPosY / 32 / 16;

			int oTeam = oldFaction.Team;

			int nMapTipX = (int)newPosX / 32 / 16;
			int nMapTipY = (int)newPosY / 32 / 16;

			int nTeam = newFaction.Team;

			// A move inside the same block with an unchanged team touches no counter. The
			// comparison uses unclamped block coordinates.
			if (oMapTipX == nMapTipX && oMapTipY == nMapTipY && oTeam == nTeam) return;

			RemoveReconnaissance(oldFaction, oldPosX, oldPosY);
			AddReconnaissance(newFaction, newPosX, newPosY);
		}

		///<summary>size チップ四方のもの(建物)の視界を変更する。視界は中心から range に半辺(size * 16)を足した距離まで。</summary>
		public void ChangeSight(IFaction faction, int tipX, int tipY, int size, float range, short value, bool inSky)
		{
			// size * 16 is half the structure's side in field units. A size-2 building with range
			// 160 reaches 160 + 32 = 192 units, which is 6 tiles.
			ChangeSight(faction, tipX, tipY, range + size * 16, value, inSky);
		}

		///<summary>視界を変更する</summary>
		public void ChangeSight(IFaction faction, int tipX, int tipY, float range, short value, bool inSky)
		{
			// A null faction is ignored. A negative Team throws.
			if (faction == null)
			{
				return;
			}
			int factionIndex = faction.Team;
			if (factionIndex < 0)
			{
				throw new GameException("チームが未設定です。");
			}

			int height = 0;
			// Height of the observer's tile. An index past the end of the map counts as height 0.
			if (tipX + (tipY * Count) < Count * Count)
			{
				height = this.height[tipX + (tipY * Count)];
			}
			else
			{
				height = 0;
			}

			bool[] isOpened = this.isOpened[factionIndex];
			short[] seenCount = this.seenCount[factionIndex];
			bool[] isSpecialAreaShown = this.isSpecialAreaShown[factionIndex];

			// Radius in whole tiles, truncated: range 200 gives 6.
			int tTipLength = (int)(range / 32); // TIPの長さ

			int left = Math.Max((tipX - tTipLength), 0);
			int right = Math.Min((tipX + tTipLength), Count - 1);
			int top = Math.Max((tipY - tTipLength), 0);
			int bottom = Math.Min((tipY + tTipLength), Count - 1);

			for (int i = top; i <= bottom; i++)
			{
				for (int j = left; j <= right; j++)
				{
					// A tile is covered if the observer is in the sky, or if the target is at most
					// one height level above the observer. An observer at height 0 covers targets
					// at 0 and 1 but not at 2.
					if (inSky || height + 1 >= this.height[j + (i * Count)])
					{
						int tDk = tipX - j;
						int tDs = tipY - i;
						// The circle test is strict. With radius 6, offset (6, 0) is excluded (36
						// is not below 36) and (5, 3) is included (25 + 9 = 34).
						if (tDk * tDk + tDs * tDs < tTipLength * tTipLength)
						{
							//視界や探知判定をする必要がある距離なら
							if (value > 0)
							{
								// A negative value removes sight but leaves the tile explored.
								isOpened[j + (i * Count)] = true;
							}
							// Sight is reference-counted. A +value call and a later -value call
							// with the same tile, range, height and inSky touch the same tiles and
							// restore the count.
							seenCount[j + (i * Count)] += value;
							// Every touched tile refreshes this team's special-area flag from the
							// shared lifetimes. This is how teams other than the viewed one learn
							// about special areas.
							isSpecialAreaShown[j + (i * Count)] = (isSpecialArea[j + (i * Count)] > 0);
						}
					}
				}
			}
		}

		///<summary>フィールドのＸ、Ｙ座標を引数に与えるとＴＩＰのＸ、Ｙを計算して返す実習関数</summary>
		public void GetMapTipIndex(out int tipX, out int tipY, float fieldX, float fieldY)
		{
			// Field units are divided by 32, truncated toward zero, then clamped to 0..Count-1. On
			// a 128-tile map, -5 gives 0 and 5000 gives 156, clamped to 127.
			tipX = (int)(fieldX / 32);
			tipY = (int)(fieldY / 32);

			if (tipX < 0)
			{
				tipX = 0;
			}
			if (tipY < 0)
			{
				tipY = 0;
			}
			if (tipX >= Count)
			{
				tipX = Count - 1;
			}
			if (tipY >= Count)
			{
				tipY = Count - 1;
			}
		}

		///<summary>フィールドのＸ、Ｙ座標を引数に与えるとＴＩＰのＸ、Ｙを計算して返す実習関数</summary>
		public void GetMapTipIndex(out umw.Point2D tip, float fieldX, float fieldY)
		{
			// Same conversion and clamping as the overload above, written into the out point's
			// fields.
			tip.X = (int)(fieldX / 32);
			tip.Y = (int)(fieldY / 32);

			if (tip.X < 0)
			{
				tip.X = 0;
			}
			if (tip.Y < 0)
			{
				tip.Y = 0;
			}
			if (tip.X >= Count)
			{
				tip.X = Count - 1;
			}
			if (tip.Y >= Count)
			{
				tip.Y = Count - 1;
			}
		}

		/// <summary>
		/// Converts the clamped tile into the unqualified Point2D type.
		/// </summary>
		public Point2D GetMapTipIndex(Vector2D field)
		{
			int tipX, tipY;
			this.GetMapTipIndex(out tipX, out tipY, field.X, field.Y);
			return new Point2D(tipX, tipY);
		}

		public umw.Point2D GetMapTipIndex(float fieldX, float fieldY)
		{
			int tipX, tipY;
			this.GetMapTipIndex(out tipX, out tipY, fieldX, fieldY);
			return new umw.Point2D(tipX, tipY);
		}

		/// <summary>
		/// Interface version: copies the umw point into the Point2D type that IMap declares.
		/// </summary>
		Point2D IMap.GetMapTipIndex(float fieldX, float fieldY)
		{
			var tPoint = this.GetMapTipIndex(fieldX, fieldY);
			return new Point2D(tPoint.X, tPoint.Y);
		}

		///<summary>視界内かどうか</summary>
		public bool BeSeen(IFaction faction, int tipX, int tipY) { return seenCount[faction.Team][tipX + (tipY * Count)] > 0; }
		///<summary>探索済みかどうか</summary>
		public bool BeOpened(IFaction faction, int tipX, int tipY) { return isOpened[faction.Team][tipX + (tipY * Count)]; }

		///<summary>高さを取得する</summary>
		public int GetHeight(int tipX, int tipY)
		{
			// An index past the end of the height array returns 0 instead of throwing.
			int tMapTip = tipX + (tipY * Count);
			if (tMapTip < height.Length)
			{
				return height[tMapTip];
			}
			else
			{
				return 0;
			}
		}

		///<summary>視界全開にする</summary>
		public void OpenAll(IFaction faction)
		{
			// Adds one to every seen counter instead of overwriting it, so the full view stacks on
			// top of the ChangeSight counts.
			for (int i = 0; i < seenCount[faction.Team].Count(); i++)
			{
				seenCount[faction.Team][i]++;
			}
			for (int i = 0; i < seenCount[faction.Team].Count(); i++)
			{
				isOpened[faction.Team][i] = true;
			}
		}

		///<summary>マップを読み込む</summary>
		public void Preload(string mapString, bool isExternal)
		{
			if (isExternal)
			{
				// External maps are looked up by key in the cache. First throws
				// InvalidOperationException when no entry matches.
				var path = Cache.ExternalMapInformations.Where(a => a.Key == mapString).First();
				PreloadUsingPath(path.Path, isExternal);
				return;
			}

			PreloadUsingPath(mapString, isExternal);
		}

		private void PreloadUsingPath(string path, bool isExternal)
		{
			// External paths are checked on the file system, internal ones through
			// umw.FileManager. A missing file raises LoadException in both cases.
			if (isExternal)
			{
				if (!File.Exists(path))
				{
					throw new LoadException("{0} が見つかりません。", path);
				}
			}
			else
			{
				if (!umw.FileManager.Exists(path))
				{
					throw new LoadException("{0} が見つかりません。", path);
				}
			}

			MapFile = new MapFile();
			mapFileLoader = MapFile.LoadEnumerable(path, null, isExternal, true).GetEnumerator();
			// Only the first step runs here. Name, Resources and UnselectableObstacles are read
			// right after it, and Load finishes the rest.
			mapFileLoader.MoveNext();

			Name = MapFile.Name;

			// Duplicates collapse to one parameter per kind: resources of kinds A, A and B give
			// two entries. A kind with no cached parameter whose FullName matches raises
			// LoadException naming the path and the kind.
			var resources = MapFile.Resources.Select(a => a.Kind).Distinct().ToArray();
			ResourceParameters = new ResourceParameterValue[resources.Length];
			for (int i = 0; i < ResourceParameters.Length; i++)
			{
				var tParam = Cache.ResourceParameterInstance.FirstOrDefault(r => r.FullName == resources[i]);
				if (tParam == null)
				{
					throw new LoadException("{0} : {1} が見つかりません。", path, resources[i]);
				}

				ResourceParameters[i] = new ResourceParameterValue(this, tParam.Create());
			}

			// Built the same way as the resource list: one entry per distinct kind, and
			// LoadException for an unknown kind.
			var unselectableObstacles = MapFile.UnselectableObstacles.Select(a => a.Kind).Distinct().ToArray();
			UnselectableParameters = new UnselectableObstacleParameterValue[unselectableObstacles.Length];
			for (int i = 0; i < UnselectableParameters.Length; i++)
			{
				var tParam = Cache.UnselectableObstacleParameterInstance.FirstOrDefault(r => r.FullName == unselectableObstacles[i]);
				if (tParam == null)
				{
					throw new LoadException("{0} : {1} が見つかりません。", path, unselectableObstacles[i]);
				}
				
				UnselectableParameters[i] = new UnselectableObstacleParameterValue(this, tParam.Create());
			}
		}

		// Layer を用いない版
		///<summary>m あたりの高さ</summary>
		public int GetLayerHeight(int x, int y) { return height[x + (y * Count)]; }

		///<summary>ロードします。</summary>
		public IEnumerable<object> Load()
		{
			// Load is an iterator, so nothing here runs until the caller enumerates it. The first
			// MoveNext runs up to the first yield, after the terrain is added to the scene.
			while (mapFileLoader.MoveNext()) { }

			Count = MapFile.Size;
			terrainObject = MapFile.Terrain;

			height = new int[Count * Count];
			var buffer = MapFile.Terrain.GetLayerHeights();

			// Heights must cover exactly Count × Count tiles, otherwise a plain Exception is
			// thrown.
			if (buffer.Length != (Count * Count)) throw new Exception();

			for (int i = 0; i < Count; i++)
			{
				for (int j = 0; j < Count; j++)
				{
					height[j + (i * Count)] = buffer[j + (i * Count)];
				}
			}

			// One row per faction, but other methods index these rows by Team, so every Team value
			// in play must be below the faction count.
			isOpened = new bool[World.Factions_.Length][];
			seenCount = new short[World.Factions_.Length][];
			for (int i = 0; i < World.Factions_.Length; i++)
			{
				isOpened[i] = new bool[Count * Count];
				seenCount[i] = new short[Count * Count];

				for (int j = 0; j < Count; j++)
				{
					for (int k = 0; k < Count; k++)
					{
						isOpened[i][k + (j * Count)] = false;
						seenCount[i][k + (j * Count)] = 0;
					}
				}
			}

			isSpecialArea = new int[Count * Count];
			for (int i = 0; i < Count * Count; i++)
			{
				isSpecialArea[i] = 0;
			}

			isSpecialAreaShown = new bool[World.Factions_.Length][];
			for (int i = 0; i < World.Factions_.Length; i++)
			{
				isSpecialAreaShown[i] = new bool[Count * Count];
				for (int j = 0; j < Count * Count; j++)
				{
					isSpecialAreaShown[i][j] = false;
				}
			}

			reconnaissanceCount = new short[World.Factions_.Length][];
			for (int i = 0; i < World.Factions_.Length; i++)
			{
				// The block grid is Count / 16 per side: Count 256 gives 16 × 16 = 256 counters
				// per row.
				int tLayerCount = Count / 16;
				reconnaissanceCount[i] = new short[tLayerCount * tLayerCount];

				for (int k = 0; k < tLayerCount; k++)
				{
					for (int l = 0; l < tLayerCount; l++)
					{
						reconnaissanceCount[i][l + (k * tLayerCount)] = 0;
					}
				}
			}

			// Parameter values load only after all tile arrays exist.
			foreach (var item in ResourceParameters)
			{
				item.Load();
			}

			foreach (var item in UnselectableParameters)
			{
				item.Load();
			}

			World.FieldScene.AddObject(terrainObject);
			// Each yield hands control back to the enumerating caller between loading stages.
			yield return null;

			// Height baking and render optimisation run after the terrain is in the scene. The
			// minimap is then sized from the faction count and Count.
			terrainObject.BakeHeight();

			terrainObject.OptimizeToRendering();

			World.MiniMap.Load(World.Factions_.Length, Count);

			yield return null;
		}

		/// <summary>
		/// Copies are made, so the caller's vectors are not changed even though they are passed by
		/// ref.
		/// </summary>
		public bool RayCastInField(ref umw.Vector3D from, ref umw.Vector3D to, out umw.Vector3D result)
		{
			var tFrom = from;
			var tTo = to;

			// The terrain's Y and Z are exchanged relative to the caller's space. From (10, 20, 5)
			// becomes (10, 5, 20), and the hit point is swapped back below.
			var tTemp = tFrom.Y;
			tFrom.Y = tFrom.Z;
			tFrom.Z = tTemp;

			tTemp = tTo.Y;
			tTo.Y = tTo.Z;
			tTo.Z = tTemp;

			var tResult = terrainObject.RayCast(ref tFrom, ref tTo, out result);

			tTemp = result.Y;
			result.Y = result.Z;
			result.Z = tTemp;

			return tResult;
		}

		public bool RayCastFromScreen(ref umw.Vector2D screenPos, out umw.Vector3D result)
		{
			return CommonUtl.RayCastFromScreen(terrainObject, ref screenPos, out result);
		}

		/// <summary>
		/// Converts the unqualified Vector2D to umw.Vector2D and reuses the overload above.
		/// </summary>
		public bool RayCastFromScreen(ref Vector2D screenPos, out umw.Vector3D result)
		{
			var pos = new umw.Vector2D(screenPos.X, screenPos.Y);
			return this.RayCastFromScreen(ref pos, out result);
		}

		public void SetCollisions()
		{
			// Each terrain collision position becomes a 32-unit keepout area. Whether it is a
			// layer-1 area or a full keepout depends on the tile's height level and its 3 × 3
			// neighbours.
			umw.Vector2D[] collisionPositions = terrainObject.GetCollisionPositions();
			foreach (umw.Vector2D p in collisionPositions)
			{
				// p = Vector2D(X座標, Y座標)
				int x = (int)(p.X / 32);
				int y = (int)(p.Y / 32);
				bool isNavigable = true;
				int left = Math.Max(0, x - 1);
				int top = Math.Max(0, y - 1);
				int right = Math.Min(Count - 1, x + 1);
				int bottom = Math.Min(Count - 1, y + 1);
				int heightLevel = GetHeight(x, y);
				switch (heightLevel)
				{
					case 0:	// 低地
						// The break leaves only the inner loop, but isNavigable stays false once
						// it is set.
						for (int k = top; k <= bottom; k++)
						{
							for (int l = left; l <= right; l++)
							{
								int aroundHeight = GetHeight(l, k);
								// Low ground is blocked next to any negative level or any water
								// (4).
								if ((aroundHeight < 0) || (aroundHeight == 4))
								{
									isNavigable = false;
									break;
								}
							}
						}
						break;
					case 2:	// 山岳
						for (int k = top; k <= bottom; k++)
						{
							for (int l = left; l <= right; l++)
							{
								int aroundHeight = GetHeight(l, k);
								// Mountain is blocked only next to a negative level.
								if ((aroundHeight < 0))
								{
									isNavigable = false;
									break;
								}
							}
						}
						break;
					case 4:	// 水場
						for (int k = top; k <= bottom; k++)
						{
							for (int l = left; l <= right; l++)
							{
								int aroundHeight = GetHeight(l, k);
								// Water is blocked next to any negative level or any low ground
								// (0).
								if ((aroundHeight < 0) || (aroundHeight == 0))
								{
									isNavigable = false;
									break;
								}
							}
						}
						break;
					default:
						// Other levels, such as 1 or 3, ignore their neighbours and are blocked
						// only when they are negative themselves.
						if (heightLevel < 0)
						{ // 走行不能な高度
							isNavigable = false;
						}
						break;
				}

				if (isNavigable)
				{
					World.ObstacleManager.CreateKeepoutAreaLayer1(p.X, p.Y, 32);
				}
				else
				{
					World.ObstacleManager.CreateKeepoutArea(p.X, p.Y, 32);
				}
			}
			// Maps under 256 tiles get a ground-and-sky keepout line, Count + 1 cells long, along
			// the bottom row y = Count and the right column x = Count. On a 128-tile map the line
			// sits at 128 * 32 + 16 = 4112, with cells from 16 to 4112.
			if (Count < 256)
			{
				for (int i = 0; i < Count + 1; i++)
				{
					World.ObstacleManager.CreateKeepoutArea(16 + (i * 32), (Count * 32) + 16, 32);
					World.ObstacleManager.CreateKeepoutAreaToSky(16 + (i * 32), (Count * 32) + 16, 32);
				}
				for (int i = 0; i < Count + 1; i++)
				{
					World.ObstacleManager.CreateKeepoutArea((Count * 32) + 16, 16 + (i * 32), 32);
					World.ObstacleManager.CreateKeepoutAreaToSky((Count * 32) + 16, 16 + (i * 32), 32);
				}
			}
		}

		public void SetFog()
		{
			// タイル数 * 32(TIP幅) * 16(上のブロックの長さ) = マップのフィールド座標

			if (MapFile.ShallowFog.Enabled)
			{
                ShallowFog = umw.GraphicsManager.CreateShallowFogObject3D();
                World.FieldScene.AddObject(ShallowFog);
				Texture texture = MapFile.ShallowFogTexture;
                ShallowFog.SetTexture(texture);
                // Each fog area is one 512-unit block. A position of (2, 3) becomes the rectangle
                // at (1024, 1536) with size 512 × 512.
                ShallowFog.Scale = new umw.Vector2D(32f * 16, 32f * 16);
                ShallowFog.Height = MapFile.ShallowFog.Height;
                ShallowFog.Density = MapFile.ShallowFog.Density;

				foreach (var item in MapFile.ShallowFog.Positions)
				{
                    ShallowFog.AddArea(new RectF(item.Item1 * (32f * 16), item.Item2 * (32f * 16), (32f * 16), (32f * 16)));
				}
			}
            
		}

		public void SetEffect()
		{
			// Kinds with no matching cached parameter, and paths that yield no effect, are skipped
			// without error.
			foreach (var item in MapFile.Effects)
			{
				EffectParameter tParam = null;
				var tScriptInfo = Cache.EffectParameterInstance.Where(a => a.FullName == item.Kind).FirstOrDefault();

				if (tScriptInfo != null)
				{
					tParam = tScriptInfo.Create();
					World.FieldScene.LoadEffect(tParam.EffectPath);
					var tEffect = World.FieldScene.GetEffect(tParam.EffectPath);
					if (tEffect != null)
					{
						var tPlayedEffect = World.FieldScene.PlayEffect(tEffect);
						World.EffectManager_.RegistUncontroledEffect(tPlayedEffect);

						// The terrain height at the effect's 2D point plus its offset gives the
						// vertical coordinate.
						var tHeightOnPoint = GetHeightOnPoint(item.Position.X, item.Position.Y);
						tHeightOnPoint += item.HeightOffset;

						// The arguments pass X, then Z, then Y, so the map's 2D Y becomes the
						// third axis, matching the swap in RayCastInField.
						tPlayedEffect.SetBaseSRT(item.Scale.X, item.Scale.Z, item.Scale.Y, item.Rotation.X, item.Rotation.Z, item.Rotation.Y, item.Position.X, tHeightOnPoint, item.Position.Y);
					}
				}
			}
		}

		///<summary>フィールドシーンに視界情報をセットする</summary>
		public void UpdateVision(int factionIndex, bool fullopened = false)
		{
			// All Open で行うときはこっち
			if (World.Factions_[factionIndex].AbleToSeeAllObjects || fullopened)
			{
				// The vision buffer is always 256 × 256 bytes, whatever Count is. This branch
				// fills it fully visible.
				byte[] bytes = new byte[256 * 256];
				for (int j = 0; j < 256 * 256; j++)
				{
					bytes[j] = 255;
				}
				// SetVision is bracketed by LockVision and UnlockVision here, and again at the
				// end.
				terrainObject.LockVision();
				terrainObject.SetVision(bytes);
				terrainObject.UnlockVision();
				return;
			}

			int indexTerrainData = World.Factions_[factionIndex].Team;
			// Unexplored tiles are 0, or 80 when the mission marks the map as already seen.
			byte halfDens = 0;
			if (World.Mission.HasMapSeen)
			{
				halfDens = 80;
			}

			// The buffer stride is 256, not Count. Seen tiles get 255, explored tiles 160, and all
			// others halfDens. On a 128-tile map, tile (5, 3) writes buffer index 5 + 768 = 773.
			byte[] buffer = new byte[256 * 256];
			for (int i = 0; i < Count; ++i)
			{
				for (int j = 0; j < Count; ++j)
				{
					int index_x = j;
					int index_y = i;
					if (seenCount[indexTerrainData][j + (i * Count)] > 0)
					{
						buffer[index_x + (index_y * 256)] = 255;
					}
					else if (isOpened[indexTerrainData][j + (i * Count)])
					{
						buffer[index_x + (index_y * 256)] = 160;
					}
					else
					{
						buffer[index_x + (index_y * 256)] = halfDens;
					}
				}
			}
			if (Count < 256)
			{
				// 一辺のみタイルの数が 256 未満。
				// で、未探索部分の描画欠如をさけるために、境界のカウント数をコピー。
				for (int i = 0; i < Count; ++i)
				{
					// On a 128-tile map, buffer row 128 copies tile row 127. The loop below fills
					// column 128 from column 127, and the corner is handled separately because
					// both loops stop before index Count.
					int index_x = i;
					int index_y = Count;
					int jcount = Count - 1;

					if (seenCount[indexTerrainData][i + (jcount * Count)] > 0)
					{
						buffer[index_x + (index_y * 256)] = 255;
					}
					else if (isOpened[indexTerrainData][i + (jcount * Count)])
					{
						buffer[index_x + (index_y * 256)] = 160;
					}
					else
					{
						buffer[index_x + (index_y * 256)] = halfDens;
					}
				}
				// 再指定
				for (int j = 0; j < Count; ++j)
				{
					int index_x = Count;
					int index_y = j;
					int icount = Count - 1;

					if (seenCount[indexTerrainData][icount + (j * Count)] > 0)
					{
						buffer[index_x + (index_y * 256)] = 255;
					}
					else if (isOpened[indexTerrainData][icount + (j * Count)])
					{
						buffer[index_x + (index_y * 256)] = 160;
					}
					else
					{
						buffer[index_x + (index_y * 256)] = halfDens;
					}
				}
				// 一辺のみ満たしていない。なので最後はこれが正解
				if (seenCount[indexTerrainData][(Count - 1) + ((Count - 1) * Count)] > 0)
				{
					buffer[Count + (Count * 256)] = 255;
				}
				else if (isOpened[indexTerrainData][(Count - 1) + ((Count - 1) * Count)])
				{
					buffer[Count + (Count * 256)] = 160;
				}
				else
				{
					buffer[Count + (Count * 256)] = halfDens;
				}
			}

			terrainObject.LockVision();
			terrainObject.SetVision(buffer);
			terrainObject.UnlockVision();
		}

		///<summary>
		///特殊エリアを表示する
		///更新しなければ永遠に更新されないので、一定のタイミングで更新すること
		///</summary>
		public unsafe void UpdateSpecialMaterial(int factionIndex)
		{
			// Only this team's display flags are written.
			int team = this.World.Factions_[factionIndex].Team;

			// 描画用にロック
			TextureLockInfo buffer = new TextureLockInfo();
			// The lock supplies a pixel pointer and a row pitch. Each tile is one byte at Pitch *
			// row + column, set to 255 when shown and 0 otherwise, and only the Count × Count
			// corner is written.
			terrainObject.LockSpecialMaterial(out buffer);
			for (int i = 0; i < Count; ++i)
			{
				for (int j = 0; j < Count; ++j)
				{
					// アドレス取得
					byte* address = (byte*)buffer.Pixels.ToPointer() + (buffer.Pitch * i) + j;

					if (isSpecialAreaShown[team][j + (i * Count)])
					{
						*address = 255;
					}
					else
					{
						*address = 0;
					}
				}
			}
			// アンロック
			terrainObject.UnlockSpecialMaterial();
		}

		///<summary>XY座標から高さを得る</summary>
		public float GetHeightOnPoint(float x, float y)
		{
			float tX = x;
			float tY = y;
			// Height is sampled from the terrain at field coordinates.
			return terrainObject.GetHeightOnPoint(tX, tY);
		}

		public void DrawMiniMap(int playerID)
		{
			// Reads World.Factions by playerID, not World.Factions_.
			IFaction tFaction = this.World.Factions[playerID];

			// Per-tile screen positions and colours prepared by World.MiniMap, indexed i + j *
			// Count with i as the X tile, the same layout BeSeen uses.
			int[] minimapx = this.World.MiniMap.minimapx;
			int[] minimapy = this.World.MiniMap.minimapy;
			uint[] seen = this.World.MiniMap.seen;
			uint[] open = this.World.MiniMap.open;
			uint[] unexplored = this.World.MiniMap.unexplored;

			// When the mission marks the map as seen, unexplored tiles use their own colour.
			// Otherwise they are filled with the constant 0xff000000.
			if (World.Mission.HasMapSeen)
			{
				// Maps over 240 tiles plot one point per tile. Smaller maps fill squares of 256 /
				// Count pixels: Count 128 gives 2, Count 100 gives 2, and Count 64 gives 4.
				if (Count > 240)
				{
					for (int i = 0; i < Count; i++)
					{
						for (int j = 0; j < Count; j++)
						{
							int index = i + (j * Count);
							if (BeSeen(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], seen[index]);
							}
							else if (BeOpened(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], open[index]);
							}
							else
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], unexplored[index]);
							}
						}
					}
				}
				else
				{
					int minimapTipSize = 256 / Count;

					for (int i = 0; i < Count; i++)
					{
						for (int j = 0; j < Count; j++)
						{
							int index = i + (j * Count);
							if (BeSeen(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), seen[index]);
							}
							else if (BeOpened(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), open[index]);
							}
							else
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), unexplored[index]);
							}
						}
					}
				}
			}
			else
			{
				if (Count > 240)
				{
					for (int i = 0; i < Count; i++)
					{
						for (int j = 0; j < Count; j++)
						{
							int index = i + (j * Count);
							if (BeSeen(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], seen[index]);
							}
							else if (BeOpened(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], open[index]);
							}
							else
							{
								this.World.UIScene.MiniMapInfo.FillPoint(minimapx[index], minimapy[index], 0xff000000);
							}
						}
					}
				}
				else
				{
					int minimapTipSize = 256 / Count;

					for (int i = 0; i < Count; i++)
					{
						for (int j = 0; j < Count; j++)
						{
							int index = i + (j * Count);
							if (BeSeen(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), seen[index]);
							}
							else if (BeOpened(tFaction, i, j))
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), open[index]);
							}
							else
							{
								this.World.UIScene.MiniMapInfo.FillRectangle(new RectI(minimapx[index], minimapy[index], minimapTipSize, minimapTipSize), 0xff000000);
							}
						}
					}
				}
			}
		}
	}
}
