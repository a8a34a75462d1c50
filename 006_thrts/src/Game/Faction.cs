/*
 * Holds one player's side of a match: resources, supply, team bitmasks, unit and building counts,
 * and the unit, building and bullet parameter tables, keyed by each parameter's full type name.
 * Setup runs in two steps. Preload looks up parameter types in Script.Cache, fills the tables and
 * registers shared effects on the World. Load is then enumerated to finish each entry and yields
 * between entries. During play, Update ticks temporary vision sites and the surrender countdown,
 * and OnUpdated rebuilds the NeetFarmer and NeetSoldire queries. Spell managers are shared by
 * every unit whose parameter has the same class.
 */
#define NOUSE_VERYVERYHUGENUMBER_INVALIDFACTION
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using umw;
using thrts.Script;
using System.Collections;
using Collision;

namespace thrts.Game
{
    using NeetfarmerEnumerable = IEnumerable<Unit>;
    using SoldireEnumerable = IEnumerable<Unit>;

    class Faction : IFaction
    {
        /// <summary>
        /// ネートファーマーの集合
        /// </summary>
        public NeetfarmerEnumerable NeetFarmer { get; private set; }
        /// <summary>
        /// Returns the same lazy query typed as IUnit; it stays null until OnUpdated has run once.
        /// </summary>
        IEnumerable<IUnit> IFaction.NeetFarmer { get { return NeetFarmer; } }
       
        /// <summary>
        /// ネートソルジャーの集合
        /// </summary>
        public SoldireEnumerable NeetSoldire { get; private set; }
        IEnumerable<IUnit> IFaction.NeetSoldire { get { return NeetSoldire; } }

        public FactionStatus FactionStatus { get; private set; }

        /// <summary>
        /// 種族のパラメータインスタンス
        /// </summary>
        public FactionParameter Parameter { get; private set; }
        /// <summary>
        /// 入っているワールドのインスタンス
        /// </summary>
        public World World_ { get; private set; }
        public IWorld World { get { return World_; } }
        /// <summary>
        /// 種族の状態
        /// </summary>
        public FactionState State { get; set; }
        /// <summary>
        /// 種族にアタッチされたプレイヤー名
        /// </summary>
        public string PlayerName { get; set; }
        public int NetworkUserID { get; set; }

        public bool IsNeutral { get; set; }

        public bool IsHuman { get; set; }

        public bool DoesNotLose { get; set; }

        public Dictionary<string, object> UserValues { get; set; }
      
        /// <summary>
        /// 種族のインデックス
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// 種族の色
        /// </summary>
        public umw.Color Color { get; private set; }
        /// <summary>
        /// Builds a fresh Color from the stored channels on each read, so a caller that edits the
        /// result does not touch the faction's own color.
        /// </summary>
        Color IFaction.Color { get { return new Color(Color.R, Color.G, Color.B, Color.A); } }
        /// <summary>
        /// 種族の名称
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// ランダムな存在かどうか
        /// </summary>
        public bool IsRandom { get; private set; }

        private CollisionObject[] collisionObjects = new CollisionObject[256];

        /// <summary>
        /// 全体爆撃
        /// </summary>
        public Bomb[] Bombs { get; private set; }
        IBomb[] IFaction.Bombs { get { return Bombs; } }

        /// <summary>
        /// Four resource slots, index 0 to 3. Every accessor below ignores or returns 0 for an
        /// index outside that range.
        /// </summary>
        private int[] resources = new int[4];
        internal int ActualMaxSupply { get; set; }
        public int Supply
        {
            get
            {
                // Clamps the raw supply to between 0 and the faction's MaxSupply, or to 100 before
                // Preload has set Parameter. For example, with ActualMaxSupply 230 and MaxSupply
                // 200 the result is 200; with -5 it is 0.
                return Parameter != null ? Math.Min(Parameter.MaxSupply, Math.Max(ActualMaxSupply, 0)) : Math.Min(100, Math.Max(ActualMaxSupply, 0));
            }
        }
        public int Population { get; set; }
        /// <summary>
        /// Nothing floors this at zero, so it goes negative when Population exceeds Supply: Supply
        /// 20 with Population 26 gives -6.
        /// </summary>
        public int FreeSupply { get { return Supply - Population; } }
        public int UnitCount { get; set; }
        /// <summary>
        /// Counts per unit kind name. IsSatisfyUnits treats a missing key the same as a zero count.
        /// </summary>
        public Dictionary<string, int> UnitCountByKinds { get; private set; }
        public int BuildingCount { get; set; }
        public int BuildingPlannedCount { get; set; }
        /// <summary>
        /// Counts per building kind name. IsSatisfyBuildings needs a count above zero for each
        /// required kind.
        /// </summary>
        public Dictionary<string, int> BuildingCountByKinds { get; private set; }
        private int team;
        public int Team
        {
            get
            {
                return team;
            }
            set
            {
                team = value;
                // Turns the team number into a one-bit mask: team 2 gives 1 << 2 = 4, and
                // TeamOthers is TeamAll with that bit cleared. C# masks an int shift count to its
                // low five bits, so team 33 would give the same mask as team 1.
                TeamFriend = (Team)(1 << team);
                TeamOthers = Collision.Team.TeamAll ^ TeamFriend;
            }
        }

