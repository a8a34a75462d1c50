/*
 * Models one building on the map through its whole life. It starts as a construction plan that
 * claims grid cells, becomes a site whose progress and hit points rise together, and ends as a
 * finished structure that produces units and technologies, holds staying units and fires from
 * crenelles. The constructor places a collision obstacle, applies the parameter, then enters the
 * plan, site or built state according to the starting progress. Each state change rewrites the
 * obstacle's type bits, view range, model and faction counters. Every tick OnUpdate runs
 * UpdateGame and UpdateDrawing, and Vanish reverses the faction bookkeeping and hands the building
 * to the manager's removal queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Collision;
using umw;

namespace thrts.Game
{
    /// <summary>
    /// Besides its own attacks, the building tracks staying units by weight, a production queue,
    /// spells, auto-casts and the buttons shown for it. Faction totals (building count, planned
    /// count, count per kind, supply, military power) are changed in step with its state, and
    /// Vanish reverses them according to the state the building was in.
    /// </summary>
    internal class Building : Actor3D, IBuilding, ITargetObject, ITargetObjectInternal, IEnableButton<IBuilding>
    {
        #region Fields

        /// <summary>
        /// Enemy search in UpdateFree and the rally point refresh in UpdateGame run only on ticks
        /// where Time is a multiple of this value, so with 10 they run on ticks 0, 10, 20 and so
        /// on.
        /// </summary>
        private const int SearchEnemyTime = 10;

        /// <summary>
        /// Animation texture that SetGraphicsObject fetches for the site or the finished state; the
        /// plan state leaves it unchanged.
        /// </summary>
        private Texture texture;

        /// <summary>
        /// Drawing order derived from the on-screen Y in UpdateDrawing each frame.
        /// </summary>
        private int drawPriority;

        /// <summary>
        /// Model chosen by SetGraphicsObject for the current state. It is null when the faction has
        /// no model at that path, and Draw then returns null.
        /// </summary>
        private ModelObject3D modelObject;

        /// <summary>
        /// Shared result buffer for every collision query here: plan removal, the placement check
        /// and the enemy search. Each query overwrites it, so its contents are read only right
        /// after the call that filled it.
        /// </summary>
        private Collision.CollisionObject[] collisionObjects = new Collision.CollisionObject[16];

        /// <summary>
        /// Attribute reused by the enemy search in UpdateFree, which sets its group, mask and teams
        /// again before each query.
        /// </summary>
        private CollisionObjectAttribute collisionAttribute = new CollisionObjectAttribute();

        /// <summary>
        /// Screen position relative to the current view. It is recomputed each frame and used for
        /// culling and draw priority.
        /// </summary>
        private umw.Vector2D positionOnScreen = new umw.Vector2D();

        /// <summary>
        /// One flag per faction, indexed like World.Factions_. A flag is set once that faction has
        /// seen the finished building, and Draw and DrawMiniMap use it to keep showing a remembered
        /// building after it leaves sight.
        /// </summary>
        internal bool[] SearchedBuilding;

        /// <summary>
        /// Pending orders in arrival order. UpdateOrder dequeues them until it finds one that is
        /// valid for this building.
        /// </summary>
        private Queue<BuildingOrder> orders = new Queue<BuildingOrder>();

        /// <summary>
        /// Order being carried out. When it is an attack order, UpdateGame calls UpdateAttack
        /// instead of the free enemy search.
        /// </summary>
        private BuildingOrder orderEnagaging;

        private AbilityManager abilityManager;

        /// <summary>
        /// Maps a bullet kind name from parameter.Bullets to its faction-modified parameter.
        /// SetParameter fills it together with modifiedBulletParameters.
        /// </summary>
        private Dictionary<string, ModifiedBulletParameter> modifiedBulletParameterDic = new Dictionary<string, ModifiedBulletParameter>();

        /// <summary>
        /// Current hit points. Construction and Vanish write it directly where the HP setter's
        /// clamping or its vanish rule must be bypassed.
        /// </summary>
        private int hp;

        private int maxHP;

        /// <summary>
        /// Number of crenelles the building should have open. UpdateCommon opens or closes
        /// crenelles until the open list matches it.
        /// </summary>
        private int crenelle;

        private int armor;

        private int reactNum;

        /// <summary>
        /// Picks an index into ModifiedBulletParameters for a target and a distance. When it is
        /// null, GetModifiedBulletParameter uses index 0.
        /// </summary>
        private Func<IBuilding, ITargetObject, float, int> selectBullet;

        /// <summary>
        /// Faction-modified bullet parameters in the same order as parameter.Bullets; a null bullet
        /// name leaves its slot null.
        /// </summary>
        private ModifiedBulletParameter[] modifiedBulletParameters;
        /// <summary>
        /// Indicates the State of this building. 
        /// </summary>
        internal BuildingStatus State { get; private set; }

        /// <summary>
        /// Map position. X and Y are the obstacle's centre, and Z is the ground height found by the
        /// downward ray in GenerateObstacleObject.
        /// </summary>
        internal Vector3D Position;

        /// <summary>
        /// Indicates the map-tip position of this building. 
        /// </summary>
        public umw.Point2D MaptipPos { get; private set; }

        /// <summary>
        /// Set to 2 whenever damage is taken and decremented on every game tick. While it is above
        /// zero, Draw tints the visible model red.
        /// </summary>
        private int hitTime;

        /// <summary>
        /// Number of open crenelles that hold a target. The targeting methods keep those crenelles
        /// at the front of openCrenelles, so the element at this index is the first free one.
        /// Assigning a target advances the index and releasing a targeted crenelle steps it back.
        /// </summary>
        private int freeCrenellePos;

        /// <summary>
        /// View range copied from the parameter. The ViewRange getter scales it by state.
        /// </summary>
        private float viewRange;

        /// <summary>
        /// Indicates the range at which the picture controller can identify enemies. 
        /// </summary>
        public ViewRangeController ViewRangeController { get; private set; }

        /// <summary>
        /// Indicates the obstacle-object collider. 
        /// </summary>
        internal ObstacleObject ObstacleObject { get; private set; }

        /// <summary>
        /// Indicates the thumbnail of this building. 
        /// </summary>
        public Texture Thumbnail { get; private set; }

        /// <summary>
        /// Raised with the constructor once construction really begins, either from
        /// StartConstruction or from the first positive step in UpdateProgress.
        /// </summary>
        public event Action<ITargetObject> StartedUpdatingProgress;

        /// <summary>
        /// Raised by CancelProgress just before the building vanishes.
        /// </summary>
        public event Action Canceled;

        /// <summary>
        /// This building is spelled and includes this event. 
        /// </summary>
        public event Action Destoroyed;

        /// <summary>
        /// event
        /// </summary>
        public event Action Updating;

        /// <summary>
        /// If this building comleted, this building is spelled and this event is included.
        /// </summary>
        public event Action Completed;

        /// <summary>
        /// Asked before a unit is taken in; a handler that returns false vetoes StayUnit.
        /// </summary>
        public event Func<IBuilding, IUnit, bool> UnitStaying;

        /// <summary>
        /// Raised after a unit has been added to StationList and moved inside.
        /// </summary>
        public event Action<IBuilding, IUnit> UnitStayed;

        /// <summary>
        /// Raised by ReleaseSelectedUnit after the unit has been sent out, before it follows the
        /// rally points.
        /// </summary>
        public event Action<IBuilding, IUnit> UnitReleased;

        /// <summary>
        /// Indicates the function to decide whether an enemy belongs within this bullet. Every crenelle uses this. 
        /// </summary>
        public Func<IBuilding, ITargetObject, float, int> SelectBullet
        {
            get
            {
                return this.selectBullet;
            }
            set
            {
                this.selectBullet = value;
            }
        }

        /// <summary>
        /// Private event reached through AddOnVanishEvent and RemoveOnVanishEvent. Vanish raises it
        /// with this building, after Destoroyed and after the orders are cleared.
        /// </summary>
        private event Action<IBuilding> Vanished;

        /// <summary>
        /// use this when the output of status graph.
        /// </summary>
        public BulletParameter[] ModifiedBulletParameters
        {
            get
            {
                return this.modifiedBulletParameters;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates the world which belongs to this building. 
        /// </summary>
        public World World { get; private set; }

        /// <summary>
        /// An interface for summaried information of the Faction_. 
        /// </summary>
        public IFaction Faction
        {
            get
            {
                return Faction_;
            }
        }

        /// <summary>
        /// Indicates the faction which possesses this object.
        /// </summary>
        public Faction Faction_ { get; private set; }

        /// <summary>
        /// Indicates the game parameter. 
        /// </summary>
        public BuildingParameter Parameter { get; private set; }

        /// <summary>
        /// Indicates the name of this building. 
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Indicates the clickable width of this building. 
        /// </summary>
        public int ClickedWidth { get; private set; }

        /// <summary>
        /// Indicates the clickable height of this building. 
        /// </summary>
        public int ClickedHeight { get; private set; }

        /// <summary>
        /// Indicates the corresponding rally point to this building. 
        /// </summary>
        public RallyPoint RallyPoint { get; private set; }

        /// <summary>
        /// Indicates the creation progress of this building. 
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// Indicates whether this building stop to progress or not. 
        /// </summary>
        public bool ProgressStopped { get; set; }

        /// <summary>
        /// Indicates the size of this building. 
        /// </summary>
        public int Size
        {
            get
            {
                return this.ObstacleObject.Size;
            }
        }

        /// <summary>
        /// whether the building is comleted 
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // An exact comparison is enough because OnBuild sets Progress to exactly 100, even
                // when the last increment overshoots.
                return this.Progress == 100f;
            }
        }

        /// <summary>
        /// This building makes progress.
        /// </summary>
        public float GetProgress
        {
            get
            {
                return this.Progress;
            }
        }

        /// <summary>
        /// Indicates the position of this building. The position which interface , can get. 
        /// </summary>
        public Vector3D Pos
        {
            get { return this.Position; }
        }

        /// <summary>
        /// Indicates the tip position of this building. 
        /// </summary>
        public umw.Point2D TipPos
        {
            get { return this.MaptipPos; }
        }

        /// <summary>
        /// Indicates the distance that can view this building. 
        /// </summary>
        public float ViewRange
        {
            get
            {
                // Full range when built, half while under construction, and 0 for a plan or no
                // state, so a plan reveals nothing. Example: viewRange 320 gives 160 while the
                // site is being built.
                if (this.State == BuildingStatus.Build)
                {
                    return this.viewRange;
                }
                else if (this.State == BuildingStatus.UnderConstruction)
                {
                    return this.viewRange / 2;
                }
                return 0;
            }
            private set
            {
                this.viewRange = value;
            }
        }

        /// <summary>
        /// One counter per faction. UpdateCommon lowers each positive entry by one per tick until
        /// it reaches zero.
        /// </summary>
        public int[] Warnedtime { get; set; }

        /// <summary>
        /// One entry per faction, zeroed during construction of the object.
        /// </summary>
        public int[] DamageStore { get; set; }

        /// <summary>
        /// number of stayed units.
        /// </summary>
        public int StayedUnitCount
        {
            get
            {
                if (this.StationList == null) return 0;
                return this.StationList.Count;
            }
        }

        /// <summary>
        /// Indicates the collected resource of this building.
        /// </summary>
        public IResource CollectingResource { get; set; }

        /// <summary>
        /// Indicates the action which this building want to do to target. 
        /// </summary>
        public BuildingAction Action { get; private set; }

        /// <summary>
        /// When true, the enemy search of other buildings in UpdateFree skips this building.
        /// </summary>
        public bool IsPreventedFromFindingEnemy { get; set; }

        /// <summary>
        /// Free-form values per building. AddCreationOfUnitQueue reads the string stored under
        /// reactor_key from it.
        /// </summary>
        public Dictionary<string, object> UserValues { get; set; }

        #endregion

        /// <summary>
        /// Rejects a null world or faction before any state is touched. The parameter is not
        /// checked here, and the rest of the set-up happens in Construct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Building(World world, int index, int uniqueID, BuildingParameter parameter, int gridX, int gridY, IFaction faction, float progress = 0)
        {
            if (world == null)
            {
                throw new System.Exception("world is null");
            }
            else if (faction == null)
            {
                throw new System.Exception("faction is null");
            }
            this.Construct(world, index, uniqueID, parameter, gridX, gridY, faction, progress);
        }

        #region Initialization

        /// <summary>
        /// Initializes this building. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Construct(World world, int index, int uniqueID, BuildingParameter parameter, int gridX, int gridY, IFaction faction, float progress)
        {
            this.World = world;

            this.Index = index;

            this.UniqueID = uniqueID;

            this.Parameter = parameter;

            // State starts at None, but GenerateObstacleObject moves it to ConstructionPlanned at
            // once, and the progress branches below rely on that.
            this.State = BuildingStatus.None;

            this.Faction_ = (Faction)faction;

            this.openCrenelles.Clear();

            this.freeCrenellePos = 0;

            // maxHP is taken from the parameter before SetParameter runs. SetParameter's HP
            // difference is therefore zero on this first call, and hp keeps the 1 set by
            // GenerateObstacleObject.
            this.maxHP = parameter.HP;

            this.IsForbiddenSpelling = false;

            this.IsForbiddenAttacking = false;

            this.IsPreventedFromFindingEnemy = false;

            // Sized by the number of factions. Every flag starts false, so no faction remembers
            // the building until it has seen it finished.
            this.SearchedBuilding = new bool[World.Factions_.Length];

            for (int i = 0; i < SearchedBuilding.Length; i++)
            {
                SearchedBuilding[i] = false;
            }

            this.RallyPoint = new RallyPoint(this);

            this.QueueCollection = new ActionQueue();

            this.UserValues = new Dictionary<string, object>();

            // Initializes obstacle object.
            this.GenerateObstacleObject(parameter, gridX, gridY);

            // Progress is stored before the state methods below, which read it; SetGraphicsObject,
            // for example, chooses the site or finished model by it.
            this.Progress = progress;

            // Initializes the auto-caster which attaches this building. 
            this.SpellManager = new SpellManager<Building, IBuilding>(this.Faction);
            // Both managers must exist before SetParameter, which appends auto-casters and spells
            // to them.
            this.AutoCastManager = new AutoCastManager<Building, IBuilding>(this);

            // With a debugger attached the exception is left unwrapped, so it breaks where it was
            // thrown. Otherwise it is rethrown with the parameter name in the message and the
            // original exception as the inner exception.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                this.SetParameter(parameter);
            }
            else
            {
                try
                {
                    this.SetParameter(parameter);
                }
                catch (Exception exception)
                {
                    throw new Exception(parameter.Name + "の建築でエラーが発生しました。", exception);
                }
            }

            // Must run after GenerateObstacleObject, which fixes Position.
            this.MaptipPos = this.World.Map_.GetMapTipIndex(this.Position.X, this.Position.Y);

            this.ViewRangeController = null;

            // Sets this building the low priority. 
            this.Priority = 20;

            // Adds the buildings count of the faction. 
            this.Faction_.BuildingCount++;

            // Entry the scene. 
            this.World.FieldScene.AddActor(this);

            this.Holder = this;
            this.abilityManager = new AbilityManager(this);
            // Checks the progress. 

            if (progress <= 0)
            {
                // Progress of 0 or less gives a plain plan; OnDecidePlan raises
                // BuildingPlannedCount once.
                this.OnDecidePlan();
            }
            else if (progress < 100)
            {
                // Under Construction
                this.Faction_.BuildingPlannedCount++;
                this.OnStartConstruction(progress);
            }
            else
            {
                // Built
                this.Faction_.BuildingPlannedCount++;
                this.OnBuild();
                // OnBuild does not touch hp, which is still 1 from the plan, so a building created
                // complete is given full health here.
                hp = MaxHP;
            }

            // Warnedtime and DamageStore get one slot per faction, sized by FactionCount.
            this.Warnedtime = new int[world.FactionCount];
            this.DamageStore = new int[world.FactionCount];
            for (int i = 0; i < Warnedtime.Length; i++)
            {
                Warnedtime[i] = 0;
            }
            for (int i = 0; i < DamageStore.Length; i++)
            {
                DamageStore[i] = 0;
            }

            // Adds the summed costs to military power; Vanish subtracts the same sum.
            this.IncPoint();

            // Paired with RemoveReconnaissance at the end of Vanish, which uses the same faction
            // and position.
            this.World.Map_.AddReconnaissance(this.Faction, this.Position.X, this.Position.Y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncPoint()
        {
            // Sums the four cost entries. Example: costs 100, 50, 0 and 0 add 150.
            this.Faction_.IncMilitaryPower(Parameter.Costs[0] + Parameter.Costs[1] + Parameter.Costs[2] + Parameter.Costs[3]);
        }

        /// <summary>
        /// Creates the obstacle object. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GenerateObstacleObject(BuildingParameter parameter, int gridX, int gridY)
        {
            // A Path-finding-object`s type group. 
            ushort typeGroup = 0;
            // A Path-finding-object`s type mask. 
            ushort typeMask = 0;

            // Every building starts as a plan with 1 HP. The group and mask values are the plan's
            // collision type bits, and OnStartConstruction and OnBuild replace them.
            this.State = BuildingStatus.ConstructionPlanned;
            typeGroup = 168;
            typeMask = 552;
            this.hp = 1;

            // The obstacle covers Size grid cells and a square with sides of Size*32, for example
            // 96 for Size 3.
            this.ObstacleObject = new ObstacleObject(this.World.FieldScene.GridMap, this.World.FieldScene.CollisionMap, parameter.Size, parameter.Size * 32, parameter.Size * 32, typeGroup, typeMask);

            // Turns the grid index into a centre position. Odd sizes add 16 so the centre falls in
            // the middle of a cell. Example: gridX 10 gives 336 for Size 3 and 320 for Size 2.
            this.ObstacleObject.PositionX = gridX * 32 + (parameter.Size % 2 == 1 ? 16 : 0);
            this.ObstacleObject.PositionY = gridY * 32 + (parameter.Size % 2 == 1 ? 16 : 0);
            this.ObstacleObject.IsHit = true;
            // Grid blocking stays off for a plan. OnStartConstruction and OnBuild switch it on for
            // buildings that block paths.
            this.ObstacleObject.EnableGrid = false;

            // UserData lets collision queries map a hit obstacle back to this Building.
            this.ObstacleObject.UserData = this;

            // A PathThrough building masks against every team. An ally-only building masks the
            // other teams and records the friendly team for path finding. Any other building
            // carries its team index. The last two kinds are marked fixed.
            if (parameter.PathThrough)
            {
                ObstacleObject.MyTeam = this.Faction_.TeamFriend;
                ObstacleObject.TeamMask = Team.TeamAll;
            }
            else if (parameter.PathThroughOnlyAlly)
            {
                ObstacleObject.MyTeam = this.Faction_.TeamFriend;
                ObstacleObject.TeamMask = this.Faction_.TeamOthers;
                ObstacleObject.PathFindingTeam = this.Faction_.TeamFriend;
                ObstacleObject.IsFixed = true;
            }
            else
            {
                ObstacleObject.MyTeam = this.Faction_.TeamFriend;
                ObstacleObject.TeamMask = Team.TeamAll;
                ObstacleObject.TeamIndex = this.Faction_.Team;
                ObstacleObject.IsFixed = true;
            }


            // Recalculate the z-position from the obstacle-height. 

            this.Position.X = this.ObstacleObject.PositionX;
            this.Position.Y = this.ObstacleObject.PositionY;
            // Casts a vertical ray from height 300 down to -100 at the centre. When it meets the
            // field, Z becomes the height of the hit; otherwise Z keeps its previous value.
            umw.Vector3D posFrom = new umw.Vector3D(this.Position.X, this.Position.Y, 300);
            umw.Vector3D posGoal = new umw.Vector3D(this.Position.X, this.Position.Y, -100);
            umw.Vector3D cuttedPos;
            if (this.World.Map_.RayCastInField(ref posFrom, ref posGoal, out cuttedPos))
            {
                this.Position.Z = cuttedPos.Z;
            }
        }

        /// <summary>
        /// Vanishes other buildings still in the plan state whose obstacles overlap this footprint;
        /// Vanish refunds their full cost when their progress is 0. It does nothing once this
        /// building's obstacle has been disposed.
        /// </summary>
        private void RemoveOtherPlans()
        {
            if (ObstacleObject.IsDisposed) return;
            ushort typeGroup = 904;
            ushort typeMask = 776;
            CollisionObjectAttribute attribute = new CollisionObjectAttribute();
            // ExceptionSelf keeps this building's own obstacle out of the hits.
            attribute.ExceptionSelf = this.ObstacleObject.CollisionPtr;
            attribute.TypeGroup = typeGroup;
            attribute.TypeMask = typeMask;

            attribute.Team = Team.TeamAll;
            attribute.TeamMask = Team.TeamAll;
            int hitCount;
            // The rectangle's sides of Size*2*16 equal Size*32, the obstacle's own square.
            this.World.FieldScene.CollisionMap.GetHitRectangle(Position.X, Position.Y, Parameter.Size * 2 * 16, Parameter.Size * 2 * 16, 0, ref attribute, collisionObjects, out hitCount);
            for (int i = 0; i < hitCount; i++)
            {
                Collision.CollisionObject obj = collisionObjects[i];
                Building b = null;
                PathFindingObject pfob = obj.UserData as PathFindingObject;
                Collision.ObstacleObject ob = obj.UserData as Collision.ObstacleObject;
                // Only obstacle hits are considered; unit path-finding objects are skipped.
                if (pfob == null && ob != null)
                {
                    b = ob.UserData as Building;
                    if (b != null && b != this && b.State == BuildingStatus.ConstructionPlanned)
                    {
                        b.Vanish();
                    }
                }
            }
        }

        /// <summary>
        /// sets parameter
        /// </summary>
        /// <param name="parameter"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetParameter(BuildingParameter parameter)
        {
            // A null parameter leaves the building unchanged.
            if (parameter == null) return;
            this.Name = parameter.Name;

            this.ClickedWidth = parameter.ClickedWidth;

            this.ClickedHeight = parameter.ClickedHeight;

            this.ViewRange = parameter.ViewRange;
            // Applying a parameter shifts current HP by the change in maximum. Example: a building
            // at 80/100 given a 150-HP parameter goes to 130. A lower maximum removes health, and
            // the HP setter clamps the result and vanishes the building when it reaches 0.
            var inc_hp = parameter.HP - this.maxHP;
            this.maxHP = parameter.HP;
            // With no parameter applied yet, HP starts full. Otherwise current HP is shifted
            // through the clamping HP setter.
            if (Parameter == null)
            {
                this.hp = parameter.HP;
            }
            else
            {
                this.HP += inc_hp;
            }
            this.Thumbnail = this.World.GetThumbnailTexture(parameter.ThumbnailPath);

            if (parameter.Bullets != null)
            {
                // The array is rebuilt at the length of parameter.Bullets and the dictionary is
                // cleared, so afterwards both reflect only the new bullet list. A name listed
                // twice would make Dictionary.Add throw.
                this.modifiedBulletParameters = new ModifiedBulletParameter[parameter.Bullets.Length];
                this.modifiedBulletParameterDic.Clear();


                for (int i = 0; i < parameter.Bullets.Length; i++)
                {
                    if (parameter.Bullets[i] != null)
                    {
                        BulletParameterValue bpv = Faction_.GetBulletParameterValue(parameter.Bullets[i]);
                        modifiedBulletParameters[i] = new ModifiedBulletParameter(bpv);
                        this.modifiedBulletParameterDic.Add(parameter.Bullets[i], modifiedBulletParameters[i]);
                    }
                }
            }

            // The Crenelle and ReactNum setters clamp negative values to zero.
            this.Crenelle = parameter.Crenelle;

            this.ReactNum = parameter.ReactNum;

            // Generates autocasters. 
            // Autocaster
            parameter.AutocasterParams.Where(a => a != null && !this.AutoCastManager.Casts.ContainsKey(a.Name)).ForEach(a => this.AutoCastManager.AppendAutoCaster(new AutoCast<IBuilding>(this.World, a, this)));

            // Spells
            parameter.SpellParams.Where(a => a != null && !this.SpellManager.Spells.ContainsKey(a.Name)).ForEach(a => this.SpellManager.AppendSpell(new Spell<IBuilding>(a)));

            // Auto-casters and spells are appended only when their name is new, so applying
            // another parameter keeps the existing ones and adds the rest. Parameter is assigned
            // only here, after the HP step has used the old value.
            this.Parameter = parameter;

            // KindID is looked up by the parameter's type name, the same key that the button
            // tables and BuildingCountByKinds use.
            this.KindID = Parameter.Faction.GetBuildingKindID(Parameter.GetType().FullName);


            // Button
            this.SetButton(((Faction)Parameter.Faction).GetBuildingButtonParameter(Parameter.GetType().FullName));

            this.SetSelectButton(((Faction)Parameter.Faction).GetBuildingSelectButtonParameter(parameter.GetType().FullName));

            // Which buttons are enabled depends on State; see SetDefaultButton.
            this.SetDefaultButton();


            if (this.SpellManager != null)
                this.SpellManager.InitSpellButtonStatus(this);

            if (this.AutoCastManager != null)
                this.AutoCastManager.InitButtonStatus();

            this.Faction_.TechnologyManager.InitButtonStatus(this);
        }

        /// <summary>
        /// Generates the 3D object of this building. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetGraphicsObject()
        {
            // A plan uses the plan model; a site below 100 uses the construction model and
            // animation; anything else uses the finished model and animation.
            if (this.State == BuildingStatus.ConstructionPlanned)
            {
                umw.Model3D model = this.World.GetFactionModel(Parameter.ConstructionPlannedObjectPath, Faction);
                if (model != null)
                {
                    this.modelObject = GraphicsManager.CreateModelObject3D(model);

                    // The model takes map X, then height, then map Y, so Y and Z are swapped.
                    // Every branch turns the model -180 degrees about its second axis.
                    umw.Vector3D pos = new umw.Vector3D(this.Position.X, this.Position.Z, this.Position.Y);
                    umw.Vector3D rot = new umw.Vector3D(0, -180, 0);

                    this.modelObject.SetPosition(ref pos);
                    this.modelObject.SetRotation(ref rot);
                }
                else
                {
                    this.modelObject = null;
                }
            }
            else if (this.Progress < 100)
            {
                umw.Model3D model = this.World.GetFactionModel(Parameter.BuildingObjectPath, Faction);
                if (model != null)
                {
                    this.modelObject = GraphicsManager.CreateModelObject3D(model);

                    umw.Vector3D pos = new umw.Vector3D(this.Position.X, this.Position.Z, this.Position.Y);
                    umw.Vector3D rot = new umw.Vector3D(0, -180, 0);

                    this.modelObject.SetPosition(ref pos);
                    this.modelObject.SetRotation(ref rot);
                }
                else
                {
                    this.modelObject = null;
                }

                this.texture = this.World.ResourceContainer.GetFactionTexture(Parameter.BuildingAnimation.Path);
            }
            else
            {
                umw.Model3D model = this.World.GetFactionModel(Parameter.ObjectPath, Faction);
                if (model != null)
                {
                    this.modelObject = GraphicsManager.CreateModelObject3D(model);

                    umw.Vector3D pos = new umw.Vector3D(this.Position.X, this.Position.Z, this.Position.Y);
                    umw.Vector3D rot = new umw.Vector3D(0, -180, 0);

                    this.modelObject.SetPosition(ref pos);
                    this.modelObject.SetRotation(ref rot);
                }
                else
                {
                    this.modelObject = null;
                }

                this.texture = this.World.ResourceContainer.GetFactionTexture(Parameter.Animation.Path);
            }
        }

        /// <summary>
        /// Replacing the button table also discards every per-slot auto-cast and progress delegate
        /// stored through the button methods below.
        /// </summary>
        public void SetButton(IDictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> buttonParameter)
        {
            this.ButtonParameter = buttonParameter;
            indivisualButtonHolderParameter = new Dictionary<Tuple<int, int>, IndivisualButtonHolderParameter<IBuilding>>();
        }

        public void SetSelectButton(UserButtonParameter<IBuilding> selectButtonParameter)
        {
            SelectButton = new ButtonCoreMember<IBuilding>(selectButtonParameter);
        }

        /// <summary>
        /// When built, every holder with a current button is enabled. Otherwise only the holder
        /// whose current button sits at column Indivisual6 and row Indivisual5 is enabled. The
        /// result is a deferred LINQ query, evaluated again each time EnableButtons is enumerated,
        /// and UpdateGame reassigns it on every tick of a built building.
        /// </summary>
        public void SetDefaultButton()
        {
            if (State == BuildingStatus.Build)
            {
                EnableButtons = ButtonParameter.Select(d => d.Value).Cast<UserButtonParameterHolder<IBuilding>>().Where(a => a.Current != null).Where(a => a != null).Select(a => new ButtonCoreMember<IBuilding>(a));
                return;
            }
            this.EnableButtons = this.ButtonParameter.Select(d => d.Value).Cast<UserButtonParameterHolder<IBuilding>>().Where(a => a.Current != null).Where(a => a != null).Where(a => a.Current.Position.Item1 == ButtonPosition.Indivisual6 && a.Current.Position.Item2 == ButtonPosition.Indivisual5).Select(a => new ButtonCoreMember<IBuilding>(a));
        }

        /// <summary>
        /// Extra data per button slot, keyed by the same tuple as ButtonParameter. The four methods
        /// below create an entry on first access.
        /// </summary>
        private IDictionary<Tuple<int, int>, IndivisualButtonHolderParameter<IBuilding>> indivisualButtonHolderParameter;

        /// <summary>
        /// auto cast of the button parameter
        /// </summary>
        public Func<IBuilding, AutoCast<IBuilding>> GetButtonAutoCast(Tuple<int, int> buttonHolderKey)
        {
            // A missing key creates a fresh entry instead of throwing, and that entry's delegate
            // is returned.
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IBuilding>();
            }
            return indivisualButtonHolderParameter[buttonHolderKey].GetAutoCast;
        }

        public void SetButtonAutoCast(Tuple<int, int> buttonHolderKey, Func<IBuilding, AutoCast<IBuilding>> value)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IBuilding>();
            }
            indivisualButtonHolderParameter[buttonHolderKey].GetAutoCast = value;
        }

        public Func<float> GetButtonProgress(Tuple<int, int> buttonHolderKey)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IBuilding>();
            }
            return indivisualButtonHolderParameter[buttonHolderKey].Progress;
        }

        public void SetButtonProgress(Tuple<int, int> buttonHolderKey, Func<float> value)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IBuilding>();
            }
            indivisualButtonHolderParameter[buttonHolderKey].Progress = value;
        }
        #endregion

        /// <summary>
        /// Throws when no holder with a current button sits at the given column and row;
        /// TryGetButtonParameterHolder returns null instead.
        /// </summary>
        public UserButtonParameterHolder<IBuilding> GetButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            var ret = TryGetButtonParameterHolder(column, row);
            if (ret == null)
            {
                throw new System.Exception("その位置にボタンホルダーは存在しません");
            }
            return ret;
        }

        private UserButtonParameterHolder<IBuilding> GetButtonParameterHolderCore(ButtonPosition column, ButtonPosition row, Func<UserButtonParameterHolder<IBuilding>, bool> predicate)
        {
            // Takes the first holder that has a current button, passes the predicate and sits at
            // the given column and row. Dictionary order decides between several matches.
            var ret = ButtonParameter.Select(d => d.Value).Cast<UserButtonParameterHolder<IBuilding>>().Where(a => a.Current != null).Where(predicate).Where(a => a.Current.Position.Item1 == column && a.Current.Position.Item2 == row).FirstOrDefault();
            if (ret == null) return null;
            return ret;
        }

        public UserButtonParameterHolder<IBuilding> TryGetButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            return GetButtonParameterHolderCore(column, row, _ => true);
        }

        public UserButtonParameterHolder<IBuilding> TryGetVisbleButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            // Searches only holders flagged Visible.
            return GetButtonParameterHolderCore(column, row, b => b.Visible);
        }

        public ButtonParameter<IBuilding> TryGetButtonParameter(ButtonPosition column, ButtonPosition row)
        {
            var holder = TryGetButtonParameterHolder(column, row);
            if (holder == null) return null;
            // Returns the parameter of the holder's current button.
            return holder.Current.Parameter;
        }

        #region Resource Production


        /// <summary>
        /// Counts queued entries with the given name, each concurrently produceable entry counting
        /// half. Example: two concurrent entries and one ordinary entry give 2.0.
        /// </summary>
        public float GetCountInProductionQueue(string kindName)
        {
            return QueueCollection.Where(a => a.Name == kindName).Sum(__ => __.ConcurrentlyProduceable ? 0.5f : 1);
        }

        public void AddCreationOfUnitQueue(string representatedName, string name)
        {
            // A building that is not finished cannot queue production.
            if (!this.IsComplete)
            {
                return;
            }
            // ユニットパラメータを取得、nullならエラー
            var parameter = Faction.GetUnitParameter(name);
            // An unknown unit name throws, unlike the limit and resource checks below, which just
            // return.
            if (parameter == null)
            {
                throw new NotFoundException(
                    "{0} : {1} : {2} が見つかりません。",
                    this.Name,
                    Faction.Name,
                    name
                    );
            }

            // 生産予定個数を取得
            int currentUnitCount = 0;
            // Stops once the faction already has MaximumExists units of this kind.
            if (Faction_.UnitCountByKinds.ContainsKey(name))
            {
                currentUnitCount = Faction_.UnitCountByKinds[name];
                // まだ生産ができなければ、そのまま抜ける
                if (currentUnitCount >= parameter.MaximumExists)
                {
                    return;
                }
            }

            // 生産予定個数と次に生産する関係と実際の生産できる許容量を比べる。多いなら抜ける
            if (this.World.BuildingManager_.GetBuildingsWithFactionIDAndKindID(Faction.Index, KindID).SelectMany(b => b.QueueCollection.Where(x => x.Name == name)).Skip(Math.Max(Math.Min(parameter.MaximumExistsInQueue - 1, parameter.MaximumExists - currentUnitCount - 1), 0)).Any())
            {
                // Entries with this unit name are counted across every building of this faction
                // and kind. The new entry is refused when the count exceeds k =
                // max(min(MaximumExistsInQueue-1, MaximumExists-current-1), 0). Example: queue
                // limit 5, maximum 10 and 8 existing give k = 1, so the entry is refused once 2
                // are queued, which keeps existing plus queued at 10 or less.
                return;
            }

            // 資源を消費して問題なく生産に移る
            if (World.UnitManager.DontUseInitCost(Faction, parameter.GetType().FullName))
            {
                // DontUseInitCost chooses Costs over InitCosts. All four resources are checked
                // before any is deducted, so a shortfall leaves the faction's resources untouched.
                for (int i = 0; i < 4; i++)
                {
                    if (Faction.GetResource(i) < parameter.Costs[i])
                    {
                        return;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    Faction.DecResource(i, parameter.Costs[i]);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Faction.GetResource(i) < parameter.InitCosts[i])
                    {
                        return;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    Faction.DecResource(i, parameter.InitCosts[i]);
                }
            }

            // The unit whose name equals the string stored under reactor_key goes into a
            // MultiProductionQueueElement; every other unit goes into an ordinary
            // ProductionQueueElement.
            bool isReactorKey = false;
            if (UserValues.ContainsKey("reactor_key"))
            {
                var reactor_key = UserValues["reactor_key"] as string;
                if (reactor_key != null)
                {
                    if (name == reactor_key)
                    {
                        isReactorKey = true;
                    }
                }

            }

            if (isReactorKey)
            {
                this.QueueCollection.Add(new MultiProductionQueueElement(representatedName, this, name, World.GetUniqueID()));
            }
            else
            {
                this.QueueCollection.Add(new ProductionQueueElement(representatedName, this, name, World.GetUniqueID()));
            }
        }

        public void AddCreationOfUnitQueue(string representatedName, string name, int concurrents)
        {
            if (!this.IsComplete)
            {
                return;
            }
            // A count of zero or less does nothing.
            if (concurrents < 1)
            {
                return;
            }
            // ユニットパラメータを取得、nullならエラー
            var parameter = Faction.GetUnitParameter(name);
            if (parameter == null)
            {
                throw new NotFoundException(
                    "{0} : {1} : {2} が見つかりません。",
                    this.Name,
                    Faction.Name,
                    name
                    );
            }

            // 生産予定個数を取得
            int currentUnitCount = 0;
            if (Faction_.UnitCountByKinds.ContainsKey(name))
            {
                currentUnitCount = Faction_.UnitCountByKinds[name];
                // まだ生産ができなければ、そのまま抜ける
                if (currentUnitCount >= parameter.MaximumExists)
                {
                    return;
                }
            }

            // 生産予定個数と次に生産する関係と実際の生産できる許容量を比べる。多いなら抜ける
            if (this.World.BuildingManager_.GetBuildingsWithFactionIDAndKindID(Faction.Index, KindID).SelectMany(b => b.QueueCollection.Where(x => x.Name == name)).Skip(Math.Max(Math.Min(parameter.MaximumExistsInQueue - 1, parameter.MaximumExists - currentUnitCount - 1), 0)).Any())
            {
                // The queue limit counts existing entries exactly as the single overload does,
                // before the concurrents new entries are added.
                return;
            }

            // 資源を消費して問題なく生産に移る
            if (World.UnitManager.DontUseInitCost(Faction, parameter.GetType().FullName))
            {
                // Costs are multiplied by concurrents; for example, 3 units at 50 each need and
                // take 150 of that resource.
                for (int i = 0; i < 4; i++)
                {
                    if (Faction.GetResource(i) < parameter.Costs[i] * concurrents)
                    {
                        return;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    Faction.DecResource(i, parameter.Costs[i] * concurrents);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    if (Faction.GetResource(i) < parameter.InitCosts[i] * concurrents)
                    {
                        return;
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    Faction.DecResource(i, parameter.InitCosts[i] * concurrents);
                }
            }

            // Each unit gets its own multi-production entry with a new unique ID.
            for (int i = 0; i < concurrents; i++)
                this.QueueCollection.Add(new MultiProductionQueueElement(representatedName, this, name, World.GetUniqueID()));
        }

        /// <summary>
        /// Cancels a single entry: the first entry with that name in the first building of this
        /// faction and kind that holds one, which need not be this building.
        /// </summary>
        public void CanselCreationOfUnitQueue(string parameter)
        {
            this.World.BuildingManager_.GetBuildingsWithFactionIDAndKindID(Faction.Index, KindID).Where(b => b.QueueCollection.Any(x => x.Name == parameter)).Take(1).ForEach(b => b.QueueCollection.Cancel(b.QueueCollection.First(x => x.Name == parameter).UniqueID));
        }

        public void AddCreationOfTechnology(string representatedName, string technologyName)
        {
            if (!this.IsComplete)
            {
                return;
            }
            var technology = this.Faction_.TechnologyManager.GetTechnologyWithName(technologyName);
            if (technology == null)
            {
                throw new NotFoundException(
                    "{0} : {1} : {2} が見つかりません。",
                    this.Name,
                    this.Faction.Name,
                    technologyName
                    );
            }


            // A technology that is already researched or being studied is not queued again.
            if (technology.IsComplete || technology.CurrentStuding)
            {
                return;
            }


            // 生産予定個数を取得
            if (technology.Parameter.DoesOnlyTarget)
            {
                // A DoesOnlyTarget technology is checked only against this building's queue. Other
                // technologies are checked across every building of the faction and kind. In both
                // cases the entry name is the technology parameter's type name, and Skip(0).Any()
                // is true for any entry.
                if (QueueCollection.Where(x => x.Name == technology.Parameter.GetType().FullName).Skip(0).Any())
                {
                    return;
                }
            }
            else
            {

                if (this.World.BuildingManager_.GetBuildingsWithFactionIDAndKindID(Faction.Index, KindID).SelectMany(b => b.QueueCollection.Where(x => x.Name == technology.Parameter.GetType().FullName)).Skip(0).Any())
                {
                    return;
                }
            }

            // 資源を足りてなければ抜ける
            if (Enumerable.Range(0, 4).Any(i => this.Faction.GetResource(i) < technology.Parameter.Costs[i]))
            {
                // On a resource shortfall the technology is also removed by name from the
                // faction's technology manager before returning.
                Faction_.TechnologyManager.RemoveTechnologyWithName(technology.Name);
                return;
            }

            // 資源を消費処
            Enumerable.Range(0, 4).ForEach(i => this.Faction.DecResource(i, technology.Parameter.Costs[i]));

            // Resources have already been deducted, so the entry starts paid for.
            this.QueueCollection.Add(new TechnologyQueueElement(representatedName, this, technologyName, World.GetUniqueID()));
        }

        public void CanselCreationOfTechnologyQueue(string parameter)
        {
            // Cancels one technology entry in the same way CanselCreationOfUnitQueue cancels a
            // unit entry.
            this.World.BuildingManager_.GetBuildingsWithFactionIDAndKindID(Faction.Index, KindID).Where(b => b.QueueCollection.Any(x => x.Name == parameter)).Take(1).ForEach(b => b.QueueCollection.Cancel(b.QueueCollection.First(x => x.Name == parameter).UniqueID));
        }

        /// <summary>
        /// Indicates whether this building have a production-queue.
        /// </summary>
        public bool HasProductionQueue()
        {
            return this.QueueCollection.Count() > 0;
        }

        #endregion

        #region Building Order
        /// <summary>
        /// Without isAppend, the building first leaves every queued order and drops the order it is
        /// carrying out. In both cases the order is then told about the building.
        /// </summary>
        public void AddOrder(BuildingOrder order, bool isAppend)
        {
            if (!isAppend)
            {
                ClearOrder();
            }
            orders.Enqueue(order);
            order.AddBuilding(this);
        }

        /// <summary>
        /// Removes this building from each queued order, then stops the engaged one.
        /// </summary>
        private void ClearOrder()
        {
            foreach (var o in orders)
            {
                o.RemoveBuilding(this);
            }
            StopOrder();
        }

        /// <summary>
        /// Detaches this building from the engaged order, both as engaged building and as assigned
        /// building, then clears the field so UpdateOrder picks the next order.
        /// </summary>
        private void StopOrder()
        {
            if (orderEnagaging != null)
            {
                orderEnagaging.RemoveEnagingBuilding(this);
                orderEnagaging.RemoveBuilding(this);
                orderEnagaging = null;
            }
        }
        #endregion

        /// <summary>
        /// Calculates the status of this building. 
        /// </summary>
        public void CalculateStatus()
        {
            // Resets the stats from the parameter, then adds bonuses. With CanStayedUnitsAttack
            // each staying unit adds one crenelle, and CrenelleByStayedUnit adds one more per that
            // many units, using integer division. Example: base 2, 3 units and
            // CrenelleByStayedUnit 2 give 2 + 3 + 1 = 6. The ability manager updates last, after
            // the base values are set.
            maxHP = Parameter.HP;
            Armor = Parameter.Armor;
            ViewRange = Parameter.ViewRange;
            Crenelle = Parameter.Crenelle;
            if (Parameter.CanStayedUnitsAttack)
            {
                Crenelle += this.StayedUnitCount;
            }
            if (Parameter.CrenelleByStayedUnit > 0)
            {
                Crenelle += this.StayedUnitCount / Parameter.CrenelleByStayedUnit;
            }
            // Cleared on every recalculation. UpdateGame skips production and construction
            // progress only while this flag is true.
            ProgressStopped = false;

            if (abilityManager != null)
                abilityManager.Update();

        }

        /// <summary>
        /// Same as the overload below, but the created building is discarded.
        /// </summary>
        public void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, bool isAppend)
        {
            IBuilding b;
            StartBuilding(buildingParam, targetTip, out b, isAppend);
        }

        public void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false)
        {
            newBuilding = null;
            // Every required kind must have at least one finished building, because
            // BuildingCountByKinds is raised only in OnBuild. Every cost entry must also be
            // affordable.
            if (buildingParam.RequireBuildings.All(param => this.Faction_.BuildingCountByKinds.ContainsKey(param) && 0 < this.Faction_.BuildingCountByKinds[param]))
            {
                if (Enumerable.Range(0, buildingParam.Costs.Length).IsEmpty(a => this.Faction.GetResource(a) < buildingParam.Costs[a]))
                {
                    // Resources are deducted only when Create returns a building. The new building
                    // then starts construction at once if it still exists.
                    newBuilding = World.BuildingManager.Create(buildingParam.GetType().FullName, this.Faction, targetTip.X, targetTip.Y);
                    if (newBuilding != null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            this.Faction.DecResource(i, buildingParam.Costs[i]);
                        }
                        if (newBuilding.Exists())
                            newBuilding.StartConstruction();
                    }
                }
            }
        }

        /// <summary>
        /// Skips the prerequisite and resource checks and deducts nothing.
        /// </summary>
        public void StartBuildingIgonorePrerequisite(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false)
        {
            newBuilding = World.BuildingManager.Create(buildingParam.GetType().FullName, this.Faction, targetTip.X, targetTip.Y);
            newBuilding.StartConstruction();
        }

        /// <summary>
        /// Start the creation of this building. 
        /// </summary>
        public bool StartConstruction(ITargetObject constructor = null, float progress = 0)
        {
            // Only a plan can start; sites and finished buildings return false.
            if (this.State != BuildingStatus.ConstructionPlanned)
            {
                return false;
            }

            // 他予約を解除
            this.RemoveOtherPlans();

            // The overlap check uses the finished building's group and mask bits, plus extra bits
            // for buildings that are not PathThrough. For an ally-only building the query's team
            // becomes the friendly team and its mask the other teams.
            CollisionObjectAttribute attribute = new CollisionObjectAttribute();
            attribute.ExceptionSelf = this.ObstacleObject.CollisionPtr;
            attribute.Team = Team.TeamAll;
            attribute.TeamMask = Team.TeamAll;

            ushort typeGroup = 136;
            ushort typeMask = 520;

            if (!Parameter.PathThrough)
            {
                if (Parameter.PathThroughOnlyAlly)
                {
                    typeGroup |= 768;
                    typeMask |= 768;
                    attribute.Team = Faction_.TeamFriend;
                    attribute.TeamMask = Faction_.TeamOthers;
                }
                else
                {
                    typeGroup |= 768;
                    typeMask |= 768;
                }
            }

            attribute.TypeGroup = typeGroup;
            attribute.TypeMask = typeMask;
            int hitCount;
            this.World.FieldScene.CollisionMap.GetHitRectangle(Position.X, Position.Y, Parameter.Size * 2 * 16, Parameter.Size * 2 * 16, 0, ref attribute, collisionObjects, out hitCount);
            for (int i = 0; i < hitCount; i++)
            {
                Collision.CollisionObject obj = collisionObjects[i];
                Unit u = null;
                Building b = null;
                Resource r = null;
                Collision.PathFindingObject pfob = obj.UserData as PathFindingObject;
                Collision.ObstacleObject ob = obj.UserData as Collision.ObstacleObject;
                // Each hit decides the outcome. A unit blocks the start, and an enemy unit also
                // cancels the plan. A building cancels and vanishes the plan. Any other obstacle
                // blocks unless it is a resource, and resources are ignored.
                if (pfob != null)
                {
                    u = pfob.UserData as Unit;
                }
                else if (ob != null)
                {
                    b = ob.UserData as Building;
                    r = ob.UserData as Resource;
                }
                if (u != null)
                {
                    // Uにぶつかっているとき
                    if (u.Faction != this.Faction)
                    {
                        // CancelProgress ends in Vanish, which returns the full cost while
                        // progress is still 0.
                        CancelProgress();
                    }
                    return false;
                }
                if (b != null)
                {
                    // Bにぶつかっているとき
                    CancelProgress();
                    // CancelProgress has already vanished the building, so this call returns at
                    // once.
                    Vanish();
                    return false;
                }
                if (r == null)
                {
                    return false;
                }
            }

            // Switches counters, collision bits, view range and model to the site state, then
            // announces the start.
            this.OnStartConstruction(progress, constructor);
            if (this.StartedUpdatingProgress != null)
            {
                this.StartedUpdatingProgress(constructor);
            }


            return true;

        }

        /// <summary>
        /// Pins HP at 1 and the view range at 0 for a plan. The planned count is raised here and
        /// lowered when construction starts, when it completes or when the plan vanishes.
        /// </summary>
        private void OnDecidePlan(ITargetObject planner = null)
        {
            // The setter keeps hp at min(maxHP, 1), since hp is already 1 from
            // GenerateObstacleObject.
            this.HP = 1;
            ushort typeGroup = 168;
            ushort typeMask = 552;
            this.ObstacleObject.TypeGroup = typeGroup;
            this.ObstacleObject.TypeMask = typeMask;

            ViewRange = 0;
            State = BuildingStatus.ConstructionPlanned;
            Faction_.BuildingPlannedCount++;
            Parameter.OnDecidePlan(this);
            this.SetGraphicsObject();
        }

        private void OnStartConstruction(float progress = 0, ITargetObject updater = null)
        {
            this.RemoveOtherPlans();
            // Health follows progress with a minimum of 1. Example: progress 30 on a 500-HP
            // building gives 150; progress 0 gives 1.
            this.hp = Math.Max(1, (int)(this.maxHP * progress / 100));
            this.Progress = progress;

            ushort typeGroup = 152;
            ushort typeMask = 536;

            // Only buildings with neither path-through flag add the extra collision bits and
            // switch grid blocking on at this stage.
            if (!Parameter.PathThrough && !Parameter.PathThroughOnlyAlly)
            {
                typeGroup |= 768;
                typeMask |= 768;
                ObstacleObject.EnableGrid = true;
            }
            ObstacleObject.TypeGroup = typeGroup;
            ObstacleObject.TypeMask = typeMask;

            if (State == BuildingStatus.ConstructionPlanned)
            {
                Faction_.BuildingPlannedCount--;
            }

            State = BuildingStatus.UnderConstruction;
            Parameter.OnStartConstruction(this);

            ViewRange = Parameter.ViewRange;
            // The view range controller is created by the first state that has a view and reused
            // afterwards, with its range and map tip updated each time.
            if (this.ViewRangeController == null)
            {
                this.ViewRangeController = new ViewRangeController(this.World, this.Faction, this.ViewRange, this.MaptipPos, this.Size, false);
            }

            this.ViewRangeController.Change(this.ViewRange, this.MaptipPos);

            this.SetGraphicsObject();
        }

        private void OnBuild(ITargetObject builder = null)
        {
            this.RemoveOtherPlans();

            // Setting exactly 100 absorbs an overshooting increment, which matters because
            // IsComplete compares for equality.
            this.Progress = 100;
            ushort typeGroup = 136;
            ushort typeMask = 520;

            // Both branches for buildings that are not PathThrough add the same bits and enable
            // grid blocking; PathThrough buildings stay off the grid.
            if (!Parameter.PathThrough)
            {
                if (Parameter.PathThroughOnlyAlly)
                {
                    typeGroup |= 768;
                    typeMask |= 768;
                    ObstacleObject.EnableGrid = true;
                }
                else
                {
                    typeGroup |= 768;
                    typeMask |= 768;
                    ObstacleObject.EnableGrid = true;
                }
            }
            this.ObstacleObject.TypeGroup = typeGroup;
            this.ObstacleObject.TypeMask = typeMask;

            if (this.State == BuildingStatus.ConstructionPlanned)
            {
                this.Faction_.BuildingPlannedCount--;
            }
            // Counts finished buildings per parameter type name. StartBuilding checks these counts
            // for prerequisites, and Vanish lowers them.
            if (this.Faction_.BuildingCountByKinds.ContainsKey(Parameter.GetType().FullName))
            {
                this.Faction_.BuildingCountByKinds[Parameter.GetType().FullName]++;
            }
            else
            {
                this.Faction_.BuildingCountByKinds.Add(Parameter.GetType().FullName, 1);
            }
            // Supply is granted on completion, and Vanish takes it back only for complete
            // buildings.
            Faction_.ActualMaxSupply += Parameter.Supply;

            ViewRange = Parameter.ViewRange;
            if (this.ViewRangeController == null)
            {
                this.ViewRangeController = new ViewRangeController(this.World, this.Faction, ViewRange, MaptipPos, Size, false);
            }
            this.ViewRangeController.Change(ViewRange, MaptipPos);

            // State must be Build before SetDefaultButton runs, so that the full button set is
            // enabled.
            State = BuildingStatus.Build;

            SetGraphicsObject();
            if (ButtonParameter != null)
                SetDefaultButton();

            Parameter.OnCompleted(this);
            if (Completed != null)
            {
                Completed();
            }
        }

        public bool UpdateProgress(float value, ITargetObject updater = null)
        {
            // A complete building takes no more progress and returns false.
            if (this.IsComplete)
            {
                return false;
            }

            // The first positive step on a site still at 0 raises StartedUpdatingProgress and runs
            // OnStartConstruction again. This happens only when a handler is attached.
            if (Progress == 0 && (value > 0) && StartedUpdatingProgress != null)
            {
                StartedUpdatingProgress(updater);
                OnStartConstruction(Progress, updater);
            }

            // hpInc is the gap between HP and the value that progress alone implies, so damage
            // already taken carries through the step. Example: MaxHP 200, Progress 50 and HP 80
            // give hpInc -20; adding 10 makes Progress 60 and HP ceil(120) - 20 = 100.
            int hpInc = HP - (int)Math.Ceiling((double)(MaxHP * Progress / 100));
            Progress += value;
            HP = (int)Math.Ceiling((double)(MaxHP * Progress / 100)) + hpInc;

            // Returns true only on the step that completes the building.
            if (Progress >= 100f)
            {
                OnBuild(updater);
                return true;
            }
            return false;
        }

        #region Updating

        /// <summary>
        /// Updates common parts. 
        /// </summary>
        private void UpdateCommon()
        {
            // Opens or closes crenelles that use the building's own bullet selector until the open
            // count matches crenelle. Example: crenelle 3 with 1 open opens 2.
            int crenellesToOpen = this.crenelle - this.openCrenelles.Count;
            if (crenellesToOpen > 0)
            {
                OpenCrenelle(GetModifiedBulletParameter, this, crenellesToOpen);
            }
            else if (crenellesToOpen < 0)
            {
                CloseCrenelle(GetModifiedBulletParameter, this, -crenellesToOpen);
            }

            // Each open crenelle's timer advances once per tick.
            foreach (Crenelle c in this.openCrenelles)
            {
                c.IncTimer();
            }

            // With CanStayedUnitsAttack, every staying unit's bullets gain range from the
            // building's size on each call. Straight bullets add Size*0.707*32, about 45.2 for
            // Size 2, and parabolic bullets also add StayedUnitBonusRange.
            if (Parameter.CanStayedUnitsAttack)
            {
                foreach (Unit u in StationList)
                {
                    foreach (BulletParameter bp in u.ModifiedBulletParameters)
                    {
                        switch (bp.Type)
                        {
                            case BulletType.Straight:
                                bp.MaxRange += this.Size * 0.707f * 32;
                                break;
                            case BulletType.Parabola:
                                bp.MaxRange += this.Parameter.StayedUnitBonusRange + this.Size * 0.707f * 32;
                                break;
                        }
                    }
                }
            }
            // Counts down each faction's positive Warnedtime entry by one per tick.
            for (int i = 0; i < Warnedtime.Length; i++)
            {
                if (Warnedtime[i] > 0) Warnedtime[i]--;
            }
        }

        /// <summary>
        /// Updates this building when no target. 
        /// </summary>
        private void UpdateFree()
        {
            // A building forbidden to attack does not search. Searching runs only on ticks that
            // are multiples of SearchEnemyTime, and only while fewer than Crenelle crenelles hold
            // a target.
            if (IsForbiddenAttacking) return;
            if (Time % SearchEnemyTime == 0)
            {

                if (freeCrenellePos < Crenelle)
                {
                    // The query takes every team as its own team and the faction's other teams as
                    // its mask, within a circle of radius ViewRange. The group and mask values are
                    // collision type bits.
                    collisionAttribute.TypeGroup = 512;
                    collisionAttribute.TypeMask = 64;
                    collisionAttribute.Team = Team.TeamAll;
                    collisionAttribute.TeamMask = this.Faction_.TeamOthers;

                    int len = 0;
                    if (freeCrenellePos >= Crenelle) return;
                    // Ground objects are searched first; the sky map is searched afterwards with
                    // the same filters.
                    this.World.FieldScene.CollisionMap.GetHitCircle(Pos.X, Pos.Y, ViewRange, ref collisionAttribute, collisionObjects, out len);
                    for (int i = 0; i < len; i++)
                    {
                        Collision.PathFindingObject pfob = collisionObjects[i].UserData as Collision.PathFindingObject;
                        Collision.ObstacleObject ob = collisionObjects[i].UserData as Collision.ObstacleObject;
                        Unit u = null;
                        Building b = null;
                        if (pfob != null)
                        {
                            u = pfob.UserData as Unit;
                        }
                        if (ob != null)
                        {
                            b = ob.UserData as Building;
                        }
                        if (u != null)
                        {
                            // Skips units that are excluded from searches, that cannot be found by
                            // enemies, or that are on the same team.
                            if (u.IsPreventedFromFindingEnemy) continue;
                            if (u.IsntFoundByEnemy) continue;
                            if (this.World.IsSameTeam(this.Faction, u.Faction)) continue;
                            if (freeCrenellePos < openCrenelles.Count)
                            {
                                // A successful assignment moves on to the next candidate; the loop
                                // stops once every crenelle holds a target.
                                if (AssignTarget(u))
                                {
                                    continue;
                                }
                            }
                            if (freeCrenellePos >= Crenelle)
                                break;
                        }
                        if (b != null)
                        {
                            if (b.IsPreventedFromFindingEnemy) continue;
                            if (this.World.IsSameTeam(this.Faction, b.Faction)) continue;
                            if (freeCrenellePos < openCrenelles.Count)
                            {
                                if (AssignTarget(b))
                                {
                                    continue;
                                }
                            }
                            if (freeCrenellePos >= Crenelle)
                                break;
                        }
                    }

                    if (freeCrenellePos >= Crenelle) return;
                    // Air objects get whatever crenelles the ground pass left free.
                    this.World.FieldScene.CollisionMapSky.GetHitCircle(Pos.X, Pos.Y, ViewRange, ref collisionAttribute, collisionObjects, out len);
                    for (int i = 0; i < len; i++)
                    {
                        Collision.PathFindingObject pfob = collisionObjects[i].UserData as Collision.PathFindingObject;
                        Collision.ObstacleObject ob = collisionObjects[i].UserData as Collision.ObstacleObject;
                        Unit u = null;
                        Building b = null;
                        if (pfob != null)
                        {
                            u = pfob.UserData as Unit;
                        }
                        if (ob != null)
                        {
                            b = ob.UserData as Building;
                        }
                        if (u != null)
                        {
                            if (u.IsPreventedFromFindingEnemy) continue;
                            if (u.IsntFoundByEnemy) continue;
                            if (this.World.IsSameTeam(this.Faction, u.Faction)) continue;
                            if (freeCrenellePos < openCrenelles.Count)
                            {
                                if (AssignTarget(u))
                                {
                                    continue;
                                }
                            }
                            if (freeCrenellePos >= Crenelle)
                                break;
                        }
                        if (b != null)
                        {
                            if (b.IsPreventedFromFindingEnemy) continue;
                            if (this.World.IsSameTeam(this.Faction, b.Faction)) continue;
                            if (freeCrenellePos < openCrenelles.Count)
                            {
                                if (AssignTarget(b))
                                {
                                    continue;
                                }
                            }
                            if (freeCrenellePos >= Crenelle)
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates this building when attacking someone. 
        /// </summary>
        private void UpdateAttack()
        {
            // Needs at least one open crenelle.
            if (this.openCrenelles.Count < 1)
            {
                return;
            }

            // When no crenelle is free, the first open one, which holds a target, is released so
            // that the order's target can take a slot.
            if (freeCrenellePos >= openCrenelles.Count || freeCrenellePos >= crenelle)
            {
                ReleaseCrenelle(openCrenelles.First());
            }

            // orderEnagaging is an attack order here, since UpdateGame calls this method only in
            // that case. Its target goes to the first free crenelle that can reach it.
            AssignTarget((orderEnagaging as BuildingOrderAttack).Target);
        }
        #endregion

        /// <summary>
        /// Updates the action. 
        /// </summary>
        private void UpdateAction()
        {
            // Crenelles to release are collected here and released after the loop. ReleaseCrenelle
            // removes and re-adds entries of openCrenelles, which would break the enumeration.
            LinkedList<Crenelle> removeList = new LinkedList<Crenelle>();
            int buildingAttackCount = 0;
            foreach (Crenelle cr in this.openCrenelles)
            {
                // Fires at most Crenelle shots per tick, counting only crenelles whose shot
                // produced a bullet.
                if (buildingAttackCount >= this.Crenelle)
                {
                    break;
                }
                // Release crenelle if doesn`t have target. 
                var target = cr.Target;
                if (target != null)
                {
                    // A target is dropped when attacking is forbidden, when it no longer exists,
                    // when it is a unit hidden from enemies, or when the bullet chosen for its
                    // distance cannot reach it.
                    if (IsForbiddenAttacking)
                    {
                        removeList.AddLast(cr);
                        continue;
                    }
                    if (!target.Exists())
                    {
                        removeList.AddLast(cr);
                        continue;
                    }
                    if (target is Unit && (target as Unit).IsntFoundByEnemy)
                    {
                        removeList.AddLast(cr);
                        continue;
                    }
                    // Only the horizontal distance is used to choose the bullet. Reach is then
                    // tested with the target's own IsHit against that bullet's MaxRange.
                    Vector3D vec = this.Position - target.Pos;
                    float dist = (float)Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
                    BulletParameter bp = cr.SelectBullet(target, dist);
                    if (bp == null || !target.IsHit(Position.X, Position.Y, bp.MaxRange))
                    {
                        removeList.AddLast(cr);
                        continue;
                    }
                }
                // If no bullet is assigned, release crenelle. 
                if (target != null)
                {
                    if (cr.BulletParam != null)
                    {
                        // Each bullet shot passes through the ability manager before it is
                        // counted.
                        var bullet = cr.ShootBullet(World.BulletManager_, this);
                        if (bullet != null)
                        {
                            this.abilityManager.ModifyBullet(bullet);
                            buildingAttackCount++;
                        }
                    }
                    else
                    {
                        removeList.AddLast(cr);
                    }
                }
            }
            foreach (Crenelle cr in removeList)
            {
                ReleaseCrenelle(cr);
            }
        }

        #region Actor10 members


        /// <summary>
        /// Indicates whether this object exitst. If exitsts return true, otherwise return false. 
        /// </summary>
        bool exists = true;

        /// <summary>
        /// Indicates whether this object exitst. If exitsts return true, otherwise return false. 
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            return this.exists;
        }



        #endregion

        #region building member
        public bool CancelProgress()
        {
            // Only a building that exists and is not complete can be cancelled.
            if (IsComplete || !this.Exists())
                return false;
            // A started site refunds 75% of each cost, truncated, so 200 becomes 150. Vanish
            // refunds the full cost only when progress is exactly 0, so the two refunds never
            // apply together.
            if (Progress > 0)
            {
                for (int i = 0; i < Parameter.Costs.Length; i++)
                {
                    this.Faction_.IncResource(i, (int)(Parameter.Costs[i] * 0.75f));
                }
            }
            if (Canceled != null)
            {
                Canceled();
            }
            Vanish();
            return true;
        }
        /// <summary>
        /// Vanish this building.
        /// </summary>
        public void Vanish()
        {
            // A second call returns at once, because exists is cleared at the end of the method.
            if (!this.Exists()) return;
            // hp is zeroed directly, so the HP setter, which acts only while hp is above 0, cannot
            // call Vanish again.
            this.hp = 0;
            // A building whose progress is still 0, such as a cancelled plan, gets its full cost
            // back.
            if (Progress == 0)
            {
                for (int i = 0; i < Parameter.Costs.Length; i++)
                {
                    this.Faction_.IncResource(i, Parameter.Costs[i]);
                }
            }
            if (Destoroyed != null)
            {
                Destoroyed();
            }
            this.ClearOrder();
            if (Vanished != null)
            {
                Vanished(this);
            }
            Parameter.OnVanish(this);

            if (abilityManager != null)
                abilityManager.OnVanish();

            // Technologies held by queue entries that are not yet completed are removed by name
            // from the faction's technology manager.
            this.QueueCollection.Where(a => !a.IsCompeted()).OfType<TechnologyQueueElement>().Select(a => a.Technology).ForEach(tech => Faction_.TechnologyManager.RemoveTechnologyWithName(tech.Name));

            Faction_.BuildingCount--;
            // Counters are reversed according to state: the planned count for a plan, and the kind
            // count and supply for a complete building.
            if (this.State == BuildingStatus.ConstructionPlanned)
            {
                Faction_.BuildingPlannedCount--;
            }
            if (this.IsComplete)
            {
                if (this.Faction_.BuildingCountByKinds.ContainsKey(Parameter.GetType().FullName))
                {
                    this.Faction_.BuildingCountByKinds[Parameter.GetType().FullName]--;
                }
                Faction_.ActualMaxSupply -= Parameter.Supply;
            }

            // Staying units are released before the building leaves, each sent out toward the
            // rally point.
            this.ReleaseAllUnit();

            Faction_.DecMilitaryPower(Parameter.Costs[0] + Parameter.Costs[1] + Parameter.Costs[2] + Parameter.Costs[3]);
            Faction_.FactionStatus.RemoveFromSelectedList(this);
            Faction_.FactionStatus.UnRegisterFromGroupedBuildings(this);
            // Actual removal is left to the building manager's removal queue. exists becomes false
            // only after BeVanished.
            World.BuildingManager_.AddRemovingQueue(this);

            BeVanished();
            this.exists = false;
            this.World.Map_.RemoveReconnaissance(this.Faction, this.Position.X, this.Position.Y);
        }

        /// <summary>
        /// 指定した座標と円が接触しているかを返す。
        /// </summary>
        /// <param name="posX"></param>
        /// <param name="posY"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        public bool IsHit(float posX, float posY, float radius)
        {
            // Tests whether a circle of the given radius around (posX, posY) touches the
            // building's square, which has sides of Size*32 and is centred on Position. When the
            // point lies beyond both half-sides, the distance to the nearest corner counts; beyond
            // one half-side, only the gap on that axis counts; inside the square is always a hit.
            // Example: Size 2 (half-side 32), point 40 away on X and level on Y: the gap is 8, a
            // hit for any radius above 8.
            float x = this.Position.X - posX;
            float y = this.Position.Y - posY;
            float size = this.Size * 32;
            // Checks left-top.
            if (x >= size / 2f && y >= size / 2f)
            {
                x -= size / 2f;
                y -= size / 2f;
                return x * x + y * y < radius * radius;
            }
            // Checks right-top.
            else if (x <= -size / 2f && y >= size / 2f)
            {
                x += size / 2f;
                y -= size / 2f;
                return x * x + y * y < radius * radius;
            }
            // Checks left-bottom.
            else if (x >= size / 2f && y <= -size / 2f)
            {
                x -= size / 2f;
                y += size / 2f;
                return x * x + y * y < radius * radius;
            }
            // Checks right-bottom.
            else if (x <= -size / 2f && y <= -size / 2f)
            {
                x += size / 2f;
                y += size / 2f;
                return x * x + y * y < radius * radius;
            }
            // Checks left.
            else if (x <= -size / 2f)
            {
                x += size / 2f;
                return x > -radius;
            }
            // Checks right.
            else if (x >= size / 2f)
            {
                x -= size / 2f;
                return x < radius;
            }
            // Checks top.
            else if (y <= -size / 2f)
            {
                y += size / 2f;
                return y > -radius;
            }
            // Checks bottom.
            else if (y >= size / 2f)
            {
                y -= size / 2f;
                return y < radius;
            }

            return true;
        }

        /// <summary>
        /// Returns the autocast object which has need name. When this building don`t have the object, returns null. 
        /// </summary>
        public AutoCast<IBuilding> GetAutoCastWithName(string name)
        {
            // Returns null when no auto-cast manager exists.
            if (this.AutoCastManager != null)
            {
                return this.AutoCastManager.GetAutoCasterWithName(name);
            }
            return null;
        }

        /// <summary>
        /// Returns the auto cast object which has need name. When this building don`t have the object, returns null. 
        /// </summary>
        public IAutoCast<IBuilding> GetIAutoCastWithName(string name)
        {
            if (this.AutoCastManager != null)
            {
                return this.AutoCastManager.GetAutoCasterWithName(name);
            }
            return null;
        }

        /// <summary>
        /// Indicates the function to level up a spell which this building have. 
        /// </summary>
        public bool LvUpSpellWithName(string name)
        {
            // Levels the named spell up by one; returns false without a name or a spell manager.
            if (name == null || this.SpellManager == null)
            {
                return false;
            }

            return this.SpellManager.LevelUpWithName(name, 1);
        }

        /// <summary>
        /// Returns the spell by interface. 
        /// </summary>
        public ISpell GetSpellWithName(string name)
        {
            if (name == null || this.SpellManager == null)
            {
                return null;
            }

            return this.SpellManager.GetSpellWithName(name, this);
        }

        public int GetLevel()
        {
            if (this.SpellManager == null)
                return 0;
            return this.SpellManager.GetLevel();
        }

        /// <summary>
        /// Sends the unit along the rally points, issuing one SelectTarget for each point in order.
        /// Returns false for a null unit, or when the rally point is disabled after CheckRemoved.
        /// </summary>
        public bool GrantRalllyPoint(IUnit unit)
        {
            if (unit == null)
            {
                return false;
            }

            this.RallyPoint.CheckRemoved();
            if (!this.RallyPoint.Enable)
            {
                return false;
            }
            var unitParameter = unit.Parameter;

            // Farmers get special routing only when some rally point targets a building that needs
            // workers.
            if (unitParameter.IsFarmer)
            {
                if (RallyPoint.Points.Any(a => a.Target is Building && ((Building)a.Target).WorkerCountRequired > 0))
                {
                    // minQueue is the point, among building points that need workers and are still
                    // below their requirement, whose building has the fewest workers. It is null
                    // when all of them are full.
                    var minQueue = RallyPoint.Points.Where(a => a.Target is Building && ((Building)a.Target).WorkerCountRequired > 0).Where(a => ((Building)a.Target).WorkerCountRequired > ((Building)a.Target).WorkerCount).OrderBy(a => ((Building)a.Target).WorkerCount).FirstOrDefault();

                    for (int i = 0; i < RallyPoint.Points.Count; i++)
                    {
                        var p = RallyPoint.Points[i];
                        if (p.Target != null)
                        {
                            var targetUnit = p.Target as Unit;
                            var targetBuilding = p.Target as Building;
                            var targetResource = p.Target as Resource;
                            if (targetUnit != null)
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetUnit, true);
                            }
                            else if (targetBuilding != null)
                            {
                                // Among building points, only minQueue receives the farmer; other
                                // building points are skipped.
                                if (minQueue != null && p == minQueue)
                                {
                                    // When the chosen point is this building and the unit can stay
                                    // now, the unit is sent to the position rather than to the
                                    // building.
                                    if (p.Target.UniqueID == this.UniqueID && this.IsNowStationable(unit))
                                    {
                                        this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.Target.Pos.X, p.Target.Pos.Y), true);
                                    }
                                    else
                                    {
                                        this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetBuilding, true);
                                    }
                                }
                            }
                            else if (targetResource != null)
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetResource, true);
                            }
                        }
                        else
                        {
                            this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.TargetPosition.X, p.TargetPosition.Y), true);
                        }
                    }
                    return true;
                }
            }
            // Farmers without such a point fall through to here. Unique units skip building points
            // that need a worker to stay or touch, and resource points are not handled for them.
            if (unitParameter.IsUnique)
            {
                foreach (var p in RallyPoint.Points)
                {
                    if (p.Target != null)
                    {

                        var targetUnit = p.Target as Unit;
                        var targetBuilding = p.Target as Building;
                        if (targetUnit != null)
                        {
                            this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetUnit, true);
                        }
                        else if (targetBuilding != null && !targetBuilding.Parameter.DoesRequireWorkerToStay && !targetBuilding.Parameter.DoesRequireWorkerToTouch)
                        {
                            if (p.Target.UniqueID == this.UniqueID && this.IsNowStationable(unit))
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.Target.Pos.X, p.Target.Pos.Y), true);
                            }
                            else
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetBuilding, true);
                            }
                        }
                    }
                    else
                    {
                        this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.TargetPosition.X, p.TargetPosition.Y), true);
                    }
                }
            }
            else
            {
                // All other units follow every point, including resource points.
                foreach (var p in RallyPoint.Points)
                {
                    if (p.Target != null)
                    {

                        var targetUnit = p.Target as Unit;
                        var targetBuilding = p.Target as Building;
                        var targetResource = p.Target as Resource;
                        if (targetUnit != null)
                        {
                            this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetUnit, true);
                        }
                        else if (targetBuilding != null)
                        {
                            if (p.Target.UniqueID == this.UniqueID && this.IsNowStationable(unit))
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.Target.Pos.X, p.Target.Pos.Y), true);
                            }
                            else
                            {
                                this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetBuilding, true);
                            }
                        }
                        else if (targetResource != null)
                        {
                            this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, targetResource, true);
                        }
                    }
                    else
                    {
                        this.Faction.World.UnitManager.SelectTarget(new IUnit[] { unit }, new Vector2D(p.TargetPosition.X, p.TargetPosition.Y), true);
                    }
                }
            }

            return true;
        }

        public int BeDamaged(ITargetObject src, int damage, float[] dmgType, bool ignoreArmor = false)
        {
            float dmgBonus = 1.0f;
            // Index 5 of dmgType, when present, is used as a damage multiplier, and the extra
            // damage is rounded up. Example: damage 20, multiplier 1.5 and armor 5 give 20 + 10 -
            // 5 = 25; armor 40 would give the minimum of 1.
            if (5 < dmgType.Length)
            {
                dmgBonus = dmgType[5];
            }
            var dmgBonusAttack = (int)Math.Ceiling(damage * (dmgBonus - 1.0f));
            int dmgMinusArmor = Math.Max(damage + dmgBonusAttack - (ignoreArmor ? 0 : this.Armor), 1);
            Utls.SetDamagePercent(World, this, src, dmgMinusArmor);
            // The HP setter clamps the result and vanishes the building at 0.
            HP -= dmgMinusArmor;
            if (src is Unit)
            {
                var u = (Unit)src;
                World.AddDamageLog("Time(" + this.World.CurrentTime + "),Building(" + this.Index + "),SrcUnit(" + u.Index + ")," + dmgMinusArmor + "," + damage);
            }
            else if (src is Building)
            {
                var u = (Building)src;
                World.AddDamageLog("Time(" + this.World.CurrentTime + "),Building(" + this.Index + "),SrcBuilding(" + u.Index + ")," + dmgMinusArmor + "," + damage);
            }
            else
            {
                World.AddDamageLog("Time(" + this.World.CurrentTime + "),Building(" + this.Index + "),SrcUnknown," + dmgMinusArmor + "," + damage + "," + damage);
            }
            if (dmgMinusArmor > 0)
            {
                // hitTime 2 keeps the red hit tint for two game ticks.
                this.hitTime = 2;
            }
            return dmgMinusArmor;
        }

        public int BeDamaged(Bullet src, int damage)
        {
            // Plans cannot be hit by bullets and report 0 damage.
            if (State == BuildingStatus.ConstructionPlanned) return 0;
            float dmgBonus = 1f;
            if (5 < src.Parameter.DamageBonus.Length)
            {
                dmgBonus *= src.Parameter.DamageBonus[5];
            }
            var dmgBonusAttack = (int)Math.Ceiling(damage * (dmgBonus - 1.0f));
            int dmgMinusArmor = Math.Max(damage + dmgBonusAttack - (src.Parameter.IgnoreArmor ? 0 : this.Armor), 1);
            Utls.SetDamagePercent(World, this, src, dmgMinusArmor);
            this.HP -= dmgMinusArmor;
            World.AddDamageLog("Time(" + this.World.CurrentTime + "),Building(" + this.Index + "),SrcUnknown," + dmgMinusArmor + "," + damage);
            if (dmgMinusArmor > 0)
            {
                this.hitTime = 2;
            }
            return dmgMinusArmor;
        }

        public int BeDamaged(Bullet src)
        {
            if (State == BuildingStatus.ConstructionPlanned) return 0;
            float dmgBonus = 1f;
            if (5 < src.Parameter.DamageBonus.Length)
            {
                dmgBonus *= src.Parameter.DamageBonus[5];
            }
            // Same formula as the overload above, with the bullet's own Attack as the damage.
            var dmgBonusAttack = (int)Math.Ceiling(src.Attack * (dmgBonus - 1.0f));
            int dmgMinusArmor = Math.Max(src.Attack + dmgBonusAttack - (src.Parameter.IgnoreArmor ? 0 : this.Armor), 1);
            Utls.SetDamagePercent(World, this, src, dmgMinusArmor);
            this.HP -= dmgMinusArmor;
            World.AddDamageLog("Time(" + this.World.CurrentTime + "),Building(" + this.Index + "),Unknown," + dmgMinusArmor);
            if (dmgMinusArmor > 0)
            {
                this.hitTime = 2;
            }
            return dmgMinusArmor;
        }

        /// <summary>
        /// Adds the process to vanish. 
        /// </summary>
        public void AddOnVanishEvent(Action<IBuilding> onVanish)
        {
            // Handlers are raised from Vanish with the vanishing building.
            Vanished += onVanish;
        }

        /// <summary>
        /// Removes the process to vanish. 
        /// </summary>
        public void RemoveOnVanishEvent(Action<IBuilding> onVanish)
        {
            Vanished -= onVanish;
        }

        public BulletParameter GetModifiedBulletParameter(string kindName)
        {
            // Returns null for an unknown kind name instead of throwing.
            if (!modifiedBulletParameterDic.ContainsKey(kindName))
            {
                return null;
            }
            return modifiedBulletParameterDic[kindName];
        }

        public BulletParameter GetModifiedBulletParameter(ITargetObject target = null, float distance = -1)
        {
            BulletParameter bp = null;

            int bulletIndex = 0;
            // SelectBullet, when set, chooses the index. An index past the end of the bullet list
            // gives null, and so does a missing list.
            if (SelectBullet != null)
            {
                bulletIndex = SelectBullet(this, target, distance);
            }

            if (Parameter.Bullets != null && Parameter.Bullets.Length > bulletIndex)
            {
                bp = ModifiedBulletParameters[bulletIndex];
            }
            return bp;
        }

        /// <summary>
        /// Assigns the target to a free crenelle. 
        /// </summary>
        public bool AssignTarget(ITargetObject target)
        {
            // Nothing is assigned when the target is null or every crenelle already holds a
            // target. Otherwise the call dispatches on Unit or Building, and any other target type
            // returns false.
            if (target == null || freeCrenellePos >= openCrenelles.Count || freeCrenellePos >= Crenelle)
            {
                return false;
            }
            if (freeCrenellePos < 0)
            {
                throw new System.Exception("freeCrenellePos is minus");
            }
            Unit u = target as Unit;
            Building b = target as Building;
            if (u != null)
            {
                return AssignTarget(u);
            }
            return b != null && AssignTarget(b);
        }

        /// <summary>
        /// Tries the free crenelles in order. Each one is taken at index freeCrenellePos, and one
        /// that fails is released, which moves it to the back, so the next pass examines the next
        /// free crenelle. The loop runs once for each free crenelle.
        /// </summary>
        public bool AssignTarget(Unit target)
        {
            if (target == null || freeCrenellePos >= openCrenelles.Count || freeCrenellePos >= Crenelle)
            {
                return false;
            }
            bool assigned = false;
            for (int i = 0; i < openCrenelles.Count - freeCrenellePos; i++)
            {
                Crenelle c = openCrenelles.ElementAt(freeCrenellePos);
                if (c == null || c.SelectBullet == null || !c.IsOpen)
                {
                    ReleaseCrenelle(c);
                    continue;
                }
                assigned = false;
                float distance = Utl.GetDistance(target.Pos.X, target.Pos.Y, Pos.X, Pos.Y);
                // The bullet is chosen for the distance between centres, and reach is checked with
                // the target's own IsHit. The bullet's space type must also match the flying
                // state: ground for landing or landed, air for flying or taking off, or All.
                ModifiedBulletParameter bp = c.SelectBullet(target, distance) as ModifiedBulletParameter;
                if (bp != null && target.IsHit(Pos.X, Pos.Y, bp.MaxRange))
                {
                    if (bp.SpaceType == BulletSpaceType.All
                        || (bp.SpaceType == BulletSpaceType.Ground && (target.FlyingState == FlyingState.Landing || target.FlyingState == FlyingState.Landed))
                        || (bp.SpaceType == BulletSpaceType.Air && (target.FlyingState == FlyingState.Flying || target.FlyingState == FlyingState.TakingOff)))
                    {
                        c.AssingnTarget(target, bp);
                        // The crenelle already sits at index freeCrenellePos, so advancing the
                        // index marks it as holding a target.
                        freeCrenellePos++;
                        assigned = true;
                        break;
                    }
                }
                if (!assigned)
                {
                    ReleaseCrenelle(c);
                }
            }
            return assigned;
        }

        public bool AssignTarget(Building target)
        {
            if (target == null || freeCrenellePos >= openCrenelles.Count || freeCrenellePos >= Crenelle)
            {
                return false;
            }
            bool assigned = false;
            for (int i = 0; i < openCrenelles.Count - freeCrenellePos; i++)
            {
                Crenelle c = openCrenelles.ElementAt(freeCrenellePos);
                if (c == null || c.SelectBullet == null || !c.IsOpen)
                {
                    ReleaseCrenelle(c);
                    continue;
                }
                assigned = false;
                float distance = Utl.GetDistance(target.Pos.X, target.Pos.Y, Pos.X, Pos.Y);
                ModifiedBulletParameter bp = c.SelectBullet(target, distance) as ModifiedBulletParameter;
                if (bp != null && target.IsHit(Pos.X, Pos.Y, bp.MaxRange))
                {
                    // Buildings can be targeted only with All or Ground bullets.
                    if (bp.SpaceType == BulletSpaceType.All || bp.SpaceType == BulletSpaceType.Ground)
                    {
                        c.Target = target;
                        c.BulletParam = bp;
                        freeCrenellePos++;
                        assigned = true;
                        break;
                    }
                }
                if (!assigned)
                {
                    ReleaseCrenelle(c);
                }
            }
            return assigned;
        }


        public bool IsStationableObject()
        {
            // A building holds units only when it is complete and has a non-zero capacity.
            if (this.Parameter.Capacity == 0) return false;
            if (!this.IsComplete) return false;
            return true;
        }

        public bool IsNowStationable(IUnit u)
        {
            // Checks in order: the unit type is in StationableUnits, the building can hold units,
            // both are on the same team, the unit may stay, capacity is left for its weight, and
            // the unit itself is ready. Example: capacity 8 with 6 used and a unit weight of 3 is
            // refused, since 8 < 9.
            if (!this.Parameter.StationableUnits.Contains(u.Parameter.GetType().FullName)) return false;
            if (!this.IsStationableObject()) return false;
            if (!World.IsSameTeam(u.Faction, this.Faction))
            {
                return false;
            }
            if (!u.Parameter.CanState)
            {
                return false;
            }
            if (this.Parameter.Capacity < StationCount + u.Parameter.StationWeight)
            {
                return false;
            }
            if (!u.CanStationNow())
            {
                return false;
            }
            return true;
        }

        public bool StayUnit(IUnit unit)
        {
            Unit u = unit as Unit;
            if (u == null || !IsNowStationable(u))
            {
                return false;
            }
            // A unit already staying counts as success and is not added twice.
            if (StationList.Contains(u))
            {
                return true;
            }
            // UnitStaying handlers may veto the stay.
            if (UnitStaying != null && !UnitStaying(this, u)) return false;
            StationCount += u.Parameter.StationWeight;
            StationList.Add(u);
            if (Parameter.CanStayedUnitsAttack)
            {
                // The staying unit gets one crenelle that uses its own bullet selector, with
                // itself as generator; RemoveStayedUnit closes the matching crenelle.
                OpenCrenelle(u.GetModifiedBulletParameter, u, 1);
            }
            // Moves the unit to the building's position and marks it as staying.
            u.Escape(this.Pos);
            u.IsStay = true;
            if (UnitStayed != null)
            {
                UnitStayed(this, u);
            }
            return true;
        }

        /// <summary>
        /// An unknown ID leaves u null, which the overload below rejects.
        /// </summary>
        public bool MigrateStayedUnit(ITargetObject dist, int uniqueID)
        {
            if (dist == null || !dist.Exists())
            {
                return false;
            }
            Unit u = null;
            foreach (Unit u2 in StationList)
            {
                if (u2.UniqueID == uniqueID)
                {
                    u = u2;
                    break;
                }
            }

            return MigrateStayedUnit(dist, u);
        }

        public bool MigrateStayedUnit(ITargetObject dist, IUnit u)
        {
            if (dist == null || !dist.Exists())
            {
                return false;
            }
            Unit unit = u as Unit;
            if (unit == null)
            {
                return false;
            }
            if (!StationList.Contains(unit))
            {
                return false;
            }
            // The unit is removed here only after it has stationed in the destination.
            if (!unit.Station(dist))
            {
                return false;
            }
            RemoveStayedUnit(unit);
            return true;
        }

        public bool RemoveStayedUnit(IUnit unit)
        {
            if (unit == null)
            {
                return false;
            }
            Unit u = unit as Unit;
            if (u == null || !StationList.Contains(unit))
            {
                return false;
            }
            // Frees the unit's weight and closes the crenelle that StayUnit opened for it.
            StationCount -= u.Parameter.StationWeight;
            StationList.Remove(u);
            if (Parameter.CanStayedUnitsAttack)
            {
                CloseCrenelle(u.GetModifiedBulletParameter, u, 1);
            }
            return true;
        }

        public void ReleaseSelectedUnit(int ID)
        {
            // Releases the first staying unit with that unique ID, if there is one.
            foreach (Unit unit in StationList)
            {
                if (unit.UniqueID == ID)
                {
                    ReleaseSelectedUnit(unit);
                    break;
                }
            }
        }

        public void ReleaseSelectedUnit(Unit u)
        {
            this.RallyPoint.CheckRemoved();

            // With an enabled rally point and a building that is not PathThrough, the unit leaves
            // on the side facing the first rally point. The larger axis of the offset picks the
            // side, and the exit lies at unit radius + half the footprint + 4 from the centre.
            // Example: Size 2 at (100,100), point at (300,150), radius 10: X dominates, so the
            // exit is at (146,100).
            if (this.RallyPoint.Enable && !Parameter.PathThrough)
            {
                var p = this.RallyPoint.Points.FirstOrDefault();
                Vector2D vec = new Vector2D(0, 0);
                Point2D pcap = new Point2D(4, 4);
                if (p.Target != null)
                {
                    vec.X = p.Target.Pos.X - this.Pos.X;
                    vec.Y = p.Target.Pos.Y - this.Pos.Y;
                }
                else
                {
                    vec.X = p.TargetPosition.X - this.Pos.X;
                    vec.Y = p.TargetPosition.Y - this.Pos.Y;
                }
                Point2D div = new Point2D(0, 0);
                if (System.Math.Abs(vec.X) > System.Math.Abs(vec.Y))
                {
                    div.X = vec.X > 0 ? 1 : -1;
                }
                else
                {
                    // A tie between the axes, including a zero offset, chooses the Y axis, and a Y
                    // of 0 then gives -1.
                    div.Y = vec.Y > 0 ? 1 : -1;
                }
                vec.X = div.X * (u.Radius + this.Size * 32 / 2 + pcap.X);
                vec.Y = div.Y * (u.Radius + this.Size * 32 / 2 + pcap.Y);
                u.ReleaseStation(this, new Vector2D((int)(this.Pos.X + vec.X), (int)(this.Pos.Y + vec.Y)));
            }
            else
            {
                // Otherwise the unit's own ReleaseStation picks the spot.
                u.ReleaseStation(this);
            }
            if (UnitReleased != null)
            {
                UnitReleased(this, u);
            }
            // Once out, the unit follows the rally points.
            GrantRalllyPoint(u);
        }

        public void ReleaseAllUnit()
        {
            // Walks from the end, so the loop stays valid if releasing a unit removes it from
            // StationList.
            for (int i = StationList.Count - 1; i >= 0; i--)
            {
                var unit = StationList[i];
                this.ReleaseSelectedUnit(unit);
            }
        }

        public void DrawMiniMap()
        {
            // Drawn only while the building exists, its tile is open for the current player's
            // faction, and that faction has seen it finished.
            if (!Exists())
            {
                return;
            }
            if (!World.Map_.BeOpened(World.Factions[World.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
            {
                return;
            }
            if (!SearchedBuilding[World.UIScene.CurrentPlayerID])
            {
                return;
            }
            World.MiniMap.Draw(Position.X, Position.Y, Faction.Index);
        }

        #endregion

        #region crenelle
        /// <summary>
        /// Crenelles in use: those holding a target come first, up to freeCrenellePos, followed by
        /// free ones.
        /// </summary>
        private LinkedList<Crenelle> openCrenelles = new LinkedList<Crenelle>();

        /// <summary>
        /// Closed crenelles kept so that OpenCrenelle can reuse them.
        /// </summary>
        private LinkedList<Crenelle> closedCrenelles = new LinkedList<Crenelle>();

        /// <summary>
        /// 銃眼の標的を解放する。
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool ReleaseCrenelle(Crenelle c)
        {
            // Releasing moves the crenelle to the back of the open list with no target or bullet.
            // A crenelle holding a target is released only while freeCrenellePos is at least 1;
            // otherwise nothing changes.
            if (c == null || !openCrenelles.Contains(c))
            {
                return false;
            }
            if (c.Target != null)
            {
                if (freeCrenellePos < 1)
                {
                    return false;
                }
                freeCrenellePos--;
            }
            openCrenelles.Remove(c);
            c.Target = null;
            c.BulletParam = null;
            openCrenelles.AddLast(c);
            return true;
        }
        /// <summary>
        /// 関数を指定したが、まだ撃っていない銃眼をその関数で新規に開く
        /// </summary>
        /// <param name="bulletSelector"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public int OpenCrenelle(Func<ITargetObject, float, BulletParameter> bulletSelector, ITargetObject generator, int num = 1)
        {
            // Reuses closed crenelles whose selector equals bulletSelector, by delegate equality,
            // and creates new ones for the rest, so num crenelles are opened for any num of 0 or
            // more. Reused crenelles keep their original generator.
            LinkedList<Crenelle> removeList = new LinkedList<Crenelle>();
            foreach (Crenelle c in closedCrenelles)
            {
                if (removeList.Count >= num)
                {
                    break;
                }
                if (c.SelectBullet == bulletSelector)
                {
                    removeList.AddLast(c);
                }
            }
            foreach (Crenelle c in removeList)
            {
                closedCrenelles.Remove(c);
            }
            while (removeList.Count < num)
            {
                removeList.AddLast(new Crenelle(bulletSelector, generator, 0, null, null));
            }
            foreach (Crenelle c in removeList)
            {
                c.IsOpen = true;
                c.Target = null;
                openCrenelles.AddLast(c);
            }
            return removeList.Count;
        }

        /// <summary>
        /// 指定された関数を使っている銃眼を撃たれているだけでなく、撃っていないものでも閉じていくことで、銃眼を減らす。
        /// </summary>
        /// <param name="bulletSelector"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public int CloseCrenelle(Func<ITargetObject, float, BulletParameter> bulletSelector, ITargetObject generator, int num = 1)
        {
            // Closes up to num open crenelles that have this selector and generator, idle ones
            // first. Crenelles holding a target are released and then closed. Example: num 2 with
            // one idle and two targeted matches closes the idle one and one targeted one.
            LinkedList<Crenelle> removeListTargetted = new LinkedList<Crenelle>();
            LinkedList<Crenelle> removeListFreeTarget = new LinkedList<Crenelle>();
            foreach (Crenelle c in openCrenelles)
            {
                if (removeListFreeTarget.Count >= num)
                {
                    break;
                }
                if (c.SelectBullet == bulletSelector && c.Generator == generator)
                {
                    if (c.Target != null)
                    {
                        removeListTargetted.AddLast(c);
                    }
                    else
                    {
                        removeListFreeTarget.AddLast(c);
                    }
                }
            }

            int r = 0;
            foreach (Crenelle c in removeListFreeTarget)
            {
                if (r >= num)
                {
                    break;
                }
                openCrenelles.Remove(c);
                c.IsOpen = false;
                closedCrenelles.AddLast(c);
                r++;
            }
            foreach (Crenelle c in removeListTargetted)
            {
                if (r >= num)
                {
                    break;
                }
                ReleaseCrenelle(c);
                openCrenelles.Remove(c);
                c.IsOpen = false;
                closedCrenelles.AddLast(c);
                r++;
            }
            return r;
        }

        /// <summary>
        /// Indicates the crenelle number. The range of fire is equal to this. 
        /// </summary>
        public int Crenelle
        {
            get
            {
                return crenelle;
            }
            set
            {
                // Negative values are clamped to 0.
                crenelle = Math.Max(value, 0);
            }
        }


        #endregion

        public override void OnUpdate()
        {
            // Game logic runs only while World allows the game to progress; screen placement is
            // updated on every frame regardless.
            if (World.CanProgressGames())
            {
                this.UpdateGame();
            }
            this.UpdateDrawing();
        }

        /// <summary>
        /// Updates the game. 
        /// </summary>
        private void UpdateGame()
        {
            if (this.Updating != null)
            {
                this.Updating();
            }
            // The rally point refresh uses the same cadence as the enemy search.
            if (this.Time % SearchEnemyTime == 0)
            {
                this.RallyPoint.Update();
            }
            if (this.State == BuildingStatus.Build)
            {
                if (AutoCastManager != null)
                    AutoCastManager.Update();

                if (SpellManager != null)
                    SpellManager.Update(Faction_.CoolDownSpeed, this);

                // The enabled buttons are rebuilt on every tick while the building is built.
                SetDefaultButton();
                this.UpdateOrder();

                // Production advances at the faction's work speed unless ProgressStopped is set.
                if (!ProgressStopped)
                    this.QueueCollection.Update(Faction_.WorkSpeed);

                // Any faction that sees the tile now will remember this building afterwards.
                for (int i = 0; i < World.Factions.Count; i++)
                {
                    if (World.Map_.BeSeen(World.Factions[i], MaptipPos.X, MaptipPos.Y))
                        SearchedBuilding[i] = true;
                }

                this.UpdateCommon();
                // The free search runs when there is no order, and an attack order uses
                // UpdateAttack. Other orders skip targeting, but UpdateAction still fires at
                // targets already held.
                if (this.orderEnagaging == null)
                {
                    this.UpdateFree();
                }
                else if (this.orderEnagaging is BuildingOrderAttack)
                {
                    this.UpdateAttack();
                }

                this.UpdateAction();
            }
            else if (this.State == BuildingStatus.UnderConstruction)
            {
                // A site gains 100 / MakingTime * WorkSpeed percent per tick; MakingTime 400 at
                // speed 1 adds 0.25 and finishes after 400 ticks.
                if (!ProgressStopped)
                    UpdateProgress(100f / Parameter.MakingTime * Faction_.WorkSpeed);
            }

            if (ViewRangeController != null)
                ViewRangeController.Change(ViewRange, MaptipPos);

            // Counts down the hit tint on every game tick.
            this.hitTime--;
        }

        /// <summary>
        /// Updates the drawing. 
        /// </summary>
        private void UpdateDrawing()
        {
            float x, y;
            // Converts map coordinates to screen coordinates, then subtracts the view's screen
            // position.
            Utl.MapPostoScreenPos(out x, out y, Position.X, Position.Y, 0);
            this.positionOnScreen.X = x - World.UIScene.ViewStatus.ScreenPosition.X;
            this.positionOnScreen.Y = y - World.UIScene.ViewStatus.ScreenPosition.Y;

            // Buildings more than 256 pixels outside the screen are hidden, which makes Draw
            // return null.
            if (this.positionOnScreen.X < -256 || this.positionOnScreen.X > ScreenConfiguration.ScreenWidth + 256 ||
                this.positionOnScreen.Y < -256 || this.positionOnScreen.Y > ScreenConfiguration.ScreenHeight + 256)
            {
                this.IsShown = false;
            }
            else
            {
                this.IsShown = true;
            }

            this.drawPriority = (int)Utls.GetObjectDrawingPriority(this.positionOnScreen.Y, 0);
        }

        /// <summary>
        /// Updates action of orders. 
        /// </summary>
        private void UpdateOrder()
        {
            BuildingOrder order = null;
            if (this.orderEnagaging != null)
            {
                // The engaged order is dropped once it is no longer valid. Queued orders are then
                // dequeued until one is valid, with invalid ones discarded, or until the queue is
                // empty.
                if (!this.orderEnagaging.IsValidFor(this))
                {
                    StopOrder();
                }
            }
            if (orderEnagaging == null)
            {
                BuildingOrder o = order;
                while (o == null || !o.IsValidFor(this))
                {
                    if (o != null && !o.IsValidFor(this))
                    {
                        o = null;
                    }
                    if (orders.Count > 0)
                    {
                        o = orders.Dequeue();
                    }
                    else
                    {
                        break;
                    }
                }
                if (o != null)
                {
                    orderEnagaging = o;
                    orderEnagaging.AddEngagingBuilding(this);
                }
            }

        }
        public override void OnDestruct()
        {
            // Once the obstacle is disposed, RemoveOtherPlans returns at once.
            ObstacleObject.Dispose();
        }

        public ModelObject3D Draw()
        {
            // Returns the model to render, or null.
            if (!this.IsShown) return null;

            if (modelObject == null)
            {
                return null;
            }

            umw.Color bright = umw.Color.White;
            Color factionColor = Define.Colors[Faction.Index];
            umw.Color color = new umw.Color((float)factionColor.R, (float)factionColor.G, (float)factionColor.B, (float)factionColor.A);
            // The owner sees its own plans untinted, and other players never see a plan. A
            // building in sight turns red after a hit. One out of sight but seen finished before
            // is drawn at half brightness and half faction colour. Otherwise nothing is drawn.
            if (State == BuildingStatus.ConstructionPlanned && World.Factions[World.UIScene.CurrentPlayerID] == this.Faction)
            {
                return modelObject;
            }
            else if (World.Factions_[World.UIScene.CurrentPlayerID].AbleToSeeAllObjects || World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
            {
                if (hitTime > 0)
                {
                    bright.G = 0f;
                    bright.B = 0f;
                }
            }
            else if (SearchedBuilding[World.UIScene.CurrentPlayerID])
            {
                bright.R = 0.5f;
                bright.G = 0.5f;
                bright.B = 0.5f;
                color.R *= 0.5f;
                color.G *= 0.5f;
                color.B *= 0.5f;
            }
            else
            {
                return null;
            }
            if (State == BuildingStatus.ConstructionPlanned && Faction_.Index != World.UIScene.CurrentPlayerID)
            {
                return null;
            }
            // Material 0 takes the faction colour and every later material the brightness colour.
            // Complete buildings also show the fire effect with that brightness.
            for (int i = 0; i < Math.Min(modelObject.MaterialCount, 1); i++)
            {
                modelObject.SetVertexColor(i, ref color);
            }
            if (IsComplete)
            {
                World.objectDependencyEffects.ShowFire(this, bright);
            }
            for (int i = 1; i < modelObject.MaterialCount; i++)
            {
                modelObject.SetVertexColor(i, ref bright);
            }
            return modelObject;
        }
        #region unit

        /// <summary>
        /// 建物が停泊できるユニット類の数量のweightget,set。
        /// </summary>
        public int StationCount;

        /// <summary>
        /// このビルディングに停泊しているユニットのリスト。
        /// </summary>
        public List<Unit> StationList = new List<Unit>();

        /// <summary>
        /// Returns the stayed units. 
        /// </summary>
        public IUnit[] StayedUnits
        {
            // Returns a copy; the setter ignores its value.
            get { return StationList.ToArray(); }
            set { }
        }
        #endregion

        /// <summary>
        /// Indicates the production queue. 
        /// </summary>
        public ActionQueue QueueCollection { get; private set; }

        /// <summary>
        /// A game-parameter index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// A kind indetification number.
        /// </summary>
        public int KindID { get; private set; }

        /// <summary>
        /// A unique indetification number.
        /// </summary>
        public int UniqueID { get; private set; }

        /// <summary>
        /// A unit refers to the reference to this building from other extracted units.
        /// </summary>
        public IBuilding Holder { get; private set; }

        /// <summary>
        ///a building`s ability manager that implement IAbilityManager
        /// </summary>
        public IAbilityManager AbilityManager { get { return abilityManager; } }

        public IEnumerable<ButtonCoreMember<IBuilding>> EnableButtons { get; private set; }

        public IDictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> ButtonParameter { get; private set; }

        IEnumerable<UserButtonParameterHolder<IBuilding>> IEnableButton<IBuilding>.ButtonParameter { get { return this.ButtonParameter.Select(d => d.Value); } }

        /// <summary>
        /// Indicates the button to select this building. 
        /// </summary>
        public ButtonCoreMember<IBuilding> SelectButton { get; private set; }

        public AutoCastManager<Building, IBuilding> AutoCastManager { get; private set; }

        public SpellManager<Building, IBuilding> SpellManager { get; private set; }

        public int HP
        {
            get
            {
                return hp;
            }
            set
            {
                // Writes take effect only while hp is above 0. A positive value is clamped to
                // maxHP, while zero or less sets 0 and vanishes the building. Once hp is 0,
                // further writes are ignored.
                if (hp > 0)
                {
                    if (value > 0)
                        hp = Math.Min(maxHP, value);
                    else
                    {
                        hp = 0;
                        Vanish();
                    }
                }
            }
        }

        public int MaxHP
        {
            get
            {
                return maxHP;
            }
        }

        public int Armor
        {
            get
            {
                return armor;
            }
            set
            {
                // Negative armor is clamped to 0.
                armor = Math.Max(value, 0);
            }
        }

        public int WorkerCount
        {
            get;
            set;
        }

        public int WorkerCountRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether this building is collecting resources or not. 
        /// </summary>
        public bool IsCollectingResources { get; set; }

        public float SpeedToCorrectResource { get; set; }

        public int ReactNum
        {
            get
            {
                return reactNum;
            }
            set
            {
                // Negative values are clamped to 0.
                reactNum = Math.Max(value, 0);
            }
        }

        public IFaction GetFaction()
        {
            return this.Faction;
        }

        public bool IsForbiddenSpelling
        {
            get;
            set;
        }

        public bool IsForbiddenAttacking
        {
            get;
            set;
        }
    }
}
