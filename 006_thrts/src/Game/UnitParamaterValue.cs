/*
 * Prepares one faction unit kind for play from its UnitParamater definition. Construction assigns
 * a kind ID from a static counter shared by every instance. Load then verifies the base animation
 * texture and builds the command buttons with their upgrade buttons. It then builds a spell lookup
 * keyed by spell name and upgrade level, and the select button plus optional farmer and stay
 * buttons. After that it verifies the walk and frame textures and loads the thumbnail and shadow.
 * Any failed required texture throws LoadException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using umw;

namespace thrts.Game
{
    class UnitParamaterValue
    {
        /// <summary>
        /// Post-incremented in the constructor, so IDs run 0x20000000, 0x20000001, and so on per
        /// instance.
        /// </summary>
        private static int unitKindID = 0x20000000;

        public UnitParamater Paramater { get; private set; }
        public int UnitKindID { get; private set; }

        public List<UserButtonParamater<IUnit>> ButtonParamater { get; private set; }

        public UserButtonParamater<IUnit> SelectButtonParamater { get; private set; }

        public UserButtonParamater<IUnit> NeetFarmerButtonParamater { get; private set; }

        public UserButtonParamater<IUnit> StayButtonParamater { get; private set; }

        public Dictionary<SpellButtonKey, UserButtonParamater<IUnit>> SpellButtonParameter { get; private set; }

        public Faction Faction { get; private set; }

        public UnitParamaterValue(UnitParamater paramater, Faction faction)
        {
            this.UnitKindID = unitKindID++;
            this.Paramater = paramater;
            this.Faction = faction;
        }

        public void Load()
        {
            // Checked first, so a missing base animation throws before any button is built.
            if (!this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.Animation.Path))
            {
                throw new LoadException("Paramater.Animation.Path : {0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.Animation.Path);
            }

            // ToList creates and loads every command button immediately; the upgrade sequence
            // given to each one is a deferred Select, so those buttons are created when it is
            // enumerated.
            this.ButtonParamater = this.Paramater.ButtonParams.Select(param =>
            {
                UserButtonParamater<IUnit> unitButton = new UserUnitButtonParamater();
                unitButton.SetParamater(param.Current, this.Paramater);
                unitButton.Load(path => Utls.LoadTextureDDSorPNG(path));
                unitButton.SetUpgradeButtonList(param.UpgradeButtonParamaterList.Select(upgradeParam =>
                {
                    UserButtonParamater<IUnit> upgradeButton = new UserUnitButtonParamater();
                    // Upgrade buttons get null instead of the unit parameter.
                    upgradeButton.SetParamater(upgradeParam, null);
                    upgradeButton.Load(path => Utls.LoadTextureDDSorPNG(path));
                    return upgradeButton;
                }));
                return unitButton;
            }).ToList();
            this.SpellButtonParameter = new Dictionary<SpellButtonKey, UserButtonParamater<IUnit>>();

            // The range variable b here is the (Button, Level) pair, where Level is the upgrade's
            // index within its button's list.
            foreach (var b in from b in this.ButtonParamater
                              from v in b.UpgradeButtonParamaterList.Select((button, index) => new { Button = button, Level = index })
                              select v
               )
            {
                // Index 0 never becomes a spell entry. Example: upgrades [A, B] where B names
                // "Heal" add only (Heal,1); another button with "Heal" at index 1 makes Add throw
                // ArgumentException.
                if (!String.IsNullOrEmpty(b.Button.SpellName) && b.Button.SpellName != "未設定" && 0 < b.Level)
                {
                    SpellButtonParameter.Add(
                        new SpellButtonKey(b.Button.SpellName, b.Level),
                        b.Button);
                }
            }

            // Built before the farmer and stay buttons because both copy its texture.
            this.SelectButtonParamater = new UserUnitButtonParamater();
            this.SelectButtonParamater.SetParamater(new SelectObjectButtonParamater<IUnit>(this.Paramater.IconPath), null);
            this.SelectButtonParamater.Load(Utls.LoadTextureDDSorPNG);
            if (this.Paramater.IsFarmer)
            {
                this.NeetFarmerButtonParamater = new UserUnitButtonParamater();
                this.NeetFarmerButtonParamater.SetSystemParamter(new NeetButtonParamater());
                this.NeetFarmerButtonParamater.ChangeTexture(this.SelectButtonParamater.Texture);
            }
            if (this.Paramater.CanState)
            {
                this.StayButtonParamater = new UserUnitButtonParamater();
                this.StayButtonParamater.ChangeTexture(this.SelectButtonParamater.Texture);
            }

            // These checks run after the buttons are built, so a missing walk or frame texture
            // throws with the button properties already assigned.
            if (!this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.AnimationWalk.Path))
            {
                throw new LoadException("Paramater.AnimationWalk.Path : {0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.AnimationWalk.Path);
            }
            if (!this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.AnimationFrame.Path))
            {
                throw new LoadException("Paramater.AnimationFrame.Path : {0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.AnimationFrame.Path);
            }
            if (!this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.AnimationWalkFrame.Path))
            {
                throw new LoadException("Paramater.AnimationWalkFrame.Path : {0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.AnimationWalkFrame.Path);
            }
            this.Faction.World_.LoadThumbnail(this.Paramater.ThumbnailPath);

            // An empty shadow path is optional; any other value must load or Load throws.
            if (this.Paramater.ShadowImagePath != String.Empty &&
                !this.Faction.World_.ResourceContainer.LoadTexture(this.Paramater.ShadowImagePath))
            {
                throw new LoadException("Paramater.ShadowImagePath : {0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.ShadowImagePath);
            }
        }
    }
}