        /// <summary>
        /// Kind IDs of units made at least once this game; the HashSet keeps each ID once.
        /// </summary>
        private HashSet<int> createdOnceListForGame;
        public IEnumerable<int> CreatedOnceSequenceForGame { get { return createdOnceListForGame; } }

        public bool HaveCreatedUniqueUnit { get; private set; }
        public UnitParameter FirstCreateUniquUnitParam { get; private set; }

        /// <summary>
        /// int.MaxValue means no surrender is pending. Any other value is counted down by Update.
        /// </summary>
        internal int SurrenderTime = int.MaxValue;

        /// <summary>
        /// Unit parameter entries keyed by the parameter instance's full type name;
        /// Preload(UnitParameter) throws on a second entry with the same key.
        /// </summary>
        private Dictionary<string, UnitParameterValue> unitParameters = new Dictionary<string, UnitParameterValue>();
        private Dictionary<string, int> shortcutKeywordAndKindIDOnUnit = new Dictionary<string, int>();
        private Dictionary<string, BuildingParameterValue> buildingParameters = new Dictionary<string, BuildingParameterValue>();
        private Dictionary<string, int> shortcutKeywordAndKindIDOnBuilding = new Dictionary<string, int>();
        private Dictionary<string, BulletParameterValue> bulletParameters = new Dictionary<string, BulletParameterValue>();
        private List<FactionSite> factionSites = new List<FactionSite>();
        /// <summary>
        /// One spell manager per unit parameter class, keyed by its full type name and shared by
        /// every unit of that class. Load and GetSpellManager both fill it.
        /// </summary>
        public Dictionary<string, SpellManager<Unit, IUnit>> unitSpellManagers = new Dictionary<string, SpellManager<Unit, IUnit>>();

        public bool AbleToSeeAllObjects { get; set; }
        public Team TeamFriend { get; private set; }
        public Team TeamOthers { get; private set; }

        public int MilitaryPower { get; private set; }
        /// <summary>
        /// MilitaryPower has no bounds; IncMilitaryPower and DecMilitaryPower must be kept in pairs
        /// by callers for the value to stay meaningful.
        /// </summary>
        public void IncMilitaryPower(int value)
        {
            MilitaryPower += value;
        }
        public void DecMilitaryPower(int value)
        {
            MilitaryPower -= value;
        }
        

        public TechnologyManager TechnologyManager = new TechnologyManager();

        /// <summary>
        /// GetUnitKindID throws KeyNotFoundException when the name was never preloaded, so only
        /// loaded kind names may be passed.
        /// </summary>
        public bool IsCreatedUnitOnceForGame(string parameterName)
        {
            return createdOnceListForGame.Contains(GetUnitKindID(parameterName));
        }

        /// <summary>
        /// Parameter, Name and Color stay unset until Preload runs, and the three Bombs slots stay
        /// null until Preload(bomb, index) fills them.
        /// </summary>
        public Faction(int index, World world)
        {
            Index = index;
            PlayerName = string.Empty;
            World_ = world;
            State = FactionState.Normal;
            point = new PointMessage(world);
            ActualMaxSupply = 0;
            UnitCountByKinds = new Dictionary<string, int>();
            BuildingCountByKinds = new Dictionary<string, int>();
            FactionStatus = new FactionStatus(this);
            createdOnceListForGame = new HashSet<int>();
            FirstCreateUniquUnitParam = null;
            IsNeutral = false;
            AbleToSeeAllObjects = false;
            DoesNotLose = false;
            UserValues = new Dictionary<string, object>();
            Bombs = new Bomb[3];
        }

        /// <summary>
        /// Plain multipliers that start at 1.
        /// </summary>
        public int WorkSpeed = 1;
        public int CoolDownSpeed = 1;

        public static void StaticInit()
        {
        }

