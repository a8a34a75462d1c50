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
        static thrts.IBuilding Headquarters(object world)
        {
            return ((thrts.IBuildingManager)BattleMouseTests.Get(world, "BuildingManager_")).GetBuildings(b => b.Faction.Index == 0).Single();
        }

        /// <summary>The shortcut list of the default config.xml into Config, read as the game's start reads config.xml.</summary>
        static void DefaultShortcuts()
        {
            var defaults = Setting_ReaderWriter.SettingRoot.GetDefaultSetting();
            thrts.Config.Instance.ConfigRoot.ObjectAndCommandHolder.SetValue(defaults.ObjectAndCommandHolder.GetXElement());
        }

        [Fact]
        public void TheHeadquartersSelectedAndItsTrainButtonClickedTrainsAWorker()
        {
            thrts.IBuilding headquarters = null;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                headquarters = Headquarters(world);
                var at = BattleMouseTests.OnScreen(uiScene, headquarters);
                // the train button stands in column 0, row 0 of the 800x600 button area (569, 390, 231, 210)
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 590 410", "8 click left 590 410");
            }, world => headquarters.HasProductionQueue()));
        }

        [Fact]
        public void TheHeadquartersSelectedAndWPressedTrainsAWorker()
        {
            int workers = 0;
            Assert.True(BattleMouseTests.Battle(1000, (world, uiScene) =>
            {
                DefaultShortcuts();
                var headquarters = Headquarters(world);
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
                var barracks = w.BuildingManager.Create("LotusCraft.White.Barracks", faction, (int)(headquarters.Pos.X / thrts.Def.MapTipLengthOnField) + 4, (int)(headquarters.Pos.Y / thrts.Def.MapTipLengthOnField), thrts.Def.ProgressMax, faction);
                fighter = w.PutUnitAroundBuilding(faction, "LotusCraft.White.Fighter", barracks);
                attack = fighter.GetModifiedBulletParameter("LotusCraft.White.Shot").Attack;
                var at = BattleMouseTests.OnScreen(uiScene, barracks);
                // the SharpShot button stands in column 1, row 0 of the button area
                BattleMouseTests.InputFromNextFrame("0 move " + at, "2 click left " + at, "6 move 638 411", "8 click left 638 411");
            }, world => faction.IsSatisfyTechnologies(new[] { "LotusCraft.Common.SharpShotTechnology" })
                && fighter.GetModifiedBulletParameter("LotusCraft.White.Shot").Attack > attack));
        }
    }
}
