/*
 * The two units every faction has. The worker gathers crystal (the game walks it to the resource
 * and then asks OnStartingGettingResource, which keeps it mining there) and builds the barracks.
 * The fighter attacks with its shot, strikes one target with its ability, casts its blast spell
 * and heals itself with its autocast.
 */
using System.Collections.Generic;
using System.Linq;
using thrts;

namespace LotusCraft.Common
{
    /// <summary>
    /// What both units share: images, size and the description shown in the panel.
    /// </summary>
    public abstract class UnitBase : UnitParameter
    {
        protected UnitBase(FactionNames names, string kind, string title)
        {
            Name = names.Title + "の" + title;
            ButtonDescription = Name;
            IconPath = "LotusCraft/Image/Icon/" + names.Key + "/" + kind;
            ThumbnailPath = "LotusCraft/Image/Thumbnail/" + names.Key + "/" + kind;
            Animation = UnitAnimation(names.Key, kind, "stand");
            AnimationWalk = UnitAnimation(names.Key, kind, "walk");
            AnimationFrame = UnitAnimation(names.Key, kind, "stand_frame");
            AnimationWalkFrame = UnitAnimation(names.Key, kind, "walk_frame");
            Radius = 10f;
            ClickedWidth = 24;
            ClickedHeight = 40;
            ViewRange = 256f;
            UnitType = new TargetObjectType[] { TargetObjectType.None };
            var name = Name;
            Description = unit => new ColorTextLine[] { name, "HP " + unit.HP + " / " + unit.MaxHP };
        }

        protected static TextureAnimation UnitAnimation(string key, string kind, string motion)
        {
            return new TextureAnimation
            {
                Path = "LotusCraft/Image/Unit/" + key + "/" + kind + "_" + motion,
                Width = 64,
                Height = 64,
                Count = new Point2D(1, 8),
                Center = new Point2D(32, 48),
                FrameCount = 1,
                FrameTime = 10,
                LoopType = TextureAnimation.AnimetionLoopType.Loop,
                HasDirection = true,
            };
        }

        protected void SetCost(int crystal, int seconds)
        {
            Costs = Price.Crystal(crystal);
            InitCosts = Price.Crystal(crystal);
            MakingTime = seconds * Def.FPS;
        }
    }

    /// <summary>
    /// Gathers crystal and builds the barracks.
    /// </summary>
    public abstract class WorkerBase : UnitBase
    {
        /// <summary>Frames between two loads of crystal.</summary>
        public const int GatherInterval = Def.FPS * 2;

        protected WorkerBase(FactionNames names)
            : base(names, "worker", "働き手")
        {
            HP = 40;
            Armor = 0;
            Exp = 10;
            SelectPriority = 1;
            ShortcutKeyword = "Worker";
            IsFarmer = true;
            SetCost(50, 12);
            ResourcesGotten = new int[] { SharedNames.CrystalIndex };
            BuildingsMade = new string[] { names.Barracks };
            ButtonParams = new ButtonParameterHolder<IUnit>[]
            {
                new ButtonParameterHolder<IUnit>(new BuildButton(names.Barracks, names.Title + "の兵舎", BarracksBase.Cost, "build_barracks", ButtonPosition._0, ButtonPosition._0, "BuildBarracks")),
            };
        }

        public override bool OnStartingGettingResource(IUnit unit, IResource resource)
        {
            unit.ChangeActionToPrivilegeMode(() => Gather(unit, resource), null);
            return true;
        }

        /// <summary>
        /// Mines the resource every GatherInterval frames until it runs out or the worker gets
        /// another order.
        /// </summary>
        private static IEnumerable<object> Gather(IUnit unit, IResource resource)
        {
            while (resource.Exists() && unit.Exists())
            {
                for (int i = 0; i < GatherInterval; i++)
                {
                    yield return null;
                }
                if (!resource.Exists())
                {
                    yield break;
                }
                int gotten = resource.ReduceHP(resource.Parameter.CollectPerOccurrence);
                unit.Faction.IncResource(resource.ResourceType, gotten);
            }
        }
    }

    /// <summary>
    /// Fights with its shot, the strike ability, the blast spell and regeneration.
    /// </summary>
    public abstract class FighterBase : UnitBase
    {
        public static readonly int[] Cost = Price.Crystal(75);

        protected FighterBase(FactionNames names)
            : base(names, "fighter", "戦士")
        {
            HP = 80;
            Armor = 1;
            Exp = 30;
            SelectPriority = 2;
            ShortcutKeyword = "Fighter";
            Costs = Price.Crystal(Cost[0]);
            InitCosts = Price.Crystal(Cost[0]);
            MakingTime = 15 * Def.FPS;
            Bullets = new string[] { names.Shot };
            var blast = new BlastSpell(ButtonPosition._2, ButtonPosition._0);
            ButtonParams = new ButtonParameterHolder<IUnit>[]
            {
                new ButtonParameterHolder<IUnit>(new StrikeButton(ButtonPosition._0, ButtonPosition._0)),
                new ButtonParameterHolder<IUnit>(new RegenerationButton(ButtonPosition._1, ButtonPosition._0)),
                new ButtonParameterHolder<IUnit>(blast.SpellButtons[0], blast.SpellButtons),
            };
            SpellParams = new SpellParameter<IUnit>[] { blast };
            AutocasterParams = new AutoCastParameter<IUnit>[]
            {
                new RegenerationAutoCast(ButtonPosition._1, ButtonPosition._0),
            };
        }

        public override void OnAppear(IUnit unit)
        {
            unit.Faction.World.SoundManager.PlaySoundEffect(SharedNames.TrainedSound, unit.Pos);
        }
    }

    /// <summary>
    /// The fighter's attack: a close shot that hits at once.
    /// </summary>
    public abstract class ShotBase : BulletParameter
    {
        protected ShotBase()
        {
            Type = BulletType.ShortRange;
            Attack = 8;
            AttackSpeed = 20;
            MinRange = 0f;
            MaxRange = 64f;
            Radius = 10f;
            SpaceType = BulletSpaceType.Both;
            HitType = BulletHitType.Once;
            OnHit = (bullet, target) =>
            {
                if (bullet.Generator != null && bullet.Generator.Exists())
                {
                    bullet.Generator.Faction.World.EffectManager.CreateTextureEffect(SharedNames.HitEffect, target.Pos);
                }
            };
        }
    }
}