        /// <summary>
        /// 種族のパラメータ再読みこみ時に呼び出される
        /// </summary>
        public void ReloadParameters()
        {
            // 種族に属する各ユニットにパラメータ変更を適応させる
            foreach (var unit in World_.UnitManager_.UnitsInternal)
            {
                // The manager list can hold empty slots and dead entries, and it also holds other
                // factions' units, so all three are skipped.
                if (unit == null)
                {
                    continue;
                }
                if (!unit.Exists())
                {
                    continue;
                }
                if (unit.Faction_ != this)
                {
                    continue;
                }
                // Passing the unit's own current parameter back into SetParameter re-runs whatever
                // the unit derives from it, after the parameter values have been reloaded.
                unit.SetParameter(unit.Parameter);
            }

            // 種族に属する各建物にパラメータ変更を適応させる
            foreach (var building in World_.BuildingManager_.BuildingsInternal)
            {
                if (building == null)
                {
                    continue;
                }
                if (!building.Exists())
                {
                    continue;
                }
                if (building.Faction_ != this)
                {
                    continue;
                }
                // Same reapply step for buildings of this faction.
                building.SetParameter(building.Parameter);
            }
        }

        /// <summary>
        /// 見ての通り
        /// </summary>
        public void Win()
        {
            State = FactionState.Win;
        }
        /// <summary>
        /// 見ての(ry
        /// </summary>
        public void Lose()
        {
            State = FactionState.Lose;
        }

        public int GetResource(int index)
        {
            if (0 <= index && index < resources.Length)
            {
                // A bad index and an empty slot both read as 0, so a caller cannot tell them
                // apart.
                return resources[index];
            }
            return 0;
        }

        public void SetResource(int index, int value)
        {
            if (0 > index || index >= resources.Length)
            {
                return;
            }
            // Out-of-range writes are dropped silently.
            resources[index] = value;
        }

        public void IncResource(int index, int value)
        {
            if (0 > index || index >= resources.Length)
            {
                return;
            }
            // Nothing caps or checks the new total here.
            resources[index] += value;
        }

        public void DecResource(int index, int value)
        {
            if (0 > index || index >= resources.Length)
            {
                return;
            }
            // No floor is applied, so a resource can go below zero if callers do not check first.
            resources[index] -= value;
        }
      

        public void MoveScreenPosition(Vector2D position)
        {
            // Forwards to FactionStatus, which owns the screen position that Preload initialises.
            FactionStatus.MoveScreenPosition(position);
        }

        public SpellManager<Unit, IUnit> GetSpellManager(Unit unit)
        {
            // The manager is chosen by the unit parameter's class name, so every unit of one class
            // shares spells and spell levels.
            string className = unit.Parameter.GetType().FullName;
            SpellManager<Unit, IUnit> manager = null;
            unitSpellManagers.TryGetValue(className, out manager);
            if (manager == null)
            {
                // TryGetValue also gives null when the key is present with a null value. That
                // entry is removed first so the Add below does not throw a duplicate-key
                // exception.
                if (unitSpellManagers.ContainsKey(className))
                {
                    unitSpellManagers.Remove(className);
                }
                manager = new SpellManager<Unit, IUnit>(this);
                // Null spell slots in the parameter are skipped when the manager is built.
                unit.Parameter.SpellParams.Where(a => a != null).ForEach(a =>
                {
                    manager.AppendSpell(new Spell<IUnit>(a));
                });
                unitSpellManagers.Add(className, manager);
            }
            // Each call registers the unit as a holder of the shared manager, whether the manager
            // was just made or already existed.
            unitSpellManagers[className].AppendHolder(unit);

            return unitSpellManagers[className];
        }

        public IEnumerable<ISpell> GetSpellWithName(string className)
        {
            // Lazy, so it reflects the managers present when enumerated. It matches spells by
            // their parameter's full class name across all unit classes.
            return unitSpellManagers.Values.SelectMany(a => a.Spells.Values.Where(__ => __.Parameter.GetType().FullName == className));
        }

