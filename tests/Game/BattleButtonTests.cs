/*
 * Presses command-panel buttons in a VS battle run by BattleMouseTests.Battle. Each test's order
 * callback finds the headquarters, adds any units it needs, and scripts mouse or key events at
 * frame offsets. The check callback then polls the world each frame until the expected effect
 * appears or the frame cap runs out. Button clicks use fixed screen points inside the button
 * area's grid. Key tests first copy the default shortcut sections into the shared Config, because
 * the UI scene builds its select keys when the battle loads.
 */
using System;
using System.Collections;
using System.Linq;
using Xunit;

namespace Tests.Game
{
    /// <summary>The command panel's buttons in a VS battle against the computer: pressed with the mouse where the
    /// layout puts them (the button area's five-by-five grid), or by their shortcut keys of the default config.</summary>
    [Collection("Game")]
    public class BattleButtonTests
    {
        /// <summary>
        /// Single throws unless faction 0 has exactly one building, which holds at the start of
        /// these battles.
        /// </summary>
        static thrts.IBuilding Headquarters(object world)
        {
            return BattleOrderTests.Buildings(world, 0).Single();
        }

        /// <summary>The shortcut list and the select keys of the default config.xml into Config, read as the game's
        /// start reads config.xml (before the battle: the UI scene makes its select keys from them when it loads).</summary>
        static void DefaultShortcuts()
        {
            // Copies three sections, the object-and-command list, the select-specific-object keys
            // and the other shortcuts, by writing each default section's XElement into Config.
            var defaults = Setting_ReaderWriter.SettingRoot.GetDefaultSetting();
            var config = thrts.Config.Instance.ConfigRoot;
            config.ObjectAndCommandHolder.SetValue(defaults.ObjectAndCommandHolder.GetXElement());
            config.BasicSetting.SelectSpecificObjectSetting.SetValue(defaults.BasicSetting.SelectSpecificObjectSetting.GetXElement());
            config.BasicSetting.EtceterShortcutSetting.SetValue(defaults.BasicSetting.EtceterShortcutSetting.GetXElement());
        }

