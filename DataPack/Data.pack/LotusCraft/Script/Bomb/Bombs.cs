/*
 * The six bombs a player picks three of before a battle. Each can go off once a game, for its
 * price in crystal; the button the game shows for it runs BombButtonEvent after CanBombExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts;
using LotusCraft.Common;

namespace LotusCraft.Common
{
    /// <summary>
    /// The button of a bomb: once a game, for its price.
    /// </summary>
    public class BombButton : CommandButton<IBomb>
    {
        /// <summary>
        /// The first cost entry is the crystal price that CommandButton shows in the mouse-over
        /// text, so a price of 0 shows no price line; the image is "bomb_" plus the lower-cased key
        /// and the shortcut is "Bomb" plus the key.
        /// </summary>
        public BombButton(string key, string name, string description, int[] costs, Action<IBomb> explode)
            : base(name, description, costs[0], "bomb_" + key.ToLowerInvariant(), ButtonPosition._0, ButtonPosition._0, "Bomb" + key)
        {
            Kind = ButtonKind.Bomb;
            // One flag per bomb key in the faction's UserValues marks the once-per-game use; only
            // its presence is tested, never its value.
            var usedKey = "LotusCraft.Bomb." + key + ".Used";
            // A used bomb is refused before price is looked at, so the "used" message wins over a
            // lack of crystal.
            CanBombExecute = (faction, arguments) =>
            {
                if (faction.UserValues.ContainsKey(usedKey))
                {
                    return new ExecutableInfo(false, (ColorTextLine)"このボムは使用済みです。");
                }
                return Price.Check(faction, costs);
            };
            // The generic check ignores the selected objects and asks the bomb check with null
            // arguments.
            CanExecute = (faction, all, one) => CanBombExecute(faction, null);
            BombButtonEvent = (bomb, arguments, isAppend) =>
            {
                var faction = bomb.Faction;
                // Both conditions are tested again at fire time instead of trusting the earlier
                // check, so a second trigger after use, or with too little crystal, pays nothing,
                // marks nothing and explodes nothing.
                if (faction.UserValues.ContainsKey(usedKey) || !Price.CanPay(faction, costs))
                {
                    return;
                }
                // Every resource slot is paid; with a Price.Crystal(150) cost only slot 0 drops by
                // 150 and the other three drop by 0.
                for (int i = 0; i < costs.Length; i++)
                {
                    faction.DecResource(i, costs[i]);
                }
                // The flag is set before the cut-in and the effect, so even when Explode returns
                // early (Reinforce with no headquarters) the crystal is spent and the bomb counts
                // as used.
                faction.UserValues[usedKey] = true;
                bomb.ShowCutin();
                explode(bomb);
            };
        }
    }

    /// <summary>
    /// Name, texts, price and images of a bomb.
    /// </summary>
    public abstract class BombBase : BombParameter
    {
        protected BombBase(string key, string name, string description, int crystal)
        {
            Name = name;
            Description = description;
            DescriptionOnSelection = description;
            Costs = Price.Crystal(crystal);
            ImageOnSelection = "LotusCraft/Image/Bomb/" + key.ToLowerInvariant();
            // Explode is virtual, so the delegate handed over here calls the subclass override
            // even though it is made in the base constructor.
            ButtonParameter = new BombButton(key, name, description, Costs, Explode);
        }

        protected abstract void Explode(IBomb bomb);

        /// <summary>
        /// ToArray fixes the list at the moment of the call, so an effect can change units while it
        /// walks the result.
        /// </summary>
        protected static IEnumerable<IUnit> OwnUnits(IBomb bomb)
        {
            var faction = bomb.Faction;
            return bomb.World.UnitManager.GetUnits(u => u.Faction == faction).ToArray();
        }

        protected static IEnumerable<IBuilding> OwnBuildings(IBomb bomb)
        {
            var faction = bomb.Faction;
            return bomb.World.BuildingManager.GetBuildings(b => b.Faction == faction).ToArray();
        }

        /// <summary>
        /// With no faction names known, the predicate accepts any building and the first own
        /// building is returned; otherwise the match is by the parameter's full type name, and null
        /// comes back when nothing matches.
        /// </summary>
        protected static IBuilding Headquarters(IBomb bomb)
        {
            var names = FactionBase.NamesOf(bomb.Faction);
            return OwnBuildings(bomb)
                .FirstOrDefault(b => names == null || b.Parameter.GetType().FullName == names.Headquarters);
        }
    }
}

namespace LotusCraft.Bomb
{
    /// <summary>
    /// Three fighters appear around the headquarters.
    /// </summary>
    public class Reinforce : BombBase
    {
        public Reinforce() : base("Reinforce", "援軍", "本拠地のまわりに戦士が 3 人現れます。", 150) { }

        protected override void Explode(IBomb bomb)
        {
            var names = FactionBase.NamesOf(bomb.Faction);
            var headquarters = Headquarters(bomb);
            // Both are needed: names supplies the fighter kind and headquarters the spawn point;
            // without either the bomb does nothing, though it was already paid.
            if (names == null || headquarters == null)
            {
                return;
            }
            for (int i = 0; i < 3; i++)
            {
                bomb.World.PutUnitAroundBuilding(bomb.Faction, names.Fighter, headquarters);
            }
        }
    }

    /// <summary>
    /// Every own unit moves half again as fast.
    /// </summary>
    public class Fast : BombBase
    {
        public Fast() : base("Fast", "疾風", "味方のユニットすべての移動速度が 1.5 倍になります。", 100) { }

        protected override void Explode(IBomb bomb)
        {
            // Only units that exist at the moment of the explosion get the ability; units made
            // later run at normal speed.
            foreach (var unit in OwnUnits(bomb))
            {
                unit.AbilityManager.AppendAbility(new FastAbility());
            }
        }
    }

    /// <summary>
    /// Fast on one unit: the game works the speed out again each frame, then its abilities change it.
    /// </summary>
    public class FastAbility : AbilityTemplate
    {
        public FastAbility()
        {
            Name = "LotusCraft.Ability.Fast";
            // The largest int as duration keeps the ability on for as long as the game counts.
            DurationTime = int.MaxValue;
        }

        public override bool ExecUnitAbility(IUnit unit, AbilityOrder order)
        {
            // Speed is multiplied only in the RateIncParam pass; true is returned for every order,
            // including the ones that change nothing.
            if (order == AbilityOrder.RateIncParam)
            {
                unit.Speed *= 1.5f;
            }
            return true;
        }
    }

    /// <summary>
    /// Crystal at once.
    /// </summary>
    public class Increase : BombBase
    {
        public const int Amount = 300;

        public Increase() : base("Increase", "増産", "クリスタルを " + Amount + " 得ます。", 0) { }

        protected override void Explode(IBomb bomb)
        {
            // The bomb is free (price 0), so its only check is the once-per-game flag, and it adds
            // 300 to the crystal slot.
            bomb.Faction.IncResource(SharedNames.CrystalIndex, Amount);
        }
    }

    /// <summary>
    /// Every enemy unit takes damage.
    /// </summary>
    public class Attack : BombBase
    {
        public const int Damage = 30;

        public Attack() : base("Attack", "総攻撃", "敵のユニットすべてに " + Damage + " のダメージを与えます。", 200) { }

        protected override void Explode(IBomb bomb)
        {
            // The headquarters is passed as the damage source; it is null when the faction has no
            // matching building.
            var source = Headquarters(bomb);
            var faction = bomb.Faction;
            var world = bomb.World;
            var bonus = new float[] { 1f, 1f, 1f, 1f, 1f, 1f };
            // Enemies are units outside the bomb's team that are not neutral, taken as a fixed
            // list before any damage.
            foreach (var enemy in world.UnitManager.GetUnits(u => !world.IsSameTeam(u.Faction, faction) && !u.Faction.IsNeutral).ToArray())
            {
                enemy.BeDamaged(source, Damage, bonus);
                world.EffectManager.CreateTextureEffect(SharedNames.HitEffect, enemy.Pos);
            }
        }
    }

    /// <summary>
    /// Every own unit and building is healed in full.
    /// </summary>
    public class Revive : BombBase
    {
        public Revive() : base("Revive", "再起", "味方のユニットと建物すべての HP が全快します。", 150) { }

        protected override void Explode(IBomb bomb)
        {
            foreach (var unit in OwnUnits(bomb))
            {
                // Units are set straight to full HP and get a heal effect; buildings are healed
                // the same way but show no effect.
                unit.HP = unit.MaxHP;
                bomb.World.EffectManager.CreateTextureEffect(SharedNames.HealEffect, unit.Pos);
            }
            foreach (var building in OwnBuildings(bomb))
            {
                building.HP = building.MaxHP;
            }
        }
    }

    /// <summary>
    /// Every own unit is brought back beside the headquarters.
    /// </summary>
    public class TownPortal : BombBase
    {
        public TownPortal() : base("TownPortal", "帰還", "味方のユニットすべてが本拠地の前に戻ります。", 50) { }

        protected override void Explode(IBomb bomb)
        {
            var headquarters = Headquarters(bomb);
            if (headquarters == null)
            {
                return;
            }
            foreach (var unit in OwnUnits(bomb))
            {
                // Every unit is sent to one point 96 right and 96 below the headquarters; a
                // headquarters at (320, 480) sends all of them to (416, 576).
                unit.Warp(new Vector2D(headquarters.Pos.X + 96f, headquarters.Pos.Y + 96f), false);
            }
        }
    }
}