        /// <summary>
        /// 引数に指定した名前と同じクラス名を持つパラメータのスペルのレベルを上げる
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public bool LvUpSpellWithName(string className, int inc = 1)
        {
            string name = string.Empty;
            // The assignment inside Any sets name to the matching spell's Name only when the class
            // matches. Because c is deferred, this runs as each manager is reached, so name holds
            // that manager's spell name when the loop body runs.
            var c = unitSpellManagers.Values.Where(a => a.Spells.Values.Any(__ => __.Parameter.GetType().FullName == className && (name = __.Parameter.Name) != null));
            bool ans = false;
            foreach (var sm in c)
            {
                bool unitLeveledUp = false;
                // Levels the spell on each unit that holds this manager; the || keeps every call
                // running even after one has returned true.
                foreach (var a in World_.UnitManager_.GetAllUnits().Where(a => a.SpellManager == sm))
                {
                    unitLeveledUp = a.LvUpSpellWithName(name, inc) || unitLeveledUp;
                }
                // When no holding unit reported a level-up, for example when no living unit uses
                // this manager, the manager itself is levelled so the level is still raised.
                if (!unitLeveledUp)
                {
                    sm.LevelUpWithName(name, inc);
                }
                ans = ans || unitLeveledUp;
            }
            // Returns true only if some unit reported a level-up; when no manager has the spell
            // the result is false.
            return c.Count() > 0 ? ans : false;
        }

        public string AddpendTechnology(ITargetObject obj, TechnologyParameter<ITargetObject> param)
        {
            return TechnologyManager.AddTechnology(param, obj);
        }

        /// <summary>
        /// With isTeched, each name must be a researched kind in TechedKinds. Otherwise it is
        /// enough that a technology whose parameter class has that full name exists in the manager.
        /// An empty array passes, as All on no items is true.
        /// </summary>
        public bool IsSatisfyTechnologies(string[] requires, bool isTeched = true)
        {
            if (isTeched)
            {
                return requires.All(a => TechnologyManager.TechedKinds.ContainsKey(a));
            }
            return requires.All(_ => TechnologyManager.Technologies.Values.Any(__ => __.Parameter.GetType().FullName == _));
        }

        public bool IsSatisfyTechnologies(ITargetObject target, string[] requires, bool isTeched = true)
        {
            if (target == null)
            {
                return IsSatisfyTechnologies(requires, isTeched);
            }
            // Technologies flagged DoesOnlyTarget count only when their holder has the target's
            // UniqueID; all others count for any target.
            var technologies = TechnologyManager.Technologies.Values.Where(a => a != null && (!a.Parameter.DoesOnlyTarget || (a.Holder != null && a.Holder.UniqueID == target.UniqueID))).Select(__ => __.Parameter.GetType().FullName);
            if (isTeched)
            {
                // For a specific target, the researched kind must exist, be non-null, and list
                // this target's UniqueID.
                return requires.All(a => TechnologyManager.TechedKinds.ContainsKey(a) && TechnologyManager.TechedKinds[a] != null && TechnologyManager.TechedKinds[a].Contains(target.UniqueID));
            }
            return requires.All(a => technologies.Contains(a));
        }

        public bool IsSatisfyBuildings(string[] requires)
        {
            // Every required building kind needs a live count above zero; an empty array passes.
            return requires.All(a => BuildingCountByKinds.ContainsKey(a) && BuildingCountByKinds[a] > 0);
        }

        public bool IsSatisfyUnits(string[] requires, bool createdOnly = true)
        {
            // A null or empty requirement list counts as met.
            if (requires == null || requires.IsEmpty())
            {
                return true;
            }
            bool ans = requires.All(a => UnitCountByKinds.ContainsKey(a) && UnitCountByKinds[a] > 0);
            if (!createdOnly)
            {
                // When queued production also counts, the check passes if any of this faction's
                // buildings has a queued item whose name equals any one of the required names.
                ans = ans ||
                      World_.BuildingManager_.GetBuildings((a => this == a.Faction))
                          .OfType<Building>()
                          .Any(a => a.QueueCollection.Any(__ => requires.Any(name => __.Name == name)));
            }
            return ans;
        }

        private void PreloadBullet(string name, string from)
        {
            // Bullets are keyed per faction, so a bullet used by several unit or building kinds is
            // created once.
            if (bulletParameters.ContainsKey(name))
            {
                return;
            }
            var info = Script.Cache.BulletParameterInstance.FirstOrDefault(u => u.FullName == name);
            if (info == null)
            {
                // The message names the faction, the owning parameter that referenced the bullet,
                // and the missing name.
                throw new LoadException("{0} : {1} : {2} が見つかりません。", Parameter.Name, from, name);
            }
            var param = info.Create();
            // The key is the created instance's full type name, which is the key the getters below
            // use.
            bulletParameters.Add(((object)param).GetType().FullName, new BulletParameterValue(param, this));
        }

