/*
 * The command buttons: train a unit, build a building, research a technology, strike a target
 * and cast the fighter's regeneration. Each sets the event that matches its kind, the check the
 * game asks before it runs (resources, cooldown), its slot, image, name and mouse-over text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts;

namespace LotusCraft.Common
{
    /// <summary>
    /// Resource checks shared by buttons, bombs and the computer player.
    /// </summary>
    public static class Price
    {
        /// <summary>
        /// Only the first of the four resource slots carries the amount: Crystal(150) gives {150,
        /// 0, 0, 0}.
        /// </summary>
        public static int[] Crystal(int amount)
        {
            return new int[] { amount, 0, 0, 0 };
        }

        /// <summary>
        /// Every slot must be covered; with 140 crystal a cost of {150, 0, 0, 0} fails at slot 0.
        /// An empty cost array is always payable.
        /// </summary>
        public static bool CanPay(IFaction faction, int[] costs)
        {
            for (int i = 0; i < costs.Length; i++)
            {
                if (faction.GetResource(i) < costs[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps CanPay in the result the game's button checks expect, with a refusal text when the
        /// price can't be paid.
        /// </summary>
        public static ExecutableInfo Check(IFaction faction, int[] costs)
        {
            if (CanPay(faction, costs))
            {
                return new ExecutableInfo(true);
            }
            return new ExecutableInfo(false, (ColorTextLine)"クリスタルが足りません。");
        }
    }

    /// <summary>
    /// Name, image, slot, hotkey and mouse-over text of a button.
    /// </summary>
    public abstract class CommandButton<ButtonHolder> : ButtonParameter<ButtonHolder>
    {
        /// <summary>
        /// The price line is added only for a cost above 0, so free buttons such as Strike, Blast
        /// and Regeneration show just their name and description.
        /// </summary>
        protected CommandButton(string name, string description, int cost, string image, ButtonPosition column, ButtonPosition row, string shortcut)
        {
            ButtonName = name;
            ButtonImagePath = "LotusCraft/Image/Button/" + image;
            Position = Tuple.Create(column, row);
            ShortcutKeyword = shortcut;
            // The lines are built once here, and the same list is handed out for every faction on
            // every mouse-over.
            var lines = new List<ColorTextLine>();
            lines.Add(name);
            lines.Add(description);
            if (cost > 0)
            {
                lines.Add("クリスタル " + cost);
            }
            MouseOverTextFunc = faction => lines;
        }
    }

    /// <summary>
    /// Trains a unit in the building it is pressed on.
    /// </summary>
    public class TrainButton : CommandButton<IBuilding>
    {
        public TrainButton(string unit, string unitName, int[] costs, string image, ButtonPosition column, ButtonPosition row, string shortcut)
            : base(unitName + "を訓練", unitName + "を訓練します。", costs[0], image, column, row, shortcut)
        {
            Kind = ButtonKind.CreateUnit;
            // The display name goes first and the unit key second.
            CreateUnitEvent = (building, isAppend) => building.AddCreationOfUnitQueue(unitName, unit);
            // A building still under construction refuses; a finished one only checks the price.
            CanExecute = (faction, all, one) =>
                one.IsComplete ? Price.Check(faction, costs) : new ExecutableInfo(false, (ColorTextLine)"建設中です。");
        }
    }

    /// <summary>
    /// Lets a worker place a building; the game asks the building's name, lets the player choose
    /// the place and sends the worker.
    /// </summary>
    public class BuildButton : CommandButton<IUnit>
    {
        public BuildButton(string building, string buildingName, int[] costs, string image, ButtonPosition column, ButtonPosition row, string shortcut)
            : base(buildingName + "を建設", buildingName + "を建設します。", costs[0], image, column, row, shortcut)
        {
            Kind = ButtonKind.CreateBuilding;
            // The worker's event hands back only the building key, from which the game places it;
            // EndBuilding does nothing.
            CreateBuildingEvent = (unit, isAppend) => building;
            EndBuilding = (unit, isAppend) => { };
            CanExecute = (faction, all, one) => Price.Check(faction, costs);
        }
    }

    /// <summary>
    /// Researches a technology in the building it is pressed on.
    /// </summary>
    public class ResearchButton : CommandButton<IBuilding>
    {
        public ResearchButton(TechnologyParameter<ITargetObject> technology, string image, string shortcut)
            : base(technology.Name, technology.Description, technology.Costs[0], image, technology.ButtonPosX, technology.ButtonPosY, shortcut)
        {
            Kind = ButtonKind.Normal;
            // The technology's full type name is what the researched check asks for.
            var fullName = technology.GetType().FullName;
            NormalButtonEvent = (building, isAppend) =>
            {
                // The technology is registered with the faction first, then queued in the building
                // under its Name for both arguments.
                building.Faction.AddpendTechnology(building, technology);
                building.AddCreationOfTechnology(technology.Name, technology.Name);
            };
            // Checks run in order: under construction, already researched, then price, so only the
            // first failing reason is shown.
            CanExecute = (faction, all, one) =>
            {
                if (!one.IsComplete)
                {
                    return new ExecutableInfo(false, (ColorTextLine)"建設中です。");
                }
                if (faction.IsSatisfyTechnologies(new string[] { fullName }))
                {
                    return new ExecutableInfo(false, (ColorTextLine)"研究済みです。");
                }
                return Price.Check(faction, technology.Costs);
            };
        }
    }

    /// <summary>
    /// Strikes one enemy: the unit walks into range and deals a heavy blow, then waits out the
    /// cooldown.
    /// </summary>
    public class StrikeButton : CommandButton<IUnit>
    {
        public const string AbilityName = "LotusCraft.Ability.Strike";
        public const int Damage = 40;
        public const float Range = 96f;
        /// <summary>
        /// Cooldown length in frames.
        /// </summary>
        public const int CoolTime = 300;

        public StrikeButton(ButtonPosition column, ButtonPosition row)
            : base("強打", "敵ひとつに " + Damage + " のダメージを与えます。", 0, "strike", column, row, "Strike")
        {
            Kind = ButtonKind.SelectEnemy;
            SpellName = string.Empty;
            SelectUnitBuildingButtonEvent = (unit, units, buildings, isAppend) =>
            {
                // Units come before buildings, and only the first selected object is struck; with
                // nothing selected the button does nothing.
                ITargetObject target = units.Cast<ITargetObject>().Concat(buildings.Cast<ITargetObject>()).FirstOrDefault();
                if (target == null)
                {
                    return;
                }
                // The strike runs when the unit gets within Range of the target; the unit walks
                // there first if needed.
                unit.SetPrivilegeMode(() => Strike(unit, target), target, 0f, Range, isAppend);
            };
            CanExecute = (faction, all, one) =>
            {
                if (CoolTimeLeft(one) > 0)
                {
                    // Frames left are shown as whole seconds plus one: at 60 frames per second,
                    // 130 frames show "3" and 59 frames show "1".
                    return new ExecutableInfo(false, (ColorTextLine)("あと " + (CoolTimeLeft(one) / Def.FPS + 1) + " 秒"));
                }
                return new ExecutableInfo(true);
            };
            GetButtonEffectAroundSelfFunc = unit => new ButtonEffectAroundTarget
            {
                Type = ButtonEffectAroundTargetType.Circle,
                Target = unit,
                TargetPosition = unit.Pos,
                Radius = Range,
            };
        }

        /// <summary>
        /// UserValues holds the frame at which the strike is ready again; once that frame has
        /// passed the result is negative, and the checks treat anything not above zero as ready.
        /// </summary>
        public static int CoolTimeLeft(IUnit unit)
        {
            object readyAt;
            if (unit.UserValues.TryGetValue(AbilityName, out readyAt))
            {
                return (int)readyAt - unit.Faction.World.CurrentTime;
            }
            return 0;
        }

        /// <summary>
        /// As an iterator, none of this runs until the game enumerates it, so the target and
        /// cooldown are checked again at the moment of the blow, which also stops a queued second
        /// strike inside the cooldown.
        /// </summary>
        private static IEnumerable<object> Strike(IUnit unit, ITargetObject target)
        {
            if (!target.Exists() || CoolTimeLeft(unit) > 0)
            {
                yield break;
            }
            var bonus = new float[] { 1f, 1f, 1f, 1f, 1f, 1f };
            var targetUnit = target as IUnit;
            var targetBuilding = target as IBuilding;
            // The target is damaged as a unit or as a building; any other kind takes no damage but
            // still shows the effect and starts the cooldown.
            if (targetUnit != null)
            {
                targetUnit.BeDamaged(unit, Damage, bonus);
            }
            else if (targetBuilding != null)
            {
                targetBuilding.BeDamaged(unit, Damage, bonus);
            }
            var world = unit.Faction.World;
            world.EffectManager.CreateTextureEffect(SharedNames.HitEffect, target.Pos);
            world.SoundManager.PlaySoundEffect(SharedNames.HitSound, target.Pos);
            // The cooldown starts only after a blow is dealt.
            unit.UserValues[AbilityName] = world.CurrentTime + CoolTime;
        }
    }

    /// <summary>
    /// The fighter's spell: a blast on an enemy or a place hurts every enemy unit around it, then
    /// the spell waits out its cool time. Level 0 is the unlearned spell; the fighter knows level 1.
    /// </summary>
    public class BlastSpell : SpellParameter<IUnit>
    {
        public const string Key = "LotusCraft.Spell.Blast";
        public const int Damage = 25;
        public const float Radius = 64f;
        public const float Range = 160f;
        public const int CoolTime = 600;

        public BlastSpell(ButtonPosition column, ButtonPosition row)
        {
            Name = Key;
            Description = "目標のまわりの敵すべてに " + Damage + " のダメージを与えます。";
            DefaultLevel = 1;
            MaxLevel = 1;
            // Ranges and cool times are indexed by level, so level 0 has neither and level 1 has
            // the real values.
            MaxRanges = new float[] { 0f, Range };
            CoolTimes = new int[] { 0, CoolTime };
            ButtonPosX = column;
            ButtonPosY = row;
            // The button index equals the level it serves.
            SpellButtons = new ButtonParameter<IUnit>[] { new BlastButton(column, row, 0), new BlastButton(column, row, 1) };
        }
    }

    /// <summary>
    /// The blast spell's button of one level: unlearned (level 0) or cast on an enemy or a place.
    /// </summary>
    public class BlastButton : CommandButton<IUnit>
    {
        public BlastButton(ButtonPosition column, ButtonPosition row, int level)
            : base("爆炎", "目標のまわりの敵すべてに " + BlastSpell.Damage + " のダメージを与えます。", 0, "blast", column, row, "Blast")
        {
            SpellName = BlastSpell.Key;
            SpellLevel = level;
            // The unlearned level shows a button that always refuses and sets no event.
            if (level == 0)
            {
                Kind = ButtonKind.Dummy;
                CanExecute = (faction, all, one) => new ExecutableInfo(false, (ColorTextLine)"未習得です。");
                return;
            }
            Kind = ButtonKind.SelectObjectOrPlace;
            SelectObjectOrPlaceButtonEvent = (unit, units, buildings, resources, place, isAppend) =>
            {
                ITargetObject target = units.Cast<ITargetObject>().Concat(buildings.Cast<ITargetObject>()).FirstOrDefault();
                // A chosen place wins, then the selected object's position, then the caster's own
                // position; with neither, the blast lands on the caster.
                var at = place ?? (target != null ? new Vector2D(target.Pos.X, target.Pos.Y) : new Vector2D(unit.Pos.X, unit.Pos.Y));
                unit.SetPrivilegeMode(() => Blast(unit, at), at, 0f, BlastSpell.Range, isAppend);
            };
            CanExecute = (faction, all, one) =>
            {
                var spell = one.GetSpellWithName(BlastSpell.Key);
                if (spell == null || !spell.CanExec)
                {
                    return new ExecutableInfo(false, (ColorTextLine)"まだ使えません。");
                }
                return new ExecutableInfo(true);
            };
        }

        private static IEnumerable<object> Blast(IUnit unit, Vector2D at)
        {
            var spell = unit.GetSpellWithName(BlastSpell.Key);
            // Checked again when it runs, since the spell may have gone on cooldown after the
            // order was given.
            if (spell == null || !spell.CanExec)
            {
                yield break;
            }
            var world = unit.Faction.World;
            var bonus = new float[] { 1f, 1f, 1f, 1f, 1f, 1f };
            foreach (var enemy in world.UnitManager.GetUnits(u => !world.IsSameTeam(u.Faction, unit.Faction) && !u.Faction.IsNeutral).ToArray())
            {
                float dx = enemy.Pos.X - at.X, dy = enemy.Pos.Y - at.Y;
                // Squared distances are compared: a radius of 64 gives 4096, and an enemy 40
                // across and 50 down scores 4100 and is missed.
                if (dx * dx + dy * dy <= BlastSpell.Radius * BlastSpell.Radius)
                {
                    enemy.BeDamaged(unit, BlastSpell.Damage, bonus);
                    world.EffectManager.CreateTextureEffect(SharedNames.HitEffect, enemy.Pos);
                }
            }
            // The cool time restarts whether or not any enemy was hit.
            spell.ResetCoolTime();
        }
    }

    /// <summary>
    /// The fighter's regeneration: cast by hand with the button, or automatically while its
    /// autocast is on (off at first; right click on the button toggles it).
    /// </summary>
    public class RegenerationButton : CommandButton<IUnit>
    {
        public RegenerationButton(ButtonPosition column, ButtonPosition row)
            : base("再生", "HP を " + RegenerationAutoCast.Heal + " 回復します。オートキャストで自動的に使います。", 0, "regeneration", column, row, "Regeneration")
        {
            Kind = ButtonKind.Normal;
            // Regenerate itself doesn't look at HP; the manual path relies on CanExecute refusing
            // at full HP.
            NormalButtonEvent = (unit, isAppend) => RegenerationAutoCast.Regenerate(unit);
            CanExecute = (faction, all, one) =>
                one.HP < one.MaxHP ? new ExecutableInfo(true) : new ExecutableInfo(false, (ColorTextLine)"HP は満タンです。");
        }
    }

    /// <summary>
    /// Heals the fighter a little at a fixed interval while it is hurt.
    /// </summary>
    public class RegenerationAutoCast : AutoCastParameter<IUnit>
    {
        public const string AutoCastName = "LotusCraft.AutoCast.Regeneration";
        public const int Heal = 5;

        public RegenerationAutoCast(ButtonPosition column, ButtonPosition row)
        {
            Name = AutoCastName;
            // One cast every two seconds, counted in frames.
            CastInterval = Def.FPS * 2;
            DefaultAutoCastEnable = false;
            IsButtonSetup = true;
            ButtonPosX = column;
            ButtonPosY = row;
            // The && means Regenerate runs only while hurt, and the cast reports false at full HP.
            CastAction = unit => unit.HP < unit.MaxHP && Regenerate(unit);
        }

        public static bool Regenerate(IUnit unit)
        {
            // Healing is capped at MaxHP: 98 of 100 plus 5 gives 100.
            unit.HP = Math.Min(unit.MaxHP, unit.HP + Heal);
            unit.Faction.World.EffectManager.CreateTextureEffect(SharedNames.HealEffect, unit.Pos);
            return true;
        }
    }

    /// <summary>
    /// The barracks' one technology: sharper shots for the fighter.
    /// </summary>
    public class SharpShotTechnology : TechnologyParameter<ITargetObject>
    {
        public const int AttackBonus = 4;

        public SharpShotTechnology(string shot)
        {
            Name = "LotusCraft.Technology.SharpShot";
            Description = "戦士の攻撃力が " + AttackBonus + " 上がります。";
            ButtonDescription = Description;
            IconPath = "LotusCraft/Image/Button/sharpshot";
            ShortcutKeyword = "SharpShot";
            Costs = Price.Crystal(100);
            TechTime = Def.FPS * 20;
            TechTargets = new string[] { shot };
            ButtonPosX = ButtonPosition._1;
            ButtonPosY = ButtonPosition._0;
            // Each bullet of the fighter's shot kind gets 4 more attack once the technology is
            // researched; true is returned for every bullet.
            BulletTechAction = bullet =>
            {
                bullet.Attack += AttackBonus;
                return true;
            };
        }
    }
}
