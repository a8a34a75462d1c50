/*
 * Models one unit on the battlefield: its stats, its order queue, its collision and pathfinding
 * body, its vision, its bullets and its drawing. Orders enter through AddOrder into a queue. On
 * each game tick OnUpdate calls UpdateGame, which runs the nested ActionManager. ActionManager
 * moves the next valid order into OrderEnagaging and gives it to one of its reusable UnitAction
 * subclasses, whose Update returns the action type to switch to next. The private static
 * ActionCollision class answers spatial questions such as enemy search, reachability and nearby
 * buildings or resources, using static buffers that every query overwrites. SetParameter runs
 * before the collision body exists; Escape and Enter work as a pair that takes the unit off the
 * map and puts it back, including its collision body and reconnaissance entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    /// <summary>
    /// The constructor adds each unit to World.FieldScene as an actor. A unit that has escaped
    /// stays alive but has no PathFindingObject, so any code that touches PathFindingObject first
    /// checks IsEscaping or null.
    /// </summary>
    internal class Unit : umw.Actor3D, IUnit, ITargetObject, ITargetObjectInternal, IEnableButton<IUnit>
    {
        /// <summary>
        /// Used as both team and team mask wherever a collision body or query should consider every
        /// team.
        /// </summary>
        private const Collision.Team AllTeams = Collision.Team.TeamAll;
        /// <summary>
        /// Compared against PathFindingObject.State; the actions treat a match as the end of the
        /// unit's current movement.
        /// </summary>
        private const Collision.PathFindingObjectState PathIdle = (Collision.PathFindingObjectState)0;
        /// <summary>
        /// Value attackingTime holds outside an attack swing. UnitActionAttack compares
        /// attackingTime with AttackDelay + AttackRigor, so this value keeps the swing window
        /// closed and makes CanChangeNextAction true unless a bullet's delay plus rigor reaches it.
        /// </summary>
        private const int AttackingTimeIdle = 536870911;

        /// <summary>
        /// Standing and walking textures with their frame overlays, fetched in SetParameter; Draw
        /// uses the walking pair whenever Velocity is non-zero. textureShadow stays as it was when
        /// the kind has an empty shadow path, and Draw skips the shadow while it is null.
        /// </summary>
        private umw.Texture texture;
        private umw.Texture textureWalk;
        private umw.Texture textureFrame;
        private umw.Texture textureWalkFrame;
        private umw.Texture textureShadow;
        private Cutin cutin;
        /// <summary>
        /// Facing index from Utl.GetDirection. UpdateGame sets it from movement and ChangeDirection
        /// sets it directly; DrawUnit and the front-direction helpers read it.
        /// </summary>
        private int direction;
        /// <summary>
        /// Re-entry counter raised while HP reaches zero or Vanish runs. While it is above zero, HP
        /// assignments of zero or less are ignored, so a Vanishing or Vanished handler that damages
        /// this unit cannot start a second death.
        /// </summary>
        private byte vanishing;
        private int hp;
        /// <summary>
        /// Picks an index into Parameter.Bullets from the target and distance. CalculateStatus
        /// reloads it from Parameter.SelectBullet. When it is null, the bullet lookups use index 0.
        /// </summary>
        private Func<IUnit, ITargetObject, float, int> selectBullet;
        /// <summary>
        /// Per-unit copies of the faction's bullet values, index-aligned with Parameter.Bullets. A
        /// slot stays null when its bullet name is null or the parameter's Faction is not a
        /// Faction.
        /// </summary>
        private ModifiedBulletParameter[] modifiedBulletParameters;
        private int maxHP;
        private float attackRange;
        private float viewRange;
        private int armor;
        private float expBonusRatio;
        private float exp;
        /// <summary>
        /// Sum of the StationWeight of the units carried through Station; IsNowStationable compares
        /// it with Parameter.Capacity.
        /// </summary>
        public int StationCount;
        /// <summary>
        /// Set by Station when this unit boards another unit, and cleared by ReleaseStation.
        /// </summary>
        public bool IsStay;
        private float speed;
        /// <summary>
        /// Countdown for the hit flash. BeDamaged sets it to 2, UpdateGame decrements it each game
        /// tick, and Draw zeroes the green and blue channels while it is positive, so the unit
        /// shows red for about two ticks after a hit.
        /// </summary>
        private int hitTime;
        /// <summary>
        /// World position. After each UpdateGame, X and Y match PathFindingObject and Z equals
        /// Height. It is a public field, so writing it does not move the collision body; Warp and
        /// Enter set both.
        /// </summary>
        internal Vector3D Position;
        /// <summary>
        /// Per-button state keyed by button position. SetButton creates it empty and the four
        /// Get/SetButton accessors add an entry for a key on first use, so those accessors need
        /// SetButton to have run.
        /// </summary>
        private IDictionary<Tuple<int, int>, IndivisualButtonHolderParameter<IUnit>> indivisualButtonHolderParameter;

        /// <summary>
        /// Collision and pathfinding body on the ground or sky map. It is null before the
        /// constructor creates it and while the unit has escaped, which is why Speed, ThroughOthers
        /// and SetParameter check it.
        /// </summary>
        internal Collision.PathFindingObject PathFindingObject { get; private set; }

        /// <summary>
        /// Map tile under Position, refreshed by UpdateVision and used in the BeSeen visibility
        /// checks.
        /// </summary>
        public umw.Point2D MaptipPos { get; private set; }

        public ViewRangeController ViewRangeController { get; private set; }

        /// <summary>
        /// Order being carried out. ActionManager.ChangeNextOrder sets it from the queue and
        /// ActionManager.StopOrderActually clears it. Actions test its type to choose between
        /// obeying an explicit order and acting on their own.
        /// </summary>
        public UnitOrder OrderEnagaging { get; private set; }

        /// <summary>
        /// Returns the live queue, not a copy; the front entry is the next order to start.
        /// </summary>
        public IEnumerable<UnitOrder> Orders
        {
            get { return orders; }
        }

        public bool IsHoldPosition { get; private set; }

        internal ActionManager ActionManager_ { get; private set; }

        internal AbilityManager AbilityManager_ { get; private set; }

        /// <summary>
        /// One countdown per faction, sized from World.FactionCount; UpdateGame lowers every
        /// positive entry by one per game tick.
        /// </summary>
        public int[] Warnedtime { get; set; }

        public int[] DamageStore { get; set; }

        public Func<IUnit, ITargetObject, float, int> SelectBullet
        {
            get { return selectBullet; }
            set { selectBullet = value; }
        }

        /// <summary>
        /// Returns the array built in SetParameter, index-aligned with Parameter.Bullets.
        /// </summary>
        public BulletParameter[] ModifiedBulletParameters
        {
            get { return modifiedBulletParameters; }
            set { }
        }

        public bool CanStateNow
        {
            get { return canStateNow; }
            set { canStateNow = value; }
        }

        /// <summary>
        /// Returns a new array copied from StationList, so callers can iterate it while units are
        /// being released.
        /// </summary>
        public IUnit[] StayedUnits
        {
            get { return StationList.ToArray(); }
            set { }
        }

        public int TimeAfterCreated { get; private set; }

        public World World { get; private set; }

        public IFaction Faction
        {
            get { return Faction_; }
        }

        public Faction Faction_ { get; private set; }

        public UnitParameter Parameter { get; private set; }

        public FlyingState FlyingState { get; private set; }

        public string Name
        {
            get { return Parameter.Name; }
        }

        public int ClickedWidth
        {
            get { return Parameter.ClickedWidth; }
        }

        public int ClickedHeight
        {
            get { return Parameter.ClickedHeight; }
        }

        public float Radius { get; private set; }

        public float Height { get; private set; }

        public Vector3D Pos
        {
            get { return Position; }
        }

        public Vector2D Vel
        {
            // Horizontal displacement during the last game tick, taken from positionLog in
            // UpdateGame. Draw uses a zero velocity to pick the standing animation.
            get { return new Vector2D(Velocity.X, Velocity.Y); }
        }

        /// <summary>
        /// Reports CanStateNow, which CalculateStatus resets from Parameter.CanState.
        /// </summary>
        public bool CanStationNow()
        {
            return CanStateNow;
        }

        public bool IsPreventedFromFindingEnemy { get; set; }

        public bool IsTransparent { get; set; }

        public bool IsSemitransparent { get; set; }

        public bool IsntFoundByEnemy { get; set; }

        public bool IsntHitWithBullet { get; set; }

        /// <summary>
        /// While above zero, AddOrder accepts only appended orders and ActionManager.Update does
        /// not start the next queued order. CalculateStatus lowers it by one per call and never
        /// below zero.
        /// </summary>
        public int DeniningAcceptingNextOrderCount { get; set; }

        public bool IsAlcoholIconShowing { get; set; }

        public bool IsReiryokuIconShowing { get; set; }

        public bool IsBuildingIconShowing { get; set; }

        public bool IsMPBarShown { get; set; }

        public float MPBarCurrent { get; set; }

        public float MPBarMax { get; set; }

        /// <summary>
        /// Returns StationCount, the summed StationWeight of carried units, so it equals the number
        /// of units only when every weight is one.
        /// </summary>
        public int StayedUnitCount
        {
            get { return StationCount; }
        }

        /// <summary>
        /// CalculateStatus assigns Parameter.TakeBullet to this event, replacing any handlers added
        /// earlier. BeDamaged(Bullet) raises it after the damage is applied.
        /// </summary>
        public event Action<IBullet, IUnit, int, int> TakeBullet;

        public event Action<IUnit, IUnit> UnitStayed;

        public event Action<IUnit, IUnit> UnitReleased;

        public Dictionary<string, object> UserValues { get; set; }

        public event Action Updating;

        public event Action<IUnit> Vanished;

        public event Action<IUnit> Vanishing;

        public event Action<ITargetObject> Shooting;

        public event Action<IUnit> Escaping;

        public event Action<IUnit, IBuilding> CompletedBuilding;

        public event Action<IUnit, IBuilding> CanceledBuilding;

        public event Action<IUnit> ChangedActualAction;

        public umw.Texture Thumbnail { get; private set; }

        public thrts.UnitAction ActualAction
        {
            get { return ActionManager_.ActualAction; }
        }

        public bool IsEscaping { get; private set; }

        /// <summary>
        /// True for a farmer that is neither escaping nor engaged in an order; IsNeetSoldire
        /// applies the same test to non-farmers.
        /// </summary>
        public bool InNeetFarmer
        {
            get { return Parameter.IsFarmer && !IsEscaping && OrderEnagaging == null; }
        }

        public bool IsNeetSoldire
        {
            get { return !Parameter.IsFarmer && !IsEscaping && OrderEnagaging == null; }
        }

        public bool IsSummon { get; set; }

        public bool IsDetector { get; set; }

        public bool DoFindEnemyAutomatically { get; set; }

        /// <summary>
        /// Assignments are ignored once the unit no longer exists. A positive value is clamped to
        /// maxHP. A value of zero or less starts a death unless one is already in progress.
        /// </summary>
        public int HP
        {
            get { return hp; }
            set
            {
                if (!exists)
                {
                    return;
                }
                if (value > 0)
                {
                    hp = Math.Min(maxHP, value);
                    return;
                }
                // Guards re-entry: an assignment of zero or less made by a Vanishing handler, or
                // made while Vanish runs, returns here.
                if (vanishing > 0)
                {
                    return;
                }
                vanishing++;
                hp = 0;
                // Vanishing handlers run with hp already at zero. A handler may assign a positive
                // HP, which takes the positive branch above and keeps the unit alive.
                if (Vanishing != null)
                {
                    Vanishing(this);
                }
                // Vanish runs only if no handler raised hp again. For example, a handler that sets
                // HP = 1 leaves hp at 1 and skips Vanish.
                if (hp == 0)
                {
                    Vanish();
                }
                vanishing--;
            }
        }

        /// <summary>
        /// Lowering MaxHP clamps current HP through the HP setter; raising it leaves HP unchanged.
        /// CalculateStatus writes the maxHP field directly and clamps at its end.
        /// </summary>
        public int MaxHP
        {
            get { return maxHP; }
            set
            {
                maxHP = value;
                if (HP > maxHP)
                {
                    HP = maxHP;
                }
            }
        }

        /// <summary>
        /// Negative values become zero. The value is also written to PathFindingObject.Velocity
        /// when a collision body exists, so movement uses it at once.
        /// </summary>
        public float Speed
        {
            get { return speed; }
            set
            {
                speed = Math.Max(value, 0f);
                if (PathFindingObject != null)
                {
                    PathFindingObject.Velocity = speed;
                }
            }
        }

        /// <summary>
        /// Reads as zero while the unit has escaped, so UpdateVision gives an escaped unit no
        /// sight.
        /// </summary>
        public float ViewRange
        {
            get
            {
                if (IsEscaping)
                {
                    return 0f;
                }
                return viewRange;
            }
            set { viewRange = Math.Max(value, 0f); }
        }

        /// <summary>
        /// Armor, DamageRatio, ExpBonusRatio and Exp below all clamp negative values to zero, so
        /// armor in BeDamaged can only lower damage.
        /// </summary>
        public int Armor
        {
            get { return armor; }
            set { armor = Math.Max(value, 0); }
        }

        public float DamageRatio
        {
            get { return damageRatio; }
            set { damageRatio = Math.Max(value, 0f); }
        }

        public float ExpBonusRatio
        {
            get { return expBonusRatio; }
            set { expBonusRatio = Math.Max(value, 0f); }
        }

        public float Exp
        {
            get { return exp; }
            set { exp = Math.Max(value, 0f); }
        }

        /// <summary>
        /// Reads as false and ignores writes while there is no collision body, so a value set while
        /// the unit has escaped is not kept.
        /// </summary>
        public bool ThroughOthers
        {
            get
            {
                if (PathFindingObject == null)
                {
                    return false;
                }
                return PathFindingObject.ThroughOthers;
            }
            set
            {
                if (PathFindingObject == null)
                {
                    return;
                }
                PathFindingObject.ThroughOthers = value;
            }
        }

        public bool IsForbiddenSpelling { get; set; }

        public bool IsForbiddenAttacking { get; set; }

        public IFaction GetFaction()
        {
            return Faction;
        }

        public int Index { get; private set; }

        public int KindID { get; private set; }

        public int UniqueID { get; private set; }

        public IUnit Holder { get; private set; }

        public IAbilityManager AbilityManager
        {
            get { return AbilityManager_; }
        }

        public Action<Unit> OnVanished { get; set; }

        public ButtonCoreMember<IUnit> NeetButton { get; private set; }

        /// <summary>
        /// Deferred LINQ query rebuilt by SetDefaultButton. Each enumeration creates new
        /// ButtonCoreMember objects for the holders whose Current parameter is set.
        /// </summary>
        public IEnumerable<ButtonCoreMember<IUnit>> EnableButtons { get; private set; }

        public IDictionary<Tuple<int, int>, UserButtonParameterHolder<IUnit>> ButtonParameter { get; private set; }

        /// <summary>
        /// The IEnableButton view drops the position keys and yields only the holders.
        /// </summary>
        IEnumerable<UserButtonParameterHolder<IUnit>> IEnableButton<IUnit>.ButtonParameter
        {
            get { return ButtonParameter.Select(pair => pair.Value); }
        }

        public ButtonCoreMember<IUnit> SelectButton { get; private set; }

        public ButtonCoreMember<IUnit> StayButton { get; private set; }

        public AutoCastManager<Unit, IUnit> AutoCastManager { get; private set; }

        public SpellManager<Unit, IUnit> SpellManager { get; private set; }

        /// <summary>
        /// The last four X/Y positions, oldest first, shifted by UpdateGame each game tick. Index 0
        /// gives the facing over three ticks, and the entry before the last gives the per-tick
        /// velocity. The constructor and ChangeDirection fill every slot with the current position.
        /// </summary>
        private umw.Vector2D[] positionLog = new umw.Vector2D[4];
        private umw.Vector2D positionOnScreen;
        private umw.Vector2D Velocity;
        /// <summary>
        /// Pending orders, front first. Every enqueue here is paired with order.AddUnit(this), and
        /// every removal with order.RemoveUnit(this).
        /// </summary>
        private Queue<UnitOrder> orders = new Queue<UnitOrder>();
        private bool exists = true;
        /// <summary>
        /// Incremented by UpdateGame on every game tick the unit is on the map. UnitActionAttack
        /// starts a new swing only when bullet.AttackSpeed &lt; attackTime, so the large start
        /// value lets the first swing begin at once unless AttackSpeed is at least as large.
        /// </summary>
        private float attackTime = 8.5070587e+37f;
        /// <summary>
        /// Position inside the current attack swing. It is reset to 0 when a swing starts and
        /// counted up by UnitActionAttack, which fires at AttackDelay and holds the swing until
        /// AttackDelay + AttackRigor.
        /// </summary>
        private int attackingTime = AttackingTimeIdle;
        /// <summary>
        /// The same ModifiedBulletParameter objects as modifiedBulletParameters, keyed by bullet
        /// name for GetModifiedBulletParameter(string). Add throws if a name appears twice in
        /// Parameter.Bullets.
        /// </summary>
        private Dictionary<string, ModifiedBulletParameter> modifiedBulletParameterDic = new Dictionary<string, ModifiedBulletParameter>();
        private float damageRatio = 1f;
        private bool canStateNow = true;
        /// <summary>
        /// Units carried inside this unit. Station and ReleaseStation keep it in step with
        /// StationCount.
        /// </summary>
        public List<Unit> StationList = new List<Unit>();

        /// <summary>
        /// Sets the default flags, fills the position history with the spawn point and creates the
        /// managers. It then applies the parameter and creates a sky or ground collision body
        /// depending on the Air move-type bit. Last, it registers reconnaissance at the spawn point
        /// and adds the unit to the field scene.
        /// </summary>
        public Unit(World world, int index, int uniqueID, UnitParameter parameter, float posX, float posY, IFaction faction)
        {
            World = world;
            Index = index;
            Faction_ = (Faction)faction;
            IsHoldPosition = false;
            IsEscaping = false;
            IsStay = false;
            DoFindEnemyAutomatically = true;
            IsPreventedFromFindingEnemy = false;
            IsTransparent = false;
            IsSemitransparent = false;
            IsForbiddenSpelling = false;
            IsForbiddenAttacking = false;
            IsntFoundByEnemy = false;
            IsntHitWithBullet = false;
            DeniningAcceptingNextOrderCount = 0;
            IsAlcoholIconShowing = false;
            IsReiryokuIconShowing = false;
            IsBuildingIconShowing = false;
            IsMPBarShown = false;
            UniqueID = uniqueID;
            UserValues = new Dictionary<string, object>();
            Velocity.X = 0f;
            Velocity.Y = 0f;
            // Filling every slot with the spawn point keeps the first UpdateGame from seeing
            // movement and turning the unit.
            for (int i = 0; i < positionLog.Length; i++)
            {
                positionLog[i].X = posX;
                positionLog[i].Y = posY;
            }
            Position.X = posX;
            Position.Y = posY;
            MaptipPos = World.Map_.GetMapTipIndex(Position.X, Position.Y);
            AutoCastManager = new AutoCastManager<Unit, IUnit>(this);
            Priority = 10;
            Warnedtime = new int[world.FactionCount];
            DamageStore = new int[world.FactionCount];
            ActionManager_ = new ActionManager(this);
            AbilityManager_ = new AbilityManager(this);
            Holder = this;
            // Runs while PathFindingObject is still null, so its collision steps are skipped; the
            // Create*Collision call below sets Jump and the team instead.
            SetParameter(parameter);
            if ((Parameter.MoveType & UnitParameter.UnitMoveType.Air) != 0)
            {
                CreateSkyCollision(posX, posY);
                FlyingState = FlyingState.Flying;
            }
            else
            {
                CreateGroundCollision(posX, posY);
                FlyingState = FlyingState.Ground;
            }
            if (FlyingState == FlyingState.Flying)
            {
                // A flying unit starts at cruise height, 100 above the ground with negative ground
                // counted as zero. Ground height 30 gives 130; ground height -20 gives 100.
                Height = Math.Max(0f, World.Map_.GetHeightOnPoint(Position.X, Position.Y)) + 100f;
            }
            else
            {
                Height = World.Map_.GetHeightOnPoint(Position.X, Position.Y);
            }
            Position.Z = Height;
            // Built from ViewRange, which SetParameter has already filled through CalculateStatus.
            ViewRangeController = new ViewRangeController(World, Faction, ViewRange, MaptipPos, FlyingState == FlyingState.Flying);
            world.Map_.AddReconnaissance(Faction, Position.X, Position.Y);
            World.FieldScene.AddActor(this);
        }

        /// <summary>
        /// Applies a unit parameter, on creation or to turn this unit into another kind, and keeps
        /// faction counts, bullets, HP, textures, auto-casts, spells and buttons consistent with
        /// it. A null parameter is ignored. Parts that depend on arrays in the parameter are
        /// rebuilt only when those arrays differ from the previous parameter's, so applying the
        /// same parameter again keeps the existing managers.
        /// </summary>
        public void SetParameter(UnitParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            // previousHP is the old kind's base HP; current HP is shifted by the change in base
            // HP. On the first call it equals the new base HP, so the shift is zero and hp starts
            // full.
            int previousHP;
            if (Parameter == null)
            {
                previousHP = parameter.HP;
                hp = parameter.HP;
            }
            else
            {
                previousHP = Parameter.HP;
            }

            // Bullet copies are rebuilt when the new parameter has bullets and there was no
            // previous parameter, or the old array is a different instance, or its names differ.
            // When the new bullets are null, the old copies stay.
            if (parameter.Bullets != null && (Parameter == null || parameter.Bullets != Parameter.Bullets || !Parameter.Bullets.SequenceEqual(parameter.Bullets)))
            {
                modifiedBulletParameters = new ModifiedBulletParameter[parameter.Bullets.Length];
                modifiedBulletParameterDic.Clear();
                for (int i = 0; i < parameter.Bullets.Length; i++)
                {
                    // Values come from the parameter's own faction through
                    // GetBulletParameterValue. A null name or an owner that is not a Faction
                    // leaves the slot null and out of the dictionary.
                    var bulletFaction = parameter.Faction as Faction;
                    if (parameter.Bullets[i] != null && bulletFaction != null)
                    {
                        var value = bulletFaction.GetBulletParameterValue(parameter.Bullets[i]);
                        modifiedBulletParameters[i] = new ModifiedBulletParameter(value);
                        modifiedBulletParameterDic.Add(parameter.Bullets[i], modifiedBulletParameters[i]);
                    }
                }
            }

            // The old kind's figures are removed while Parameter still holds the old kind, so
            // UnregistFromFaction subtracts the old population, kind count and cost.
            // RegistToFaction below then adds the new ones.
            if (Parameter != null)
            {
                UnregistFromFaction();
            }

            // Captured before Parameter is replaced, so the reference comparisons below can tell
            // whether the new kind brings different arrays.
            var oldAutocasterParams = Parameter != null ? Parameter.AutocasterParams : null;
            var oldSpellParams = Parameter != null ? Parameter.SpellParams : null;
            var oldButtonParams = Parameter != null ? Parameter.ButtonParams : null;

            Parameter = parameter;
            KindID = Parameter.Faction.GetUnitKindID(Parameter.GetType().FullName);
            RegistToFaction();
            // Example: old base HP 100, new base HP 150, current hp 80. CalculateStatus sets maxHP
            // to 150, then HP += 50 gives 130.
            int hpDifference = parameter.HP - previousHP;
            // Passing false skips AbilityManager_.Update during this reset.
            CalculateStatus(false);
            IsSummon = Parameter.IsSummon;
            IsDetector = Parameter.IsDetector;
            HP += hpDifference;
            Radius = Parameter.Radius;
            texture = World.ResourceContainer.GetFactionTexture(Parameter.Animation.Path);
            textureWalk = World.ResourceContainer.GetFactionTexture(Parameter.AnimationWalk.Path);
            textureFrame = World.ResourceContainer.GetFactionTexture(Parameter.AnimationFrame.Path);
            textureWalkFrame = World.ResourceContainer.GetFactionTexture(Parameter.AnimationWalkFrame.Path);
            Thumbnail = World.GetThumbnailTexture(parameter.ThumbnailPath);
            if (Parameter.ShadowImagePath != string.Empty)
            {
                textureShadow = World.ResourceContainer.GetTexture(Parameter.ShadowImagePath);
            }
            // A cut-in that was already loaded belongs to the old kind, so it is dropped and
            // loaded again from the new parameter.
            if (cutin != null)
            {
                cutin = null;
                StartLoadCutin();
            }
            // Applies only when a collision body already exists; during construction
            // Create*Collision sets Jump itself.
            if (PathFindingObject != null)
            {
                PathFindingObject.Jump = Parameter.CanJump;
            }

            if (Parameter.AutocasterParams != null)
            {
                // A different caster array on a later call replaces the AutoCastManager. Otherwise
                // existing casters are kept and only names not yet present are appended, so a
                // repeated name is added once.
                if (oldAutocasterParams != null && Parameter.AutocasterParams != oldAutocasterParams)
                {
                    AutoCastManager = new AutoCastManager<Unit, IUnit>(this);
                }
                Parameter.AutocasterParams
                    .Where(p => p != null && !AutoCastManager.Casts.ContainsKey(p.Name))
                    .ForEach(p => AutoCastManager.AppendAutoCaster(new AutoCast<IUnit>(World, p, this)));
            }

            // The spell manager comes from the owning Faction and is replaced only when the spell
            // array reference changes. With no spells, the previous SpellManager stays.
            if (Parameter.SpellParams != null && Parameter.SpellParams.Length > 0 && Parameter.Faction is Faction && oldSpellParams != Parameter.SpellParams)
            {
                SpellManager = ((Faction)Parameter.Faction).GetSpellManager(this);
            }

            // Button setup runs only when the button array reference changes. SetButton has to
            // come before SetDefaultButton, which reads ButtonParameter. A stay button is built
            // only for kinds that can be stationed.
            if (Parameter.ButtonParams != null && Parameter.ButtonParams != oldButtonParams)
            {
                var ownerFaction = Parameter.Faction as Faction;
                string kindName = Parameter.GetType().FullName;
                SetButton(ownerFaction.GetUnitButtonParameter(kindName));
                SetSelectButton(ownerFaction.GetUnitSelectButtonParameter(kindName));
                if (Parameter.IsFarmer)
                {
                    SetNeetFarmerButton(ownerFaction.GetNeetFarmerButtonParameter(kindName));
                }
                if (Parameter.CanState)
                {
                    var stayButtonParameter = ownerFaction.GetStayButtonParameter(kindName);
                    // Attaches a StayCanselButtonParameter as the system parameter before the stay
                    // button is built from it.
                    stayButtonParameter.SetSystemParamter(new StayCanselButtonParameter());
                    SetStayButton(stayButtonParameter);
                }
                SetDefaultButton();
            }

            // Spell buttons are reset, and OnLvUp is called once, only when the spell array
            // changed.
            if (SpellManager != null && oldSpellParams != Parameter.SpellParams)
            {
                SpellManager.InitSpellButtonStatus(this);
                OnLvUp();
            }

            if (AutoCastManager != null)
            {
                AutoCastManager.InitButtonStatus();
            }
        }

        /// <summary>
        /// Replaces the button layout and discards all per-button auto-cast and progress state that
        /// belonged to the previous layout.
        /// </summary>
        public void SetButton(IDictionary<Tuple<int, int>, UserButtonParameterHolder<IUnit>> buttonParameter)
        {
            ButtonParameter = buttonParameter;
            indivisualButtonHolderParameter = new Dictionary<Tuple<int, int>, IndivisualButtonHolderParameter<IUnit>>();
        }

        public void SetSelectButton(UserButtonParameter<IUnit> selectButtonParameter)
        {
            SelectButton = new ButtonCoreMember<IUnit>(selectButtonParameter);
        }

        /// <summary>
        /// Returns the auto-cast getter stored for a button position, creating an empty holder the
        /// first time a position is used.
        /// </summary>
        public Func<IUnit, AutoCast<IUnit>> GetButtonAutoCast(Tuple<int, int> buttonHolderKey)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IUnit>();
            }
            return indivisualButtonHolderParameter[buttonHolderKey].GetAutoCast;
        }

        public void SetButtonAutoCast(Tuple<int, int> buttonHolderKey, Func<IUnit, AutoCast<IUnit>> value)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IUnit>();
            }
            indivisualButtonHolderParameter[buttonHolderKey].GetAutoCast = value;
        }

        public Func<float> GetButtonProgress(Tuple<int, int> buttonHolderKey)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IUnit>();
            }
            return indivisualButtonHolderParameter[buttonHolderKey].Progress;
        }

        public void SetButtonProgress(Tuple<int, int> buttonHolderKey, Func<float> value)
        {
            if (!indivisualButtonHolderParameter.ContainsKey(buttonHolderKey))
            {
                indivisualButtonHolderParameter[buttonHolderKey] = new IndivisualButtonHolderParameter<IUnit>();
            }
            indivisualButtonHolderParameter[buttonHolderKey].Progress = value;
        }

        public void SetNeetFarmerButton(UserButtonParameter<IUnit> neetButtonParameter)
        {
            NeetButton = new ButtonCoreMember<IUnit>(neetButtonParameter);
        }

        public void SetStayButton(UserButtonParameter<IUnit> stayButtonParameter)
        {
            StayButton = new ButtonCoreMember<IUnit>(stayButtonParameter);
        }

        /// <summary>
        /// UpdateGame calls this on every game tick while the unit is on the map. Holders with a
        /// null Current are skipped, and the Cast with its null check keeps only non-null holders.
        /// </summary>
        public void SetDefaultButton()
        {
            EnableButtons = ButtonParameter
                .Select(pair => pair.Value)
                .Where(holder => holder.Current != (UserButtonParameter<IUnit>)null)
                .Cast<UserButtonParameterHolder<IUnit>>()
                .Where(holder => holder != null)
                .Select(holder => new ButtonCoreMember<IUnit>(holder));
        }

        /// <summary>
        /// Throwing form of TryGetButtonParameterHolder, for callers that require a holder at that
        /// position.
        /// </summary>
        public UserButtonParameterHolder<IUnit> GetButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            UserButtonParameterHolder<IUnit> holder = TryGetButtonParameterHolder(column, row);
            if (holder == null)
            {
                throw new Exception("その位置にボタンホルダーは存在しません");
            }
            return holder;
        }

        /// <summary>
        /// Shared search over holders with a non-null Current that also pass predicate. It returns
        /// the first whose current button sits at (column, row), or null when none does.
        /// </summary>
        private UserButtonParameterHolder<IUnit> GetButtonParameterHolderCore(ButtonPosition column, ButtonPosition row, Func<UserButtonParameterHolder<IUnit>, bool> predicate)
        {
            return ButtonParameter
                .Select(pair => pair.Value)
                .Where(holder => holder.Current != (UserButtonParameter<IUnit>)null)
                .Where(predicate)
                .FirstOrDefault(holder => holder.Current.Position.Item1 == column && holder.Current.Position.Item2 == row);
        }

        public UserButtonParameterHolder<IUnit> TryGetButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            return GetButtonParameterHolderCore(column, row, _ => true);
        }

        public UserButtonParameterHolder<IUnit> TryGetVisbleButtonParameterHolder(ButtonPosition column, ButtonPosition row)
        {
            return GetButtonParameterHolderCore(column, row, holder => holder.Visible);
        }

        public ButtonParameter<IUnit> TryGetButtonParameter(ButtonPosition column, ButtonPosition row)
        {
            UserButtonParameterHolder<IUnit> holder = TryGetButtonParameterHolder(column, row);
            if (holder == null)
            {
                return null;
            }
            return holder.Current.Parameter;
        }

        /// <summary>
        /// Adds an order and reports whether it was taken. The rules are checked in this order. A
        /// running privilege-mode order accepts only appended orders. An appended patrol merges
        /// into a preceding patrol. While DeniningAcceptingNextOrderCount is positive, only appends
        /// are taken. Otherwise a non-append replaces everything.
        /// </summary>
        public bool AddOrder(UnitOrder order, bool isAppend)
        {
            // The running privilege-mode order cannot be interrupted here. A non-append order is
            // refused and the queue stays as it is.
            if (OrderEnagaging is UnitOrderPrivilegeMode)
            {
                if (isAppend)
                {
                    orders.Enqueue(order);
                    order.AddUnit(this);
                    return true;
                }
                return false;
            }

            // An appended patrol extends the last queued patrol, or the engaged patrol when the
            // queue is empty, with the new order's second waypoint instead of queueing a new
            // order. Example: a patrol with waypoints [A, B] and an appended patrol [X, C] give
            // [A, B, C], and the new order releases this unit.
            if (order is UnitOrderPatrol && isAppend)
            {
                UnitOrderPatrol lastPatrol;
                if (orders.Count > 0)
                {
                    lastPatrol = orders.Last() as UnitOrderPatrol;
                }
                else
                {
                    lastPatrol = OrderEnagaging as UnitOrderPatrol;
                }
                var patrol = order as UnitOrderPatrol;
                if (lastPatrol != null)
                {
                    lastPatrol.Targets.Add(patrol.Targets[1]);
                    patrol.RemoveUnit(this);
                }
                else
                {
                    orders.Enqueue(order);
                    order.AddUnit(this);
                }
                return true;
            }

            // Only appends get through. A replacing order also drops every queued order and is
            // refused, while the engaged order keeps running.
            if (DeniningAcceptingNextOrderCount > 0)
            {
                if (isAppend)
                {
                    orders.Enqueue(order);
                    order.AddUnit(this);
                    return true;
                }
                ClearOrderQueue();
                return false;
            }

            // ClearOrder drops the queue and stops the engaged order, so the new order is the next
            // one to start.
            if (!isAppend)
            {
                ClearOrder();
            }
            orders.Enqueue(order);
            order.AddUnit(this);
            return true;
        }

        /// <summary>
        /// Drops invalid orders from the front, releasing this unit from each, until it finds a
        /// valid one; later entries are not checked. Unlike ActionManager.HasNextOrder, which only
        /// counts, this changes the queue.
        /// </summary>
        public bool HasNextOrder()
        {
            while (orders.Any())
            {
                UnitOrder order = orders.Peek();
                if (order.IsValid() && order.IsValidFor(this))
                {
                    return true;
                }
                order.RemoveUnit(this);
                orders.Dequeue();
            }
            return false;
        }

        /// <summary>
        /// Releases this unit from every queued order before emptying the queue; the engaged order
        /// is untouched.
        /// </summary>
        public void ClearOrderQueue()
        {
            foreach (UnitOrder order in orders)
            {
                order.RemoveUnit(this);
            }
            orders.Clear();
        }

        /// <summary>
        /// Empties the queue and ends the engaged order through StopOrder.
        /// </summary>
        private void ClearOrder()
        {
            ClearOrderQueue();
            StopOrder();
        }

        /// <summary>
        /// StopOrderActually does not finalize an attack that is still mid-swing, but it still
        /// releases the engaged order.
        /// </summary>
        public void StopOrder()
        {
            ActionManager_.StopOrderActually();
        }

        /// <summary>
        /// Skipped while the unit has escaped, because the collision body is then null.
        /// </summary>
        public void UpdatePath()
        {
            if (IsEscaping)
            {
                return;
            }
            PathFindingObject.UpdatePathSync();
            PathFindingObject.UpdatePath(0);
        }

        /// <summary>
        /// Resets every modifiable stat and flag to the parameter's base values, then lets
        /// AbilityManager_.Update apply the current abilities when updateAbility is true. Current
        /// hp is kept and clamped to the new MaxHP. Each call also counts
        /// DeniningAcceptingNextOrderCount down by one.
        /// </summary>
        public void CalculateStatus(bool updateAbility = true)
        {
            IsntFoundByEnemy = false;
            IsntHitWithBullet = false;
            IsForbiddenAttacking = false;
            IsForbiddenSpelling = false;
            // Example: a count of 3 lets three calls pass before orders are accepted again; at 0
            // it stays 0.
            DeniningAcceptingNextOrderCount -= 1;
            if (DeniningAcceptingNextOrderCount < 0)
            {
                DeniningAcceptingNextOrderCount = 0;
            }
            DoFindEnemyAutomatically = true;
            IsAlcoholIconShowing = false;
            IsReiryokuIconShowing = false;
            IsBuildingIconShowing = false;
            IsTransparent = false;
            IsSemitransparent = false;
            // Written to the field so the HP setter's clamp waits until the end, after abilities
            // may have raised MaxHP.
            maxHP = Parameter.HP;
            Speed = Parameter.Speed;
            ViewRange = Parameter.ViewRange;
            Armor = Parameter.Armor;
            DamageRatio = Parameter.DamageRatio;
            ExpBonusRatio = Parameter.ExpBonusRatio;
            Exp = Parameter.Exp;
            IsSummon = Parameter.IsSummon;
            CanStateNow = Parameter.CanState;
            // Reset on every call; it has an effect only while a collision body exists.
            ThroughOthers = false;
            SelectBullet = Parameter.SelectBullet;
            // Replaces the event's whole delegate list with the parameter's handler, which may be
            // null.
            TakeBullet = Parameter.TakeBullet;
            if (modifiedBulletParameters != null)
            {
                foreach (ModifiedBulletParameter bulletParameter in modifiedBulletParameters)
                {
                    if (bulletParameter != null)
                    {
                        bulletParameter.ReloadParameter();
                    }
                }
            }
            if (updateAbility && AbilityManager_ != null)
            {
                AbilityManager_.Update();
            }
            // Re-applies hp through the setter. Above MaxHP it is clamped; a hp of zero or less
            // starts a death.
            if (hp >= MaxHP)
            {
                HP = MaxHP;
                return;
            }
            HP = hp;
        }

        /// <summary>
        /// Moves the unit to another faction, which must be a Faction since it is cast. Returns
        /// false and changes nothing if the unit already belongs to it. Counts leave the old
        /// faction before Faction_ changes and reach the new one afterwards. Then the collision
        /// team is updated, all orders are cleared, and the reconnaissance entry moves from the old
        /// faction to the new one at the same spot.
        /// </summary>
        public bool ChangeFaction(IFaction faction)
        {
            if (Faction_ == faction)
            {
                return false;
            }
            Faction oldFaction = Faction_;
            UnregistFromFaction();
            World.UnitManager_.UnregistFromFaction(this);
            oldFaction.FactionStatus.UnRegisterFromGroupedUnits(new[] { this });
            Faction_ = (Faction)faction;
            RegistToFaction();
            if (PathFindingObject != null)
            {
                SetTeamToCollision();
            }
            ClearOrder();
            World.Map_.ChangeReconnaissance(oldFaction, Position.X, Position.Y, Faction, Position.X, Position.Y);
            UpdateVision();
            return true;
        }

        public bool Exists()
        {
            return exists;
        }

        /// <summary>
        /// Faces the target and fills the position history with the current spot. UpdateGame then
        /// sees no movement and keeps this facing until the unit actually moves.
        /// </summary>
        public void ChangeDirection(Vector2D target)
        {
            direction = Utl.GetDirection(target.X - Position.X, target.Y - Position.Y);
            for (int i = 0; i < positionLog.Length; i++)
            {
                positionLog[i].X = Position.X;
                positionLog[i].Y = Position.Y;
            }
        }

        public void ChangeDirection(Vector3D target)
        {
            direction = Utl.GetDirection(target.X - Position.X, target.Y - Position.Y);
            for (int i = 0; i < positionLog.Length; i++)
            {
                positionLog[i].X = Position.X;
                positionLog[i].Y = Position.Y;
            }
        }

        /// <summary>
        /// Brings an escaped unit back at its stored position, or at the nearest free spot around
        /// it.
        /// </summary>
        public bool Enter()
        {
            if (!IsEscaping)
            {
                return false;
            }
            return Enter(new Vector2D(Position.X, Position.Y));
        }

        /// <summary>
        /// Acts only on an escaped unit. On success the unit is placed at the found spot, gets a
        /// collision body for its current flying state, and gains reconnaissance there. When no
        /// spot is found, nothing changes and the result is false.
        /// </summary>
        public bool Enter(Vector2D position)
        {
            if (!IsEscaping)
            {
                return false;
            }
            bool isSky = FlyingState == FlyingState.Flying;
            float x, y;
            if (!TryFindPlaceablePosition(position.X, position.Y, isSky, out x, out y))
            {
                return false;
            }
            Position.X = x;
            Position.Y = y;
            IsEscaping = false;
            if (isSky)
            {
                CreateSkyCollision(x, y);
            }
            else
            {
                CreateGroundCollision(x, y);
            }
            World.Map_.AddReconnaissance(Faction, Position.X, Position.Y);
            return true;
        }

        /// <summary>
        /// Searches square rings around the centre for a spot where UnitManager_.CanPutUnitOnArea
        /// accepts a unit of this radius, and returns the first spot found. Ring r has half-width
        /// step × (2r + 1) with step = Radius + 2, and at most 10 rings are tried; the centre
        /// itself is never tested. On failure the out values are the centre and the result is
        /// false.
        /// </summary>
        private bool TryFindPlaceablePosition(float centerX, float centerY, bool isSky, out float x, out float y)
        {
            const float margin = 2f;
            float step = Parameter.Radius + margin;
            for (int ring = 0; ring < 10; ring++)
            {
                float left = centerX - step - step * 2f * ring;
                float right = centerX + step + step * 2f * ring;
                float top = centerY - step - step * 2f * ring;
                float bottom = centerY + step + step * 2f * ring;
                // Each pass tests four points, one on each side of the ring, advancing by 2 ×
                // step. Example: Radius 14 gives step 16. Ring 0 spans the centre ±16 with offsets
                // 0 and 32, which hit the four corners; ring 1 spans ±48 with offsets 0, 32, 64
                // and 96.
                for (float offset = 0f; offset < right - left + step; offset += step * 2f)
                {
                    if (World.UnitManager_.CanPutUnitOnArea(left, top + offset, Parameter.Radius, Faction, isSky))
                    {
                        x = left;
                        y = top + offset;
                        return true;
                    }
                    if (World.UnitManager_.CanPutUnitOnArea(right, bottom - offset, Parameter.Radius, Faction, isSky))
                    {
                        x = right;
                        y = bottom - offset;
                        return true;
                    }
                    if (World.UnitManager_.CanPutUnitOnArea(left + offset, top, Parameter.Radius, Faction, isSky))
                    {
                        x = left + offset;
                        y = top;
                        return true;
                    }
                    if (World.UnitManager_.CanPutUnitOnArea(right - offset, bottom, Parameter.Radius, Faction, isSky))
                    {
                        x = right - offset;
                        y = bottom;
                        return true;
                    }
                }
            }
            x = centerX;
            y = centerY;
            return false;
        }

        /// <summary>
        /// Moves the reconnaissance entry from the old spot to pos, and the shared Escape then
        /// removes it at pos. A unit that has already escaped has no entry to move, so only its
        /// position changes.
        /// </summary>
        public void Escape(Vector3D pos)
        {
            if (!IsEscaping)
            {
                World.Map_.ChangeReconnaissance(Faction, Position.X, Position.Y, Faction, pos.X, pos.Y);
            }
            Position.X = pos.X;
            Position.Y = pos.Y;
            Position.Z = pos.Z;
            Escape();
        }

        public void Escape()
        {
            Escape(true);
        }

        /// <summary>
        /// Takes the unit off the map without destroying it. It raises Escaping, clears orders if
        /// asked, disposes the collision body, removes the unit from the local selection, and
        /// removes its reconnaissance. A unit that has already escaped returns at once, so nothing
        /// is removed twice.
        /// </summary>
        public void Escape(bool clearOrders = true)
        {
            if (IsEscaping)
            {
                return;
            }
            if (Escaping != null)
            {
                Escaping(this);
            }
            if (clearOrders)
            {
                ClearOrder();
            }
            if (PathFindingObject != null)
            {
                PathFindingObject.Dispose();
                PathFindingObject = null;
            }
            // Only when the viewing player's faction owns this unit, since that view's selection
            // list is the one changed.
            if (Faction_.Index == World.UIScene.ViewStatus.Faction.Index)
            {
                World.UIScene.ViewStatus.RemoveFromSelectedList(new[] { this });
            }
            IsEscaping = true;
            World.Map_.RemoveReconnaissance(Faction, Position.X, Position.Y);
            UpdateVision();
        }

        /// <summary>
        /// Marks the unit as escaped so that Enter's guard passes, then places it at or near pos
        /// with a new collision body and returns Enter's result.
        /// </summary>
        public bool JumpPosition(Vector2D pos)
        {
            IsEscaping = true;
            return Enter(pos);
        }

        /// <summary>
        /// Teleports a unit that is on the map. With isForced, the nearest free spot around pos
        /// from TryFindPlaceablePosition is used; otherwise pos itself must be free. A successful
        /// move updates the collision body, refreshes both collision maps and moves reconnaissance.
        /// The result is false when the unit does not move.
        /// </summary>
        public bool Warp(Vector2D pos, bool isForced)
        {
            if (IsEscaping)
            {
                return false;
            }
            bool isSky = FlyingState == FlyingState.Flying;
            if (isForced)
            {
                float x, y;
                if (!TryFindPlaceablePosition(pos.X, pos.Y, isSky, out x, out y))
                {
                    return false;
                }
                float oldX = Position.X;
                float oldY = Position.Y;
                Position.X = x;
                Position.Y = y;
                PathFindingObject.PositionX = x;
                PathFindingObject.PositionY = y;
                World.FieldScene.CollisionMap.Update();
                World.FieldScene.CollisionMapSky.Update();
                World.Map_.ChangeReconnaissance(Faction, oldX, oldY, Faction, Position.X, Position.Y);
                UpdateVision();
                return true;
            }
            if (World.UnitManager_.CanPutUnitOnArea(pos.X, pos.Y, Parameter.Radius, Faction, isSky))
            {
                float oldX = Position.X;
                float oldY = Position.Y;
                PathFindingObject.PositionX = pos.X;
                PathFindingObject.PositionY = pos.Y;
                Position.X = pos.X;
                Position.Y = pos.Y;
                World.FieldScene.CollisionMap.Update();
                World.FieldScene.CollisionMapSky.Update();
                World.Map_.ChangeReconnaissance(Faction, oldX, oldY, Faction, Position.X, Position.Y);
                return true;
            }
            return false;
        }

        public void Stop(bool isAppend)
        {
            AddOrder(new UnitOrderStop(), isAppend);
        }

        public void HoldPosition(bool isAppend)
        {
            AddOrder(new UnitOrderHoldPosition(), isAppend);
        }

        public void Patrol(Vector2D position, bool isAppend)
        {
        }

        public void Patrol(ITargetObject target, bool isAppend)
        {
        }

        /// <summary>
        /// Asks this unit and nearby same-faction units to attack target; see ActionManager.Cover.
        /// </summary>
        public bool Cover(Unit target)
        {
            return ActionManager_.Cover(target, true);
        }

        /// <summary>
        /// Kills the unit only once, because exists becomes false at the end and later calls return
        /// early. The handlers (OnVanished, Vanished, the parameter, abilities) run first while the
        /// unit still exists. Then the unit leaves its faction's counts, drops carried units,
        /// leaves selections and groups, is queued for removal, and loses its reconnaissance.
        /// </summary>
        public void Vanish()
        {
            if (!Exists())
            {
                return;
            }
            // Raised for the whole teardown, so HP assignments of zero or less from handlers
            // return early in the HP setter.
            vanishing++;
            hp = 0;
            ClearOrder();
            if (OnVanished != null)
            {
                OnVanished(this);
            }
            if (Vanished != null)
            {
                Vanished(this);
            }
            Parameter.OnVanish(this);
            if (AbilityManager_ != null)
            {
                AbilityManager_.OnVanish();
            }
            UnregistFromFaction();
            // Carried units are released before removal, so ReleaseStation puts them back on the
            // map around this unit.
            ReleaseAllUnit();
            Faction_.FactionStatus.RemoveFromSelectedList(new[] { this });
            Faction_.FactionStatus.UnRegisterFromGroupedUnits(new[] { this });
            World.UnitManager_.AddRemovingQueue(this);
            base.BeVanished();
            World.Map_.RemoveReconnaissance(Faction, Position.X, Position.Y);
            // Cleared last, so Exists() stays true for every handler and cleanup call above.
            exists = false;
            vanishing--;
        }

        /// <summary>
        /// Adds this unit to the faction's unit count, population, per-kind count and military
        /// power. UnregistFromFaction subtracts the same figures, so each call must be matched by
        /// one call of the other with the same Parameter and Faction_. Military power uses the sum
        /// of the first four costs, so Costs needs at least four entries.
        /// </summary>
        private void RegistToFaction()
        {
            Faction_.UnitCount += 1;
            Faction_.Population += Parameter.PopulationWeight;
            string kindName = Parameter.GetType().FullName;
            if (Faction_.UnitCountByKinds.ContainsKey(kindName))
            {
                Faction_.UnitCountByKinds[kindName] = Faction_.UnitCountByKinds[kindName] + 1;
            }
            else
            {
                Faction_.UnitCountByKinds.Add(kindName, 1);
            }
            World.UnitManager_.RegistToFaction(this);
            Faction_.IncMilitaryPower(Parameter.Costs[0] + Parameter.Costs[1] + Parameter.Costs[2] + Parameter.Costs[3]);
        }

        /// <summary>
        /// Reverse of RegistToFaction. The per-kind entry is decremented but never removed, so it
        /// can remain at zero.
        /// </summary>
        private void UnregistFromFaction()
        {
            Faction_.Population -= Parameter.PopulationWeight;
            Faction_.UnitCount -= 1;
            string kindName = Parameter.GetType().FullName;
            if (Faction_.UnitCountByKinds.ContainsKey(kindName))
            {
                Faction_.UnitCountByKinds[kindName] = Faction_.UnitCountByKinds[kindName] - 1;
            }
            Faction_.DecMilitaryPower(Parameter.Costs[0] + Parameter.Costs[1] + Parameter.Costs[2] + Parameter.Costs[3]);
        }

        /// <summary>
        /// Starts a take-off. It fails unless the unit is on the ground and the sky collision map
        /// reports no hit for the unit's circle with this attribute. On success the sky body
        /// replaces the ground body at once, and UpdateGame raises Height over the next ticks.
        /// </summary>
        public bool Fly()
        {
            if (FlyingState != FlyingState.Ground)
            {
                return false;
            }
            var attribute = default(Collision.CollisionObjectAttribute);
            attribute.TypeGroup = 768;
            attribute.TypeMask = 768;
            attribute.Team = AllTeams;
            attribute.TeamMask = AllTeams;
            if (World.FieldScene.CollisionMapSky.IsHitCircle(Position.X, Position.Y, Radius, ref attribute))
            {
                return false;
            }
            FlyingState = FlyingState.TakingOff;
            CreateSkyCollision(Position.X, Position.Y);
            return true;
        }

        /// <summary>
        /// Starts a landing, the reverse of Fly. It fails unless the unit is flying and the ground
        /// map reports no hit under its circle. The ground body replaces the sky body at once, and
        /// UpdateGame lowers Height.
        /// </summary>
        public bool TouchGround()
        {
            if (FlyingState != FlyingState.Flying)
            {
                return false;
            }
            var attribute = default(Collision.CollisionObjectAttribute);
            attribute.TypeGroup = 768;
            attribute.TypeMask = 768;
            attribute.Team = AllTeams;
            attribute.TeamMask = AllTeams;
            if (World.FieldScene.CollisionMap.IsHitCircle(Position.X, Position.Y, Radius, ref attribute))
            {
                return false;
            }
            FlyingState = FlyingState.Landing;
            CreateGroundCollision(Position.X, Position.Y);
            return true;
        }

        /// <summary>
        /// Replaces any existing collision body with a ground body at (posX, posY) and links it
        /// back to this unit through UserData, which ActionCollision uses to get from a hit to the
        /// unit. CreateSkyCollision differs only in using the sky grid and sky collision map.
        /// </summary>
        private void CreateGroundCollision(float posX, float posY)
        {
            if (PathFindingObject != null)
            {
                PathFindingObject.Dispose();
                PathFindingObject = null;
            }
            // The base mask depends on whether the kind can jump; both mask arguments add fixed
            // bits to it.
            ushort moveMask = Parameter.CanJump ? (ushort)256 : (ushort)768;
            PathFindingObject = new Collision.PathFindingObject(World.FieldScene.GridMap, World.FieldScene.CollisionMap, 1, Parameter.Radius, (ushort)(moveMask | 64 | 128), (ushort)(moveMask | 64 | 512), 1024);
            PathFindingObject.PositionX = posX;
            PathFindingObject.PositionY = posY;
            PathFindingObject.IsHit = true;
            PathFindingObject.UserData = this;
            PathFindingObject.Jump = Parameter.CanJump;
            SetTeamToCollision();
        }

        private void CreateSkyCollision(float posX, float posY)
        {
            if (PathFindingObject != null)
            {
                PathFindingObject.Dispose();
                PathFindingObject = null;
            }
            ushort moveMask = Parameter.CanJump ? (ushort)256 : (ushort)768;
            PathFindingObject = new Collision.PathFindingObject(World.FieldScene.GridMapSky, World.FieldScene.CollisionMapSky, 1, Parameter.Radius, (ushort)(moveMask | 64 | 128), (ushort)(moveMask | 64 | 512), 1024);
            PathFindingObject.PositionX = posX;
            PathFindingObject.PositionY = posY;
            PathFindingObject.IsHit = true;
            PathFindingObject.UserData = this;
            PathFindingObject.Jump = Parameter.CanJump;
            SetTeamToCollision();
        }

        /// <summary>
        /// The body belongs to the faction's friend team and tests against every team;
        /// ChangeFaction calls this again for the new faction.
        /// </summary>
        private void SetTeamToCollision()
        {
            PathFindingObject.MyTeam = Faction_.TeamFriend;
            PathFindingObject.TeamMask = AllTeams;
        }

        /// <summary>
        /// Queues a privilege-mode order that runs func as a step-per-tick coroutine with no
        /// approach move.
        /// </summary>
        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, Action finished, bool isAppend)
        {
            return AddOrder(new UnitOrderPrivilegeModeNoTarget(func, finished), isAppend);
        }

        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, bool isAppend)
        {
            return AddOrder(new UnitOrderPrivilegeModeNoTarget(func, null), isAppend);
        }

        /// <summary>
        /// Queues a move toward the target and then appends the privilege order, so the coroutine
        /// starts only after the move ends. The move's outer radius is widened by half this unit's
        /// radius: maxRadius 40 with Radius 16 gives 48. If the move is refused, nothing is queued.
        /// </summary>
        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, Action finished, ITargetObject target, float minRadius, float maxRadius, bool isAppend)
        {
            var moveOrder = new UnitOrderMoveSingle(target, minRadius, maxRadius + Radius / 2f, false);
            var privilegeOrder = new UnitOrderPrivilegeModeTargetObject(func, finished, target, minRadius, maxRadius);
            // The privilege order is appended even when the move replaced the queue, so the two
            // stay together.
            if (AddOrder(moveOrder, isAppend))
            {
                AddOrder(privilegeOrder, true);
                return true;
            }
            return false;
        }

        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, ITargetObject target, float minRadius, float maxRadius, bool isAppend)
        {
            var moveOrder = new UnitOrderMoveSingle(target, minRadius, maxRadius + Radius / 2f, false);
            var privilegeOrder = new UnitOrderPrivilegeModeTargetObject(func, null, target, minRadius, maxRadius);
            if (AddOrder(moveOrder, isAppend))
            {
                AddOrder(privilegeOrder, true);
                return true;
            }
            return false;
        }

        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, Action finished, Vector2D target, float minRadius, float maxRadius, bool isAppend)
        {
            var moveOrder = new UnitOrderMoveSingle(target, minRadius, maxRadius + Radius / 2f, false);
            var privilegeOrder = new UnitOrderPrivilegeModeTargetPosition(func, finished, target, minRadius, maxRadius);
            if (AddOrder(moveOrder, isAppend))
            {
                AddOrder(privilegeOrder, true);
                return true;
            }
            return false;
        }

        public bool SetPrivilegeMode(Func<IEnumerable<object>> func, Vector2D target, float minRadius, float maxRadius, bool isAppend)
        {
            var moveOrder = new UnitOrderMoveSingle(target, minRadius, maxRadius + Radius / 2f, false);
            var privilegeOrder = new UnitOrderPrivilegeModeTargetPosition(func, null, target, minRadius, maxRadius);
            if (AddOrder(moveOrder, isAppend))
            {
                AddOrder(privilegeOrder, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Interrupts the running action and starts a coroutine at once, carrying over the
        /// interrupted action's order.
        /// </summary>
        public void ChangeActionToPrivilegeMode(Func<IEnumerable<object>> func, Action finished)
        {
            ActionManager_.ChangeActionToPrivilegeMode(func, finished);
        }

        public AutoCast<IUnit> GetAutoCastWithName(string name)
        {
            if (AutoCastManager != null)
            {
                return AutoCastManager.GetAutoCasterWithName(name);
            }
            return null;
        }

        public bool LvUpSpellWithName(string name, int inc = 1)
        {
            if (name == null || SpellManager == null)
            {
                return false;
            }
            return SpellManager.LevelUpWithName(name, inc);
        }

        public ISpell GetSpellWithName(string name)
        {
            if (name == null || SpellManager == null)
            {
                return null;
            }
            return SpellManager.GetSpellWithName(name, (IUnit)this);
        }

        public ISpell GetSpellWithParameterName(string parameterName)
        {
            if (parameterName == null || SpellManager == null)
            {
                return null;
            }
            return SpellManager.GetSpellWithParameterName(parameterName, this);
        }

        public int GetLevel()
        {
            if (SpellManager == null)
            {
                return 0;
            }
            return SpellManager.GetLevel();
        }

        /// <summary>
        /// Adds bonus experience, rounded up. Example: exp 10 with ExpBonusRatio 0.25 adds
        /// Ceiling(2.5) = 3, giving 13. Without a SpellManager the experience is dropped.
        /// </summary>
        public void AddExperience(int exp)
        {
            if (ExpBonusRatio > 0f)
            {
                exp += (int)Math.Ceiling(exp * ExpBonusRatio);
            }
            if (SpellManager != null)
            {
                SpellManager.AddExp(this, exp);
            }
        }

        public int GetExperiencePoint()
        {
            if (SpellManager != null)
            {
                return SpellManager.ExperiencePoint;
            }
            return 0;
        }

        public void DecSpellCoolTimeWithName(string name, int dec = 1)
        {
            if (SpellManager != null)
            {
                Spell<IUnit> spell = SpellManager.GetSpellWithName(name);
                if (spell != null)
                {
                    spell.DecCoolTime(this, dec);
                }
            }
        }

        public void DecSpellCoolTime(int dec = 1)
        {
            if (SpellManager != null)
            {
                SpellManager.DecCoolTime(this, dec);
            }
        }

        public IAutoCast<IUnit> GetIAutoCastWithName(string name)
        {
            if (name == null || AutoCastManager == null)
            {
                return null;
            }
            return AutoCastManager.GetAutoCasterWithName(name);
        }

        public void OnLvUp()
        {
            if (Parameter != null)
            {
                Parameter.OnLvUp(this);
            }
        }

        /// <summary>
        /// Applies damage after type multipliers, DamageRatio and armor. It lowers HP, writes a
        /// damage log line, and returns the damage dealt, which is at least 1.
        /// </summary>
        public int BeDamaged(ITargetObject src, int damage, float[] dmgType, bool ignoreArmor = false)
        {
            float typeRatio = 1f;
            // Multiplies the factors for each of this unit's target types; types past the end of
            // dmgType count as 1.
            foreach (TargetObjectType type in Parameter.UnitType)
            {
                if (dmgType.Length > (int)type)
                {
                    typeRatio *= dmgType[(int)type];
                }
            }

            // Rounding happens before DamageRatio and armor, the result is floored at 1, and the
            // int cast truncates. Example: damage 10, typeRatio 1.5, DamageRatio 1 and Armor 3
            // give Ceiling(15) × 1 − 3 = 12. DamageRatio 0.5 gives 7.5 − 3, truncated to 4. Armor
            // 20 gives 1.
            int actualDamage = (int)Math.Max(Math.Ceiling(damage * typeRatio) * DamageRatio - (ignoreArmor ? 0 : Armor), 1d);
            // Utls.SetDamagePercent receives the damage before HP is lowered.
            Utls.SetDamagePercent(World, this, src, actualDamage);
            HP -= actualDamage;
            if (actualDamage > 0)
            {
                hitTime = 2;
            }

            // The log entry lists only the type factors that were actually applied.
            string typeLog = "(";
            foreach (TargetObjectType type in Parameter.UnitType)
            {
                if (dmgType.Length > (int)type)
                {
                    typeLog += "(" + type.ToString() + "," + dmgType[(int)type].ToString() + ")";
                }
            }
            typeLog += ");";

            string header = "Time(" + World.CurrentTime.ToString() + "),Unit(" + Index.ToString() + "),";
            string footer = "," + actualDamage.ToString() + "," + damage.ToString() + "," + typeRatio.ToString() + "," + typeLog;
            // The source is tagged by its concrete type, so the log line names a unit index or a
            // building index.
            if (src is Unit)
            {
                World.AddDamageLog(header + "SrcUnit(" + ((Unit)src).Index.ToString() + ")" + footer);
            }
            else if (src is Building)
            {
                World.AddDamageLog(header + "SrcBuilding(" + ((Building)src).Index.ToString() + ")" + footer);
            }
            else
            {
                World.AddDamageLog(header + "SrcUnknown" + footer);
            }
            return actualDamage;
        }

        /// <summary>
        /// Farmers take the bullet's Attack scaled by FarmerDamageRatio and rounded up. TakeBullet
        /// receives the damage dealt and the bullet's unscaled Attack.
        /// </summary>
        public int BeDamaged(Bullet src)
        {
            int damage = Parameter.IsFarmer ? (int)Math.Ceiling(src.Attack * src.Parameter.FarmerDamageRatio) : src.Attack;
            if (TakeBullet == null)
            {
                return BeDamaged(src.Generator, damage, src.Parameter.DamageBonus, src.Parameter.IgnoreArmor);
            }
            int dealt = BeDamaged(src.Generator, damage, src.Parameter.DamageBonus, src.Parameter.IgnoreArmor);
            TakeBullet(src, this, dealt, src.Attack);
            return dealt;
        }

        /// <summary>
        /// Same as BeDamaged(Bullet) but with damage given by the caller. Here TakeBullet receives
        /// the damage after any farmer scaling.
        /// </summary>
        public int BeDamaged(Bullet src, int damage)
        {
            if (Parameter.IsFarmer)
            {
                damage = (int)Math.Ceiling(damage * src.Parameter.FarmerDamageRatio);
            }
            if (TakeBullet == null)
            {
                return BeDamaged(src.Generator, damage, src.Parameter.DamageBonus, src.Parameter.IgnoreArmor);
            }
            int dealt = BeDamaged(src.Generator, damage, src.Parameter.DamageBonus, src.Parameter.IgnoreArmor);
            TakeBullet(src, this, dealt, damage);
            return dealt;
        }

        /// <summary>
        /// Returns the name of the bullet this unit would fire at target, or null when no bullet
        /// applies. The index comes from SelectBullet (0 without it) and must lie inside
        /// Parameter.Bullets. Against a unit, the slot's copy must exist and its space type must
        /// fit. A target counts as in the sky while Flying or Landing: ground-only bullets reject
        /// it, and sky-only bullets reject any target not in the sky. Buildings are not filtered
        /// here.
        /// </summary>
        public string GetBulletParamStr(ITargetObject target = null, float distance = -1f)
        {
            int bulletIndex = 0;
            // -1 means the caller gave no distance. It is measured only when there is a target, so
            // SelectBullet receives -1 for a null target.
            if (target != null && distance == -1f)
            {
                distance = Utl.GetDistance(Pos.X, Pos.Y, target.Pos.X, target.Pos.Y);
            }
            if (SelectBullet != null)
            {
                bulletIndex = SelectBullet(this, target, distance);
            }
            if (Parameter.Bullets == null || Parameter.Bullets.Length == 0)
            {
                return null;
            }
            if (Parameter.Bullets.Length <= bulletIndex || bulletIndex < 0)
            {
                return null;
            }
            if (target is IUnit)
            {
                ModifiedBulletParameter bulletParameter = modifiedBulletParameters[bulletIndex];
                if (bulletParameter == null)
                {
                    return null;
                }
                var targetUnit = (IUnit)target;
                bool isTargetInSky = targetUnit.FlyingState == FlyingState.Flying || targetUnit.FlyingState == FlyingState.Landing;
                if (isTargetInSky && bulletParameter.SpaceType == BulletSpaceType.Ground)
                {
                    return null;
                }
                if (!isTargetInSky && bulletParameter.SpaceType == BulletSpaceType.Sky)
                {
                    return null;
                }
            }
            return Parameter.Bullets[bulletIndex];
        }

        /// <summary>
        /// Like GetBulletParamStr, but returns the modified parameter object and also rejects
        /// sky-only bullets against buildings.
        /// </summary>
        public BulletParameter GetModifiedBulletParameter(ITargetObject target = null, float distance = -1f)
        {
            int bulletIndex = 0;
            if (target != null && distance == -1f)
            {
                distance = Utl.GetDistance(Pos.X, Pos.Y, target.Pos.X, target.Pos.Y);
            }
            if (SelectBullet != null)
            {
                bulletIndex = SelectBullet(this, target, distance);
            }
            if (Parameter.Bullets == null || Parameter.Bullets.Length == 0)
            {
                return null;
            }
            if (Parameter.Bullets.Length <= bulletIndex || bulletIndex < 0)
            {
                return null;
            }
            if (target is IUnit)
            {
                ModifiedBulletParameter bulletParameter = modifiedBulletParameters[bulletIndex];
                var targetUnit = (IUnit)target;
                bool isTargetInSky = targetUnit.FlyingState == FlyingState.Flying || targetUnit.FlyingState == FlyingState.Landing;
                if (isTargetInSky && bulletParameter.SpaceType == BulletSpaceType.Ground)
                {
                    return null;
                }
                if (!isTargetInSky && bulletParameter.SpaceType == BulletSpaceType.Sky)
                {
                    return null;
                }
            }
            if (target is IBuilding)
            {
                if (modifiedBulletParameters[bulletIndex].SpaceType == BulletSpaceType.Sky)
                {
                    return null;
                }
            }
            return modifiedBulletParameters[bulletIndex];
        }

        /// <summary>
        /// Looks up a bullet copy by name; returns null when this kind has no bullet of that name.
        /// </summary>
        public BulletParameter GetModifiedBulletParameter(string kindName)
        {
            if (!modifiedBulletParameterDic.ContainsKey(kindName))
            {
                return null;
            }
            return modifiedBulletParameterDic[kindName];
        }

        /// <summary>
        /// With force, falls back to the first copy when the target-free choice gives nothing; that
        /// first copy can itself be null.
        /// </summary>
        public BulletParameter GetModifiedBulletParameter(bool force)
        {
            BulletParameter bulletParameter = GetModifiedBulletParameter(null, -1f);
            if (force && bulletParameter == null && ModifiedBulletParameters.Length > 0)
            {
                bulletParameter = ModifiedBulletParameters[0];
            }
            return bulletParameter;
        }

        /// <summary>
        /// Adds to the OnVanished chain, which Vanish invokes before the Vanished event.
        /// </summary>
        public void AddOnVanishEvent(Action<IUnit> onVanish)
        {
            OnVanished = (Action<Unit>)Delegate.Combine(OnVanished, onVanish);
        }

        public void RemoveOnVanishEvent(Action<IUnit> onVanish)
        {
            OnVanished = (Action<Unit>)Delegate.Remove(OnVanished, onVanish);
        }

        /// <summary>
        /// Creates the bullet through BulletManager_ and lets this unit's abilities adjust it
        /// before returning it.
        /// </summary>
        public Bullet CreateBullet(string param, Unit unit, ITargetObject target, Vector3D pos)
        {
            Bullet bullet = World.BulletManager_.Create(param, (ITargetObject)unit, target, pos);
            if (AbilityManager_ != null)
            {
                AbilityManager_.ModifyBullet(bullet);
            }
            return bullet;
        }

        public IBullet CreateBullet(string param, ITargetObject target, float x, float y, float z)
        {
            return CreateBullet(param, this, target, new Vector3D(x, y, z));
        }

        public IBullet CreateBullet(string param, ITargetObject target, Vector3D initPos)
        {
            return CreateBullet(param, this, target, initPos);
        }

        public Bullet CreateBullet(string param, Unit unit, Vector3D targetPos, Vector3D pos)
        {
            Bullet bullet = World.BulletManager_.Create(param, (ITargetObject)unit, targetPos, pos);
            if (AbilityManager_ != null)
            {
                AbilityManager_.ModifyBullet(bullet);
            }
            return bullet;
        }

        public IBullet CreateBullet(string param, float tx, float ty, float tz, float x, float y, float z)
        {
            return CreateBullet(param, this, new Vector3D(tx, ty, tz), new Vector3D(x, y, z));
        }

        public IBullet CreateBullet(string param, Vector3D targetPos, Vector3D initPos)
        {
            return CreateBullet(param, this, targetPos, initPos);
        }

        /// <summary>
        /// Picks a bullet for target using the current distance and spawns it at this unit's
        /// position. Shooting is raised only if a bullet was created.
        /// </summary>
        public IBullet ShootBullet(ITargetObject target)
        {
            string bulletName = GetBulletParamStr(target, -1f);
            if (bulletName == null)
            {
                return null;
            }
            Bullet bullet = CreateBullet(bulletName, this, target, Pos);
            if (bullet != null && Shooting != null)
            {
                Shooting(target);
            }
            return bullet;
        }

        public void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, bool isAppend)
        {
            IBuilding newBuilding;
            StartBuilding(buildingParam, targetTip, out newBuilding, isAppend);
        }

        /// <summary>
        /// Places a construction site and sends this unit to build it. It returns with newBuilding
        /// null when a required building kind has no count in the faction or the resource check
        /// stops it. Resources for the four cost slots are charged only after the BuildingManager
        /// has created the site.
        /// </summary>
        public void StartBuilding(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false)
        {
            newBuilding = null;
            // Every required kind needs a count above zero in BuildingCountByKinds.
            if (!buildingParam.RequireBuildings.All(param => Faction_.BuildingCountByKinds.ContainsKey(param) && 0 < Faction_.BuildingCountByKinds[param]))
            {
                return;
            }
            if (!Enumerable.Range(0, buildingParam.Costs.Length).IsEmpty(resourceIndex => Faction.GetResource(resourceIndex) < buildingParam.Costs[resourceIndex]))
            {
                return;
            }
            newBuilding = World.BuildingManager.Create(buildingParam.GetType().FullName, Faction, targetTip.X, targetTip.Y, 0f, (IFaction)null);
            if (newBuilding != null)
            {
                // Exactly four cost slots are charged, so Costs needs at least four entries.
                for (int i = 0; i < 4; i++)
                {
                    Faction.DecResource(i, buildingParam.Costs[i]);
                }
                // The new site is passed to UnitManager_.SelectTarget with this unit alone,
                // following isAppend.
                World.UnitManager_.SelectTarget(this.ToSequence(), newBuilding, isAppend);
            }
        }

        /// <summary>
        /// Skips the prerequisite and resource checks and charges nothing.
        /// </summary>
        public void StartBuildingIgonorePrerequisite(BuildingParameter buildingParam, Point2D targetTip, out IBuilding newBuilding, bool isAppend = false)
        {
            newBuilding = World.BuildingManager.Create(buildingParam.GetType().FullName, Faction, targetTip.X, targetTip.Y, 0f, (IFaction)null);
            if (newBuilding != null)
            {
                World.UnitManager_.SelectTarget(this.ToSequence(), newBuilding, isAppend);
            }
        }

        /// <summary>
        /// Loads the cut-in only once, from Parameter.Cutin; SetParameter drops and reloads it when
        /// the kind changes.
        /// </summary>
        public void StartLoadCutin()
        {
            if (cutin == null)
            {
                cutin = new Cutin(Parameter.Cutin);
            }
        }

        /// <summary>
        /// Loads the cut-in if needed, plays the cut-in sound and adds a cut-in actor to the UI
        /// scene.
        /// </summary>
        public void ShowCutin()
        {
            StartLoadCutin();
            World.InternalSoundEffect["Cutin"].Play(false);
            CutinActor actor = cutin.CreateActor(World, 100);
            World.UIScene.AddActor(actor);
        }

        /// <summary>
        /// Reports which layers this unit's bullets can hit. Any bullet of type Any sets both flags
        /// and stops; otherwise Sky and Ground bullets each set their own flag. Null slots are
        /// ignored. With no bullets both flags stay false, and ActionCollision then scans neither
        /// layer.
        /// </summary>
        public void GetAttackableSpace(out bool ground, out bool sky)
        {
            ground = false;
            sky = false;
            if (modifiedBulletParameters == null)
            {
                return;
            }
            foreach (ModifiedBulletParameter bulletParameter in modifiedBulletParameters)
            {
                if (bulletParameter == null)
                {
                    continue;
                }
                if (bulletParameter.SpaceType == BulletSpaceType.Any)
                {
                    ground = true;
                    sky = true;
                    return;
                }
                if (bulletParameter.SpaceType == BulletSpaceType.Sky)
                {
                    sky = true;
                }
                if (bulletParameter.SpaceType == BulletSpaceType.Ground)
                {
                    ground = true;
                }
            }
        }

        /// <summary>
        /// Nudges the collision body by (dx, dy). Returns false for an escaped or removed unit, or
        /// one with no collision body.
        /// </summary>
        public bool TryMove(float dx, float dy, bool push)
        {
            if (PathFindingObject == null || IsEscaping || !Exists())
            {
                return false;
            }
            return PathFindingObject.TryMove(dx, dy, push);
        }

        public Vector2D GetFrontDirection()
        {
            return Utls.GetDirectionVector(direction);
        }

        public float GetFrontAngle()
        {
            return Utls.GetDirectionAngle(direction);
        }

        /// <summary>
        /// The current attack target, or null when the running action is not an attack.
        /// </summary>
        public ITargetObject GetTarget()
        {
            var attack = ActionManager_.ActionNow as UnitActionAttack;
            if (attack == null)
            {
                return null;
            }
            return attack.Target;
        }

        /// <summary>
        /// Circle overlap between this unit and a circle of the given radius. An escaped unit has
        /// no collision body and never counts as hit. Example: Radius 16 and radius 10 at distance
        /// 25 overlap, since 625 &lt; 676.
        /// </summary>
        public bool IsHit(float posX, float posY, float radius)
        {
            float dx = Position.X - posX;
            float dy = Position.Y - posY;
            return PathFindingObject != null && dx * dx + dy * dy < (Radius + radius) * (Radius + radius);
        }

        /// <summary>
        /// Game logic runs only while the world allows progress; the screen position is refreshed
        /// on every frame either way.
        /// </summary>
        public override void OnUpdate()
        {
            if (World.CanProgressGames())
            {
                UpdateGame();
            }
            UpdateDrawing();
        }

        /// <summary>
        /// One game tick. It raises Updating and advances the cut-in, and for a unit on the map it
        /// also runs auto-casts, spells, buttons and the action manager. It then counts down
        /// warnings, moves Height for take-off, flight and landing, copies the body's position,
        /// shifts the history, moves reconnaissance, refreshes vision, and derives facing, velocity
        /// and ground height.
        /// </summary>
        private void UpdateGame()
        {
            if (!Exists())
            {
                return;
            }
            TimeAfterCreated += 1;
            if (Updating != null)
            {
                Updating();
            }
            if (cutin != null)
            {
                cutin.Update();
            }
            // An escaped unit skips all decision making, but its height, position history and
            // counters still update.
            if (!IsEscaping)
            {
                if (AutoCastManager != null)
                {
                    AutoCastManager.Update();
                }
                if (SpellManager != null)
                {
                    SpellManager.Update(Faction_.CoolDownSpeed, this);
                }
                SetDefaultButton();
                // The actions drive PathFindingObject directly, so they run only while a body
                // exists.
                if (PathFindingObject != null)
                {
                    ActionManager_.Update();
                }
                // Grows on every game tick on the map, including ticks without attacking, so a
                // unit that has waited long enough can start its next swing at once.
                attackTime++;
            }
            // Each per-faction warning countdown drops by one per game tick and stops at zero.
            for (int i = 0; i < Warnedtime.Length; i++)
            {
                if (Warnedtime[i] > 0)
                {
                    Warnedtime[i]--;
                }
            }

            // Take-off climbs 8 per tick to 100 above the ground, with negative ground counted as
            // 0. Example: from ground 20, Height reaches 116 after 12 ticks and is clamped to 120
            // on the 13th, which switches to Flying.
            if (FlyingState == FlyingState.TakingOff)
            {
                Height += 8f;
                float groundLevel = Math.Max(World.Map_.GetHeightOnPoint(Position.X, Position.Y), 0f);
                if (Height >= groundLevel + 100f)
                {
                    Height = groundLevel + 100f;
                    FlyingState = FlyingState.Flying;
                }
            }
            else if (FlyingState == FlyingState.Flying)
            {
                // While flying, Height moves at most 8 per tick toward the cruise height over the
                // current ground and never overshoots it.
                float cruiseHeight = Math.Max(World.Map_.GetHeightOnPoint(Position.X, Position.Y), 0f) + 100f;
                if (Height > cruiseHeight)
                {
                    Height -= 8f;
                    if (cruiseHeight > Height)
                    {
                        Height = cruiseHeight;
                    }
                }
                else if (Height < cruiseHeight)
                {
                    Height += 8f;
                    if (cruiseHeight < Height)
                    {
                        Height = cruiseHeight;
                    }
                }
            }
            else if (FlyingState == FlyingState.Landing)
            {
                // Landing descends 8 per tick until it meets the ground height and then switches
                // to Ground; TouchGround already created the ground body.
                Height -= 8f;
                float groundHeight = World.Map_.GetHeightOnPoint(Position.X, Position.Y);
                if (Height <= groundHeight)
                {
                    Height = groundHeight;
                    FlyingState = FlyingState.Ground;
                }
            }

            // The old position is kept so reconnaissance can move from where the unit was to where
            // it is now.
            float oldX = Position.X;
            float oldY = Position.Y;
            if (PathFindingObject != null)
            {
                PathFindingObject.Update();
                Position.X = PathFindingObject.PositionX;
                Position.Y = PathFindingObject.PositionY;
            }
            // Shifts the history left, so index 0 becomes the position three ticks ago and the
            // last slot holds the current one.
            for (int i = 0; i < positionLog.Length - 1; i++)
            {
                positionLog[i] = positionLog[i + 1];
            }
            positionLog[positionLog.Length - 1].X = Position.X;
            positionLog[positionLog.Length - 1].Y = Position.Y;
            World.Map_.ChangeReconnaissance(Faction, oldX, oldY, Faction, Position.X, Position.Y);
            UpdateVision();

            // Facing uses the displacement across the whole history, three ticks. Facing and
            // ground height change only when that displacement is non-zero.
            float dx = Position.X - positionLog[0].X;
            float dy = Position.Y - positionLog[0].Y;
            // Velocity is the step taken during the last tick only.
            Velocity.X = Position.X - positionLog[positionLog.Length - 2].X;
            Velocity.Y = Position.Y - positionLog[positionLog.Length - 2].Y;
            if (dx != 0f || dy != 0f)
            {
                direction = Utl.GetDirection(dx, dy);
                // Ground units follow the terrain height only after moving; flying states keep the
                // Height set above.
                if (FlyingState == FlyingState.Ground)
                {
                    Height = World.Map_.GetHeightOnPoint(Position.X, Position.Y);
                }
            }
            Position.Z = Height;
            hitTime--;
        }

        /// <summary>
        /// Recomputes the tile under the unit and passes the current ViewRange to the view
        /// controller; ViewRange is zero while the unit has escaped.
        /// </summary>
        private void UpdateVision()
        {
            MaptipPos = World.Map_.GetMapTipIndex(Position.X, Position.Y);
            ViewRangeController.Change(ViewRange, MaptipPos, FlyingState == FlyingState.Flying);
        }

        /// <summary>
        /// Converts the map position and height to screen coordinates relative to the view. The
        /// actor is hidden when it lies more than 40 pixels outside the screen; the result says
        /// whether it is shown.
        /// </summary>
        public bool UpdateDrawing()
        {
            float screenX, screenY;
            Utl.MapPostoScreenPos(out screenX, out screenY, Position.X, Position.Y, Height);
            positionOnScreen.X = screenX - World.UIScene.ViewStatus.ScreenPosition.X;
            positionOnScreen.Y = screenY - World.UIScene.ViewStatus.ScreenPosition.Y;
            if (positionOnScreen.X < -40f || positionOnScreen.X > ScreenConfiguration.ScreenWidth + 40 || positionOnScreen.Y < -40f || positionOnScreen.Y > ScreenConfiguration.ScreenHeight + 40)
            {
                IsShown = false;
                return false;
            }
            IsShown = true;
            return true;
        }

        /// <summary>
        /// Releases the collision body and drops the texture references when the actor is
        /// destroyed.
        /// </summary>
        public override void OnDestruct()
        {
            if (PathFindingObject != null)
            {
                PathFindingObject.Dispose();
                PathFindingObject = null;
            }
            texture = null;
            textureWalk = null;
            textureFrame = null;
            textureWalkFrame = null;
            textureShadow = null;
            Thumbnail = null;
        }

        /// <summary>
        /// Draws the unit for the current player and returns whether it was drawn. Escaped and
        /// off-screen units are skipped. So are units on tiles Map_.BeSeen rejects for the current
        /// player, unless that player can see all objects. A transparent unit is drawn only for its
        /// own team, but the status icons below are shown either way.
        /// </summary>
        public bool Draw()
        {
            if (!IsShown || IsEscaping)
            {
                return false;
            }
            var currentPlayer = World.Factions_[World.UIScene.CurrentPlayerID];
            if (!currentPlayer.AbleToSeeAllObjects && !World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
            {
                return false;
            }
            umw.Color color = umw.Color.White;
            // Hit flash: red while hitTime is positive.
            if (hitTime > 0)
            {
                color.G = 0f;
                color.B = 0f;
            }
            bool isAlly = World.IsSameTeam(Faction, currentPlayer);
            if (!IsTransparent || isAlly)
            {
                if (IsSemitransparent)
                {
                    // Semi-transparent units are drawn at alpha 0.8 for allies and 0.5 for others.
                    color.A = isAlly ? 0.8f : 0.5f;
                }
                if (textureShadow != null)
                {
                    // The shadow sits just above the ground height, so a flying unit's shadow
                    // stays on the ground.
                    float groundHeight = World.Map.GetHeightOnPoint(Position.X, Position.Y);
                    World.FieldScene.DrawShadow(Position.X, Position.Y, groundHeight + 1f, textureShadow);
                }
                var drawPosition = new umw.Vector3D(Position.X, Position.Y, Position.Z);
                // A zero per-tick velocity selects the standing animation; any movement selects
                // the walking one.
                if (Velocity.X == 0f && Velocity.Y == 0f)
                {
                    World.FieldScene.DrawUnit(ref drawPosition, Parameter.Animation, texture, Parameter.AnimationFrame, textureFrame, base.Time, ref color, direction, Faction.Index);
                }
                else
                {
                    World.FieldScene.DrawUnit(ref drawPosition, Parameter.AnimationWalk, textureWalk, Parameter.AnimationWalkFrame, textureWalkFrame, base.Time, ref color, direction, Faction.Index);
                }
            }
            // A farmer idle for more than 30 action ticks shows the idle indicator; FreeTime
            // resets whenever the action changes.
            if (Parameter.IsFarmer && ActionManager_.FreeTime > 30)
            {
                World.objectDependencyEffects.ShowFree(this);
            }
            if (IsAlcoholIconShowing)
            {
                World.objectDependencyEffects.ShowAlcohol(this);
            }
            if (IsReiryokuIconShowing)
            {
                World.objectDependencyEffects.ShowReiryoku(this);
            }
            if (IsBuildingIconShowing)
            {
                World.objectDependencyEffects.ShowBuilding(this);
            }
            return true;
        }

        /// <summary>
        /// A unit can carry others only when its kind has a non-zero Capacity.
        /// </summary>
        public bool IsStationableObject()
        {
            return Parameter.Capacity != 0;
        }

        /// <summary>
        /// Whether u could board this unit now: same team, u's kind can be stationed, the capacity
        /// has room for u's weight, and u reports it can station now. Example: Capacity 4,
        /// StationCount 3 and weight 2 fail, because 4 &lt; 5.
        /// </summary>
        public bool IsNowStationable(IUnit u)
        {
            if (!IsStationableObject())
            {
                return false;
            }
            if (!World.IsSameTeam(u.Faction, Faction))
            {
                return false;
            }
            if (!u.Parameter.CanState)
            {
                return false;
            }
            if (Parameter.Capacity < StationCount + u.Parameter.StationWeight)
            {
                return false;
            }
            return u.CanStationNow();
        }

        /// <summary>
        /// Boards this unit into o. A Building takes it through StayUnit. Another Unit gains this
        /// unit's weight and list entry and raises UnitStayed, after which this unit escapes the
        /// map. On success the unit's position moves onto o, so it reappears there when released.
        /// </summary>
        public bool Station(ITargetObject o)
        {
            var building = o as Building;
            var unit = o as Unit;
            bool stationed = false;
            if (building != null)
            {
                stationed = building.StayUnit(this);
            }
            if (unit != null)
            {
                unit.StationCount += Parameter.StationWeight;
                unit.StationList.Add(this);
                if (unit.UnitStayed != null)
                {
                    unit.UnitStayed(unit, this);
                }
                Escape();
                IsStay = true;
                stationed = true;
            }
            // The reconnaissance entry moves only while the unit is still on the map; Escape has
            // already removed it otherwise.
            if (stationed && o.Pos.X != Pos.X)
            {
                if (!IsEscaping)
                {
                    World.Map_.ChangeReconnaissance(Faction, Position.X, Position.Y, Faction, o.Pos.X, o.Pos.Y);
                }
                Position.X = o.Pos.X;
                Position.Y = o.Pos.Y;
                Position.Z = o.Pos.Z;
            }
            return stationed;
        }

        public bool ReleaseStation(ITargetObject o)
        {
            return ReleaseStation(o, new Vector2D(o.Pos.X, o.Pos.Y));
        }

        /// <summary>
        /// Puts this unit back on the map at or near targetPos through Enter, and only then removes
        /// it from the carrier, so a failed placement leaves it carried. Returns false for a
        /// carrier that is neither a Building nor a Unit.
        /// </summary>
        public bool ReleaseStation(ITargetObject o, Vector2D targetPos)
        {
            var building = o as Building;
            var unit = o as Unit;
            if (building != null)
            {
                if (Enter(targetPos))
                {
                    building.RemoveStayedUnit(this);
                    IsStay = false;
                    return true;
                }
                return false;
            }
            if (unit != null)
            {
                if (Enter(targetPos))
                {
                    unit.StationCount -= Parameter.StationWeight;
                    unit.StationList.Remove(this);
                    IsStay = false;
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Releases the carried unit with the given UniqueID and raises UnitReleased for it.
        /// </summary>
        public void ReleaseSelectedUnit(int num)
        {
            foreach (Unit stayed in StationList)
            {
                if (stayed.UniqueID == num)
                {
                    stayed.ReleaseStation(this);
                    if (UnitReleased != null)
                    {
                        UnitReleased(this, stayed);
                    }
                    // The loop stops right after the release, because ReleaseStation removes the
                    // unit from StationList and a List<T> enumerator throws if enumeration
                    // continues after the list changes.
                    break;
                }
            }
        }

        /// <summary>
        /// Releases every carried unit and returns how many were released. A successful release
        /// removes the entry from StationList, so the index stays put.
        /// </summary>
        public int ReleaseAllUnit()
        {
            int released = 0;
            int index = 0;
            while (index < StationList.Count)
            {
                Unit stayed = StationList[index];
                if (stayed != null && stayed.ReleaseStation(this))
                {
                    if (UnitReleased != null)
                    {
                        UnitReleased(this, stayed);
                    }
                    released++;
                }
                else
                {
                    // A failed or null entry is skipped by advancing the index, which keeps the
                    // loop finite.
                    index++;
                }
            }
            return released;
        }

        /// <summary>
        /// Draws the minimap dot. For a player without full sight, the unit must exist, be on the
        /// map, stand on a tile BeSeen accepts, and not be transparent to an enemy team.
        /// </summary>
        public void DrawMiniMap()
        {
            var currentPlayer = World.Factions_[World.UIScene.CurrentPlayerID];
            if (!currentPlayer.AbleToSeeAllObjects)
            {
                if (!Exists() || IsEscaping)
                {
                    return;
                }
                if (!World.Map_.BeSeen(World.Factions[World.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
                {
                    return;
                }
                if (IsTransparent && !World.IsSameTeam(Faction, currentPlayer))
                {
                    return;
                }
            }
            World.MiniMap.Draw(Position.X, Position.Y, Faction.Index);
        }

        /// <summary>
        /// Spatial queries for the actions, run against the ground and sky collision maps. All
        /// methods share static buffers (CollisionObjects, CollisionCount, CollisionAttribute and
        /// the queues), so each call overwrites the previous results, and callers must finish with
        /// them before the next query.
        /// </summary>
        private class ActionCollision
        {
            private const Collision.GridSearchStartIgnoreHit IgnoreStartHit = (Collision.GridSearchStartIgnoreHit)1;
            private const Collision.GridSearchEndParameterMode EndModeSquare = (Collision.GridSearchEndParameterMode)0;
            private const Collision.GridSearchEndParameterMode EndModeCircle = (Collision.GridSearchEndParameterMode)1;
            /// <summary>
            /// Result value that IsReachable compares against to report that a path was found.
            /// </summary>
            private const Collision.PathFindingResultType PathFound = (Collision.PathFindingResultType)0;

            /// <summary>
            /// Receives the hits of each GetHitCircle query, 256 entries at most.
            /// </summary>
            public static Collision.CollisionObject[] CollisionObjects = new Collision.CollisionObject[256];
            /// <summary>
            /// Query attribute shared by every method here; each method sets all four fields before
            /// querying.
            /// </summary>
            public static Collision.CollisionObjectAttribute CollisionAttribute = default(Collision.CollisionObjectAttribute);
            public static int CollisionCount = 0;
            /// <summary>
            /// Reused priority queues, cleared at the start of each query that uses them.
            /// </summary>
            private static PriorityQueue<KeyValue<IUnit>> targetUnits = new PriorityQueue<KeyValue<IUnit>>();
            private static PriorityQueue<KeyValue<IBuilding>> targetBuildings = new PriorityQueue<KeyValue<IBuilding>>();
            private static PriorityQueue<KeyValue<IResource>> targetResources = new PriorityQueue<KeyValue<IResource>>();
            /// <summary>
            /// Path point buffer for IsReachable; only the search result is read.
            /// </summary>
            private static Collision.Point[] points = new Collision.Point[16];
            private static List<Unit> Units = new List<Unit>();

            /// <summary>
            /// Returns the units of faction within radius of (x, y) on both the ground and sky
            /// maps. The returned list is the shared static Units list, so the next call changes
            /// it.
            /// </summary>
            public static List<Unit> GetHelpers(World world, IFaction faction, float x, float y, float radius)
            {
                Units.Clear();
                CollisionAttribute.TypeGroup = 512;
                CollisionAttribute.TypeMask = 128;
                CollisionAttribute.Team = AllTeams;
                CollisionAttribute.TeamMask = AllTeams;
                AddHelpersFrom(world.FieldScene.CollisionMap, faction, x, y, radius);
                AddHelpersFrom(world.FieldScene.CollisionMapSky, faction, x, y, radius);
                return Units;
            }

            private static void AddHelpersFrom(Collision.CollisionMap collisionMap, IFaction faction, float x, float y, float radius)
            {
                collisionMap.GetHitCircle(x, y, radius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                for (int i = 0; i < CollisionCount; i++)
                {
                    // A hit's UserData holds the collision object's owner. For a unit that owner
                    // is its PathFindingObject, whose own UserData holds the Unit, as set in
                    // CreateGroundCollision and CreateSkyCollision.
                    var pathFindingObject = CollisionObjects[i].UserData as Collision.PathFindingObject;
                    Unit unit = null;
                    if (pathFindingObject != null)
                    {
                        unit = pathFindingObject.UserData as Unit;
                    }
                    if (unit != null && unit.Faction == faction)
                    {
                        Units.Add(unit);
                    }
                }
            }

            /// <summary>
            /// Returns the first building of the unit's own faction that overlaps the unit's circle
            /// and whose parameter allows neither path-through nor ally path-through, or null.
            /// UnitActionFree uses it to make the unit step off such a building.
            /// </summary>
            public static Building GetConstructionPlannedBuilding(World world, Unit unit)
            {
                CollisionAttribute.TypeGroup = 32;
                CollisionAttribute.TypeMask = 32;
                CollisionAttribute.Team = AllTeams;
                CollisionAttribute.TeamMask = AllTeams;
                world.FieldScene.CollisionMap.GetHitCircle(unit.Position.X, unit.Position.Y, unit.Radius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                for (int i = 0; i < CollisionCount; i++)
                {
                    var obstacleObject = CollisionObjects[i].UserData as Collision.ObstacleObject;
                    if (obstacleObject != null)
                    {
                        var building = obstacleObject.UserData as Building;
                        if (building != null && building.Faction == unit.Faction && !building.Parameter.PathThrough && !building.Parameter.PathThroughOnlyAlly)
                        {
                            return building;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Quick test for whether any attackable enemy lies within radius of (x, y) on the
            /// layers this unit's bullets can hit. Returns false at once when
            /// Map_.RequiresReconnaissance is false for the faction at the unit's position.
            /// </summary>
            public static bool IsInEnemy(World world, IFaction faction, Unit unit, float x, float y, float radius)
            {
                if (!world.Map_.RequiresReconnaissance(faction, unit.Position.X, unit.Position.Y))
                {
                    return false;
                }
                bool ground, sky;
                // A unit with no bullets scans neither layer and never finds an enemy.
                unit.GetAttackableSpace(out ground, out sky);
                CollisionAttribute.TypeGroup = 512;
                CollisionAttribute.TypeMask = 72;
                CollisionAttribute.Team = AllTeams;
                // TeamMask restricts hits to the faction's other teams; the per-object checks then
                // apply the finding rules.
                CollisionAttribute.TeamMask = ((Faction)faction).TeamOthers;
                if (ground && IsInEnemyFrom(world, faction, unit, x, y, radius, world.FieldScene.CollisionMap))
                {
                    return true;
                }
                if (sky && IsInEnemyFrom(world, faction, unit, x, y, radius, world.FieldScene.CollisionMapSky))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Scans one collision map. An enemy unit counts if it is findable, visible (a flying
            /// enemy counts as visible on any tile), and passes the preparatory-period rules. A
            /// building counts if it is findable, attacked automatically, not just planned, passes
            /// the unique-unit rule, and stands on a visible tile. Without hold position any such
            /// object is enough; with hold position it must also be within range of a bullet that
            /// can hit it.
            /// </summary>
            private static bool IsInEnemyFrom(World world, IFaction faction, Unit unit, float x, float y, float radius, Collision.CollisionMap colMap)
            {
                colMap.GetHitCircle(x, y, radius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                for (int i = 0; i < CollisionCount; i++)
                {
                    var pathFindingObject = CollisionObjects[i].UserData as Collision.PathFindingObject;
                    var obstacleObject = CollisionObjects[i].UserData as Collision.ObstacleObject;
                    Unit enemyUnit = null;
                    Building enemyBuilding = null;
                    if (pathFindingObject != null)
                    {
                        enemyUnit = pathFindingObject.UserData as Unit;
                    }
                    if (obstacleObject != null)
                    {
                        enemyBuilding = obstacleObject.UserData as Building;
                    }

                    if (enemyUnit != null)
                    {
                        // During the preparatory period, a unique unit ignores non-neutral enemies
                        // except summons, and a farmer ignores unique enemy units.
                        if (!enemyUnit.IsPreventedFromFindingEnemy && !enemyUnit.IsntFoundByEnemy
                            && (!unit.Parameter.IsUnique || !enemyUnit.Faction.World.IsInPreparatoryPeriod() || enemyUnit.Faction.IsNeutral || enemyUnit.Parameter.IsSummon)
                            && (!unit.Parameter.IsFarmer || !enemyUnit.Faction.World.IsInPreparatoryPeriod() || !enemyUnit.Parameter.IsUnique))
                        {
                            umw.Point2D tip = enemyUnit.MaptipPos;
                            if (enemyUnit.FlyingState == FlyingState.Flying || world.Map_.BeSeen(faction, tip.X, tip.Y))
                            {
                                if (!unit.IsHoldPosition)
                                {
                                    return true;
                                }
                                BulletParameter bulletParameter = unit.GetModifiedBulletParameter(enemyUnit, -1f);
                                if (bulletParameter != null)
                                {
                                    float distanceSq = (enemyUnit.Pos.X - unit.Pos.X) * (enemyUnit.Pos.X - unit.Pos.X) + (enemyUnit.Pos.Y - unit.Pos.Y) * (enemyUnit.Pos.Y - unit.Pos.Y);
                                    // Distances are compared squared. For MinRange 50 and MaxRange
                                    // 200, an enemy at 100 (10000) passes and one at 40 (1600)
                                    // does not.
                                    if (bulletParameter.MaxRange * bulletParameter.MaxRange >= distanceSq && bulletParameter.MinRange * bulletParameter.MinRange <= distanceSq)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    else if (enemyBuilding != null && !enemyBuilding.IsPreventedFromFindingEnemy && enemyBuilding.Parameter.IsAttackedAutomatically && enemyBuilding.State != BuildingStatus.ConstructionPlanned)
                    {
                        if (!unit.Parameter.IsUnique || !enemyBuilding.Faction.World.IsInPreparatoryPeriod() || enemyBuilding.Faction.IsNeutral)
                        {
                            umw.Point2D tip = enemyBuilding.MaptipPos;
                            if (world.Map_.BeSeen(faction, tip.X, tip.Y))
                            {
                                if (!unit.IsHoldPosition)
                                {
                                    return true;
                                }
                                BulletParameter bulletParameter = unit.GetModifiedBulletParameter(enemyBuilding, -1f);
                                // Buildings use a rectangle test with sides of Size × 32 around
                                // the building's position.
                                if (bulletParameter != null && Collision.Utls.IsHit(unit.Pos.X, unit.Pos.Y, bulletParameter.MaxRange, enemyBuilding.Pos.X, enemyBuilding.Pos.Y, enemyBuilding.Size * 32f, enemyBuilding.Size * 32f))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Finds the enemy this unit should attack within maxRadius of (x, y), scanning only
            /// the layers its bullets can hit; returns null when nothing qualifies.
            /// </summary>
            public static ITargetObject FindEnemy(World world, Unit unit, float x, float y, float minRadius, float maxRadius, float speed)
            {
                bool ground, sky;
                unit.GetAttackableSpace(out ground, out sky);
                targetUnits.Clear();
                targetBuildings.Clear();
                return GetEnemiesFrom(world, unit, x, y, minRadius, maxRadius, speed, ground, sky);
            }

            /// <summary>
            /// Combines the ground and sky results through ChooseNearer; the starting distance is
            /// replaced as soon as a first candidate is taken.
            /// </summary>
            private static ITargetObject GetEnemiesFrom(World world, Unit unit, float x, float y, float minRadius, float maxRadius, float speed, bool findGround, bool findSky)
            {
                ITargetObject nearest = null;
                float nearestDistance = 2097151f;
                if (findGround)
                {
                    ChooseNearer(ref nearest, ref nearestDistance, GetEnemiesFrom(world, unit, x, y, minRadius, maxRadius, speed, world.FieldScene.CollisionMap), x, y);
                }
                if (findSky)
                {
                    ChooseNearer(ref nearest, ref nearestDistance, GetEnemiesFrom(world, unit, x, y, minRadius, maxRadius, speed, world.FieldScene.CollisionMapSky), x, y);
                }
                return nearest;
            }

            /// <summary>
            /// Keeps the better of the current best and a candidate. Any unit beats any building
            /// regardless of distance, and within the same kind the nearer one wins. Example: a
            /// building at 50 followed by a unit at 200 gives the unit; a unit at 80 followed by a
            /// building at 10 keeps the unit. A null candidate changes nothing.
            /// </summary>
            private static void ChooseNearer(ref ITargetObject nearest, ref float nearestDistance, ITargetObject candidate, float x, float y)
            {
                if (nearest == null)
                {
                    nearest = candidate;
                    if (candidate != null)
                    {
                        nearestDistance = Utl.GetDistance(candidate.Pos.X, candidate.Pos.Y, x, y);
                    }
                    return;
                }
                if (candidate == null)
                {
                    return;
                }
                float distance = Utl.GetDistance(candidate.Pos.X, candidate.Pos.Y, x, y);
                bool nearestIsUnit = nearest is IUnit;
                if (candidate is IUnit)
                {
                    if (!nearestIsUnit || distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = candidate;
                    }
                }
                else if (!nearestIsUnit && distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = candidate;
                }
            }

            /// <summary>
            /// Scans one collision map within maxRadius and tracks the nearest qualifying unit and
            /// the nearest qualifying building separately, using integer distances from (x, y). A
            /// candidate qualifies only if this unit has a bullet for it at that distance.
            /// </summary>
            private static ITargetObject GetEnemiesFrom(World world, Unit unit, float x, float y, float minRadius, float maxRadius, float speed, Collision.CollisionMap cmap)
            {
                CollisionAttribute.TypeGroup = 512;
                CollisionAttribute.TypeMask = 72;
                CollisionAttribute.Team = AllTeams;
                CollisionAttribute.TeamMask = unit.Faction_.TeamOthers;
                cmap.GetHitCircle(x, y, maxRadius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                ITargetObject nearestUnit = null;
                IBuilding nearestBuilding = null;
                float nearestUnitDistance = 3.3230698e+35f;
                float nearestBuildingDistance = 3.3230698e+35f;
                for (int i = 0; i < CollisionCount; i++)
                {
                    var pathFindingObject = CollisionObjects[i].UserData as Collision.PathFindingObject;
                    var obstacleObject = CollisionObjects[i].UserData as Collision.ObstacleObject;
                    Unit enemyUnit = null;
                    Building enemyBuilding = null;
                    if (pathFindingObject != null)
                    {
                        enemyUnit = pathFindingObject.UserData as Unit;
                    }
                    if (obstacleObject != null)
                    {
                        enemyBuilding = obstacleObject.UserData as Building;
                    }

                    if (enemyUnit != null)
                    {
                        if (!enemyUnit.IsPreventedFromFindingEnemy && !enemyUnit.IsntFoundByEnemy
                            && (!unit.Parameter.IsUnique || !enemyUnit.Faction.World.IsInPreparatoryPeriod() || enemyUnit.Faction.IsNeutral || enemyUnit.Parameter.IsSummon)
                            && (!unit.Parameter.IsFarmer || !enemyUnit.Faction.World.IsInPreparatoryPeriod() || !enemyUnit.Parameter.IsUnique)
                            && !world.IsSameTeam(unit.Faction, enemyUnit.Faction))
                        {
                            umw.Point2D tip = enemyUnit.MaptipPos;
                            if (enemyUnit.FlyingState == FlyingState.Flying || world.Map_.BeSeen(unit.Faction, tip.X, tip.Y))
                            {
                                Vector3D enemyPos = enemyUnit.Pos;
                                // Distances are truncated to int, and a tie keeps the earlier hit,
                                // since the comparison is strict.
                                int distance = (int)Utl.GetDistance(enemyPos.X, enemyPos.Y, x, y);
                                // With a non-zero speed, any enemy in the scanned circle can be
                                // taken. With zero speed, the enemy must also overlap maxRadius
                                // around this unit and, when minRadius is not zero, stay outside
                                // minRadius.
                                if ((unit == null || unit.GetModifiedBulletParameter(enemyUnit, distance) != null)
                                    && (speed != 0f || enemyUnit.IsHit(unit.Position.X, unit.Position.Y, maxRadius) && (minRadius == 0f || !enemyUnit.IsHit(unit.Position.X, unit.Position.Y, minRadius)))
                                    && distance < nearestUnitDistance)
                                {
                                    nearestUnit = enemyUnit;
                                    nearestUnitDistance = distance;
                                }
                            }
                        }
                    }
                    else if (enemyBuilding != null && !enemyBuilding.IsPreventedFromFindingEnemy && enemyBuilding.State != BuildingStatus.ConstructionPlanned)
                    {
                        if ((!unit.Parameter.IsUnique || !enemyBuilding.Faction.World.IsInPreparatoryPeriod() || enemyBuilding.Faction.IsNeutral)
                            && !world.IsSameTeam(unit.Faction, enemyBuilding.Faction))
                        {
                            umw.Point2D tip = enemyBuilding.MaptipPos;
                            if (world.Map_.BeSeen(unit.Faction, tip.X, tip.Y))
                            {
                                Vector3D enemyPos = enemyBuilding.Pos;
                                int distance = (int)Utl.GetDistance(enemyPos.X, enemyPos.Y, x, y);
                                if ((unit == null || unit.GetModifiedBulletParameter(enemyBuilding, distance) != null)
                                    && (speed != 0f || enemyBuilding.IsHit(unit.Position.X, unit.Position.Y, maxRadius) && (minRadius == 0f || !enemyBuilding.IsHit(unit.Position.X, unit.Position.Y, minRadius)))
                                    && distance < nearestBuildingDistance)
                                {
                                    nearestBuilding = enemyBuilding;
                                    nearestBuildingDistance = distance;
                                }
                            }
                        }
                    }
                }
                BulletParameter unitBullet = nearestUnit != null ? unit.GetModifiedBulletParameter(nearestUnit, -1f) : null;
                BulletParameter buildingBullet = nearestBuilding != null ? unit.GetModifiedBulletParameter((ITargetObject)nearestBuilding, -1f) : null;
                // A building is returned instead of the nearest unit only when no bullet fits that
                // unit but one fits the building; otherwise the nearest unit, if any, is returned.
                if (unitBullet == null && buildingBullet != null)
                {
                    return nearestBuilding;
                }
                if (nearestUnit != null)
                {
                    return nearestUnit;
                }
                return nearestBuilding;
            }

            /// <summary>
            /// Finds an unfinished building (Progress below 100) of the unit's faction within
            /// maxRadius, on the unit's current layer, that the unit can path to. Candidates are
            /// tried in the order the priority queue yields them, keyed by distance and then
            /// UniqueID.
            /// </summary>
            public static IBuilding FindUnderConstruction(Unit unit, float maxRadius)
            {
                CollisionAttribute.TypeGroup = 512;
                CollisionAttribute.TypeMask = 128;
                CollisionAttribute.Team = AllTeams;
                CollisionAttribute.TeamMask = AllTeams;
                Collision.GridMap gridMap;
                // Only the Ground state uses the ground maps; taking off, flying and landing all
                // search the sky maps.
                if (unit.FlyingState == FlyingState.Ground)
                {
                    unit.World.FieldScene.CollisionMap.GetHitCircle(unit.Position.X, unit.Position.Y, maxRadius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                    gridMap = unit.World.FieldScene.GridMap;
                }
                else
                {
                    unit.World.FieldScene.CollisionMapSky.GetHitCircle(unit.Position.X, unit.Position.Y, maxRadius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                    gridMap = unit.World.FieldScene.GridMapSky;
                }
                targetBuildings.Clear();
                for (int i = 0; i < CollisionCount; i++)
                {
                    var pathFindingObject = CollisionObjects[i].UserData as Collision.PathFindingObject;
                    var obstacleObject = CollisionObjects[i].UserData as Collision.ObstacleObject;
                    Unit hitUnit = null;
                    Building hitBuilding = null;
                    if (pathFindingObject != null)
                    {
                        hitUnit = pathFindingObject.UserData as Unit;
                    }
                    if (obstacleObject != null)
                    {
                        hitBuilding = obstacleObject.UserData as Building;
                    }
                    // Unit hits are ignored; only own-faction buildings still in progress are
                    // queued.
                    if (hitUnit == null && hitBuilding != null && unit.Faction == hitBuilding.Faction && hitBuilding.Progress < 100f)
                    {
                        Vector3D buildingPos = hitBuilding.Pos;
                        int distance = (int)Utl.GetDistance(buildingPos.X, buildingPos.Y, unit.Position.X, unit.Position.Y);
                        targetBuildings.Push(new KeyValue<IBuilding>(distance, hitBuilding.UniqueID, hitBuilding));
                    }
                }
                // Each candidate gets a pathfinding check, and the first reachable one in queue
                // order is returned.
                while (targetBuildings.Count > 0)
                {
                    KeyValue<IBuilding> top = targetBuildings.Top;
                    targetBuildings.Pop();
                    if (IsReachable(unit, top.Value, gridMap, 0f, maxRadius))
                    {
                        return top.Value;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same search as FindUnderConstruction, for resources whose KindID equals type.
            /// </summary>
            public static IResource FindResource(Unit unit, float maxRadius, int type)
            {
                CollisionAttribute.TypeGroup = 512;
                CollisionAttribute.TypeMask = 128;
                CollisionAttribute.Team = AllTeams;
                CollisionAttribute.TeamMask = AllTeams;
                Collision.GridMap gridMap;
                if (unit.FlyingState == FlyingState.Ground)
                {
                    unit.World.FieldScene.CollisionMap.GetHitCircle(unit.Position.X, unit.Position.Y, maxRadius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                    gridMap = unit.World.FieldScene.GridMap;
                }
                else
                {
                    unit.World.FieldScene.CollisionMapSky.GetHitCircle(unit.Position.X, unit.Position.Y, maxRadius, ref CollisionAttribute, CollisionObjects, out CollisionCount);
                    gridMap = unit.World.FieldScene.GridMapSky;
                }
                targetResources.Clear();
                for (int i = 0; i < CollisionCount; i++)
                {
                    var pathFindingObject = CollisionObjects[i].UserData as Collision.PathFindingObject;
                    var obstacleObject = CollisionObjects[i].UserData as Collision.ObstacleObject;
                    // Hits that belong to units are skipped.
                    if (pathFindingObject != null)
                    {
                        continue;
                    }
                    IResource resource = null;
                    if (obstacleObject != null)
                    {
                        resource = obstacleObject.UserData as IResource;
                    }
                    if (resource != null && ((ITargetObject)resource).KindID == type)
                    {
                        Vector3D resourcePos = ((ITargetObject)resource).Pos;
                        int distance = (int)Utl.GetDistance(resourcePos.X, resourcePos.Y, unit.Position.X, unit.Position.Y);
                        targetResources.Push(new KeyValue<IResource>(distance, ((ITargetObject)resource).UniqueID, resource));
                    }
                }
                while (targetResources.Count > 0)
                {
                    KeyValue<IResource> top = targetResources.Top;
                    targetResources.Pop();
                    if (IsReachable(unit, top.Value, gridMap, 0f, maxRadius))
                    {
                        return top.Value;
                    }
                }
                return null;
            }

            /// <summary>
            /// Runs a grid path search from the unit toward the target, passing 40 to DoFindPath,
            /// and reports whether a path was found. A unit target ends on a ring from minRadius to
            /// maxRadius plus the target's radius. Building and resource targets end on a square
            /// whose Size is the target's Size × 2 + 2, which is 6 for Size 2. The unit must have a
            /// collision body, since its TeamIndex is read.
            /// </summary>
            public static bool IsReachable(Unit unit, ITargetObject target, Collision.GridMap gridMap, float minRadius, float maxRadius)
            {
                var attribute = default(Collision.GridSearchAttribute);
                var start = default(Collision.GridSearchStartParameter);
                var end = default(Collision.GridSearchEndParameter);
                var result = PathFound;
                attribute.TeamIndex = unit.PathFindingObject.TeamIndex;
                start.CenterX = unit.Position.X;
                start.CenterY = unit.Position.Y;
                start.IgnoreHit = IgnoreStartHit;
                start.Size = 1;
                end.CenterX = target.Pos.X;
                end.CenterY = target.Pos.Y;
                var targetUnit = target as Unit;
                var targetBuilding = target as Building;
                var targetResource = target as Resource;
                if (targetUnit != null)
                {
                    end.Mode = EndModeCircle;
                    end.RadiusMin = minRadius;
                    end.RadiusMax = maxRadius + targetUnit.Radius;
                }
                else if (targetBuilding != null)
                {
                    end.Mode = EndModeSquare;
                    end.Size = targetBuilding.Size * 2 + 2;
                }
                else if (targetResource != null)
                {
                    end.Mode = EndModeSquare;
                    end.Size = targetResource.Size * 2 + 2;
                }
                int pointCount = 0;
                gridMap.DoFindPath(ref attribute, ref start, ref end, 40, ref result, points, ref pointCount);
                return result == PathFound;
            }

            /// <summary>
            /// Priority-queue entry keyed by distance and then by index. CompareTo is reversed: the
            /// smaller distance compares as greater, and for equal distances the smaller index
            /// compares as greater.
            /// </summary>
            private class KeyValue<T> : IComparable, IComparable<KeyValue<T>>
            {
                public int KeyDistance { get; private set; }

                public int KeyIndex { get; private set; }

                public T Value { get; private set; }

                public KeyValue(int keyDistance, int keyIndex, T value)
                {
                    KeyDistance = keyDistance;
                    KeyIndex = keyIndex;
                    Value = value;
                }

                public int CompareTo(object obj)
                {
                    return CompareTo((KeyValue<T>)obj);
                }

                /// <summary>
                /// Example: A at distance 10 and B at distance 20 give A.CompareTo(B) = 1, so A
                /// ranks above B.
                /// </summary>
                public int CompareTo(KeyValue<T> other)
                {
                    if (other.KeyDistance < KeyDistance)
                    {
                        return -1;
                    }
                    if (other.KeyDistance > KeyDistance)
                    {
                        return 1;
                    }
                    if (other.KeyIndex < KeyIndex)
                    {
                        return -1;
                    }
                    if (other.KeyIndex > KeyIndex)
                    {
                        return 1;
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// State machine for one unit. It holds one reusable instance of each action type and
        /// tracks the running one in actNow. Each Update first starts a new order when it can, then
        /// lets the running action choose its successor. Every switch goes through ChangeAction,
        /// which resets the action's state.
        /// </summary>
        internal class ActionManager
        {
            private Unit u;
            private UnitActionFree actFree;
            private UnitActionMove actMove;
            private UnitActionMoveSingle actMoveSingle;
            private UnitActionAttack actAttack;
            private UnitActionBuild actBuild;
            private UnitActionStation actStation;
            private UnitActionGetResource actGetResource;
            private UnitActionPrivilegeMode actPrivilegeMode;
            private UnitActionEscapeConstructionPlanned actEscapeConstructionPlanned;
            private UnitActionPatrol actPatrol;
            private UnitAction actNow;
            /// <summary>
            /// Game ticks spent in UnitActionFree since the last action change; Draw shows the
            /// farmer idle icon once it passes 30.
            /// </summary>
            internal int FreeTime;
            /// <summary>
            /// Makes UnitActionFree scan for enemies on its next update instead of waiting for the
            /// 10-tick interval; set after stop and hold orders.
            /// </summary>
            internal bool DoFindEnemyInstantly;

            /// <summary>
            /// Coarse action label for other code; ChangeActualAction raises ChangedActualAction
            /// only on a real change.
            /// </summary>
            public thrts.UnitAction ActualAction { get; private set; }

            internal UnitAction ActionNow
            {
                get { return actNow; }
            }

            public ActionManager(Unit unit)
            {
                u = unit;
                actFree = new UnitActionFree(u, this);
                actMove = new UnitActionMove(u, this);
                actMoveSingle = new UnitActionMoveSingle(u, this);
                actAttack = new UnitActionAttack(u, this);
                actBuild = new UnitActionBuild(u, this);
                actStation = new UnitActionStation(u, this);
                actGetResource = new UnitActionGetResource(u, this);
                actPrivilegeMode = new UnitActionPrivilegeMode(u, this);
                actEscapeConstructionPlanned = new UnitActionEscapeConstructionPlanned(u, this);
                actPatrol = new UnitActionPatrol(u, this);
                ActualAction = thrts.UnitAction.Free;
                // Starts in the free action with no order. ActualAction is set first, so the free
                // action's Initialize does not raise ChangedActualAction.
                ChangeAction(actFree, null, null);
            }

            public void ChangeActualAction(thrts.UnitAction action)
            {
                if (ActualAction != action)
                {
                    ActualAction = action;
                    if (u.ChangedActualAction != null)
                    {
                        u.ChangedActualAction(u);
                    }
                }
            }

            public bool IsFree()
            {
                return actNow == actFree;
            }

            public bool IsPrivilegeMode()
            {
                return actNow == actPrivilegeMode;
            }

            /// <summary>
            /// Only a free unit responds. With helpOther, every same-faction unit within 96 of this
            /// unit is asked to cover, and busy helpers decline. Without helpOther, this unit
            /// switches to attacking target.
            /// </summary>
            public bool Cover(Unit target, bool helpOther = false)
            {
                if (!IsFree())
                {
                    return false;
                }
                if (helpOther)
                {
                    foreach (Unit helper in ActionCollision.GetHelpers(u.World, u.Faction, u.Position.X, u.Position.Y, 96f))
                    {
                        helper.ActionManager_.Cover(target, false);
                    }
                }
                else
                {
                    // Target is assigned after ChangeAction because Initialize clears it.
                    ChangeAction(actAttack, null, null);
                    actAttack.Target = target;
                }
                return true;
            }

            /// <summary>
            /// Runs one tick of the unit's behaviour. A new order starts only when none is engaged,
            /// order acceptance is not blocked, and any attack in progress has finished its swing.
            /// The order's type selects the action, and stop and hold orders are handled on the
            /// spot. The running action's Update then names the next action type, or null to
            /// continue, and a finalized action falls back to free.
            /// </summary>
            public void Update()
            {
                bool newOrder = false;
                // Invalid orders at the front of the queue are discarded before deciding whether a
                // new one can start.
                ClearInvalidOrder();
                bool canChangeAction = true;
                // An attack mid-swing blocks switching to the next order until the swing ends.
                if (actNow == actAttack)
                {
                    canChangeAction = actAttack.CanChangeNextAction();
                }

                // ChangeNextOrder is last in the condition, so the queue is touched only when the
                // other checks pass.
                if (u.OrderEnagaging == null && u.DeniningAcceptingNextOrderCount == 0 && canChangeAction && ChangeNextOrder())
                {
                    newOrder = true;
                    UnitOrder order = u.OrderEnagaging;
                    var moveOrder = order as UnitOrderMove;
                    var moveSingleOrder = order as UnitOrderMoveSingle;
                    var attackOrder = order as UnitOrderAttack;
                    var buildOrder = order as UnitOrderBuild;
                    var stationOrder = order as UnitOrderStation;
                    var getResourceOrder = order as UnitOrderGetResource;
                    var privilegeOrder = order as UnitOrderPrivilegeMode;
                    var stopOrder = order as UnitOrderStop;
                    var holdOrder = order as UnitOrderHoldPosition;
                    var patrolOrder = order as UnitOrderPatrol;
                    if (moveOrder != null)
                    {
                        ChangeAction(actMove, null, order);
                    }
                    else if (moveSingleOrder != null)
                    {
                        ChangeAction(actMoveSingle, null, order);
                        // SetOrder comes after ChangeAction, because Initialize runs inside
                        // ChangeAction and would overwrite an earlier value.
                        actMoveSingle.SetOrder(moveSingleOrder);
                    }
                    else if (attackOrder != null)
                    {
                        ChangeAction(actAttack, null, order);
                        // Targets here and in the branches below are assigned after ChangeAction
                        // because each action's Initialize clears Target.
                        actAttack.Target = attackOrder.Target;
                    }
                    else if (buildOrder != null)
                    {
                        ChangeAction(actBuild, null, order);
                        actBuild.Target = buildOrder.Target;
                    }
                    else if (stationOrder != null)
                    {
                        ChangeAction(actStation, null, order);
                        actStation.Target = stationOrder.Target;
                    }
                    else if (getResourceOrder != null)
                    {
                        ChangeAction(actGetResource, null, order);
                        actGetResource.Target = getResourceOrder.Target;
                        // The resource kind is kept so a depleted target can be replaced by
                        // another resource of the same kind.
                        actGetResource.Type = ((ITargetObject)getResourceOrder.Target).KindID;
                    }
                    else if (privilegeOrder != null)
                    {
                        ChangeAction(actPrivilegeMode, null, order);
                        actPrivilegeMode.SetOrder(privilegeOrder);
                    }
                    else if (stopOrder != null)
                    {
                        // Stop drops every order, returns to free, leaves hold mode, releases the
                        // path and asks for an enemy scan on the next tick.
                        u.ClearOrder();
                        ChangeAction(actFree, null, null);
                        u.IsHoldPosition = false;
                        u.PathFindingObject.Free();
                        DoFindEnemyInstantly = true;
                    }
                    else if (holdOrder != null)
                    {
                        // Hold keeps the unit in place; IsHoldPosition then limits attacks to
                        // targets within weapon reach.
                        u.IsHoldPosition = true;
                        ChangeAction(actFree, null, null);
                        u.PathFindingObject.Stop();
                        DoFindEnemyInstantly = true;
                    }
                    else if (patrolOrder != null)
                    {
                        ChangeAction(actPatrol, null, order);
                        actPatrol.Targets = patrolOrder.Targets;
                    }
                }

                Type nextType;
                object nextValue;
                // newOrder tells the action that its order started on this tick; several actions
                // use it to avoid ending on a path state left over from before.
                if (!actNow.IsFinalized)
                {
                    actNow.Update(newOrder, out nextType, out nextValue);
                }
                else
                {
                    nextType = typeof(UnitActionFree);
                    nextValue = null;
                }

                // null means the action continues, or has already switched itself through a
                // ChangeActionFrom... call, so nothing changes here.
                if (nextType == null)
                {
                    return;
                }
                if (nextType == typeof(UnitActionFree))
                {
                    ChangeAction(actFree, nextValue, null);
                }
                else if (nextType == typeof(UnitActionAttack))
                {
                    ChangeAction(actAttack, nextValue, null);
                }
                else if (nextType == typeof(UnitActionBuild))
                {
                    ChangeAction(actBuild, nextValue, null);
                }
                else if (nextType == typeof(UnitActionStation))
                {
                    ChangeAction(actStation, nextValue, null);
                }
                else if (nextType == typeof(UnitActionGetResource))
                {
                    ChangeAction(actGetResource, nextValue, null);
                }
                else if (nextType == typeof(UnitActionEscapeConstructionPlanned))
                {
                    ChangeAction(actEscapeConstructionPlanned, nextValue, null);
                }
            }

            /// <summary>
            /// Drops invalid orders from the front until it reaches the first valid one; unlike
            /// Unit.HasNextOrder, it checks only IsValidFor.
            /// </summary>
            public void ClearInvalidOrder()
            {
                UnitOrder order = u.orders.FirstOrDefault();
                while (order != null && !order.IsValidFor(u))
                {
                    order.RemoveUnit(u);
                    u.orders.Dequeue();
                    order = u.orders.FirstOrDefault();
                }
            }

            public bool HasNextOrder()
            {
                return u.orders.Count > 0;
            }

            /// <summary>
            /// Moves the first valid queued order into OrderEnagaging, releases the path, leaves
            /// hold mode and registers the unit as engaged with the order.
            /// </summary>
            public bool ChangeNextOrder()
            {
                ClearInvalidOrder();
                if (u.orders.Count > 0)
                {
                    u.OrderEnagaging = u.orders.Dequeue();
                    // Any path left from the previous order is released before the new order
                    // starts.
                    u.PathFindingObject.Free();
                    u.IsHoldPosition = false;
                    u.OrderEnagaging.AddEngagingUnit(u);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Resets FreeTime, makes act current with its order, clears its finalized flag and
            /// runs Initialize with nextValue. Because action objects are reused, Initialize has to
            /// clear everything left from earlier use; fields that callers set after this call
            /// survive.
            /// </summary>
            private void ChangeAction(UnitAction act, object nextValue, UnitOrder order)
            {
                FreeTime = 0;
                actNow = act;
                actNow.Order = order;
                actNow.IsFinalized = false;
                actNow.Initialize(nextValue);
            }

            /// <summary>
            /// Ends the engaged order. The running action is finalized unless it is an attack that
            /// cannot yet change action. The order then releases this unit both as engaged and as
            /// assigned, and OrderEnagaging becomes null.
            /// </summary>
            public void StopOrderActually()
            {
                if (actNow != actAttack || actAttack.CanChangeNextAction())
                {
                    if (actNow != null && !actNow.IsFinalized)
                    {
                        actNow.OnFinalize();
                        actNow.IsFinalized = true;
                    }
                }
                if (u.OrderEnagaging != null)
                {
                    u.OrderEnagaging.RemoveEnagingUnit(u);
                    u.OrderEnagaging.RemoveUnit(u);
                    u.OrderEnagaging = null;
                }
            }

            /// <summary>
            /// Finalizes the running action once and returns its order, so the next action keeps
            /// working for the same order, for example when a move turns into an attack.
            /// </summary>
            private UnitOrder FinalizeCurrentAction()
            {
                UnitOrder order = null;
                if (actNow != null && !actNow.IsFinalized)
                {
                    order = actNow.Order;
                    actNow.OnFinalize();
                    actNow.IsFinalized = true;
                }
                return order;
            }

            /// <summary>
            /// Replaces the running action with a coroutine and carries its order over.
            /// </summary>
            public void ChangeActionToPrivilegeMode(Func<IEnumerable<object>> func, Action finished)
            {
                UnitOrder order = FinalizeCurrentAction();
                ChangeAction(actPrivilegeMode, null, order);
                actPrivilegeMode.SetEvents(func, finished);
            }

            /// <summary>
            /// Attack-move switch: the move's order stays attached, and amInfo tells the attack
            /// where it started and what to resume.
            /// </summary>
            public void ChangeActionFromMoveToAttack(UnitAction.AttackMoveInformation amInfo)
            {
                UnitOrder order = FinalizeCurrentAction();
                ChangeAction(actAttack, amInfo, order);
            }

            /// <summary>
            /// Returns from an attack to moving for the same order. For a UnitOrderMove the cast
            /// gives null, and amInfo alone drives the move.
            /// </summary>
            public void ChangeActionFromAttackToMove(UnitAction.AttackMoveInformation amInfo)
            {
                UnitOrder order = FinalizeCurrentAction();
                ChangeAction(actMoveSingle, amInfo, order);
                actMoveSingle.SetOrder(order as UnitOrderMoveSingle);
            }

            /// <summary>
            /// Debug text for the current action; for an attack it includes the target kind and
            /// index.
            /// </summary>
            public override string ToString()
            {
                if (actNow == actFree)
                {
                    return "Free";
                }
                if (actNow == actMove)
                {
                    return "Move";
                }
                if (actNow == actMoveSingle)
                {
                    return "MoveSingle";
                }
                if (actNow == actAttack)
                {
                    if (actAttack.Target is Unit)
                    {
                        return string.Format("Attack(Unit,{0})", ((Unit)actAttack.Target).Index);
                    }
                    if (actAttack.Target is Building)
                    {
                        return string.Format("Attack(Building,{0})", ((Building)actAttack.Target).Index);
                    }
                    return "Attack(Unknown)";
                }
                if (actNow == actBuild)
                {
                    return "Build";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Base of the per-unit actions. ActionManager calls Initialize when switching in, Update
        /// once per tick to get the next action type (null to stay), and OnFinalize when the action
        /// is cut short. Subclasses reset their own state in Initialize because the instances are
        /// reused.
        /// </summary>
        internal class UnitAction
        {
            /// <summary>
            /// Enemy scans in the free and attack-move actions run once every this many ticks.
            /// </summary>
            protected const int timeFindEnemy = 10;
            protected Unit u;
            protected ActionManager actionManager;
            /// <summary>
            /// The order this action works for, or null for self-started actions such as automatic
            /// attacks.
            /// </summary>
            internal UnitOrder Order;
            /// <summary>
            /// Set once OnFinalize has run, so it does not run twice; ActionManager replaces a
            /// finalized action with UnitActionFree on the next Update.
            /// </summary>
            internal bool IsFinalized;

            public UnitAction(Unit unit, ActionManager actionManager)
            {
                u = unit;
                this.actionManager = actionManager;
            }

            public virtual void Initialize(object nextValue)
            {
            }

            public virtual void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
            }

            public virtual void OnFinalize()
            {
            }

            /// <summary>
            /// Callers add this to the outer radius passed to the pathfinder, so the unit aims to
            /// stop slightly inside the requested range: −4 for ranges over 32, otherwise −2.
            /// Example: 100 becomes 96 and 16 becomes 14.
            /// </summary>
            public float GetRangeOffset(float range)
            {
                if (range > 32f)
                {
                    return -4f;
                }
                return -2f;
            }

            /// <summary>
            /// True when the target overlaps a circle of this unit's radius plus offset around the
            /// unit.
            /// </summary>
            protected bool TouchObject(ITargetObject target, float offset)
            {
                return target.IsHit(u.Position.X, u.Position.Y, offset + u.Radius);
            }

            /// <summary>
            /// Search radius for idle and attack-move scans: the larger of ViewRange and the chosen
            /// bullet's MaxRange, or ViewRange alone without a bullet.
            /// </summary>
            protected float GetReconnaissanceRange(BulletParameter bulletParam)
            {
                float range = u.ViewRange;
                if (bulletParam != null)
                {
                    range = Math.Max(bulletParam.MaxRange, u.ViewRange);
                }
                return range;
            }

            /// <summary>
            /// An attack started with this gives up once the unit is more than 256 from
            /// OriginalPosition, then returns to free passing this object along.
            /// </summary>
            public class ReturnPositionInformation
            {
                public umw.Vector2D OriginalPosition;
            }

            /// <summary>
            /// Carries an interrupted move into an attack and back. OriginalPosition is where the
            /// attack began; the target or position and the radii describe the move to resume.
            /// </summary>
            public class AttackMoveInformation
            {
                public umw.Vector2D OriginalPosition;
                public umw.Vector2D TargetPosition;
                public ITargetObject Target;
                public float MinRadius;
                public float MaxRadius;
            }
        }

        /// <summary>
        /// Idle action. It scans for enemies every 10 ticks, or at once after a stop or hold order,
        /// steps off blocking own buildings every 30 ticks, and otherwise counts idle time.
        /// </summary>
        private class UnitActionFree : UnitAction
        {
            private int time;

            public UnitActionFree(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                time = 0;
                actionManager.ChangeActualAction(thrts.UnitAction.Free);
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                // The interval test passes at time 9, 19, 29 and so on, since time % 10 == 9.
                if (u.DoFindEnemyAutomatically && !u.IsForbiddenAttacking
                    && (time % timeFindEnemy == timeFindEnemy - 1 || u.ActionManager_.DoFindEnemyInstantly))
                {
                    u.ActionManager_.DoFindEnemyInstantly = false;
                    float range = GetReconnaissanceRange(u.GetModifiedBulletParameter(null, -1f));
                    Vector3D pos = u.Pos;
                    if (ActionCollision.IsInEnemy(u.World, u.Faction, u, pos.X, pos.Y, range))
                    {
                        next = typeof(UnitActionAttack);
                        // Passes this action object as nextValue. UnitActionAttack.Initialize
                        // recognises neither info type in it, so the attack has no leash and no
                        // move to resume.
                        nextValue = this;
                        time++;
                        return;
                    }
                }
                // On every 30th tick (time 29, 59, …) checks whether the unit overlaps a blocking
                // own building and, if so, moves it off.
                if (time % 30 == 29 && ActionCollision.GetConstructionPlannedBuilding(u.World, u) != null)
                {
                    next = typeof(UnitActionEscapeConstructionPlanned);
                    time++;
                    return;
                }
                // Counted only on ticks that stay idle; it feeds the farmer idle icon.
                actionManager.FreeTime++;
                time++;
            }

            public override string ToString()
            {
                return string.Format("Free({0})", time);
            }
        }

        /// <summary>
        /// Moves the unit out of an overlapping own building and returns to free when the path ends
        /// or an order is waiting.
        /// </summary>
        private class UnitActionEscapeConstructionPlanned : UnitAction
        {
            private int time;
            private Building target;

            public UnitActionEscapeConstructionPlanned(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                actionManager.ChangeActualAction(thrts.UnitAction.Move);
                time = 0;
                target = null;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                // The building is looked up again on the first tick; if it is gone, the action
                // goes straight back to free.
                if (time == 0)
                {
                    target = ActionCollision.GetConstructionPlannedBuilding(u.World, u);
                    if (target == null)
                    {
                        next = typeof(UnitActionFree);
                        u.PathFindingObject.Free();
                        return;
                    }
                    // Targets a ring around the building from Size × 32 to (Size + 2) × 32, which
                    // is 64 to 128 for Size 2.
                    u.PathFindingObject.Move(target.Position.X, target.Position.Y, target.Size * 32f, (target.Size + 2) * 32f, 0);
                }
                if (u.ActionManager_.HasNextOrder() || u.PathFindingObject.State == PathIdle)
                {
                    next = typeof(UnitActionFree);
                    u.PathFindingObject.Free();
                    return;
                }
                time++;
            }

            public override string ToString()
            {
                return "EscapeConstructionPlanned";
            }
        }

        /// <summary>
        /// Follows a UnitOrderMove. This action issues no Move itself; it watches the path state
        /// for arrival, farmer touch targets and, in attack-move mode, enemies.
        /// </summary>
        private class UnitActionMove : UnitAction
        {
            private int time;
            private bool attackMove;

            public UnitActionMove(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            /// <summary>
            /// attackMove comes from the order's attack-move flag; an order of any other type
            /// leaves it false.
            /// </summary>
            public override void Initialize(object nextValue)
            {
                actionManager.ChangeActualAction(thrts.UnitAction.Move);
                time = 0;
                attackMove = false;
                if (Order is UnitOrderMove)
                {
                    attackMove = ((UnitOrderMove)Order).IsAttackMoveMode;
                }
                if (Order is UnitOrderMoveSingle)
                {
                    attackMove = ((UnitOrderMoveSingle)Order).IsAttackMoveMode;
                }
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                var moveOrder = u.OrderEnagaging as UnitOrderMove;
                // Ends the order when the path is idle, except on the tick the order started, when
                // the path state may still come from before.
                if (moveOrder != null && !newOrder && (u.PathFindingObject == null || u.PathFindingObject.State == PathIdle))
                {
                    actionManager.StopOrderActually();
                    next = typeof(UnitActionFree);
                    return;
                }
                // A farmer sent to a building that needs a worker's touch finishes the order
                // within 16 of it and fires the parameter's touch handler.
                if (u.Parameter.IsFarmer && moveOrder.TargetBuilding != null && moveOrder.TargetBuilding.Parameter.DoesRequireWorkerToTouch && TouchObject(moveOrder.TargetBuilding, 16f))
                {
                    actionManager.StopOrderActually();
                    next = typeof(UnitActionFree);
                    u.Parameter.OnTouchedBuildingWhichRequiresWorkerToTouch(u, moveOrder.TargetBuilding);
                    return;
                }
                // Attack-move scans on ticks 0, 10, 20 and so on of this action. FindEnemy
                // switches to the attack itself, so the method returns without naming a next type.
                if (attackMove && u.DoFindEnemyAutomatically && !u.IsForbiddenAttacking && time % timeFindEnemy == 0 && FindEnemy(moveOrder))
                {
                    return;
                }
                time++;
            }

            /// <summary>
            /// Switches to attacking when an enemy is near. It passes an AttackMoveInformation with
            /// zero radii and the order's target or target position, so the move can be resumed
            /// afterwards.
            /// </summary>
            private bool FindEnemy(UnitOrderMove om)
            {
                float range = GetReconnaissanceRange(u.GetModifiedBulletParameter(null, -1f));
                Vector3D pos = u.Pos;
                if (!ActionCollision.IsInEnemy(u.World, u.Faction, u, pos.X, pos.Y, range))
                {
                    return false;
                }
                // Radii stay zero; UnitActionMoveSingle later turns a MaxRadius of 0 into an outer
                // radius of 4.
                var info = new AttackMoveInformation();
                info.MaxRadius = 0f;
                info.MinRadius = 0f;
                if (om.TargetUnit != null)
                {
                    info.Target = om.TargetUnit;
                }
                else if (om.TargetBuilding != null)
                {
                    info.Target = om.TargetBuilding;
                }
                else if (om.TargetResource != null)
                {
                    info.Target = om.TargetResource;
                }
                else
                {
                    info.TargetPosition = om.TargetPosition;
                }
                info.OriginalPosition = new umw.Vector2D(u.Pos.X, u.Pos.Y);
                actionManager.ChangeActionFromMoveToAttack(info);
                return true;
            }

            public override string ToString()
            {
                return "Move";
            }
        }

        /// <summary>
        /// Moves toward a single target or position from a UnitOrderMoveSingle, or resumes an
        /// attack-move from AttackMoveInformation.
        /// </summary>
        private class UnitActionMoveSingle : UnitAction
        {
            private int time;
            private UnitOrderMoveSingle order;
            private AttackMoveInformation amInfo;
            private bool attackMove;

            public UnitActionMoveSingle(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public void SetOrder(UnitOrderMoveSingle order)
            {
                this.order = order;
            }

            public override void Initialize(object nextValue)
            {
                // order is cleared and set again only for a UnitOrderMoveSingle; a resumed
                // attack-move of a UnitOrderMove relies on amInfo.
                order = null;
                time = 0;
                actionManager.ChangeActualAction(thrts.UnitAction.Move);
                amInfo = nextValue as AttackMoveInformation;
                attackMove = false;
                if (Order is UnitOrderMove)
                {
                    attackMove = ((UnitOrderMove)Order).IsAttackMoveMode;
                }
                if (Order is UnitOrderMoveSingle)
                {
                    attackMove = ((UnitOrderMoveSingle)Order).IsAttackMoveMode;
                    order = (UnitOrderMoveSingle)Order;
                }
            }

            /// <summary>
            /// A target is lost when it no longer exists, or when it is a unit that has escaped the
            /// map.
            /// </summary>
            private bool IsTargetLost(ITargetObject target)
            {
                if (!target.Exists())
                {
                    return true;
                }
                var targetUnit = target as Unit;
                return targetUnit != null && targetUnit.IsEscaping;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                // Ends the whole order when the target to reach is gone.
                if ((order != null && order.Target != null && IsTargetLost(order.Target))
                    || (amInfo != null && amInfo.Target != null && IsTargetLost(amInfo.Target)))
                {
                    actionManager.StopOrderActually();
                    next = typeof(UnitActionFree);
                    return;
                }

                // The Move is issued only on the first tick; later ticks only watch the path.
                if (time == 0)
                {
                    float maxRadius;
                    float minRadius;
                    ITargetObject target;
                    umw.Vector2D targetPosition;
                    if (amInfo != null)
                    {
                        // Radii come from amInfo when resuming and from the order otherwise. The
                        // outer radius is trimmed by GetRangeOffset but kept at least 4: a
                        // MaxRadius of 0 gives Math.Max(4, −2) = 4.
                        float offset = GetRangeOffset(amInfo.MaxRadius);
                        maxRadius = Math.Max(4f, amInfo.MaxRadius + offset);
                        minRadius = amInfo.MinRadius;
                        target = amInfo.Target;
                        targetPosition = amInfo.TargetPosition;
                    }
                    else
                    {
                        float offset = GetRangeOffset(order.MaxRadius);
                        maxRadius = Math.Max(4f, order.MaxRadius + offset);
                        minRadius = order.MinRadius;
                        target = order.Target;
                        targetPosition = new umw.Vector2D(order.TargetPosition.X, order.TargetPosition.Y);
                    }

                    // A unit target is followed through its collision body and a building or
                    // resource through its obstacle; a position is a fixed point.
                    if (target != null)
                    {
                        if (target is Unit)
                        {
                            u.PathFindingObject.Move(((Unit)target).PathFindingObject, minRadius, maxRadius, false, 0);
                        }
                        else
                        {
                            var targetBuilding = target as Building;
                            var targetResource = target as Resource;
                            if (targetBuilding != null)
                            {
                                u.PathFindingObject.Move(targetBuilding.ObstacleObject, minRadius, maxRadius, false, 0);
                            }
                            if (targetResource != null)
                            {
                                u.PathFindingObject.Move(targetResource.ObstacleObject, minRadius, maxRadius, false, 0);
                            }
                        }
                    }
                    else
                    {
                        u.PathFindingObject.Move(targetPosition.X, targetPosition.Y, minRadius, maxRadius, 0);
                    }
                }

                // Arrived or stuck: the order is done, except on the tick it started.
                if (!newOrder && u.PathFindingObject.State == PathIdle)
                {
                    actionManager.StopOrderActually();
                    next = typeof(UnitActionFree);
                    return;
                }

                if (u.Parameter.IsFarmer && order != null)
                {
                    var touchBuilding = order.Target as Building;
                    if (touchBuilding != null && touchBuilding.Parameter.DoesRequireWorkerToTouch && TouchObject(touchBuilding, 16f))
                    {
                        actionManager.StopOrderActually();
                        u.Parameter.OnTouchedBuildingWhichRequiresWorkerToTouch(u, touchBuilding);
                        next = typeof(UnitActionFree);
                        return;
                    }
                }

                // Attack-move scans every 10 ticks of this action while automatic finding and
                // attacking are allowed.
                if (attackMove && u.DoFindEnemyAutomatically && !u.IsForbiddenAttacking && time % timeFindEnemy == 0)
                {
                    float range = GetReconnaissanceRange(u.GetModifiedBulletParameter(null, -1f));
                    Vector3D pos = u.Pos;
                    if (ActionCollision.IsInEnemy(u.World, u.Faction, u, pos.X, pos.Y, range))
                    {
                        // The first interruption of a UnitOrderMoveSingle builds the resume
                        // information from the order; when Order is not a UnitOrderMoveSingle, the
                        // exception is thrown.
                        if (amInfo == null)
                        {
                            var om = Order as UnitOrderMoveSingle;
                            if (om == null)
                            {
                                throw new Exception("om is Zero.");
                            }
                            amInfo = new AttackMoveInformation();
                            amInfo.MaxRadius = om.MaxRadius;
                            amInfo.MinRadius = om.MinRadius;
                            amInfo.Target = om.Target;
                            amInfo.TargetPosition = new umw.Vector2D(om.TargetPosition.X, om.TargetPosition.Y);
                        }
                        // OriginalPosition is refreshed at every interruption, so the 256 leash in
                        // the attack counts from where this fight began.
                        amInfo.OriginalPosition = new umw.Vector2D(u.Pos.X, u.Pos.Y);
                        actionManager.ChangeActionFromMoveToAttack(amInfo);
                        return;
                    }
                }
                time++;
            }

            public override string ToString()
            {
                return "MoveSingle";
            }
        }

        /// <summary>
        /// Attacks a target, re-targeting and chasing as needed. Each shot is a swing: it starts
        /// when the target is in range and attackTime exceeds the bullet's AttackSpeed, fires when
        /// attackingTime equals AttackDelay, and blocks everything else until AttackDelay +
        /// AttackRigor. Between swings the action checks or searches for targets and, unless
        /// holding position, moves into range.
        /// </summary>
        private class UnitActionAttack : UnitAction
        {
            /// <summary>
            /// localTime counts ticks since the last chase Move, and a value of 0 issues a new
            /// Move; globalTime counts ticks since this action started and drives the 60-tick
            /// re-targeting.
            /// </summary>
            private int localTime;
            private int globalTime;
            private ReturnPositionInformation rpInfo;
            private AttackMoveInformation amInfo;
            private float distanceFromUnitToTarget;
            private float attackRange;
            private bool forcedToFindTarget;
            /// <summary>
            /// setParam and attackDelayPlusRigor record the length of the last chosen bullet's
            /// swing for CanChangeNextAction.
            /// </summary>
            private bool setParam;
            private int attackDelayPlusRigor;
            /// <summary>
            /// Number of chase attempts under an explicit attack order that ended with an idle
            /// path; more than 5 gives up.
            /// </summary>
            private int surrenderedCount;

            public ITargetObject Target { get; set; }

            public UnitActionAttack(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            /// <summary>
            /// Starts fresh: the target is cleared and no bullet is bound to the swing yet.
            /// nextValue decides whether the attack has a return leash or a move to resume; any
            /// other nextValue gives neither.
            /// </summary>
            public override void Initialize(object nextValue)
            {
                localTime = 0;
                globalTime = 0;
                Target = null;
                rpInfo = null;
                amInfo = null;
                forcedToFindTarget = false;
                surrenderedCount = 0;
                if (nextValue is ReturnPositionInformation)
                {
                    rpInfo = (ReturnPositionInformation)nextValue;
                }
                else if (nextValue is AttackMoveInformation)
                {
                    amInfo = (AttackMoveInformation)nextValue;
                }
                distanceFromUnitToTarget = 0f;
                attackRange = 0f;
                setParam = false;
                attackDelayPlusRigor = 0;
            }

            /// <summary>
            /// Leaves the attack. With return information it goes to free; with attack-move
            /// information it switches straight back to the move, so next is null; otherwise it
            /// goes to free. The path is stopped in hold mode and released otherwise.
            /// </summary>
            private void ToNext(out Type next, out object nextValue)
            {
                if (rpInfo != null)
                {
                    next = typeof(UnitActionFree);
                    nextValue = rpInfo;
                }
                else if (amInfo != null)
                {
                    actionManager.ChangeActionFromAttackToMove(amInfo);
                    next = null;
                    nextValue = null;
                }
                else
                {
                    next = typeof(UnitActionFree);
                    nextValue = null;
                }
                // Only an explicit attack order is ended; other orders, such as an attack-move,
                // stay engaged.
                if (u.OrderEnagaging is UnitOrderAttack)
                {
                    actionManager.StopOrderActually();
                }
                // Hold position keeps the unit in place even after it leaves the attack.
                if (u.IsHoldPosition)
                {
                    u.PathFindingObject.Stop();
                    return;
                }
                u.PathFindingObject.Free();
            }

            /// <summary>
            /// Once a bullet has been chosen, the attack can be left only after its swing, when
            /// attackingTime has passed AttackDelay + AttackRigor; AttackingTimeIdle satisfies this
            /// between swings.
            /// </summary>
            public bool CanChangeNextAction()
            {
                if (!setParam)
                {
                    return true;
                }
                return u.attackingTime > attackDelayPlusRigor;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                globalTime++;
                next = null;
                nextValue = null;
                bool hasAttackOrder = u.OrderEnagaging is UnitOrderAttack;
                // Every 60 ticks (globalTime 59, 119, …) a self-started attack on a building is
                // flagged to re-scan, which lets an enemy unit, preferred by ChooseNearer, take
                // over.
                if (globalTime % 60 == 59 && !hasAttackOrder && IsValidTarget() && Target is Building)
                {
                    forcedToFindTarget = true;
                }
                if (u.IsForbiddenAttacking)
                {
                    ToNext(out next, out nextValue);
                    return;
                }

                // The bullet for the current target, or the target-free choice when Target is
                // null. Without a bullet the attack ends, and attackingTime still advances by one.
                BulletParameter bullet = u.GetModifiedBulletParameter(Target, -1f);
                if (bullet == null)
                {
                    setParam = false;
                    ToNext(out next, out nextValue);
                    u.attackingTime += 1;
                    return;
                }
                setParam = true;
                attackDelayPlusRigor = bullet.AttackDelay + bullet.AttackRigor;

                // Inside a swing nothing else runs. Example: delay 5 and rigor 10 fire on the tick
                // attackingTime is 5, and the window closes once attackingTime exceeds 15.
                if (u.attackingTime <= bullet.AttackDelay + bullet.AttackRigor)
                {
                    if (u.attackingTime == bullet.AttackDelay)
                    {
                        // Without an explicit attack order, a target lost mid-swing is replaced
                        // before firing by the nearest enemy in bullet range.
                        if (!IsValidTarget() && !(u.OrderEnagaging is UnitOrderAttack))
                        {
                            ITargetObject found = ActionCollision.FindEnemy(u.World, u, u.Position.X, u.Position.Y, bullet.MinRange, bullet.MaxRange + u.Radius, u.Speed);
                            if (found != null)
                            {
                                Target = found;
                                localTime = 0;
                                u.ChangeDirection(Target.Pos);
                            }
                        }
                        if (IsValidTarget())
                        {
                            u.ShootBullet(Target);
                        }
                    }
                    u.attackingTime += 1;
                    return;
                }

                // With return information the attack is leashed: beyond 256 from OriginalPosition
                // (65536 is 256 squared) it gives up.
                if (rpInfo != null)
                {
                    Vector3D unitPos = u.Pos;
                    float dx = unitPos.X - rpInfo.OriginalPosition.X;
                    float dy = unitPos.Y - rpInfo.OriginalPosition.Y;
                    if (dx * dx + dy * dy > 65536f)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                }

                // An explicit attack order ends when the order or its target becomes invalid; it
                // never switches target here.
                if (u.OrderEnagaging is UnitOrderAttack)
                {
                    if (!u.OrderEnagaging.IsValidFor(u) || !IsValidTarget())
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                }

                // forcedToFindTarget is consumed here, so it triggers one search.
                bool findTarget = forcedToFindTarget;
                forcedToFindTarget = false;
                // Attack-moves are leashed the same way, 256 from where the fight started.
                if (!findTarget && amInfo != null)
                {
                    Vector3D unitPos = u.Pos;
                    float dx = unitPos.X - amInfo.OriginalPosition.X;
                    float dy = unitPos.Y - amInfo.OriginalPosition.Y;
                    if (dx * dx + dy * dy > 65536f)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                }
                // A self-started attack searches for a new target when the current one is invalid.
                if (!findTarget && !(u.OrderEnagaging is UnitOrderAttack) && !IsValidTarget())
                {
                    findTarget = true;
                }
                // A target on a tile BeSeen rejects for this faction triggers a search.
                if (!findTarget && IsValidTarget())
                {
                    umw.Point2D tip = ((ITargetObjectInternal)Target).MaptipPos;
                    if (!u.World.Map_.BeSeen(u.Faction_, tip.X, tip.Y))
                    {
                        findTarget = true;
                    }
                }
                // In hold position, a target beyond MaxRange + Radius triggers a search within
                // that range. The comparison uses truncated integers: MaxRange 150.9 and Radius
                // 16.5 give (150 + 16)² = 27556.
                if (!findTarget && u.IsHoldPosition && IsValidTarget())
                {
                    Vector3D targetPos = Target.Pos;
                    Vector3D unitPos = u.Pos;
                    int dx = (int)unitPos.X - (int)targetPos.X;
                    int dy = (int)unitPos.Y - (int)targetPos.Y;
                    int distanceSq = dx * dx + dy * dy;
                    int rangeSq = (int)bullet.MaxRange + (int)u.Radius;
                    rangeSq *= rangeSq;
                    if (distanceSq > rangeSq)
                    {
                        findTarget = true;
                    }
                }
                // A self-started attack on a building re-scans every 60 ticks, like the flag set
                // above.
                if (!findTarget && !(u.OrderEnagaging is UnitOrderAttack) && Target is Building && globalTime % 60 == 59)
                {
                    findTarget = true;
                }

                if (findTarget)
                {
                    float searchMaxRange;
                    // Hold position searches only within weapon reach; otherwise the search covers
                    // the wider of sight and weapon reach.
                    if (u.IsHoldPosition)
                    {
                        searchMaxRange = bullet.MaxRange + u.Radius;
                    }
                    else
                    {
                        searchMaxRange = Math.Max(u.ViewRange + u.Radius, bullet.MaxRange + u.Radius);
                    }
                    ITargetObject found = ActionCollision.FindEnemy(u.World, u, u.Position.X, u.Position.Y, bullet.MinRange, searchMaxRange, u.Speed);
                    if (found == null)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                    Target = found;
                    localTime = 0;
                }

                if (!IsValidTarget())
                {
                    return;
                }

                Vector3D currentTargetPos = Target.Pos;
                Vector3D currentUnitPos = u.Pos;
                float offsetX = currentUnitPos.X - currentTargetPos.X;
                float offsetY = currentUnitPos.Y - currentTargetPos.Y;
                distanceFromUnitToTarget = (float)Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                // attackRange includes this unit's radius because IsHit below measures overlap
                // with a circle around the unit.
                attackRange = bullet.MaxRange + u.Radius;
                float minRange = bullet.MinRange;

                // In range: the target overlaps attackRange and, when there is a minimum range,
                // does not overlap MinRange.
                if (Target.IsHit(u.Position.X, u.Position.Y, attackRange)
                    && (minRange == 0f || !Target.IsHit(u.Position.X, u.Position.Y, minRange)))
                {
                    // Stays in place until attackTime exceeds AttackSpeed.
                    if (!(bullet.AttackSpeed < u.attackTime))
                    {
                        return;
                    }
                    // Starting a swing resets both timers, stops movement, faces the target and
                    // reports Attack.
                    if (u.attackingTime > bullet.AttackDelay)
                    {
                        u.attackingTime = 0;
                    }
                    u.attackTime = 0f;
                    u.PathFindingObject.Stop();
                    localTime = 0;
                    surrenderedCount = 0;
                    u.ChangeDirection(currentTargetPos);
                    u.ActionManager_.ChangeActualAction(thrts.UnitAction.Attack);
                    return;
                }

                // Out of range in hold position: the unit never chases; the swing state resets and
                // the action waits for a later check.
                if (u.IsHoldPosition)
                {
                    u.attackingTime = AttackingTimeIdle;
                    return;
                }

                u.attackingTime = AttackingTimeIdle;
                float chaseMinRange = minRange;
                // The minimum chase distance counts from the target's edge: a unit adds its radius
                // and a building half of its Size × 32 footprint. Example: MinRange 40 against a
                // Size 2 building gives 72.
                if (chaseMinRange != 0f)
                {
                    var targetUnit = Target as Unit;
                    var targetBuilding = Target as Building;
                    if (targetUnit != null)
                    {
                        chaseMinRange += targetUnit.Radius;
                    }
                    if (targetBuilding != null)
                    {
                        chaseMinRange += targetBuilding.Size * 32f / 2f;
                    }
                }

                // A chase Move is issued when localTime is 0. The offset is taken from the full
                // attackRange, which is then reduced back to MaxRange: MaxRange 100 with Radius 16
                // gives an offset of −4 from 116 and an outer radius of 96.
                if (localTime == 0)
                {
                    float rangeOffset = GetRangeOffset(attackRange);
                    attackRange -= u.Radius;
                    if (Target is Unit)
                    {
                        // The boolean passed to Move is true only for self-started attacks.
                        u.PathFindingObject.Move(((Unit)Target).PathFindingObject, chaseMinRange, attackRange + rangeOffset, !(u.OrderEnagaging is UnitOrderAttack), 0);
                    }
                    else if (Target is Building)
                    {
                        u.PathFindingObject.Move(((Building)Target).ObstacleObject, chaseMinRange, attackRange + rangeOffset, !(u.OrderEnagaging is UnitOrderAttack), 0);
                    }
                    else
                    {
                        u.PathFindingObject.Move(currentTargetPos.X, currentTargetPos.Y, chaseMinRange, attackRange + rangeOffset, 0);
                    }
                    u.ActionManager_.ChangeActualAction(thrts.UnitAction.Move);
                }
                else
                {
                    // A self-started chase that ends with an idle path gives up.
                    if (!(u.OrderEnagaging is UnitOrderAttack) && u.PathFindingObject.State == PathIdle)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                    // An explicit attack retries: localTime −1 becomes 0 below, so the next tick
                    // issues a new Move. The sixth failure without a swing in between ends the
                    // attack.
                    if (u.OrderEnagaging is UnitOrderAttack && u.PathFindingObject.State == PathIdle)
                    {
                        surrenderedCount++;
                        if (surrenderedCount > 5)
                        {
                            ToNext(out next, out nextValue);
                            return;
                        }
                        localTime = -1;
                    }
                }
                localTime++;

                // Every 60 chase ticks, a self-started attack looks for an enemy nearer than the
                // current target. A different result, even null, replaces the target and restarts
                // the chase; a null target leads to a new search on the next tick.
                if (!(u.OrderEnagaging is UnitOrderAttack) && localTime % 60 == 59)
                {
                    Vector3D latestTargetPos = Target.Pos;
                    Vector3D latestUnitPos = u.Pos;
                    float dx = latestUnitPos.X - latestTargetPos.X;
                    float dy = latestUnitPos.Y - latestTargetPos.Y;
                    float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                    ITargetObject nearest = ActionCollision.FindEnemy(u.World, u, u.Position.X, u.Position.Y, bullet.MinRange, distance, u.Speed);
                    if (Target != nearest)
                    {
                        Target = nearest;
                        localTime = 0;
                    }
                }
            }

            /// <summary>
            /// A target is valid while it exists, belongs to another team, is findable and on the
            /// map, and passes the preparatory-period rules.
            /// </summary>
            private bool IsValidTarget()
            {
                if (Target == null || !Target.Exists())
                {
                    return false;
                }
                if (u.World.IsSameTeam(Target.Faction, u.Faction))
                {
                    return false;
                }
                var targetUnit = Target as Unit;
                if (targetUnit != null && (targetUnit.IsntFoundByEnemy || targetUnit.IsEscaping))
                {
                    return false;
                }
                // During the preparatory period, a unique unit may attack only neutral factions or
                // summons, and a farmer may not attack unique units.
                if (u.Parameter.IsUnique && u.Faction.World.IsInPreparatoryPeriod() && !Target.Faction.IsNeutral
                    && (targetUnit == null || !targetUnit.Parameter.IsSummon))
                {
                    return false;
                }
                if (u.Parameter.IsFarmer && u.Faction.World.IsInPreparatoryPeriod() && targetUnit != null && targetUnit.Parameter.IsUnique)
                {
                    return false;
                }
                return true;
            }

            public override string ToString()
            {
                return string.Format("Attack(dist={0},range={1})", distanceFromUnitToTarget, attackRange);
            }
        }

        /// <summary>
        /// Walks to a same-team unit or building and boards it once within 16. It returns to free
        /// if the target cannot be reached, the path ends, or the target refuses.
        /// </summary>
        private class UnitActionStation : UnitAction
        {
            private int time;
            private bool escaping;

            public ITargetObject Target { get; set; }

            public UnitActionStation(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                Target = null;
                time = 0;
                escaping = false;
            }

            /// <summary>
            /// Ends a station order that is still valid; the path is released in every case.
            /// </summary>
            private void ToNext(out Type next, out object nextValue)
            {
                if (u.OrderEnagaging is UnitOrderStation && u.OrderEnagaging.IsValidFor(u))
                {
                    actionManager.StopOrderActually();
                }
                u.PathFindingObject.Free();
                next = typeof(UnitActionFree);
                nextValue = null;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                // An invalid order is dropped at once when another order is waiting.
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u) && u.ActionManager_.HasNextOrder())
                {
                    ToNext(out next, out nextValue);
                    return;
                }
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u) && !escaping)
                {
                    escaping = true;
                }

                if (IsValidTarget())
                {
                    // For a farmer at a building that needs a worker's touch, the touch handler
                    // runs on each tick while it returns true; once it returns false, the action
                    // ends.
                    if (u.Parameter.IsFarmer)
                    {
                        var touchBuilding = Target as Building;
                        if (touchBuilding != null && touchBuilding.Parameter.DoesRequireWorkerToTouch && TouchObject(touchBuilding, 16f))
                        {
                            if (u.Parameter.OnTouchedBuildingWhichRequiresWorkerToTouch(u, touchBuilding))
                            {
                                return;
                            }
                            ToNext(out next, out nextValue);
                            return;
                        }
                    }
                    // Within 16 of the target: board it if it accepts this unit now, otherwise
                    // give up.
                    if (TouchObject(Target, 16f))
                    {
                        if (Target.IsNowStationable(u))
                        {
                            actionManager.StopOrderActually();
                            next = typeof(UnitActionFree);
                            u.Station(Target);
                            return;
                        }
                        ToNext(out next, out nextValue);
                        return;
                    }
                    // On the first tick, a self-started station gives up when there is no path;
                    // otherwise it moves to within 14 of the target's edge (16 plus the −2
                    // offset).
                    if (time == 0)
                    {
                        float rangeOffset = GetRangeOffset(16f);
                        Collision.GridMap gridMap = u.FlyingState == FlyingState.Ground ? u.World.FieldScene.GridMap : u.World.FieldScene.GridMapSky;
                        if (u.OrderEnagaging == null && !ActionCollision.IsReachable(u, Target, gridMap, 0f, u.Radius))
                        {
                            ToNext(out next, out nextValue);
                            return;
                        }
                        u.ActionManager_.ChangeActualAction(thrts.UnitAction.Move);
                        if (Target is Unit)
                        {
                            u.PathFindingObject.Move(((Unit)Target).PathFindingObject, 0f, 16f + rangeOffset, false, 0);
                        }
                        else if (Target is Building)
                        {
                            u.PathFindingObject.Move(((Building)Target).ObstacleObject, 0f, 16f + rangeOffset, false, 0);
                        }
                    }
                    else if (u.PathFindingObject.State == PathIdle)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                    time++;
                    return;
                }

                // With no target, the action waits for the path to end and goes free. A target
                // that became invalid is approached once more, to within 96 of its last position,
                // and then forgotten.
                if (Target == null)
                {
                    if (!newOrder && u.PathFindingObject.State == PathIdle)
                    {
                        ToNext(out next, out nextValue);
                    }
                }
                else
                {
                    Vector3D targetPos = Target.Pos;
                    u.PathFindingObject.Move(targetPos.X, targetPos.Y, 0f, 96f, 0);
                    Target = null;
                }
            }

            /// <summary>
            /// Valid while the target exists and is on this unit's team.
            /// </summary>
            private bool IsValidTarget()
            {
                return Target != null && Target.Exists() && u.World.IsSameTeam(u.Faction, Target.Faction);
            }

            public override string ToString()
            {
                return "Station";
            }
        }

        /// <summary>
        /// Walks to an unfinished building and starts construction on it. A unit standing inside
        /// the footprint first walks out; within 16 of the edge it calls StartConstruction once per
        /// contact. The unit's BuildType decides whether the building consumes the unit or the unit
        /// keeps working with completion and cancel handlers. If the ordered building becomes
        /// invalid, another unfinished one within 160 is picked.
        /// </summary>
        private class UnitActionBuild : UnitAction
        {
            private int time;
            private bool escaping;
            private bool leaving;
            private bool touched;

            public IBuilding Target { get; set; }

            public UnitActionBuild(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                Target = null;
                time = 0;
                escaping = false;
                leaving = false;
                touched = false;
            }

            /// <summary>
            /// Ends any engaged order, releases the path and goes free.
            /// </summary>
            private void ToNext(out Type next, out object nextValue)
            {
                nextValue = null;
                if (u.OrderEnagaging != null)
                {
                    actionManager.StopOrderActually();
                }
                u.PathFindingObject.Free();
                next = typeof(UnitActionFree);
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u) && u.ActionManager_.HasNextOrder())
                {
                    ToNext(out next, out nextValue);
                    return;
                }
                // The order is invalid and none is waiting: look for another reachable unfinished
                // own building within 160. If there is none, escaping stops further searches.
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u) && !escaping)
                {
                    IBuilding underConstruction = ActionCollision.FindUnderConstruction(u, 160f);
                    if (underConstruction != null)
                    {
                        Target = underConstruction;
                        time = 0;
                    }
                    else
                    {
                        escaping = true;
                    }
                }

                if (IsValidTarget())
                {
                    Building target = Target as Building;
                    // Standing inside the footprint: walk out to the ring from Size × 32 to (Size
                    // + 2) × 32 around its position before building. leaving marks this phase, so
                    // time restarts on entering and on leaving it.
                    if (target.IsHit(u.Position.X, u.Position.Y, u.Radius))
                    {
                        if (!leaving)
                        {
                            time = 0;
                            leaving = true;
                        }
                        if (time == 0)
                        {
                            u.ActionManager_.ChangeActualAction(thrts.UnitAction.Move);
                            u.PathFindingObject.Move(target.Position.X, target.Position.Y, target.Size * 32f, (target.Size + 2) * 32f, 0);
                        }
                        else if (u.PathFindingObject.State == PathIdle)
                        {
                            ToNext(out next, out nextValue);
                            return;
                        }
                        time++;
                        return;
                    }
                    if (leaving)
                    {
                        time = 0;
                        leaving = false;
                    }

                    // Within 16 of the edge, construction is tried once per contact; touched
                    // blocks repeats until it is cleared below or the unit moves away.
                    if (target.IsHit(u.Position.X, u.Position.Y, 16f + u.Radius))
                    {
                        if (touched)
                        {
                            return;
                        }
                        touched = true;
                        if (target.StartConstruction(u, 0f))
                        {
                            Action completed = null;
                            Action canceled = null;
                            Action destructed = null;
                            // BuildType decides the worker's fate. Consume takes the unit off the
                            // map until the building completes (the unit dies), is canceled (the
                            // unit returns) or is destroyed (the unit dies if still off the map).
                            // Normal keeps the unit and hooks the completion and cancel events.
                            // Any other type ends the action.
                            switch (u.Parameter.BuildType)
                            {
                                case BuildType.Consume:
                                    u.Escape();
                                    // Each handler unsubscribes itself through its captured
                                    // variable, so it runs at most once.
                                    completed = () =>
                                    {
                                        u.Enter();
                                        u.HP = 0;
                                        target.Completed -= completed;
                                    };
                                    target.Completed += completed;
                                    canceled = () =>
                                    {
                                        u.Enter();
                                        target.Canceled -= canceled;
                                    };
                                    target.Canceled += canceled;
                                    destructed = () =>
                                    {
                                        if (u.IsEscaping)
                                        {
                                            u.Enter();
                                            u.HP = 0;
                                        }
                                        target.Destoroyed -= destructed;
                                    };
                                    target.Destoroyed += destructed;
                                    return;

                                case BuildType.Normal:
                                    u.Parameter.OnStartBuilding(u, target);
                                    // Completion raises CompletedBuilding. Then a farmer touching
                                    // a building that needs a worker's touch fires the touch
                                    // handler; otherwise a farmer is stationed in a building that
                                    // needs a worker inside.
                                    Action handleCompleted = () =>
                                    {
                                        bool touchedByWorker = false;
                                        if (u.CompletedBuilding != null)
                                        {
                                            u.CompletedBuilding(u, target);
                                        }
                                        if (target.Parameter.DoesRequireWorkerToTouch && u.Parameter.IsFarmer && TouchObject(target, 16f))
                                        {
                                            u.Parameter.OnTouchedBuildingWhichRequiresWorkerToTouch(u, target);
                                            touchedByWorker = true;
                                        }
                                        if (!touchedByWorker && target.Parameter.DoesRequireWorkerToStay && u.Parameter.IsFarmer)
                                        {
                                            u.Station(target);
                                        }
                                        // handleCompleted captures the variable completed, which
                                        // is assigned just below, so this removes the wrapper that
                                        // was actually subscribed.
                                        target.Completed -= completed;
                                    };
                                    completed = () =>
                                    {
                                        // With a debugger attached the exception propagates
                                        // unwrapped; otherwise it is wrapped with the unit and
                                        // building names and parameter type names.
                                        if (System.Diagnostics.Debugger.IsAttached)
                                        {
                                            handleCompleted();
                                            return;
                                        }
                                        try
                                        {
                                            handleCompleted();
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new Exception(string.Format("{0},{1},{2},{3}",
                                                u != null ? u.Name : "null",
                                                target != null ? target.Name : "null",
                                                u != null && u.Parameter != null ? u.Parameter.GetType().FullName : "null",
                                                target != null && target.Parameter != null ? target.Parameter.GetType().FullName : "null"), ex);
                                        }
                                    };
                                    target.Completed += completed;
                                    canceled = () =>
                                    {
                                        if (u.CanceledBuilding != null)
                                        {
                                            u.CanceledBuilding(u, target);
                                        }
                                        target.Canceled -= canceled;
                                    };
                                    target.Canceled += canceled;
                                    return;

                                default:
                                    ToNext(out next, out nextValue);
                                    return;
                            }
                        }
                        // StartConstruction refused: a farmer at a building that needs a worker's
                        // touch is held still while the touch handler accepts. Otherwise touched
                        // is cleared so construction is tried again next tick, and a vanished
                        // building ends the action.
                        if (target.Parameter.DoesRequireWorkerToTouch && u.Parameter.IsFarmer && u.Parameter.OnTouchedBuildingWhichRequiresWorkerToTouch(u, target))
                        {
                            touched = true;
                            u.PathFindingObject.Stop();
                            return;
                        }
                        touched = false;
                        if (!target.Exists())
                        {
                            ToNext(out next, out nextValue);
                        }
                        return;
                    }

                    // Not yet close: walk to within 14 of the obstacle, after a reachability check
                    // for self-started builds.
                    touched = false;
                    if (time == 0)
                    {
                        float rangeOffset = GetRangeOffset(16f);
                        Collision.GridMap gridMap = u.FlyingState == FlyingState.Ground ? u.World.FieldScene.GridMap : u.World.FieldScene.GridMapSky;
                        if (u.OrderEnagaging == null && !ActionCollision.IsReachable(u, target, gridMap, 0f, 16f + u.Radius))
                        {
                            ToNext(out next, out nextValue);
                            return;
                        }
                        u.ActionManager_.ChangeActualAction(thrts.UnitAction.Move);
                        u.PathFindingObject.Move(target.ObstacleObject, 0f, 16f + rangeOffset, false, 0);
                    }
                    else if (u.PathFindingObject.State == PathIdle)
                    {
                        ToNext(out next, out nextValue);
                        return;
                    }
                    time++;
                    return;
                }

                // With no target, the action ends the order once the path is idle. A target that
                // became invalid, for example by completing, is approached once to within 96 and
                // then cleared.
                if (Target == null)
                {
                    if (!newOrder && u.PathFindingObject.State == PathIdle)
                    {
                        actionManager.StopOrderActually();
                        next = typeof(UnitActionFree);
                    }
                }
                else
                {
                    Vector3D targetPos = ((ITargetObject)Target).Pos;
                    u.PathFindingObject.Move(targetPos.X, targetPos.Y, 0f, 96f, 0);
                    Target = null;
                }
            }

            /// <summary>
            /// A target stops being valid once it is complete, which ends the build.
            /// </summary>
            private bool IsValidTarget()
            {
                return Target != null && ((ITargetObject)Target).Exists() && !Target.IsComplete;
            }

            public override string ToString()
            {
                return "Building";
            }
        }

        /// <summary>
        /// Walks to a resource and starts gathering through the parameter's
        /// OnStartingGettingResource once per arrival. An invalid order is replaced by the nearest
        /// reachable resource of the same kind within 160.
        /// </summary>
        private class UnitActionGetResource : UnitAction
        {
            private int time;
            private bool getting;

            public IResource Target { get; set; }

            public int Type { get; set; }

            public UnitActionGetResource(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                Target = null;
                Type = 0;
                time = 0;
                getting = false;
            }

            public override void Update(bool newOrder, out System.Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                // An invalid order is dropped when another one is waiting.
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u) && u.ActionManager_.HasNextOrder())
                {
                    actionManager.StopOrderActually();
                    u.PathFindingObject.Free();
                    next = typeof(UnitActionFree);
                    return;
                }
                if (u.OrderEnagaging != null && !u.OrderEnagaging.IsValidFor(u))
                {
                    IResource found = ActionCollision.FindResource(u, 160f, Type);
                    if (found != null)
                    {
                        Target = found;
                        time = 0;
                        getting = false;
                    }
                    else
                    {
                        u.PathFindingObject.Free();
                        next = typeof(UnitActionFree);
                        return;
                    }
                }

                if (IsValidTarget())
                {
                    // Within 16 of the resource edge: gathering starts on arrival, and a refusal
                    // ends the engaged order.
                    if (((ITargetObject)Target).IsHit(u.Position.X, u.Position.Y, 16f + u.Radius))
                    {
                        if (!getting)
                        {
                            getting = true;
                            // getting makes the start call happen once while the unit stays in
                            // contact.
                            bool started = u.Parameter.OnStartingGettingResource(u, Target);
                            if (!started && u.OrderEnagaging != null)
                            {
                                actionManager.StopOrderActually();
                                u.PathFindingObject.Free();
                                next = typeof(UnitActionFree);
                            }
                        }
                        return;
                    }
                    // Away from the resource, getting resets so a later arrival starts again. The
                    // Move is issued on the first tick, and an idle path afterwards ends the
                    // action.
                    getting = false;
                    float rangeOffset = GetRangeOffset(16f);
                    if (time == 0)
                    {
                        u.PathFindingObject.Move((Target as Resource).ObstacleObject, 0f, 16f + rangeOffset, false, 0);
                    }
                    else if (u.PathFindingObject.State == PathIdle)
                    {
                        u.PathFindingObject.Free();
                        next = typeof(UnitActionFree);
                        return;
                    }
                    time++;
                    return;
                }

                if (Target == null)
                {
                    if (!newOrder && u.PathFindingObject.State == PathIdle)
                    {
                        actionManager.StopOrderActually();
                        next = typeof(UnitActionFree);
                    }
                }
                else
                {
                    Vector3D targetPos = ((ITargetObject)Target).Pos;
                    u.PathFindingObject.Move(targetPos.X, targetPos.Y, 0f, 96f, 0);
                    Target = null;
                }
            }

            private bool IsValidTarget()
            {
                return Target != null && ((ITargetObject)Target).Exists();
            }

            public override string ToString()
            {
                return "GetResource";
            }
        }

        /// <summary>
        /// Runs a caller's coroutine one step per tick. While steps keep yielding, the unit's path
        /// stays stopped. When the enumerator finishes, or there is none, the order ends, the path
        /// is released and the finished callback runs.
        /// </summary>
        private class UnitActionPrivilegeMode : UnitAction
        {
            private Func<bool> funcUpdate;
            private Action finished;
            /// <summary>
            /// Set once any step has yielded; the finished callback runs only after that.
            /// </summary>
            private bool updatedOnceAtLeast;
            private UnitOrderPrivilegeMode order;
            /// <summary>
            /// Makes sure finished runs at most once, whether the coroutine ends or the action is
            /// finalized.
            /// </summary>
            private bool isFinishCalled;

            public UnitActionPrivilegeMode(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
                updatedOnceAtLeast = false;
            }

            public override void Initialize(object nextValue)
            {
                u.ActionManager_.ChangeActualAction(thrts.UnitAction.PrivilegeMode);
                funcUpdate = null;
                finished = null;
                isFinishCalled = false;
                order = null;
            }

            /// <summary>
            /// Binds the coroutine from the order. A targeted order starts only if the unit is in
            /// range: for a position, MinRadius ≤ distance ≤ MaxRadius + Radius; for an object,
            /// distance ≥ MinRadius and overlap within MaxRadius + Radius. Out of range, funcUpdate
            /// stays null, and the next Update ends the order without calling finished.
            /// </summary>
            public void SetOrder(UnitOrderPrivilegeMode order)
            {
                this.order = order;
                var noTargetOrder = order as UnitOrderPrivilegeModeNoTarget;
                var positionOrder = order as UnitOrderPrivilegeModeTargetPosition;
                var objectOrder = order as UnitOrderPrivilegeModeTargetObject;
                if (noTargetOrder != null)
                {
                    // Func is called here once; each funcUpdate call advances the enumerator by
                    // one step.
                    IEnumerator<object> enumerator = noTargetOrder.Func().GetEnumerator();
                    funcUpdate = () => enumerator.MoveNext();
                    finished = noTargetOrder.Finished;
                }
                else if (positionOrder != null)
                {
                    float dx = u.Position.X - positionOrder.Target.X;
                    float dy = u.Position.Y - positionOrder.Target.Y;
                    float distanceSq = dx * dx + dy * dy;
                    float maxRange = positionOrder.MaxRadius + u.Radius;
                    // Example: MinRadius 0, MaxRadius 40 and Radius 16 accept distances up to 56.
                    if (positionOrder.MinRadius * positionOrder.MinRadius <= distanceSq && distanceSq <= maxRange * maxRange)
                    {
                        IEnumerator<object> enumerator = positionOrder.Func().GetEnumerator();
                        funcUpdate = () => enumerator.MoveNext();
                        finished = positionOrder.Finished;
                    }
                }
                else if (objectOrder != null)
                {
                    float dx = u.Position.X - objectOrder.Target.Pos.X;
                    float dy = u.Position.Y - objectOrder.Target.Pos.Y;
                    float distanceSq = dx * dx + dy * dy;
                    float maxRange = objectOrder.MaxRadius + u.Radius;
                    // For an object the outer check is an overlap test, so the target's own size
                    // counts; the inner check uses the distance between centres.
                    if (objectOrder.MinRadius * objectOrder.MinRadius <= distanceSq && TouchObject(objectOrder.Target, maxRange))
                    {
                        IEnumerator<object> enumerator = objectOrder.Func().GetEnumerator();
                        funcUpdate = () => enumerator.MoveNext();
                        finished = objectOrder.Finished;
                    }
                }
            }

            /// <summary>
            /// Starts a coroutine with no order for ChangeActionToPrivilegeMode, which carries the
            /// interrupted action's order over.
            /// </summary>
            public void SetEvents(Func<IEnumerable<object>> func, Action finished)
            {
                order = null;
                IEnumerator<object> enumerator = func().GetEnumerator();
                funcUpdate = () => enumerator.MoveNext();
                this.finished = finished;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                if (funcUpdate != null && funcUpdate())
                {
                    if (u.PathFindingObject != null)
                    {
                        u.PathFindingObject.Stop();
                    }
                    updatedOnceAtLeast = true;
                    return;
                }
                // Coroutine finished or never started: release the path, end the order, switch to
                // free and run finished.
                if (u.PathFindingObject != null)
                {
                    u.PathFindingObject.Free();
                }
                actionManager.StopOrderActually();
                next = typeof(UnitActionFree);
                CallFinished();
            }

            /// <summary>
            /// An interrupted coroutine still gets its finished callback if it has run.
            /// </summary>
            public override void OnFinalize()
            {
                CallFinished();
            }

            private void CallFinished()
            {
                if (updatedOnceAtLeast && finished != null && !isFinishCalled)
                {
                    finished();
                    isFinishCalled = true;
                }
            }

            public override string ToString()
            {
                return "Priv";
            }
        }

        /// <summary>
        /// Walks the waypoint list forward and back: from index 1 to the last, down to 0, then
        /// again from 1. A full loop that takes fewer than 30 ticks ends the order, and a waypoint
        /// object is followed only while it exists.
        /// </summary>
        private class UnitActionPatrol : UnitAction
        {
            /// <summary>
            /// Set from the order's list, so waypoints that AddOrder appends to that list take
            /// effect during the patrol.
            /// </summary>
            public IList<UnitOrderPatrol.Target> Targets;
            private int time;
            /// <summary>
            /// Ticks since the patrol last restarted at waypoint 1.
            /// </summary>
            private int rtTime;
            private bool returnBack;
            private bool updateTime;
            /// <summary>
            /// Index of the waypoint being approached; index 0 is reached only on the way back.
            /// </summary>
            private int wayNum = 1;

            public UnitActionPatrol(Unit unit, ActionManager actionManager)
                : base(unit, actionManager)
            {
            }

            public override void Initialize(object nextValue)
            {
                Targets = null;
                time = 0;
                returnBack = false;
                wayNum = 1;
                rtTime = 0;
                updateTime = true;
            }

            public override void Update(bool newOrder, out Type next, out object nextValue)
            {
                next = null;
                nextValue = null;
                if (time == 0)
                {
                    // A new Move is issued whenever time is 0: within 32 of an object waypoint or
                    // within 16 of a position. A waypoint object that no longer exists gets no
                    // Move, so the current path state decides what happens next.
                    UnitOrderPatrol.Target waypoint = Targets[wayNum];
                    if (waypoint.Object != null)
                    {
                        var targetUnit = waypoint.Object as Unit;
                        var targetBuilding = waypoint.Object as Building;
                        var targetResource = waypoint.Object as Resource;
                        // A unit waypoint is followed only while it exists and is on the map.
                        if (targetUnit != null && targetUnit.exists && !targetUnit.IsEscaping)
                        {
                            u.PathFindingObject.Move(targetUnit.PathFindingObject, 0f, 32f, false, 0);
                        }
                        else if (targetBuilding != null && targetBuilding.Exists())
                        {
                            u.PathFindingObject.Move(targetBuilding.ObstacleObject, 0f, 32f, false, 0);
                        }
                        else if (targetResource != null && targetResource.Exists())
                        {
                            u.PathFindingObject.Move(targetResource.ObstacleObject, 0f, 32f, false, 0);
                        }
                    }
                    else
                    {
                        u.PathFindingObject.Move(waypoint.Position.X, waypoint.Position.Y, 0f, 16f, 0);
                    }
                }
                else if (u.PathFindingObject.State == PathIdle)
                {
                    // Arrival, or an idle path, advances the waypoint. Example with three
                    // waypoints: 1, then 2, then index 3 equals Count, so it turns back to 1, then
                    // 0, then −1 restarts at 1.
                    if (returnBack)
                    {
                        wayNum--;
                        if (wayNum < 0)
                        {
                            // A loop shorter than 30 ticks ends the order; the counters are reset
                            // either way.
                            if (rtTime < 30)
                            {
                                actionManager.StopOrderActually();
                                next = typeof(UnitActionFree);
                            }
                            wayNum = 1;
                            rtTime = 0;
                            returnBack = false;
                        }
                    }
                    else
                    {
                        wayNum++;
                        if (wayNum == Targets.Count)
                        {
                            wayNum = Targets.Count - 2;
                            returnBack = true;
                        }
                    }
                    // time goes to 0 and updateTime to false, so the increment below is skipped
                    // and the next tick issues the Move to the new waypoint.
                    time = 0;
                    updateTime = false;
                }
                if (updateTime)
                {
                    time++;
                    rtTime++;
                }
                updateTime = true;
            }

            public override string ToString()
            {
                return "Patrol";
            }
        }
    }
}