        private void PreloadTextureEffect(string name, string from)
        {
            // Texture effects live on the World and are shared by all factions, so the first
            // faction to preload a name creates it and later ones skip it.
            if (((World) World).TextureEffectParameters.ContainsKey(name))
            {
                return;
            }
            var info = Script.Cache.TextureEffectParameterInstance.FirstOrDefault(u => u.FullName == name);
            if (info == null)
            {
                throw new LoadException("{0} : {1}: {2} が見つかりません。", Parameter.Name, from, name);
            }
            var param = info.Create();
            ((World) World).TextureEffectParameters.Add(((object)param).GetType().FullName, new TextureEffectParameterValue(param));
        }

        private void PreloadModelEffect(string name, string from)
        {
            // Model effects use the same shared World table and first-preloader rule.
            if (((World) World).ModelEffectParameters.ContainsKey(name))
            {
                return;
            }
            var info = Script.Cache.ModelEffectParameterInstance.FirstOrDefault(u => u.FullName == name);
            if (info == null)
            {
                throw new LoadException("{0} : {1}: {2} が見つかりません。", Parameter.Name, from, name);
            }
            var param = info.Create();
            ((World) World).ModelEffectParameters.Add(((object)param).GetType().FullName, new ModelEffectParameterValue(param));
        }

        private void PreloadEffect(string name, string from)
        {
            // General effects are shared on the World too. The EffectParameterValue is built with
            // the faction that preloaded the effect first.
            if (((World) World).EffectParameters.ContainsKey(name))
            {
                return;
            }
            var info = Script.Cache.EffectParameterInstance.FirstOrDefault(u => u.FullName == name);
            if (info == null)
            {
                throw new LoadException("{0} : {1}: {2} が見つかりません。", Parameter.Name, from, name);
            }
            var param = info.Create();
            ((World) World).EffectParameters.Add(((object)param).GetType().FullName, new EffectParameterValue(param, this));
        }

        private void PreloadSoundEffect(string name, string from)
        {
            // Sound effects use the same shared World table and skip rule.
            if (((World) World).SoundEffectParameters.ContainsKey(name))
            {
                return;
            }
            var info = Script.Cache.SoundEffectParameterInstance.FirstOrDefault(u => u.FullName == name);
            if (info == null)
            {
                throw new LoadException("{0} : {1}: {2} が見つかりません。", Parameter.Name, from, name);
            }
            var param = info.Create();
            ((World) World).SoundEffectParameters.Add(((object)param).GetType().FullName, new SoundEffectParameterValue(param));
        }

        //get or set
        public UnitParameter GetUnitParameter(string name)
        {
            UnitParameterValue value = null;
            // Unlike the other getters, a missing name here throws GameException with the name
            // rather than KeyNotFoundException.
            if (unitParameters.TryGetValue(name, out value))
            {
                return value.Parameter;
            }
            throw new GameException(string.Format("{0} が見つかりません。", name));
        }

        public int GetUnitKindID(string name)
        {
            // Throws KeyNotFoundException for a name that was never preloaded. The same holds for
            // the other dictionary getters down to GetBulletParameter.
            return unitParameters[name].UnitKindID;
        }

        public bool ContainsUnitgKind(string name)
        {
            return unitParameters.ContainsKey(name);
        }

        public int GetUnitKindIDWithShortcutKeyword(string keyword)
        {
            // Keywords are added only for parameters with a non-empty ShortcutKeyword;
            // ExistSelectUnitShortcutkeyword should be checked first.
            return shortcutKeywordAndKindIDOnUnit[keyword];
        }

        public bool ExistSelectUnitShortcutkeyword(string keyword)
        {
            return shortcutKeywordAndKindIDOnUnit.ContainsKey(keyword);
        }

        public IDictionary<Tuple<int, int>, UserButtonParameterHolder<IUnit>> GetUnitButtonParameter(string unitParameterName)
        {
            return unitParameters[unitParameterName].ButtonParameter;
        }

        public void ChangeUnitButtonParameter(string name, ButtonParameterHolder<IUnit> target, ButtonParameterHolder<IUnit> newButtonParameter)
        {
            unitParameters[name].ChangeButtonParameter(target, newButtonParameter);
        }

        public bool GetUnitButtonVisible(string name, ButtonParameterHolder<IUnit> target)
        {
            return unitParameters[name].GetButtonVisible(target);
        }

        public void SetUnitButtonVisible(string name, ButtonParameterHolder<IUnit> target, bool visible)
        {
            unitParameters[name].SetButtonVisible(target, visible);
        }

