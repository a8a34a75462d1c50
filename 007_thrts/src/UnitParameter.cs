/*
 * Describes one kind of unit: combat and movement stats, costs and limits, prerequisites by name,
 * visuals, buttons, bullets, spells and auto-casts. Arrays start empty, animations and the cut-in
 * start as fresh objects, and the virtual hooks do nothing, so a derived class sets only what it
 * needs. MoveType is a flags enum, so a unit that moves on both ground and air holds Ground | Air
 * = 3. The load-time hooks take the faction and the later hooks take the unit instance.
 * TechnologyParameter.UnitTechAction receives an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts
{
    /// <summary>
    /// ユニットのパラメータです。
    /// </summary>
    public abstract class UnitParameter
    {
        /// <summary>
        /// 速さ。
        /// </summary>
        public const float BasisSpeed = 3.5f;

        /// <summary>
        /// ユニットのアイコンの画像へのパスです。
        /// </summary>
        public string IconPath = "";
        /// <summary>
        /// An empty string by default, as IconPath is.
        /// </summary>
        public string ThumbnailPath = "";

        /// <summary>
        /// Has no initializer, so it is null until set, unlike the empty-string text fields around
        /// it.
        /// </summary>
        public string ShortcutKeyword;

        /// <summary>
        /// Backing field for Faction; the property has no setter, so only code inside this class
        /// can change it.
        /// </summary>
        private IFaction __faction;

        /// <summary>
        /// 所属している派閥を取得します。
        /// </summary>
        public IFaction Faction { get { return __faction; } }

        /// <summary>
        /// ユニットの選択優先度
        /// </summary>
        public int SelectPriority;

        /// <summary>
        /// 名前。
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// 説明。
        /// </summary>
        public Func<IUnit, IEnumerable<ColorTextLine>> Description = _ => Enumerable.Empty<ColorTextLine>();

        /// <summary>
        /// ボタンに表示する説明文です。<br />
        /// </summary>
        public string ButtonDescription = string.Empty;

        /// <summary>
        /// 人口重み。
        /// </summary>
        public int PopulationWeight = 1;

        /// <summary>
        /// 移動可能対象
        /// </summary>
        [Flags]
        public enum UnitMoveType
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            /// Ground
            /// </summary>
            Ground = 1,
            /// <summary>
            /// Air
            /// </summary>
            Air = 2,
            /// <summary>
            /// Ship
            /// </summary>
            Ship = 4
        }

        /// <summary>
        /// Has no initializer, so it stays 0 unless a derived class sets it. Speed, by contrast,
        /// already defaults to 3.5, the same value as BasisSpeed.
        /// </summary>
        public int HP;

        /// <summary>
        /// 移動速度。
        /// </summary>
        public float Speed = 3.5f;

        public bool CanState = true;

        public int StationWeight = 1;

        /// <summary>
        /// 移動範囲を制限するようにする。
        /// </summary>
        public UnitMoveType MoveType = UnitMoveType.Ground;

        /// <summary>
        /// A one-element array whose single entry is the zero value of TargetObjectType. Its
        /// entries are the kind of value BulletParameter.RoughDamage uses as an index into
        /// DamageBonus.
        /// </summary>
        public TargetObjectType[] UnitType = new TargetObjectType[1];

        /// <summary>
        /// ユニットの半径です。（画面上の）。
        /// </summary>
        public float Radius;

        /// <summary>
        /// Defaults to Pointing, value 2 of BuildType.
        /// </summary>
        public BuildType BuildType = BuildType.Pointing;

        /// <summary>
        /// リソース消費量です。
        /// </summary>
        public int[] Costs = new int[4];

        public bool IsUnique;

        /// <summary>
        /// 建造可能数<br />
        /// 同時に存在できる数
        /// </summary>
        public int MaximumExists = int.MaxValue;

        /// <summary>
        /// 創建可能数<br />
        /// 生産キューに積める数の制限量
        /// </summary>
        public int MaximumExistsInQueue = int.MaxValue;

        /// <summary>
        /// 防衛用のユニットを防衛目標の施設から離れないようにするか
        /// </summary>
        public bool IsDefence;

        /// <summary>
        /// 生産速度です。
        /// </summary>
        public int MakingTime;

        public int ConcurrentProductions = 1;

        /// <summary>
        /// Unlike Costs, which starts as four zeros, this has no initializer and is null until
        /// assigned.
        /// </summary>
        public int[] InitCosts;

        /// <summary>
        /// 経験値。
        /// </summary>
        public int Exp = 50;

        /// <summary>
        /// 経験値を得る割合
        /// </summary>
        public float ExpBonusRatio = 0;

        /// <summary>
        /// ダメージ比
        /// </summary>
        public float DamageRatio = 1;

        /// <summary>
        /// 農民かどうか
        /// </summary>
        public bool IsFarmer;

        /// <summary>
        /// 召喚ユニットかどうか
        /// </summary>
        public bool IsSummon;

        /// <summary>
        /// ステルス感知能力
        /// </summary>
        public bool IsDetector;

        public bool CanJump;

        /// <summary>
        /// このオブジェクトの生産に必要な生産済みオブジェクト。
        /// </summary>
        public string[] RequireUnits = new string[0];

        /// <summary>
        /// このオブジェクトの生産に必要な建造済みオブジェクト。
        /// </summary>
        public string[] RequireBuildings = new string[0];

        /// <summary>
        /// このオブジェクトの生産に必要な開発済みオブジェクト。
        /// </summary>
        public string[] RequireTechnologies = new string[0];

        /// <summary>
        /// 装甲値です。
        /// </summary>
        public int Armor;

        public int Capacity;

        public float ShortestAttackRange;

        public float ViewRange;

        public int ClickedWidth;

        public int ClickedHeight;

        /// <summary>
        /// Starts as an empty array; each ButtonParameterHolder entry bundles one current button
        /// with its upgrade buttons.
        /// </summary>
        public ButtonParameterHolder<IUnit>[] ButtonParams = new ButtonParameterHolder<IUnit>[0];

        /// <summary>
        /// Each field gets its own new TextureAnimation, so changing one affects neither the other
        /// fields nor another unit parameter's animations.
        /// </summary>
        public TextureAnimation Animation = new TextureAnimation();
        public TextureAnimation AnimationWalk = new TextureAnimation();
        public TextureAnimation AnimationFrame = new TextureAnimation();
        public TextureAnimation AnimationWalkFrame = new TextureAnimation();

        /// <summary>
        /// かげぼーしです。
        /// </summary>
        public string ShadowImagePath = string.Empty;

        /// <summary>
        /// このステータスでショットする場合になにを飛ばすか
        /// </summary>
        public string[] Bullets = new string[0];

        /// <summary>
        /// A fresh Cutin whose image paths are all empty strings and whose counts are 0 by 0.
        /// </summary>
        public Cutin Cutin = new Cutin();

        /// <summary>
        /// UnitManager.Create の時点で呼ばれます。
        /// </summary>
        public virtual void OnLoad(IFaction faction) { return; }

        /// <summary>
        /// ButtonParams を含むすべて利用可能になった時に呼ばれます。
        /// </summary>
        public virtual void OnLoadAfterLoadingButton(IFaction faction) { return; }
        /// <summary>
        /// Empty virtual hooks that receive the unit instance; overriding any of them is optional.
        /// </summary>
        public virtual void OnLvUp(IUnit unit) { return; }
        public virtual void OnAppear(IUnit unit) { return; }
        public virtual void OnVanish(IUnit unit) { return; }

        /// <summary>
        /// The base version always returns false; an override decides the result per unit and
        /// resource.
        /// </summary>
        public virtual bool OnStartingGettingResource(IUnit unit, IResource resource)
        { return false; }

        /// <summary>
        /// Follows the same pattern and returns false unless overridden.
        /// </summary>
        public virtual bool OnTouchedBuildingWhichRequiresWorkerToTouch(IUnit unit, IBuilding building)
        { return false; }

        /// <summary>
        /// Does nothing unless overridden.
        /// </summary>
        public virtual void OnStartBuilding(IUnit unit, IBuilding building)
        { return; }

        /// <summary>
        /// このユニットが作れる建物リスト
        /// </summary>
        public string[] BuildingsMade = new string[0];

        /// <summary>
        /// Starts as an empty int array, unlike Costs, which has four zero slots.
        /// </summary>
        public int[] ResourcesGotten = new int[0];

        /// <summary>
        /// 自動実行能力です。
        /// </summary>
        public AutoCastParameter<IUnit>[] AutocasterParams = new AutoCastParameter<IUnit>[0];
        /// <summary>
        /// スペル一覧。
        /// </summary>
        public SpellParameter<IUnit>[] SpellParams = new SpellParameter<IUnit>[0];

        /// <summary>
        /// Null unless assigned. It takes a target and a float and returns an int; IBuilding has a
        /// property of the same shape with IBuilding in place of IUnit.
        /// </summary>
        public Func<IUnit, ITargetObject, float, int> SelectBullet;
        /// <summary>
        /// Also null unless assigned; it takes a bullet, the unit and two ints.
        /// </summary>
        public Action<IBullet, IUnit, int, int> TakeBullet;
    }
}