        [Fact]
        public void TheHeadquartersSelectedAndItsTrainButtonClickedTrainsAWorker()
        {
            // Kept outside the lambdas so the check, which runs after the order, can read it.
            thrts.IBuilding headquarters = null;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                headquarters = Headquarters(world);
                // OnScreen returns "x y" so it can be joined straight into an event line. Event
                // offsets count from the frame after the call.
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                // the train button stands in column 0, row 0 of the 800x600 button area (569, 390, 231, 210)
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410");
            }, world => headquarters.HasProductionQueue()));
        }

        [Fact]
        public void TheHeadquartersSelectedAndWPressedTrainsAWorker()
        {
            int workers = 0;
            // Must run before Battle, as the UI scene reads the keys when it loads.
            DefaultShortcuts();
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                var headquarters = Headquarters(world);
                // Counts faction 0's units at order time. The check passes once any new unit of
                // that faction exists.
                workers = BattleMouseTests.Units(world, 0).Count;
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 key W");
            }, world => BattleMouseTests.Units(world, 0).Count > workers));
        }

        [Fact]
        public void TheBarracksSharpShotButtonClickedResearchesItAndTheFightersAttackRises()
        {
            thrts.IFaction faction = null;
            thrts.IUnit fighter = null;
            int attack = 0;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                // the barracks and a fighter put beside the headquarters as the mission script puts its forces
                var w = (thrts.IWorld)world;
                var headquarters = Headquarters(world);
                faction = headquarters.Faction;
                // Converts the headquarters position to map-tip coordinates and places the
                // barracks 4 tips to the right in the same row.
                var barracks = w.BuildingManager.Create("LotusCraft.White.Barracks", faction, (int)(headquarters.Pos.X / thrts.Def.MapTipLengthOnField) + 4, (int)(headquarters.Pos.Y / thrts.Def.MapTipLengthOnField), thrts.Def.ProgressMax, faction);
                fighter = w.PutUnitAroundBuilding(faction, "LotusCraft.White.Fighter", barracks);
                // The fighter's Shot attack before research, the baseline the check compares
                // against.
                attack = fighter.GetModifiedBulletParameter("LotusCraft.White.Shot").Attack;
                var at = BattleMouseTests.OnScreen(uiScene, barracks);
                // the SharpShot button stands in column 1, row 0 of the button area
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 638 411", "8 click left 638 411");
            }, world => faction.IsSatisfyTechnologies(new[] { "LotusCraft.Common.SharpShotTechnology" })
                && fighter.GetModifiedBulletParameter("LotusCraft.White.Shot").Attack > attack));
        }

        [Fact]
        public void QSelectsAWorkerHTheHeadquartersF8TheIdleSoldierAndF7TheIdleWorker()
        {
            object ui = null;
            thrts.IBuilding headquarters = null;
            thrts.IUnit fighter = null;
            // Tracks how far the key sequence has been seen, so each selection is checked in
            // order.
            int step = 0;
            DefaultShortcuts();
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                ui = uiScene;
                headquarters = Headquarters(world);
                fighter = ((thrts.IWorld)world).PutUnitAroundBuilding(headquarters.Faction, "LotusCraft.White.Fighter", headquarters);
                // Each key is 10 frames apart, giving each selection time to show before the next
                // key.
                BattleMouseTests.InputFromNextFrame("0 key Q", "10 key H", "20 key F8", "30 key F7");
            }, world =>
            {
                var units = BattleMouseTests.Selected(ui);
                var buildings = ((IEnumerable)BattleMouseTests.Get(BattleMouseTests.Get(ui, "ViewStatus"), "SelectedBuildings")).Cast<thrts.IBuilding>().ToList();
                // Step 1 needs exactly one selected unit whose ShortcutKeyword is "Worker".
                if (step == 0 && units.Count == 1 && units[0].Parameter.ShortcutKeyword == "Worker") step = 1;
                // Step 2 needs no units and only the headquarters selected.
                if (step == 1 && units.Count == 0 && buildings.SequenceEqual(new[] { headquarters })) step = 2;
                if (step == 2 && units.SequenceEqual(new[] { fighter })) step = 3;
                // The final selection must be a single unit found in the faction's NeetFarmer
                // collection.
                return step == 3 && units.Count == 1 && headquarters.Faction.NeetFarmer.Contains(units[0]);
            }));
        }

        [Fact]
        public void TheRegenerationButtonRightClickedSwitchesItsAutocastOnAndTheHurtFighterHeals()
        {
            thrts.IUnit fighter = null;
            DefaultShortcuts();
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                var headquarters = Headquarters(world);
                fighter = ((thrts.IWorld)world).PutUnitAroundBuilding(headquarters.Faction, "LotusCraft.White.Fighter", headquarters);
                // Lowered to 40 so any healing shows as HP above 40.
                fighter.HP = 40;
                // E selects the fighter; its Regeneration button stands in column 1, row 0 of the button area
                BattleMouseTests.InputFromNextFrame("0 key E", "4 move 638 411", "6 click right 638 411");
            }, world => fighter.HP > 40));
        }

        [Fact]
        public void ButtonsAStoryHidAndShowedAgainStandAndWorkOnAClick()
        {
            // the story UI hides, then shows, the hurt fighter's Regeneration button and the headquarters' train button
            thrts.IUnit fighter = null;
            thrts.IBuilding headquarters = null;
            DefaultShortcuts();
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                var story = ((thrts.IWorld)world).StoryUI;
                headquarters = Headquarters(world);
                fighter = ((thrts.IWorld)world).PutUnitAroundBuilding(headquarters.Faction, "LotusCraft.White.Fighter", headquarters);
                fighter.HP = 40;
                // Each button is hidden and then shown again before any input, so the clicks that
                // follow test the restored buttons.
                story.HideButton(fighter, thrts.ButtonPosition._1, thrts.ButtonPosition._0);
                story.ShowButton(fighter, thrts.ButtonPosition._1, thrts.ButtonPosition._0);
                story.HideButton(headquarters, thrts.ButtonPosition._0, thrts.ButtonPosition._0);
                story.ShowButton(headquarters, thrts.ButtonPosition._0, thrts.ButtonPosition._0);
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                // The headquarters clicks come first, then E and the right click at frames 12 to
                // 18. Both effects must appear before the check holds.
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410",
                    "12 key E", "16 move 638 411", "18 click right 638 411");
            }, world => fighter.HP > 40 && headquarters.HasProductionQueue()));
        }

        [Fact]
        public void RPressedWithTheHurtFighterSelectedCastsItsRegeneration()
        {
            // a unit's Normal button (the building's Normal and CreateUnit buttons: the research and train tests)
            thrts.IUnit fighter = null;
            DefaultShortcuts();
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                var headquarters = Headquarters(world);
                fighter = ((thrts.IWorld)world).PutUnitAroundBuilding(headquarters.Faction, "LotusCraft.White.Fighter", headquarters);
                fighter.HP = 40;
                // E selects the fighter at frame 0, and R at frame 4 casts with it selected.
                BattleMouseTests.InputFromNextFrame("0 key E", "4 key R");
            }, world => fighter.HP > 40));
        }
    }
}