        public IRunableButton<IUnit> GetUnitSpellButtonParameter(string unitParameterName, SpellButtonKey spellButtonKey)
        {
            return unitParameters[unitParameterName].SpellButtonParameter[spellButtonKey];
        }

        public UserButtonParameter<IUnit> GetUnitSelectButtonParameter(string unitParameterName)
        {
            return unitParameters[unitParameterName].SelectButtonParameter;
        }

        public UserButtonParameter<IUnit> GetNeetFarmerButtonParameter(string unitParameterName)
        {
            return unitParameters[unitParameterName].NeetFarmerButtonParameter;
        }

        public UserButtonParameter<IUnit> GetStayButtonParameter(string unitParameterName)
        {
            return unitParameters[unitParameterName].StayButtonParameter;
        }

        public IDictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> GetBuildingButtonParameter(string buildingParameterName)
        {
            // When any button is marked IsLocal, a new button set is built on every call, so
            // per-building state is not shared; otherwise the one shared set is returned.
            if (buildingParameters[buildingParameterName].Parameter.ButtonParams.Any(a => a.IsLocal))
            {
                return buildingParameters[buildingParameterName].GetNewButtonParameters();
            }
            return buildingParameters[buildingParameterName].ButtonParameter;
        }

        public void ChangeBuildingButtonParameter(string name, ButtonParameterHolder<IBuilding> target, ButtonParameterHolder<IBuilding> newButtonParameter)
        {
            buildingParameters[name].ChangeButtonParameter(target, newButtonParameter);
        }

        public bool GetBuildingButtonVisible(string name, ButtonParameterHolder<IBuilding> target)
        {
            return buildingParameters[name].GetButtonVisible(target);
        }

        public void SetBuildingButtonVisible(string name, ButtonParameterHolder<IBuilding> target, bool visible)
        {
            buildingParameters[name].SetButtonVisible(target, visible);
        }

        public IRunableButton<IBuilding> GetBuildingSpellButtonParameter(string buildingParameterName, SpellButtonKey spellButtonKey)
        {
            return buildingParameters[buildingParameterName].SpellButtonParameter[spellButtonKey];
        }

        public UserButtonParameter<IBuilding> GetBuildingSelectButtonParameter(string buildingParameterName)
        {
            return buildingParameters[buildingParameterName].SelectButtonParameter;
        }

        public BuildingParameter GetBuildingParameter(string name)
        {
            return buildingParameters[name].Parameter;
        }

        public int GetBuildingKindID(string name)
        {
            return buildingParameters[name].BuildingKindID;
        }

        public bool ContainsBuildingKind(string name)
        {
            return buildingParameters.ContainsKey(name);
        }

        public int GetBuildingKindIDWithShortcutKeyword(string keyword)
        {
            return shortcutKeywordAndKindIDOnBuilding[keyword];
        }

        public bool ExistSelectBuildingShortcutkeyword(string keyword)
        {
            return shortcutKeywordAndKindIDOnBuilding.ContainsKey(keyword);
        }

        public BulletParameterValue GetBulletParameterValue(string name)
        {
            return bulletParameters[name];
        }

        public BulletParameter GetBulletParameter(string name)
        {
            return bulletParameters[name].Parameter;
        }

        public bool ContainsBulletKind(string name)
        {
            return bulletParameters.ContainsKey(name);
        }

        //action
        public void Preload(string parameter, Color color, int team, bool isRandom = false)
        {
            // Resolves the faction parameter type by its full name and creates an instance before
            // the full preload.
            var info = Script.Cache.FactionParameterInstance.FirstOrDefault(u => u.FullName == parameter);
            if (info == null)
            {
                throw new LoadException("{0} が見つかりません。", parameter);
            }
            Preload(info.Create(), color, team, isRandom);
        }

