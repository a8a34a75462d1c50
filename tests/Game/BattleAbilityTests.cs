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
        static void Send(object uiScene, object command)
        {
            BattleMouseTests.Get(uiScene, "CommandQueue").GetType().GetMethod("Enqueue").Invoke(BattleMouseTests.Get(uiScene, "CommandQueue"), new[] { command });
        }

        static bool IsFighter(thrts.IUnit unit)
        {
            return unit.Parameter.GetType().Name == "Fighter";
        }

        static object ViewStatus(object uiScene)
        {
            return BattleMouseTests.Get(uiScene, "ViewStatus");
        }

        static void JumpTo(object uiScene, thrts.ITargetObject o)
        {
            var screen = thrts.Utl.MapPostoScreenPos(o.Pos);
            uiScene.GetType().GetMethod("JumpScreenPosition").Invoke(uiScene, new object[] { new thrts.Point2D((int)screen.X - 400, (int)screen.Y - 250) });
        }

        [Fact]
        public void AFighterStruckAtAnEnemyByItsButtonDealsTheStrikesDamage()
        {
            object ui = null;
            thrts.IUnit fighter = null, enemy = null;
            int enemyHP = 0, step = 0, strikeDamage = 0;
            Assert.True(BattleMouseTests.Battle(1500, (world, uiScene) =>
            {
                ui = uiScene;
                // fighters on both sides by the Reinforce bomb, through the command its button sends
                Send(uiScene, BattleMouseTests.New("thrts.Network.BombButtonCommand", (byte)0, (byte)0, false));
                Send(uiScene, BattleMouseTests.New("thrts.Network.BombButtonCommand", (byte)1, (byte)0, false));
            }, world =>
            {
                if (fighter == null)
                {
                    fighter = BattleMouseTests.Units(world, 0).FirstOrDefault(IsFighter);
                    enemy = BattleMouseTests.Units(world, 1).FirstOrDefault(IsFighter);
                    if (fighter == null || enemy == null) { fighter = null; return false; }
                    // an enemy fighter brought beside ours (away from the headquarters), the view over both
                    var headquarters = ((thrts.IBuildingManager)BattleMouseTests.Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == 0).Single();
                    float dx = fighter.Pos.X - headquarters.Pos.X, dy = fighter.Pos.Y - headquarters.Pos.Y, length = (float)Math.Sqrt(dx * dx + dy * dy);
                    enemy.Warp(new thrts.Vector2D(fighter.Pos.X + dx / length * 80f, fighter.Pos.Y + dy / length * 80f), false);
                    strikeDamage = 40 - enemy.Armor; // the content's StrikeButton.Damage
                    JumpTo(ui, fighter);
                    var at = BattleMouseTests.OnScreen(ui, fighter);
                    // the fighter clicked, then its Strike button (column 0, row 0 of the 800x600 button area)
                    BattleMouseTests.InputFromNextFrame("0 move " + at, "1 click left " + at, "3 move 592 411", "4 click left 592 411");
                    enemyHP = enemy.HP;
                    return false;
                }
                if (step == 0 && (bool)BattleMouseTests.Get(BattleMouseTests.Get(ViewStatus(ui), "EventTarget"), "IsTargetingMode"))
                {
                    step = 1;
                    var enemyAt = BattleMouseTests.OnScreen(ui, enemy);
                    BattleMouseTests.InputFromNextFrame("0 move " + enemyAt, "0 click left " + enemyAt);
                }
                // a shot takes a few points; the strike takes its damage, less the armour, at once
                bool struck = enemyHP - enemy.HP >= strikeDamage;
                enemyHP = enemy.HP;
                return struck;
            }));
        }
    }
}
