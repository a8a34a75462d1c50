/*
 * Abstract definition of a unit type. It covers stats (HP, speed, radius, ranges, armor), movement
 * and target types, animations and image paths, bullets, cutin, costs, build time and production
 * limits, experience, prerequisite unit, building and technology names, and the buttons,
 * auto-casts and spells it offers. Lifecycle hooks for load, level-up, appear and vanish are
 * empty. The resource-start and worker-touch hooks return false unless a subclass overrides them.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace thrts
{
    public abstract class UnitParamater
    {
        public const float BasisSpeed = 3.5f;

        public string ShortcutKeyword;
        public IFaction Faction { get { return __faction; } }
        public string Name = string.Empty;
        public int SelectPriority;
        public int HP;
        /// <summary>
        /// Starts equal to BasisSpeed.
        /// </summary>
        public float Speed = 3.5f;
        public float Radius;
        public float ShortestAttackRange;
        public float ViewRange;
        public bool IsUnique;
        public bool IsFarmer;
        public bool IsSummon;
        public bool CanState = true;
        public int StationWeight = 1;
        public int Capacity;
        public int Armor;
        public int ClickedWidth;
        public int ClickedHeight;
        /// <summary>
        /// The Flags enum lets values combine; e.g. Ground | Air is 3.
        /// </summary>
        public UnitParamater.UnitMoveType MoveType = UnitParamater.UnitMoveType.Ground;
        /// <summary>
        /// An array, so one unit can carry several target types; the default is Force alone.
        /// </summary>
        public TargetObjectType[] UnitType = new[] { TargetObjectType.Force };
        public BuildType BuildType = BuildType.Pointing;
        public TextureAnimation Animation = new TextureAnimation();
        public TextureAnimation AnimationFrame = new TextureAnimation();
        public TextureAnimation AnimationWalk = new TextureAnimation();
        public TextureAnimation AnimationWalkFrame = new TextureAnimation();
        public string ShadowImagePath = string.Empty;
        public string IconPath = "";
        public string ThumbnailPath = "";
        public string[] Bullets = new string[0];
        public Cutin Cutin = new Cutin();
        public int MakingTime;
        /// <summary>
        /// No default, so this stays null unless set, unlike Costs, which starts with four zero
        /// slots.
        /// </summary>
        public int[] InitCosts;
        public int[] Costs = new int[4];
        /// <summary>
        /// Both maxima default to int.MaxValue, which is effectively no cap.
        /// </summary>
        public int MaximumExists = int.MaxValue;
        public int MaximumExistsInQueue = int.MaxValue;
        /// <summary>
        /// One production at a time unless raised.
        /// </summary>
        public int ConcurrentProductions = 1;
        public string[] BuildingsMade = new string[0];
        public int[] ResourcesGotten = new int[0];
        public int Exp = 50;
        public float ExpBonusRatio;
        public float DamageRatio = 1f;

        /// <summary>
        /// Returns no lines unless a unit type replaces the delegate.
        /// </summary>
        public Func<IUnit, IEnumerable<ColorTextLine>> Description = u => Enumerable.Empty<ColorTextLine>();
        public string ButtonDescription = string.Empty;

        public string[] RequireUnits = new string[0];
        public string[] RequireBuildings = new string[0];
        public string[] RequireTechnologies = new string[0];

        public ButtonParamaterHolder<IUnit>[] ButtonParams = new ButtonParamaterHolder<IUnit>[0];

        /// <summary>
        /// Has no default and stays null unless assigned. It maps a unit, a target and a float to
        /// an int.
        /// </summary>
        public Func<IUnit, ITargetObject, float, int> SelectBullet;

        public int PopulationWeight = 1;

        public AutoCastParamater<IUnit>[] AutocasterParams = new AutoCastParamater<IUnit>[0];

        public SpellParamater<IUnit>[] SpellParams = new SpellParamater<IUnit>[0];

        private IFaction __faction;

        public virtual void OnLoad(IFaction faction)
        {
        }

        public virtual void OnLvUp(IUnit unit)
        {
        }

        public virtual void OnAppear(IUnit unit)
        {
        }

        public virtual void OnVanish(IUnit unit)
        {
        }

        /// <summary>
        /// 施設をターゲットとして指定し採集を始めるときに呼ばれ、操作を奪い取りたい場合はtrueを返します。
        /// </summary>
        public virtual bool OnStartingGettingResource(IUnit unit, IResource resource)
        {
            return false;
        }

        /// <summary>
        /// Returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool OnTouchedBuildingWhichRequiresWorkerToTouch(IUnit unit, IBuilding building)
        {
            return false;
        }

        /// <summary>
        /// 建造を始めるときに呼ばれます。
        /// </summary>
        public virtual void OnStartBuilding(IUnit unit, IBuilding building)
        {
        }

        [Flags]
        public enum UnitMoveType
        {
            None = 0,
            Ground = 1 << 0,
            Air = 1 << 1,
            Ship = 1 << 2
        }
    }
}