        public void Preload(FactionParameter parameter, Color color, int team, bool isRandom = false)
        {
            // Parameter must be set first, since Name, IsNeutral, the screen position and every
            // LoadException message below read it.
            Parameter = parameter;
            IsRandom = isRandom;
            Name = Parameter.Name;
            IsNeutral = Parameter.IsNeutral;
            FactionStatus.ScreenPosition = new umw.Point2D(Parameter.DefaultScreenPosition.X, Parameter.DefaultScreenPosition.Y);
            Color = new umw.Color(color.R, color.G, color.B, color.A);
            // Goes through the Team setter so TeamFriend and TeamOthers are computed.
            Team = team;

            // Units are loaded before buildings, and each one also preloads the bullets it lists;
            // a missing name stops the whole preload with LoadException.
            foreach (string unit in Parameter.Units)
            {
                var info = Script.Cache.UnitParameterInstance.FirstOrDefault(u => u.FullName == unit);
                if (info == null)
                {
                    throw new LoadException("{0} : {1} が見つかりません。", Parameter.Name, unit);
                }
                Preload(info.Create());
            }
            foreach (string building in Parameter.Buildings)
            {
                var info = Script.Cache.BuildingParameterInstance.FirstOrDefault(u => u.FullName == building);
                if (info == null)
                {
                    throw new LoadException("{0} : {1} が見つかりません。", Parameter.Name, building);
                }
                Preload(info.Create());
            }
            // Effects are passed the faction name as their source for error messages.
            foreach (string name in Parameter.TextureEffects)
            {
                PreloadTextureEffect(name, Name);
            }
            foreach (string name in Parameter.ModelEffects)
            {
                PreloadModelEffect(name, Name);
            }
            foreach (string name in Parameter.Effects)
            {
                PreloadEffect(name, Name);
            }
            foreach (string name in Parameter.SoundEffects)
            {
                PreloadSoundEffect(name, Name);
            }
        }

        public void Preload(string bomb, int index, bool isRandom = false)
        {
            // An unknown bomb name leaves the slot as it was, without an error.
            var info = Script.Cache.BombParameterInstance.FirstOrDefault(a => a.FullName == bomb);
            if (info != null)
            {
                // index must be 0, 1 or 2 to fit Bombs, or the array throws.
                Bombs[index] = new Bomb(World, info.Create(), index, isRandom);
            }
        }

        private void Preload(UnitParameter parameter)
        {
            // Reflection sets the private __faction field declared on UnitParameter itself so the
            // parameter refers back to this faction. First throws if that field is not found.
            var fields = typeof(UnitParameter).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            fields.Where(a => a.Name == "__faction").First().SetValue(parameter, this);

            // This check comes after the field is set, so a duplicate instance is still linked to
            // this faction before the exception.
            if (unitParameters.ContainsKey(((object)parameter).GetType().FullName))
            {
                throw new LoadException("{0} : {1} は既に読み込み済みです。", Parameter.Name, ((object)parameter).GetType().FullName);
            }
            var unitParameterValue = new UnitParameterValue(parameter, this);
            unitParameters.Add(((object)parameter).GetType().FullName, unitParameterValue);
            if (!string.IsNullOrEmpty(parameter.ShortcutKeyword))
            {
                // Dictionary.Add throws if two unit kinds use the same shortcut keyword.
                shortcutKeywordAndKindIDOnUnit.Add(parameter.ShortcutKeyword, unitParameterValue.UnitKindID);
            }
            foreach (string name in parameter.Bullets)
            {
                PreloadBullet(name, parameter.Name);
            }
        }

        private void Preload(BuildingParameter parameter)
        {
            var fields = typeof(BuildingParameter).GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // Same back-link as for units, via the field declared on BuildingParameter.
            fields.Where(a => a.Name == "__faction").First().SetValue(parameter, this);

            if (buildingParameters.ContainsKey(((object)parameter).GetType().FullName))
            {
                throw new LoadException("{0} : {1} は既に読み込み済みです。", Parameter.Name, ((object)parameter).GetType().FullName);
            }
            var buildingParameterValue = new BuildingParameterValue(parameter, this);
            buildingParameters.Add(((object)parameter).GetType().FullName, buildingParameterValue);
            if (!string.IsNullOrEmpty(parameter.ShortcutKeyword))
            {
                // Building keywords have their own dictionary, so a unit and a building can share
                // a keyword, but two buildings cannot.
                shortcutKeywordAndKindIDOnBuilding.Add(parameter.ShortcutKeyword, buildingParameterValue.BuildingKindID);
            }
            foreach (string name in parameter.Bullets)
            {
                PreloadBullet(name, parameter.Name);
            }
        }

