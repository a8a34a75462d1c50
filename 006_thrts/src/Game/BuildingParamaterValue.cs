/*
 * Loads everything one building kind needs for one faction and builds its command buttons. The
 * constructor gives each instance a kind ID from a static counter. Load first checks the unit
 * model, the building model and the construction-planned model through the faction's world, and
 * applies the emission colors to the unit model. It then loads the thumbnail. If the animation
 * texture loads, it builds the button lists, the spell-button map and the select button. A file
 * that fails to load throws LoadException, except when its path is empty.
 */
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrts.Game
{
	class BuildingParamaterValue
	{
		public BuildingParamater  Paramater { get; private set; }
		public int BuildingKindID { get; private set; }
		public List<UserButtonParamater<IBuilding>> ButtonParamater { get; private set; }
		public UserButtonParamater<IBuilding> SelectButtonParamater { get; private set; }
		public Dictionary<SpellButtonKey, UserButtonParamater<IBuilding>> SpellButtonParameter { get; private set; }
		/// <summary>
		/// This counter is shared by all instances and each constructor takes the next value, so
		/// the first building kind gets 0x10000000, the second 0x10000001, and so on.
		/// </summary>
		static int buildingKindID = 0x10000000;
		public Faction Faction { get; private set; }

		public BuildingParamaterValue(BuildingParamater paramater, Faction camp)
		{
			this.Paramater = paramater;
			this.BuildingKindID = buildingKindID++;
			this.Faction = camp;
		}

		public void Load()
		{
			// A failed load with an empty path is skipped without error, so a building may have no
			// unit model at all.
			if ( this.Faction.World_.LoadFactionObject( this.Paramater.ObjectPath))
			{
				Model3D model = this.Faction.World_.GetFactionModel(this.Paramater.ObjectPath, this.Faction);
				foreach (var i in Paramater.ObjectEmissionColors)
				{
					model.SetEmissionColor(i.Item1, new Color(i.Item2.R, i.Item2.G, i.Item2.B, i.Item2.A));
				}
			}
			else if (this.Paramater.ObjectPath != string.Empty)
			{
				throw new LoadException("{0} : {1} が見つかりません。", this.Faction.Name, this.Paramater.ObjectPath);
			}

			if (!this.Faction.World_.LoadFactionObject(this.Paramater.BuildingObjectPath) && this.Paramater.BuildingObjectPath != string.Empty)
			{
				throw new LoadException("{0} : {1} が見つかりません。", this.Faction.Name, this.Paramater.BuildingObjectPath);
			}

			if (!this.Faction.World_.LoadFactionObject(this.Paramater.ConstructionPlannedObjectPath) && this.Paramater.ConstructionPlannedObjectPath != string.Empty)
			{
				throw new LoadException("{0} : {1} が見つかりません。", this.Faction.Name, this.Paramater.ConstructionPlannedObjectPath);
			}

			Faction.World_.LoadThumbnail(Paramater.ThumbnailPath);

			if (this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.Animation.Path))
			{
				// Each ButtonParams entry becomes one base button plus its upgrade buttons. The
				// local list holds the base button first, then the upgrades, and every upgrade is
				// given that whole list, so the full chain can be reached from any of its buttons.
				this.ButtonParamater
					= this.Paramater.ButtonParams.Select(param =>
					{
						var result = new List<UserButtonParamater<IBuilding>>();
						UserButtonParamater<IBuilding> button = new UserBuildingButtonParamater();
						button.SetParamater( param.Current, null);
						button.Load((path) => Utls.LoadTextureDDSorPNG(path));
						button.SetUpgradeButtonList(param.UpgradeButtonParamaterList.Select(upgradeParam =>
						{
							UserButtonParamater<IBuilding> upgradeButton = new UserBuildingButtonParamater();
							upgradeButton.SetParamater(upgradeParam, null);
							upgradeButton.Load((path) => Utls.LoadTextureDDSorPNG(path));
							return upgradeButton;
						}));
						result.Add(button);
						result.AddRange(button.UpgradeButtonParamaterList);
						button.UpgradeButtonParamaterList.ForEach(
							a => a.SetUpgradeButtonList(result)
							);
						return button;
					}).ToList();
				// ButtonParamater, SpellButtonParameter and SelectButtonParamater are assigned
				// only in this branch; when the animation path is empty they stay null.
				this.SpellButtonParameter = new Dictionary<SpellButtonKey, UserButtonParamater<IBuilding>>();
				// Level is a button's position in its owner's upgrade list. Position 0 is
				// excluded, and only buttons with a spell name are kept. Example: upgrades [A, B
				// "Fire", C "Fire"] give keys (Fire,1) and (Fire,2). Dictionary.Add throws if the
				// same name and level occur twice.
				foreach (var v in this.ButtonParamater.SelectMany(b=>b.UpgradeButtonParamaterList.Select((v, i) => new { Button = v, Level = i })))
				{
					if (!string.IsNullOrEmpty(v.Button.SpellName) && 0 < v.Level)
					{
						this.SpellButtonParameter.Add(new SpellButtonKey(v.Button.SpellName, v.Level), v.Button);
					}
				}

				this.SelectButtonParamater = new UserBuildingButtonParamater();
				this.SelectButtonParamater.SetParamater(new SelectObjectButtonParamater<IBuilding>(this.Paramater.IconPath), null);
				this.SelectButtonParamater.Load(Utls.LoadTextureDDSorPNG);
			}
			else if (this.Paramater.Animation.Path != string.Empty)
			{
				throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.Animation.Path);
			}

			// This check runs whether or not the buttons were built, and it only throws when a
			// non-empty path fails to load.
			if (this.Faction.World_.ResourceContainer.LoadFactionTexture(this.Paramater.BuildingAnimation.Path) == false)
			{
				if (this.Paramater.BuildingAnimation.Path != string.Empty)
				{
					throw new LoadException("{0} : {1} : {2} が見つかりません。", this.Faction.Name, this.Paramater.Name, this.Paramater.BuildingAnimation.Path);
				}
			}

		}
	}
}
