using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>Abilities, spells and bombs in a VS battle against the computer, through UIScene's input and the
    /// commands it sends, checked by their effect on World.</summary>
    [Collection("Game")]
    public class BattleAbilityTests
    {
        static bool IsFighter(thrts.IUnit unit)
        {
            return unit.Parameter.GetType().Name == "Fighter";
        }

        static object ViewStatus(object uiScene)
        {
            return BattleMouseTests.Get(uiScene, "ViewStatus");
        }

        /// <summary>Fighters on both sides by the Reinforce bomb (through the command its button sends); once both
        /// stand, an enemy fighter is brought beside ours (away from the headquarters), the view put over both, our
        /// fighter clicked and then the button at the point given (its column and row in the 800x600 button area);
        /// once the button's targeting mode is on, the enemy is clicked. The check holds when the enemy loses at
        /// once at least the damage given (less its armour): a shot takes only a few points.</summary>
        static bool FighterButtonOnEnemy(string buttonAt, int damage, Func<thrts.IUnit, bool> check)
        {
            object ui = null;
            thrts.IUnit fighter = null, enemy = null;
            int enemyHP = 0;
            bool clicked = false;
            return BattleMouseTests.Battle(1500, (world, uiScene) =>
            {
                ui = uiScene;
                BattleMouseTests.Send(uiScene, "BombButtonCommand", (byte)0, (byte)0, false);
                BattleMouseTests.Send(uiScene, "BombButtonCommand", (byte)1, (byte)0, false);
            }, world =>
            {
                if (fighter == null)
                {
                    fighter = BattleMouseTests.Units(world, 0).FirstOrDefault(IsFighter);
                    enemy = BattleMouseTests.Units(world, 1).FirstOrDefault(IsFighter);
                    if (fighter == null || enemy == null) { fighter = null; return false; }
                    var headquarters = BattleOrderTests.Buildings(world, 0).Single();
                    float dx = fighter.Pos.X - headquarters.Pos.X, dy = fighter.Pos.Y - headquarters.Pos.Y, length = (float)Math.Sqrt(dx * dx + dy * dy);
                    enemy.Warp(new thrts.Vector2D(fighter.Pos.X + dx / length * 80f, fighter.Pos.Y + dy / length * 80f), false);
                    damage -= enemy.Armor;
                    BattleMouseTests.JumpTo(ui, fighter);
                    var at = BattleMouseTests.OnScreen(ui, fighter);
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "1 click left " + at, "3 move " + buttonAt, "4 click left " + buttonAt);
                    enemyHP = enemy.HP;
                    return false;
                }
                if (!clicked && (bool)BattleMouseTests.Get(BattleMouseTests.Get(ViewStatus(ui), "EventTarget"), "IsTargetingMode"))
                {
                    clicked = true;
                    var enemyAt = BattleMouseTests.OnScreen(ui, enemy);
                    BattleMouseTests.InputFromNextFrame("0 move " + enemyAt, "0 click left " + enemyAt);
                }
                bool hit = enemyHP - enemy.HP >= damage;
                enemyHP = enemy.HP;
                return hit && check(fighter);
            });
        }

        [Fact]
        public void AFighterStruckAtAnEnemyByItsButtonDealsTheStrikesDamage()
        {
            // the Strike button stands in column 0, row 0; the content's StrikeButton.Damage is 40
            Assert.True(FighterButtonOnEnemy("592 411", 40, fighter => true));
        }

        [Fact]
        public void AFighterCastingItsBlastSpellOnAnEnemyHurtsItAndTheSpellCoolsDown()
        {
            // the blast spell's button stands in column 2, row 0; the content's BlastSpell.Damage is 25
            Assert.True(FighterButtonOnEnemy("684 411", 25, fighter => fighter.GetSpellWithName("LotusCraft.Spell.Blast").CoolTimeCounter > 0));
        }

        /// <summary>An ability as a mod writes one: it counts how often it vanishes.</summary>
        class CountingAbility : thrts.AbilityTemplate
        {
            public int Vanished;

            public CountingAbility()
            {
                Name = "Tests.Counting";
                DurationTime = 100;
            }

            public override bool OnVanish(thrts.IUnit unit)
            {
                Vanished++;
                return true;
            }
        }

        [Fact]
        public void AnAbilityRemovedBeforeTheFrameThatWouldAddItVanishesOnce()
        {
            var ability = new CountingAbility();
            int frames = 0;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                var worker = BattleMouseTests.Units(world, 0).First();
                Assert.True(worker.AbilityManager.AppendAbility(ability));
                Assert.True(worker.AbilityManager.RemoveAbility(ability.Name));
            }, world => ++frames > 10));
            Assert.Equal(1, ability.Vanished);
        }

        /// <summary>Where a bomb's button stands on the screen (its middle), as Bomb.Load places it.</summary>
        static string BombButtonAt(object world, int index)
        {
            var button = BattleMouseTests.Get(((Array)BattleMouseTests.Get(((Array)BattleMouseTests.Get(world, "Factions_")).GetValue(0), "Bombs")).GetValue(index), "Button");
            var position = (thrts.Point2D)BattleMouseTests.Get(button, "Position");
            var size = BattleMouseTests.Get(button, "Size");
            return (position.X + (int)BattleMouseTests.Get(size, "Width") / 2) + " " + (position.Y + (int)BattleMouseTests.Get(size, "Height") / 2);
        }

        [Fact]
        public void TheThreeBombsPressedByTheirButtonsOrKeysGoOffWithTheirEffects()
        {
            // the bomb keys of the default config.xml (F9, F10, F11: the first, second and third bomb), put back after
            var bombKeys = thrts.Config.Instance.ConfigRoot.BasicSetting.EtceterShortcutSetting.BombShortcutSetting;
            var before = bombKeys.GetXElement();
            var defaults = new Setting_ReaderWriter.SettingRoot();
            defaults.SetDefaultSetting();
            bombKeys.SetValue(defaults.BasicSetting.EtceterShortcutSetting.BombShortcutSetting.GetXElement());
            try
            {
                thrts.IFaction player = null;
                int crystal = 0, fighters = 0;
                Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
                {
                    player = BattleMouseTests.Units(world, 0).First().Faction;
                    crystal = player.GetResource(0);
                    fighters = BattleMouseTests.Units(world, 0).Count(IsFighter);
                    // Increase first (free, 300 crystal) by its button, then Reinforce (150) by F9 and Fast (100) by its
                    // button, which the start's crystal alone would not pay
                    BattleMouseTests.InputFromNextFrame("0 move " + BombButtonAt(world, 2), "1 click left " + BombButtonAt(world, 2),
                        "5 key F9", "8 move " + BombButtonAt(world, 1), "9 click left " + BombButtonAt(world, 1));
                }, world =>
                {
                    var units = BattleMouseTests.Units(world, 0);
                    return units.Count(IsFighter) == fighters + 3 // Reinforce: three fighters
                        && units.All(u => u.Speed == u.Parameter.Speed * 1.5f) // Fast: every own unit half again as fast
                        && player.GetResource(0) == crystal + 300 - 150 - 100; // Increase: 300 crystal; the other two paid
                }));
            }
            finally
            {
                bombKeys.SetValue(before);
            }
        }
    }
}
