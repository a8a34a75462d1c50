/*
 * Keeps every unit of the world in a slot list addressed by each unit's Index, with a lookup by
 * unique ID, per-faction per-kind linked lists that carry a cursor, and a linked list of active
 * orders. Create fills a slot, reusing freed indexes first, and maps the unique ID. Removal is
 * deferred: AddRemovingQueue queues the unit, and the next Update nulls its slot, frees the index,
 * drops the ID and unregisters it from its faction, while the unit's view-range controller is
 * removed only after passing through 60 delay slots. The SelectTarget, AttackMove and Patrol
 * methods resolve unique IDs to units, build order objects, attach them to the units and append
 * them to orders, which CheckOrders prunes and UpdatePath advances. Init must run before any
 * faction lookup, and SetMapTipCount before any grouped move, because those methods index the
 * faction dictionaries and use the divider that these create.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using umw;
using System.Reactive.Linq;
using Collision;


namespace thrts.Game
{
	class UnitManager : IUnitManager
	{
		/// <summary>
		/// Returns the same list that Draw clears and refills, so a caller holding it sees its
		/// contents change on the next Draw.
		/// </summary>
		public System.Collections.Generic.ICollection<Unit> DrawnUnits { get { return drawnUnits; } }

		/// <summary>
		/// Gives the raw slot list, including the null entries left by removed units.
		/// </summary>
		internal IList<Unit> UnitsInternal { get { return units; } }

		public World World { get; private set; }

		/// <summary>
		/// A unit's Index is its position in this list; a removed unit's slot becomes null until
		/// Create reuses it, so every loop here null-checks.
		/// </summary>
		private List<Unit> units = new List<Unit>();

		/// <summary>
		/// Units whose removal waits until the next Update, so a unit stays in every lookup for the
		/// rest of the current frame.
		/// </summary>
		private Queue<Unit> removingQueue = new Queue<Unit>();

		/// <summary>
		/// Freed slot indexes, handed out first-in first-out by Create; the slot list grows only
		/// when this queue is empty.
		/// </summary>
		private Queue<int> emptyIndex = new Queue<int>();

		/// <summary>
		/// Filled in Create and emptied per unit in Update; every lookup by unique ID in this class
		/// goes through it.
		/// </summary>
		private Dictionary<int, Unit> uniqueIDtoUnit = new Dictionary<int, Unit>();

		/// <summary>
		/// Faction index to kind ID to a linked list of units; the list's Current node is the
		/// cursor that GetNextUnitWithFactionIDAndKindID advances.
		/// </summary>
		private Dictionary<int, Dictionary<int, LinkedListHavingCurrentObjectInfo<Unit>>> factionToKindToUnits
			= new Dictionary<int, Dictionary<int, LinkedListHavingCurrentObjectInfo<Unit>>>();

		/// <summary>
		/// Per faction, the full type names of unique unit parameters registered through
		/// RegistToFaction.
		/// </summary>
		private Dictionary<int, HashSet<string>> factionIDtoUniqueUnitKindIDList
			= new Dictionary<int, HashSet<string>>();

		/// <summary>
		/// Orders still in play; an order object may be shared by several units, so it is stored
		/// once here however many units point at it.
		/// </summary>
		private LinkedList<UnitOrder> orders = new LinkedList<UnitOrder>();

		public UnitManager(World world)
		{
			this.World = world;

			// Sixty delay slots: new controllers go into the last slot and each Update moves every
			// slot down by one, so a controller added now has Remove called on the 60th Update
			// after that.
			removingViewRangeControllers = new List<ViewRangeController>[60];
			for (int i = 0; i < 60; i++)
			{
				removingViewRangeControllers[i] = new List<ViewRangeController>();
			}
		}

		public void Init(int factionCount)
		{
			// Keys run from 0 to factionCount-1; a second Init call throws, because Dictionary.Add
			// rejects keys that are already present.
			Enumerable.Range(0, factionCount).ForEach(a =>
				{
					factionToKindToUnits.Add(a, new Dictionary<int, LinkedListHavingCurrentObjectInfo<Unit>>());
				});

			Enumerable.Range(0, factionCount).ForEach(a =>
				{
					factionIDtoUniqueUnitKindIDList.Add(a, new HashSet<string>());
				});
		}

		// マップのチップの数がserver開始時になるまで設定されない
		public void SetMapTipCount(int count)
		{
			// The divider is sized by the map tip count and splits units into groups for
			// SelectTarget and AttackMove; before this call it is null.
			divider = new UnitGroupDivider(count);
		}

		public IEnumerable<IUnit> GetUnits(Func<IUnit, bool> predicate)
		{
			// Nulls and units that no longer exist are filtered out before the predicate, so the
			// predicate never receives null; the query is lazy and reads the slot list when it is
			// enumerated.
			return units.Where(a => a != null && a.Exists())
				.Where(predicate);
		}

		public Unit GetUnitWithUniqueID(int uniqueID)
		{
			// Throws KeyNotFoundException for an unknown ID; TryGetUnitWithUniqueID returns null
			// instead.
			return uniqueIDtoUnit[uniqueID];
		}

		public Unit TryGetUnitWithUniqueID(int uniqueID)
		{
			if (!uniqueIDtoUnit.ContainsKey(uniqueID))
			{
				return null;
			}
			else
			{
				return GetUnitWithUniqueID(uniqueID);
			}
		}

		public IEnumerable<Unit> GetUnitsWithFactionIDAndKindID(int factionID, int kindID)
		{
			// An unknown kind yields an empty sequence, but a faction index outside the Init range
			// throws.
			if (factionToKindToUnits[factionID].ContainsKey(kindID))
			{
				return factionToKindToUnits[factionID][kindID];
			}
			else
			{
				return Enumerable.Empty<Unit>();
			}
		}

		/// <summary>
		/// Moves the cursor forward one node and returns the unit there, so repeated calls cycle
		/// through the list. Example: with A, B, C and the cursor on C, Next is null, the cursor
		/// wraps to A and A is returned. Returns null when the kind has no list yet or the cursor
		/// is unset.
		/// </summary>
		public Unit GetNextUnitWithFactionIDAndKindID(int factionID, int kindID)
		{
			// キーがない。(いきなり手に入る建物等では有り得る。気を付けなければならない)
			if (!factionToKindToUnits[factionID].ContainsKey(kindID) ||
				factionToKindToUnits[factionID][kindID].Current == null)
			{
				return null;
			}
			// 現在地から1つ進んで、末尾なら先頭に戻る
			factionToKindToUnits[factionID][kindID].Current =
				factionToKindToUnits[factionID][kindID].Current.Next ??
				factionToKindToUnits[factionID][kindID].First;

			return factionToKindToUnits[factionID][kindID].Current.Value;
		}

		public IEnumerable<int> GetKindIDofUniqueUnitWithFactionID(int factionID)
		{
			// Converts each stored type name to a kind ID through the faction's GetUnitKindID.
			return factionIDtoUniqueUnitKindIDList[factionID].Select(this.World.Factions_[factionID].GetUnitKindID);
		}

		public IEnumerable<string> GetParameterNameofUniqueUnitWithFactionID(int factionID)
		{
			return factionIDtoUniqueUnitKindIDList[factionID];
		}

		internal void RegistCreatingUniqueUnit(int factionIndex, string name)
		{
			// The per-faction list is created on first use; it keeps duplicates, and
			// RemoveCreatingUniqueUnit removes one occurrence at a time.
			if (!creatingUniques.ContainsKey(factionIndex))
			{
				creatingUniques.Add(factionIndex, new List<string>());
			}
			creatingUniques[factionIndex].Add(name);
		}

		internal void RemoveCreatingUniqueUnit(int factionIndex, string name)
		{
			// Throws KeyNotFoundException for a faction that has never registered a unique unit
			// under production.
			creatingUniques[factionIndex].Remove(name);
		}

		/// <summary>
		/// 全てのユニットを取得する
		/// GetUnitsにAll条件を渡すよりは最大限効率的に動作すると思う
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Unit> GetAllUnits()
		{
			// Lazy like GetUnits, but with no predicate call for each unit.
			return units.Where(a => a != null && a.Exists());
		}

		/// <summary>
		/// ユニットのステータスを更新する処理を行う
		/// </summary>
		public void CalculateStatus()
		{
			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					// Passes true to each unit that still exists; null slots and vanished units
					// are skipped.
					unit.CalculateStatus(true);
				}
			}
		}

		public void CheckOrders()
		{
			// Drops each order whose IsValid is false; the next node is taken before Remove,
			// because a removed LinkedListNode no longer links to the list and its Next returns
			// null.
			LinkedListNode<UnitOrder> current = orders.First;
			while (current != null)
			{
				if (!current.Value.IsValid())
				{
					LinkedListNode<UnitOrder> next = current.Next;
					orders.Remove(current);
					current = next;
				}
				else
				{
					current = current.Next;
				}
			}
		}

		public void UpdatePath()
		{
			// Move orders update their paths first, with the argument 0, and each existing unit
			// updates its own path afterwards.
			foreach (UnitOrder order in orders)
			{
				if (order is UnitOrderMove)
				{
					(order as UnitOrderMove).UpdatePath(0);
				}
			}

			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					unit.UpdatePath();
				}
			}
		}

		public void UpdateDrawing()
		{
			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					unit.UpdateDrawing();
				}
			}
		}

		public void Draw()
		{
			// Only units whose Draw returns true are collected, so DrawnUnits holds this frame's
			// visible set.
			drawnUnits.Clear();

			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					if (unit.Draw())
					{
						drawnUnits.Add(unit);
					}
				}
			}
		}

		public void PauseAllUnits()
		{
			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					// Clears the update flag on each existing unit; ResumeAllUnits sets it back,
					// and units created in between are not touched.
					unit.IsUpdated = false;
				}
			}
		}

		public void ResumeAllUnits()
		{
			foreach (Unit unit in units)
			{
				if (unit != null && unit.Exists())
				{
					unit.IsUpdated = true;
				}
			}
		}

		List<ViewRangeController>[] removingViewRangeControllers;
		private UnitGroupDivider divider;
		private List<Unit> drawnUnits = new List<Unit>();
		/// <summary>
		/// Per faction, the names of unique parameters now being produced; DontUseInitCost reads
		/// it.
		/// </summary>
		private Dictionary<int, List<string>> creatingUniques = new Dictionary<int, List<string>>();

		public void Update()
		{
			// removingViewRangeControllers[i + 1]からremovingViewRangeControllers[i]に移動させて
			// 60フレーム分の遅延をセットする。

			foreach (ViewRangeController controller in removingViewRangeControllers[0])
			{
				// Slot 0 is processed before the shift, so its controllers are removed before the
				// slot is overwritten with the next slot's entries.
				controller.Remove();
			}

			{
				int i;
				// Moves each slot down by one, so slot i+1's entries move to slot i.
				for (i = 0; i < 59; i++)
				{
					removingViewRangeControllers[i].Clear();
					removingViewRangeControllers[i].AddRange(removingViewRangeControllers[i + 1]);
				}
				// The last slot is emptied so that controllers added after this Update start a
				// fresh 60-step wait.
				removingViewRangeControllers.Last().Clear();

				// For each queued unit: vanish it, drop its ID, unregister it from its faction,
				// null its slot and free the index for Create to reuse.
				foreach (Unit unit in removingQueue)
				{
					unit.BeVanished();
					uniqueIDtoUnit.Remove(unit.UniqueID);
					UnregistFromFaction(unit);
					units[unit.Index] = null;
					emptyIndex.Enqueue(unit.Index);
				}
				removingQueue.Clear();
			}
		}

		public void AddRemovingQueue(Unit unit)
		{
			// The unit leaves at the next Update, but its view-range controller waits in the last
			// delay slot, so it is removed 60 Update calls later.
			removingViewRangeControllers.Last().Add(unit.ViewRangeController);

			removingQueue.Enqueue(unit);
		}

		public void AddBulletHitViewRangeController(IFaction faction, Unit attacker)
		{
			// Creates a temporary view-range controller for the faction at the attacker's map tip
			// position with the argument 32; it goes into the last delay slot, so it is removed
			// after 60 Update calls.
			ViewRangeController controller = new ViewRangeController(this.World, faction, 32, attacker.MaptipPos, true);

			removingViewRangeControllers.Last().Add(controller);
		}

		public bool CanPutUnitOnArea(float x, float y, float radius, IFaction belongto, bool flying)
		{
			// Positions outside 0 to Map_.Count*32 on either axis are rejected, bounds included as
			// valid. Example: Map_.Count 64 accepts x = 2048 and rejects 2048.5.
			if (x < 0)
			{
				return false;
			}
			if (y < 0)
			{
				return false;
			}
			if (x > World.Map_.Count * 32)
			{
				return false;
			}
			if (y > World.Map_.Count * 32)
			{
				return false;
			}

			// The team fields are set to TeamAll, so objects of any team can block the spot; the
			// type mask and group values are passed to the collision test as they stand.
			var localCollAttr = new CollisionObjectAttribute()
			{
				TypeMask = 832,
				TypeGroup = 960,
				Team = Team.TeamAll,
				TeamMask = Team.TeamAll,
			};

			// Flying units are tested against the sky collision map, all others against the ground
			// map; any hit rejects the spot.
			if (flying)
			{
				if (World.FieldScene.CollisionMapSky.IsHitCircle(x, y, radius, ref localCollAttr))
				{
					return false;
				}
			}
			else
			{
				if (World.FieldScene.CollisionMap.IsHitCircle(x, y, radius, ref localCollAttr))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// ユニークユニットの生産に使用する必要が無いかを判定する
		/// 必要がない場合はtrueを必要がある場合はfalseを返します
		/// </summary>
		/// <param name="faction"></param>
		/// <param name="parameterName"></param>
		/// <returns></returns>
		public bool DontUseInitCost(IFaction faction, string parameterName)
		{
			// Returns true early for an unknown parameter, a non-unique one, or one with no
			// InitCosts. Returns false when the faction's first created unique is this parameter.
			// Otherwise, if any other name is being produced it returns true, else
			// HaveCreatedUniqueUnit. Example: no unique made yet, asking for A while B is in
			// production gives true; with only A in production it falls through and gives false.
			// The cast throws for an IFaction that is not a Faction.
			var _faction = (Faction)faction;
			var parameter = faction.GetUnitParameter(parameterName);
			if (parameter == null)
			{
				return true;
			}

			if (!parameter.IsUnique)
			{
				return true;
			}

			if (parameter.InitCosts == null)
			{
				return true;
			}

			if (_faction.HaveCreatedUniqueUnit && _faction.FirstCreateUniquUnitParam == parameter)
			{
				return false;
			}

			if (creatingUniques.ContainsKey(faction.Index))
			{
				var creatings = creatingUniques[faction.Index];
				if (creatings.Where(a => a != parameterName).Any())
				{
					return true;
				}
			}
			return _faction.HaveCreatedUniqueUnit;
		}

		public IUnit Create(UnitParameter parameter, float posX, float posY, IFaction belongto)
		{
			// Returns null for a null parameter, a reached cap or a blocked spot; only after these
			// checks is a slot taken.
			if (parameter == null)
			{
				return null;
			}
			// The full type name of the parameter is the key of the per-kind count that the cap
			// check uses.
			string kindID = parameter.GetType().FullName;
			bool flying = false;
			// Any MoveType with the Air bit set counts as flying, even if other bits are set as
			// well.
			if (((int)parameter.MoveType & (int)UnitParameter.UnitMoveType.Air) != 0)
			{
				flying = true;
			}

			var _belongto = (Faction)belongto;

			if (_belongto.UnitCountByKinds.ContainsKey(kindID))
			{
				// Example: MaximumExists 3 and a count of 3 returns null; a kind with no count
				// entry is not capped.
				if (_belongto.UnitCountByKinds[kindID] >= parameter.MaximumExists)
				{
					return null;
				}
			}

			if (!CanPutUnitOnArea(posX, posY, parameter.Radius, belongto, flying))
			{
				return null;
			}

			int id = 0;
			if (emptyIndex.Count > 0)
			{
				id = emptyIndex.Dequeue();
			}
			else
			{
				id = units.Count;
				// A null placeholder reserves the new slot until the unit is built with this
				// index.
				units.Add(null);
			}

			int uniqueID = World.GetUniqueID();

			var unit = new Unit(this.World, id, uniqueID, parameter, posX, posY, belongto);

			// Dictionary.Add throws if World.GetUniqueID ever returns an ID that is still mapped.
			uniqueIDtoUnit.Add(uniqueID, unit);
			units[id] = unit;

			// OnAppear runs after the unit is stored in both the slot list and the ID lookup.
			unit.Parameter.OnAppear(unit);

			return unit;
		}

		/// <summary>
		/// ユニットを生成直後に所属勢力のunits[unit.KindId]にユニットを登録する
		/// 重複登録はしないようにする
		/// </summary>
		/// <param name="unit"></param>
		internal void RegistToFaction(Unit unit)
		{
			// The kind list is created on demand, and the Contains check, a linear scan, keeps a
			// unit from being added twice.
			if (!factionToKindToUnits[unit.Faction.Index].ContainsKey(unit.KindID))
			{
				factionToKindToUnits[unit.Faction.Index].Add(unit.KindID, new LinkedListHavingCurrentObjectInfo<Unit>());
			}

			if (!factionToKindToUnits[unit.Faction.Index][unit.KindID].Contains(unit))
			{
				factionToKindToUnits[unit.Faction.Index][unit.KindID].AddLast(unit);
			}

			// The type name is added to a HashSet, so registering a second unit of the same unique
			// kind changes nothing.
			if (unit.Parameter.IsUnique)
			{
				factionIDtoUniqueUnitKindIDList[unit.Faction.Index].Add(unit.Parameter.GetType().FullName);
			}
		}

		/// <summary>
		/// ユニットを所属勢力のunitsから解除して
		/// 選択していた場合は選択解除する
		/// </summary>
		/// <param name="unit"></param>
		internal void UnregistFromFaction(Unit unit)
		{
			// Throws GameException when the faction or the kind list is missing. When the unit was
			// found and removed, the cursor moves to First if it was null, otherwise one node
			// forward, wrapping to First at the end.
			if (!factionToKindToUnits.ContainsKey(unit.Faction.Index))
			{
				throw new GameException(string.Format("{0}:{1}は存在しない勢力です",
					unit.Faction.Parameter.GetType().FullName,
					unit.Faction.Index));
			}
			if (!factionToKindToUnits[unit.Faction.Index].ContainsKey(unit.KindID))
			{
				throw new GameException(string.Format("{0}は{1}を含みません",
					unit.Faction.Parameter.GetType().FullName,
					unit.Parameter.GetType().FullName));
			}

			var _units = factionToKindToUnits[unit.Faction.Index][unit.KindID];

			bool hasRemoved = _units.Remove(unit);
			if (hasRemoved)
			{
				if (_units.Current == null)
				{
					_units.Current = _units.First;
				}
				else
				{
					_units.Current = _units.Current.Next ?? _units.First;
				}
			}

			if (unit.Parameter.IsUnique)
			{
				factionIDtoUniqueUnitKindIDList[unit.Faction.Index].Add(unit.Parameter.GetType().FullName);
			}

			//選択していたら解除
			// ビューのユニットリストから消す処理
			if (unit.Faction.Index == this.World.UIScene.ViewStatus.Faction.Index)
			{
				this.World.UIScene.ViewStatus.RemoveFromSelectedList(new Unit[] { unit });
			}
		}

		public IUnit Create(string parameter, IFaction faction, float posX, float posY, IFaction belongto)
		{
			// The parameter is looked up in faction but the unit is owned by belongto, which falls
			// back to faction when null.
			if (belongto == null)
			{
				belongto = faction;
			}

			var parameterInstance = faction.GetUnitParameter(parameter);
			return Create(parameterInstance, posX, posY, belongto);
		}

		public void SelectTarget(IEnumerable<int> uniqueID, Vector2D pos, bool isAppend)
		{
			IEnumerable<Unit> units;
			// Unknown IDs are dropped; the query is lazy, so lookups run whenever the overload
			// enumerates it.
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			SelectTarget(units, pos, isAppend);
		}

		public void ReleaseSelectedUnit(int buildUniqueIDs, IEnumerable<int> unitUniqueIDs)
		{
			var bID = buildUniqueIDs;
			Unit buildObj = null;
			buildObj = TryGetUnitWithUniqueID(bID);
			// Nothing happens when the building ID is unknown or the building no longer exists;
			// otherwise each unit ID is passed to its ReleaseSelectedUnit.
			if (buildObj != null && buildObj.Exists())
			{
				unitUniqueIDs.ForEach(buildObj.ReleaseSelectedUnit);
			}
		}

		//選択した中から、搭載されているものを全て解除
		public void ReleaseAllUnit(IEnumerable<int> buildIDs)
		{
			// Uses only the first value, as a slot index into units; an empty sequence makes First
			// throw InvalidOperationException.
			int bID = buildIDs.First();
			if (units[bID] != null && units[bID].Exists())
			{
				units[bID].ReleaseAllUnit();
			}
		}

		/// <summary>
		/// 座標をターゲットにする
		/// </summary>
		/// <param name="units"></param>
		/// <param name="pos"></param>
		/// <param name="isAppend"></param>
		public void SelectTarget(IEnumerable<IUnit> units, Vector2D pos, bool isAppend)
		{
			// Escaping units are dropped. Flying and landing units are grouped for the sky grid,
			// all others for the ground grid, and every group shares one destination. Each unit
			// gets its own move order with an offset from its group's centroid, so the group keeps
			// its shape. Example: units at (0,0) and (10,0) have centroid (5,0) and offsets (-5,0)
			// and (5,0).
			units = units.Where(a => !a.IsEscaping);

			var flyingUnits = units.Where(u => u.FlyingState == FlyingState.FLYING || u.FlyingState == FlyingState.LANDING).OfType<Unit>();
			var noFlyingUnits = units.Where(u => u.FlyingState != FlyingState.FLYING && u.FlyingState != FlyingState.LANDING).OfType<Unit>();

			// DividedUnits is read before the second DivideUnits call, because that call fills it
			// again for the ground units.
			divider.DivideUnits(World, flyingUnits);

			foreach (List<Unit> group in divider.DividedUnits)
			{
				// An empty group is skipped before the average is taken, which also avoids
				// dividing by a count of zero.
				if (group.Count() == 0)
				{
					continue;
				}

				umw.Vector2D ave = new umw.Vector2D();
				foreach (Unit unit in group)
				{
					ave.X += unit.Position.X;
					ave.Y += unit.Position.Y;
				}
				ave.X /= group.Count;
				ave.Y /= group.Count;

				foreach (Unit unit in group)
				{
					var __unit = unit;
					UnitOrderMove order = new UnitOrderMove(
						World.FieldScene.GridMapSky,
						new umw.Vector2D(pos.X, pos.Y),
						false);
					// The offset is the unit's position minus the group centroid.
					order.Offset = new umw.Vector2D(__unit.Position.X - ave.X, __unit.Position.Y - ave.Y);
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
					orders.AddLast(order);
				}
			}

			divider.DivideUnits(World, noFlyingUnits);
			foreach (List<Unit> group in divider.DividedUnits)
			{
				if (Enumerable.Count(group) == 0)
				{
					continue;
				}

				umw.Vector2D ave = new umw.Vector2D();
				foreach (Unit unit in group)
				{
					ave.X += unit.Position.X;
					ave.Y += unit.Position.Y;
				}
				ave.X /= group.Count;
				ave.Y /= group.Count;

				foreach (Unit unit in group)
				{
					var __unit = unit;
					// The same formation logic, planned on the ground grid.
					UnitOrderMove order = new UnitOrderMove(World.FieldScene.GridMap, new umw.Vector2D(pos.X, pos.Y), false);
					order.Offset = new umw.Vector2D(__unit.Position.X - ave.X, __unit.Position.Y - ave.Y);
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
					orders.AddLast(order);
				}
			}
		}

		public void SelectTarget(IEnumerable<int> uniqueID, IUnit target, bool isAppend)
		{
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			SelectTarget(units, target, isAppend);
		}

		public void SelectTarget(IEnumerable<IUnit> units, IUnit target, bool isAppend)
		{
			units = units.Where(a => !a.IsEscaping);
			// Count and First each enumerate the lazy sequence again, repeating the ID lookups.
			if (Enumerable.Count(units)==0)
			{
				return;
			}

			// Same team or not is decided by the first unit's faction only, and one shared order
			// covers the whole selection.
			if (World.IsSameTeam(Enumerable.First(units).Faction, target.Faction))
			{
				//同じ陣営
				if (((ITargetObject) target).IsStationableObject())
				{
					var order = new UnitOrderStation(target);
					foreach (IUnit unit in units){
						var __unit = unit as Unit;
						__unit.AddOrder(order, isAppend);
						order.AddUnit(__unit);
					}
					orders.AddLast(order);
				}
				else
				{
					//ターゲットに近づくだけ
					var order = new UnitOrderMove(target, false);
					foreach (IUnit unit in units)
					{
						var __unit = unit as Unit;
						__unit.AddOrder(order, isAppend);
						order.AddUnit(__unit);
					}
					orders.AddLast(order);
				}

			}
			else
			{
				//違う陣営
				var order = new UnitOrderAttack(target);
				foreach (IUnit unit in units)
				{
					var __unit = unit as Unit;
					__unit.AddOrder(order, isAppend);
					order.AddUnit(__unit);
				}
				orders.AddLast(order);
			}
		}

		public void SelectTarget(IEnumerable<int> uniqueID, IBuilding target, bool isAppend)
		{
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			SelectTarget(units, target, isAppend);
		}

		public void SelectTarget(IEnumerable<IUnit> units, IBuilding target, bool isAppend)
		{
			// Each unit picks its branch on its own, but units on the same branch share one order;
			// the orders are appended in a fixed sequence: move, build, attack, station.
			units = units.Where(a => !a.IsEscaping);
			UnitOrderMove order2 = null;
			UnitOrderBuild order3 = null;
			UnitOrderAttack order4 = null;
			UnitOrderStation order5 = null;

			foreach (IUnit unit in units)
			{
				var __unit = unit as Unit;
				if (World.IsSameTeam(__unit.Faction, target.Faction))
				{
					//同じ陣営
					if (!target.IsComplete && target.Faction == __unit.Faction && __unit.Parameter.BuildingsMade.Contains(target.Parameter.GetType().FullName))
					{
						//建造中のビル
						//建造可能ならば建造
						if (order3 == null)
						{
							// The build branch needs an incomplete building of the unit's own
							// faction, not just its team, whose type name is in the unit's
							// BuildingsMade.
							order3 = new UnitOrderBuild(target);
						}
						__unit.AddOrder(order3, isAppend);
						order3.AddUnit(__unit);
					}
					else if (((ITargetObject)target).IsStationableObject() && target.Faction == __unit.Faction)
					{
						//建物に近づいて待機(乗り降りする以外の目的のとき)
						if (order5 == null)
						{
							order5 = new UnitOrderStation(target);
						}
						__unit.AddOrder(order5, isAppend);
						order5.AddUnit(__unit);
					}
					else
					{
						//ターゲットに近づくだけ
						if (order2 == null)
						{
							order2 = new UnitOrderMove(target, false);
						}
						__unit.AddOrder(order2, isAppend);
						order2.AddUnit(__unit);
					}
				}
				else
				{
					//違う陣営
					if (order4 == null)
					{
						order4 = new UnitOrderAttack(target);
					}
					__unit.AddOrder(order4, isAppend);
					order4.AddUnit(__unit);
				}
			}

			if (order2 != null)
			{
				orders.AddLast(order2);
			}
			if (order3 != null)
			{
				orders.AddLast(order3);
			}
			if (order4 != null)
			{
				orders.AddLast(order4);
			}
			if (order5 != null)
			{
				orders.AddLast(order5);
			}
		}

		public void SelectTarget(IEnumerable<int> uniqueID, IResource target, bool isAppend)
		{
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			SelectTarget(units, target, isAppend);
		}

		public void SelectTarget(IEnumerable<IUnit> units, IResource target, bool isAppend)
		{
			units = units.Where(a => !a.IsEscaping);
			UnitOrderMove order2 = null;
			UnitOrderGetResource order3 = null;

			foreach (IUnit unit in units)
			{
				var __unit = unit as Unit;
				{
					// Units that can gather this resource type share one gathering order; the rest
					// share one plain move order.
					if ((__unit.Parameter.ResourcesGotten.Contains(target.ResourceType)))
					{
						//ワーカーで、取得可能リソースだったら取り行く
						if (order3 == null)
						{
							order3 = new UnitOrderGetResource(target);
						}
						__unit.AddOrder(order3, isAppend);
						order3.AddUnit(__unit);
					}
					else
					{
						//ターゲットに近づくだけ
						if (order2 == null)
						{
							order2 = new UnitOrderMove(target, false);
						}
						__unit.AddOrder(order2, isAppend);
						order2.AddUnit(__unit);
					}
				}
			}

			if (order2 != null)
			{
				orders.AddLast(order2);
			}
			if (order3 != null)
			{
				orders.AddLast(order3);
			}
		}

		/// <summary>
		/// ずっと攻撃する状態でユニットを移動させる
		/// </summary>
		/// <param name="uniqueID"></param>
		/// <param name="target"></param>
		/// <param name="isAppend"></param>
		public void AttackMove(IEnumerable<int> uniqueID, ITargetObject target, bool isAppend)
		{
			// One order per divider group with the flag set to true, and with no formation offset,
			// unlike the SelectTarget overload that takes a position. The target must be a Unit,
			// Building or Resource; any other type throws, but only when a non-empty group exists.
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);

			units = units.Where(a => !a.IsEscaping);

			var flyingUnits = units.Where(u => u.FlyingState == FlyingState.FLYING || u.FlyingState == FlyingState.LANDING).OfType<Unit>();
			var noFlyingUnits = units.Where(u => u.FlyingState != FlyingState.FLYING && u.FlyingState != FlyingState.LANDING).OfType<Unit>();

			divider.DivideUnits(World, flyingUnits);

			foreach (var group in divider.DividedUnits)
			{
				if (Enumerable.Count(group) == 0)
				{
					continue;
				}

				UnitOrderMove order = null;
				if (target is Unit)
				{
					order = new UnitOrderMove((Unit)target, true);
				}
				else if (target is Building)
				{
					order = new UnitOrderMove((Building)target, true);
				}
				else if (target is Resource)
				{
					order = new UnitOrderMove((Resource)target, true);
				}
				else
				{
					throw new Exception();
				}

				foreach (Unit unit in group)
				{
					var __unit = unit;
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
				}

				orders.AddLast(order);
			}

			divider.DivideUnits(World, noFlyingUnits);

			foreach (var group in divider.DividedUnits)
			{
				if (group.Count() == 0)
				{
					continue;
				}

				UnitOrderMove order = null;
				if (target is Unit)
				{
					order = new UnitOrderMove((Unit)target, true);
				}
				else if (target is Building)
				{
					order = new UnitOrderMove((Building)target, true);
				}
				else if (target is Resource)
				{
					order = new UnitOrderMove((Resource)target, true);
				}
				else
				{
					throw new Exception();
				}

				foreach (Unit unit in group)
				{
					var __unit = unit;
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
				}

				orders.AddLast(order);
			}
		}

		/// <summary>
		/// ずっと攻撃する状態でユニットを移動させる
		/// </summary>
		/// <param name="uniqueID"></param>
		/// <param name="pos"></param>
		/// <param name="isAppend"></param>
		public void AttackMove(IEnumerable<int> uniqueID, Vector2D pos, bool isAppend)
		{
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);

			units = units.Where(a => !a.IsEscaping);

			var flyingUnits = units.Where(u => u.FlyingState == FlyingState.FLYING || u.FlyingState == FlyingState.LANDING).OfType<Unit>();
			var noFlyingUnits = units.Where(u => u.FlyingState != FlyingState.FLYING && u.FlyingState != FlyingState.LANDING).OfType<Unit>();

			divider.DivideUnits(World, flyingUnits);

			foreach (var group in divider.DividedUnits)
			{
				if (Enumerable.Count(group) == 0)
				{
					continue;
				}

				// Flying groups path on the sky grid, ground groups on the ground grid, and both
				// head for the same point.
				UnitOrderMove order = new UnitOrderMove(World.FieldScene.GridMapSky, new umw.Vector2D(pos.X, pos.Y), true);

				foreach (Unit unit in group)
				{
					var __unit = unit;
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
				}
				orders.AddLast(order);
			}

			divider.DivideUnits(World, noFlyingUnits);

			foreach (var group in divider.DividedUnits)
			{
				if (group.Count() == 0)
				{
					continue;
				}

				UnitOrderMove order = new UnitOrderMove(World.FieldScene.GridMap, new umw.Vector2D(pos.X, pos.Y), true);

				foreach (Unit unit in group)
				{
					var __unit = unit;
					order.AddUnit(__unit);
					__unit.AddOrder(order, isAppend);
				}
				orders.AddLast(order);
			}
		}

		/// <summary>
		/// 指定した対象との往復をさせる
		/// </summary>
		/// <param name="uniqueID"></param>
		/// <param name="target"></param>
		/// <param name="isAppend"></param>
		public void Patrol(IEnumerable<int> uniqueID, ITargetObject target, bool isAppend)
		{
			// Each unit gets its own patrol order with two waypoints: its position at the time of
			// the call and the target.
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			foreach (Unit unit in units)
			{
				var __unit = unit;
				UnitOrderPatrol order = new UnitOrderPatrol();
				order.Targets.Add(new UnitOrderPatrol.Target(new umw.Vector2D(__unit.Position.X, __unit.Position.Y)));
				order.Targets.Add(new UnitOrderPatrol.Target(target));
				order.AddUnit(__unit);
				__unit.AddOrder(order, isAppend);
				orders.AddLast(order);
			}
		}

		public void Patrol(IEnumerable<int> uniqueID, Vector2D pos, bool isAppend)
		{
			IEnumerable<Unit> units;
			units = uniqueID.Select(uID =>
			{
				Unit obj = null;
				if (uniqueIDtoUnit.TryGetValue(uID, out obj))
				{
					return obj;
				}
				else
				{
					return null;
				}
			})
			.Where(a => a != null);
			foreach (Unit unit in units)
			{
				var __unit = unit;
				UnitOrderPatrol order = new UnitOrderPatrol();
				order.Targets.Add(new UnitOrderPatrol.Target(new umw.Vector2D(__unit.Position.X, __unit.Position.Y)));
				// Same as the target overload, with a fixed point as the second waypoint.
				order.Targets.Add(new UnitOrderPatrol.Target(new umw.Vector2D(pos.X, pos.Y)));
				order.AddUnit(__unit);
				__unit.AddOrder(order, isAppend);
				orders.AddLast(order);
			}
		}

		public void DrawMiniMap()
		{
			// Only nulls are skipped here; Exists is not checked, unlike in the other per-frame
			// loops.
			for (int i = 0; i < units.Count; i++)
			{
				if (units[i] != null)
				{
					units[i].DrawMiniMap();
				}
			}
		}

		/// <summary>
		/// 全てのユニットを消滅させる
		/// </summary>
		public void Dispose()
		{
			// Vanishes each unit still in a slot but leaves the lists, lookups and queues as they
			// are.
			foreach (var unit in units)
			{
				if (unit != null)
				{
					unit.BeVanished();
				}
			}
		}
	}
}
