/*
 * Holds one unit kind's runtime data for a faction: its parameter record, a per-instance ID and
 * the command buttons built from that record. The expected order is constructor, then
 * ButtonInitialize, then Load, because Load reads the button dictionary and the select button that
 * ButtonInitialize creates. ButtonParameter is keyed by each holder's UpgradeButtonKey(), and the
 * change and visibility methods look holders up by that same key. The farmer and stay buttons
 * exist only when IsFarmer or CanState is set, and Load checks the same flags before touching
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts.Extention;

namespace thrts.Game
{
	class UnitParameterValue
	{
		/// <summary>
		/// Shared counter across all instances; each constructor call takes the current value and
		/// increments it, so IDs differ within one run.
		/// </summary>
		private static int unitKindID = 536870912;

		/// <summary>
		/// ユニットの書き込まれた大筋のパラメータ
		/// </summary>
		public UnitParameter Parameter
		{
			get;
			private set;
		}

		/// <summary>
		/// ユニットの種類における固有値
		/// </summary>
		public int UnitKindID
		{
			get;
			private set;
		}

		/// <summary>
		/// ギリドラとか襲撃とか。ボタンの種類。
		/// </summary>
		public Dictionary<Tuple<int, int>, UserButtonParameterHolder<IUnit>> ButtonParameter
		{
			get;
			private set;
		}

		/// <summary>
		/// シミュOFFでのボタンパラメータ
		/// </summary>
		public UserButtonParameter<IUnit> SelectButtonParameter
		{
			get;
			private set;
		}

		/// <summary>
		/// にー組ボタンパラメータ
		/// </summary>
		public UserButtonParameter<IUnit> NeetFarmerButtonParameter
		{
			get;
			private set;
		}

		/// <summary>
		/// 待機ボタンパラメータ
		/// </summary>
		public UserButtonParameter<IUnit> StayButtonParameter
		{
			get;
			private set;
		}

		public Dictionary<SpellButtonKey, UserButtonParameter<IUnit>> SpellButtonParameter
		{
			get;
			private set;
		}

		public Faction Faction
		{
			get;
			private set;
		}

		public UnitParameterValue(UnitParameter parameter, Faction faction)
		{
			UnitKindID = unitKindID++;
			Parameter = parameter;
			Faction = faction;
		}

		public void ButtonInitialize()
		{
			// ToDictionary throws if two button params produce the same UpgradeButtonKey(), so
			// keys must be unique per unit.
			ButtonParameter = Parameter.ButtonParams
			.Select(param => UserUnitButtonParameter.GetButtonSettedParameter(param,Parameter))
			.Select( a => new UserButtonParameterHolder<IUnit>
			{
				Current = a,
				UpgradeButtonParameterList = a.UpgradeButtonParameterList.ToList()
			} )
			.ToDictionary(v => v.UpgradeButtonKey());

			SpellButtonParameter = new Dictionary<SpellButtonKey, UserButtonParameter<IUnit>>();
			// Flattens every holder's upgrade list, pairing each entry with its index as Level;
			// for a list [a, b, c] the levels are 0, 1, 2.
			foreach(var button in ButtonParameter.SelectMany(b => b.Value.UpgradeButtonParameterList.Select((v,i) =>new { Button = v, Level = i })))
			{
				// Level 0 entries, null or empty spell names and the literal placeholder name are
				// skipped; with spell "X" on a, b, c only (X,1) and (X,2) are added, and a
				// repeated (name, level) pair makes Add throw.
				if (string.IsNullOrEmpty(button.Button.SpellName) == false && button.Button.SpellName != "未設定" && button.Level > 0)
				{
					SpellButtonParameter.Add(new SpellButtonKey(button.Button.SpellName, button.Level), button.Button);
				}
			}

			SelectButtonParameter = new UserUnitButtonParameter();
			// The select button's texture is later shared with the farmer and stay buttons in
			// Load.
			SelectButtonParameter.SetParameter(new SelectObjectButtonParameter<IUnit>(Parameter.IconPath), null);

			if (Parameter.IsFarmer)
			{
				NeetFarmerButtonParameter = new UserUnitButtonParameter();
				NeetFarmerButtonParameter.SetSystemParamter(new NeetButtonParameter());
			}
			if(Parameter.CanState)
			{
				StayButtonParameter = new UserUnitButtonParameter();
			}
		}

		public void Load()
		{
			// Button textures are loaded only after the main animation texture loads; otherwise a
			// LoadException is thrown.
			if(Faction.World_.ResourceContainer.LoadFactionTexture(Parameter.Animation.Path))
			{
				ButtonParameter.Select(d => d.Value)
				.SelectMany(b => b.UpgradeButtonParameterList.EndWith(b.Current))
				.ForEach(b => b.Load(Utls.LoadTextureDDSorPNG));

				SelectButtonParameter.Load(Utls.LoadTextureDDSorPNG);
				if (Parameter.IsFarmer)
				{
					// Must follow the select button's Load, since its texture is reused here.
					NeetFarmerButtonParameter.ChangeTexture(SelectButtonParameter.Texture);
				}
				if(Parameter.CanState)
				{
					StayButtonParameter.ChangeTexture(SelectButtonParameter.Texture);
				}
			}
			else
			{
				throw new LoadException("Parameter.Animation.Path : {0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.Animation.Path);
			}
			if (!Faction.World_.ResourceContainer.LoadFactionTexture(Parameter.AnimationWalk.Path))
			{
				throw new LoadException("Parameter.AnimationWalk.Path : {0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.AnimationWalk.Path);
			}
			if (!Faction.World_.ResourceContainer.LoadFactionTexture(Parameter.AnimationFrame.Path))
			{
				throw new LoadException("Parameter.AnimationFrame.Path : {0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.AnimationFrame.Path);
			}
			if (!Faction.World_.ResourceContainer.LoadFactionTexture(Parameter.AnimationWalkFrame.Path))
			{
				throw new LoadException("Parameter.AnimationWalkFrame.Path : {0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.AnimationWalkFrame.Path);
			}
			// Thumbnail load result is not checked, unlike the animation textures.
			Faction.World_.LoadThumbnail(Parameter.ThumbnailPath);

			// The shadow is optional: it is skipped when the path equals string.Empty.
			if (Parameter.ShadowImagePath != string.Empty)
			{
				if (Faction.World_.ResourceContainer.LoadTexture(Parameter.ShadowImagePath) == false)
				{
					throw new LoadException("Parameter.ShadowImagePath : {0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.ShadowImagePath);
				}
			}
		}

		public void ChangeButtonParameter(ButtonParameterHolder<IUnit> target, ButtonParameterHolder<IUnit> newButtonParameter)
		{
			// Builds the new holder the same way ButtonInitialize does; SpellButtonParameter is
			// not rebuilt here.
			var value = UserUnitButtonParameter.GetButtonSettedParameter(newButtonParameter, Parameter);
			// Remove ignores a missing key, but Add throws if the new key already exists and
			// differs from the removed one.
			ButtonParameter.Remove(target.UpgradeButtonKey());
			ButtonParameter.Add(
				newButtonParameter.UpgradeButtonKey(),
				new UserButtonParameterHolder<IUnit>
				{
					Current = value,
					UpgradeButtonParameterList = value.UpgradeButtonParameterList.ToList()
				}
			);
		}

		public bool GetButtonVisible(ButtonParameterHolder<IUnit> target)
		{
			// Indexer throws KeyNotFoundException when the target's key is not in the dictionary.
			return ButtonParameter[target.UpgradeButtonKey()].Visible;
		}
		public void SetButtonVisible(ButtonParameterHolder<IUnit> target, bool visible)
		{
			ButtonParameter[target.UpgradeButtonKey()].Visible = visible;
		}
	}
}