        /// <summary>
        /// An iterator: nothing runs until it is enumerated. The first MoveNext runs all the OnLoad
        /// hooks, button setup, spell managers, bombs and OnLoaded, then the first per-entry Load.
        /// With 3 units, 2 buildings and 4 bullets it yields 3 + 2 + 4 + 1 = 10 times, and it must
        /// be enumerated to the end for every entry to load.
        /// </summary>
        public IEnumerable<object> Load()
        {

            foreach (var value in unitParameters)
            {
                value.Value.Parameter.OnLoad(this);
                value.Value.ButtonInitialize();
                // Button setup sits between the two hooks, so OnLoadAfterLoadingButton can rely on
                // buttons existing.
                value.Value.Parameter.OnLoadAfterLoadingButton(this);
            }

            foreach (var value in buildingParameters)
            {
                value.Value.Parameter.OnLoad(this);
                value.Value.ButtonInitialize();
                value.Value.Parameter.OnLoadAfterLoadingButton(this);
            }

            foreach (var paramValue in unitParameters)
            {
                var spells = paramValue.Value.Parameter.SpellParams;
                // Builds a manager only for unit classes that have spells and none yet. The key is
                // the same full type name GetSpellManager uses, so later units find and share it.
                if (spells != null && spells.Length > 0 && !unitSpellManagers.ContainsKey(paramValue.Key))
                {
                    var spellManager = new SpellManager<Unit, IUnit>(this);
                    spells.Where(a => a != null).ForEach(a =>
                    {
                        spellManager.AppendSpell(new Spell<IUnit>(a));
                    });
                    unitSpellManagers.Add(paramValue.Key, spellManager);
                }
            }
            foreach (var bomb in Bombs)
            {
                if (bomb != null)
                {
                    bomb.Load(this);
                }
            }

            // Runs after every unit and building hook and after the bombs load.
            Parameter.OnLoaded(this);

            foreach (var value in unitParameters)
            {
                value.Value.Load();
                // Yields after each entry so the caller can spread loading over frames.
                yield return 0;
            }
            foreach (var value in buildingParameters)
            {
                value.Value.Load();
                yield return 0;
            }
            foreach (var value in bulletParameters)
            {
                value.Value.Load();
                yield return 0;
            }
            yield return 0;
        }

        public void GetSite(float range, float x, float y, int time)
        {

            // The sight is anchored at the map tip that contains the point, not at the exact
            // coordinates.
            var tip = World_.Map_.GetMapTipIndex(x, y);
            var vrc = new ViewRangeController(World_, this, range, tip, true);
            var temp = new FactionSite();
            temp.RestTime = time;
            temp.ViewRangeController = vrc;
            // The site lasts time calls of Update; a time of 1 or less is removed on the next
            // Update.
            factionSites.Add(temp);
        }

        public void Update()
        {
            int i = 0;
            while (i < factionSites.Count)
            {
                // Removal swaps the last site into the freed slot and does not advance i, so the
                // moved site is still ticked in this pass. For example, with A at 1 and B at 5, A
                // is removed, B moves to slot 0 and drops to 4. List order is not kept.
                factionSites[i].RestTime--;
                if (factionSites[i].RestTime <= 0)
                {
                    // The controller is removed before its entry is dropped.
                    factionSites[i].ViewRangeController.Remove();
                    if (factionSites.Count > 0)
                    {
                        factionSites[i] = factionSites[factionSites.Count - 1];
                        factionSites.RemoveAt(factionSites.Count - 1);
                    }
                }
                else
                {
                    i++;
                }
            }

            if (SurrenderTime != int.MaxValue)
            {
                SurrenderTime--;
                // Lose fires only on the update where the count reaches exactly 0, so a positive
                // starting value is needed.
                if (SurrenderTime == 0)
                {
                    Lose();
                }
            }
        }

        public string TwitterID = string.Empty;
        public string TwitterName = string.Empty;
        public string TwitterImageURL = string.Empty;

        public PointMessage point = null;
        public string AutomatchRank = string.Empty;
        public void OnUpdated()
        {
            point.Update();
            // These are deferred queries, rebuilt on each call, so they show the units present
            // when a caller enumerates them. Units are matched by faction Index.
            NeetFarmer = World_.UnitManager_.GetAllUnits().Where(u => u.Faction.Index == Index).Where(u => u.InNeetFarmer);
            NeetSoldire = World_.UnitManager_.GetAllUnits().Where(u => u.Faction.Index == Index).Where(u => u.IsNeetSoldire);
        }

        public bool AddKindIDOnCreatedListForGame(IUnit unit)
        {
            // true only the first time this kind ID is recorded.
            bool ans = createdOnceListForGame.Add(unit.KindID);
            if (unit.Parameter.IsUnique && HaveCreatedUniqueUnit == false)
            {
                // Only the first unique unit's parameter is kept; later unique units leave it
                // unchanged.
                FirstCreateUniquUnitParam = unit.Parameter;
                HaveCreatedUniqueUnit = true;
            }
            return ans;
        }

        /// <summary>
        /// Pairs a temporary vision controller with the number of Update calls it has left.
        /// </summary>
        private class FactionSite
        {
            public int RestTime;
            public ViewRangeController ViewRangeController;
        }
    }
}
