/*
 * Per-faction runtime wrapper around a BuildingParameter. It holds the building's button tables,
 * spell-button lookup and resource loading. Each instance takes a unique BuildingKindID from a
 * static counter that increases by one per construction. ButtonInitialize must run first, because
 * Load, GetNewButtonParameters, ChangeButtonParameter and the visibility accessors all read the
 * dictionaries it builds. ButtonParameter holds every button holder keyed by its UpgradeButtonKey.
 * _buttonParameter holds the same holder objects for the non-local buttons only, and
 * ChangeButtonParameter keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;
using thrts.Extention;
using System.Drawing;

namespace thrts.Game
{
	class BuildingParameterValue
	{
		/// <summary>
		/// Shared across all instances and incremented without locking, so IDs depend on
		/// construction order.
		/// </summary>
		static int buildingKindID = 268435456;

		public BuildingParameter Parameter { get; private set; }

		public int BuildingKindID { get; private set; }

		/// <summary>
		/// Subset of ButtonParameter whose Current is not local; its values are the same holder
		/// objects, not copies.
		/// </summary>
		Dictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> _buttonParameter { get; set; }
		public Dictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> ButtonParameter { get; set; }
		public UserButtonParameter<IBuilding> SelectButtonParameter { get; private set; }

		public Dictionary<SpellButtonKey, UserButtonParameter<IBuilding>> SpellButtonParameter { get; private set; }

		public Faction Faction { get; private set; }

		public BuildingParameterValue( BuildingParameter parameter, Faction camp )
		{
			this.Parameter = parameter;
			BuildingKindID = buildingKindID++;
			this.Faction = camp;
		}

		public void ButtonInitialize()
		{
			// ToDictionary throws if two button params produce the same UpgradeButtonKey.
			this.ButtonParameter = Parameter.ButtonParams
				.Select( param => UserBuildingButtonParameter.GetButtonSettedParameter( param, Parameter ) )
				.Select( a => new UserButtonParameterHolder<IBuilding> { Current = a, UpgradeButtonParameterList = a.UpgradeButtonParameterList.ToList() } )
				.ToDictionary( v => v.UpgradeButtonKey() );

			_buttonParameter = this.ButtonParameter.Where( a => !a.Value.Current.IsLocal ).ToDictionary( a => a.Key, a => a.Value );

			this.SpellButtonParameter = new Dictionary<SpellButtonKey, UserButtonParameter<IBuilding>>();
			// Flattens every holder's upgrade list with each entry's index as its level. Entries
			// at level 0 are skipped, and so are entries without a spell name. For example, a list
			// [A, B(spell "X"), C(spell "X")] registers keys ("X",1) and ("X",2). Add throws if
			// two buttons share a spell name and level.
			foreach ( var _ in this.ButtonParameter.SelectMany( b => b.Value.UpgradeButtonParameterList.Select( ( v, i ) => new { Button = v, Level = i } ) ) )
			{
				if ( !string.IsNullOrEmpty( _.Button.SpellName ) && 0 < _.Level )
				{
					this.SpellButtonParameter.Add( new SpellButtonKey( _.Button.SpellName, _.Level ), _.Button );
				}
			}

			//選択ボタンの追加
			this.SelectButtonParameter = new UserBuildingButtonParameter();
			this.SelectButtonParameter.SetParameter( new SelectObjectButtonParameter<IBuilding>( Parameter.IconPath ), null );
		}

		/// <summary>
		/// If any button is local, builds fresh holders for the local buttons, loads their
		/// textures, and merges in the shared non-local holders. Each call therefore gets its own
		/// local holders. Otherwise it returns the shared ButtonParameter dictionary itself, so
		/// callers that modify the result modify this instance.
		/// </summary>
		public Dictionary<Tuple<int, int>, UserButtonParameterHolder<IBuilding>> GetNewButtonParameters()
		{
			if ( Parameter.ButtonParams.Any( a => a.IsLocal ) )
			{
				var btnParams = Parameter.ButtonParams.Where( a => a.IsLocal )
					.Select( param => UserBuildingButtonParameter.GetButtonSettedParameter( param, Parameter ) )
					.Select( a => new UserButtonParameterHolder<IBuilding> { Current = a, UpgradeButtonParameterList = a.UpgradeButtonParameterList.ToList() } )
					.ToDictionary( v => v.UpgradeButtonKey() );

				btnParams.Select( d => d.Value )
					.SelectMany( b => b.UpgradeButtonParameterList.EndWith( b.Current ) )
					.ForEach( b => b.Load( Utls.LoadTextureDDSorPNG ) );

				// Add throws if a non-local key equals one of the local keys.
				_buttonParameter.ForEach( a => btnParams.Add( a.Key, a.Value ) );

				return btnParams;
			}
			else
			{
				return this.ButtonParameter;
			}
		}

		/// <summary>
		/// Loads the faction model, building model, construction-planned model, thumbnail, button
		/// textures and contact animations. A failed load throws LoadException unless its path is
		/// empty, so an empty path means that resource is absent.
		/// </summary>
		public void Load()
		{
			//モデルファイルの読み込み
			if ( this.Faction.World_.LoadFactionObject( Parameter.ObjectPath ) )
			{
				// Emission colors are applied only when the model loaded; each pair's first item
				// names the target and the second supplies RGBA.
				var model = this.Faction.World_.GetFactionModel( Parameter.ObjectPath, this.Faction );
				foreach ( var c in this.Parameter.ObjectEmissionColors )
				{
					model.SetEmissionColor( c.Item1, new umw.Color( c.Item2.R, c.Item2.G, c.Item2.B, c.Item2.A ) );
				}
			}
			else if ( Parameter.ObjectPath != string.Empty )
				throw new LoadException( "{0} : {1} が見つかりません。", Faction.Name, Parameter.ObjectPath );
			//建築物モデルファイルの読み込み
			if ( !Faction.World_.LoadFactionObject( Parameter.BuildingObjectPath ) )
				if ( Parameter.BuildingObjectPath != String.Empty )
					throw new LoadException( "{0} : {1} が見つかりません。", Faction.Name, Parameter.BuildingObjectPath );
			//配置予定モデルファイルの読み込み
			if ( !Faction.World_.LoadFactionObject( Parameter.ConstructionPlannedObjectPath ) )
				if ( Parameter.ConstructionPlannedObjectPath != String.Empty )
					throw new LoadException( "{0} : {1} が見つかりません。", Faction.Name, Parameter.ConstructionPlannedObjectPath );

			Faction.World_.LoadThumbnail( Parameter.ThumbnailPath );

			// EndWith appends Current to each upgrade list, so every upgrade stage and the current
			// button get their textures loaded.
			this.ButtonParameter.Select( d => d.Value ).SelectMany( b => b.UpgradeButtonParameterList.EndWith( b.Current ) ).ForEach( b => b.Load( Utls.LoadTextureDDSorPNG ) );
			this.SelectButtonParameter.Load( Utls.LoadTextureDDSorPNG );
			//接触アニメーションのロード
			if ( !Faction.World_.ResourceContainer.LoadFactionTexture( Parameter.Animation.Path ) )
				if ( Parameter.Animation.Path != String.Empty )
					throw new LoadException( "{0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.Animation.Path );
			//建築物接触アニメーションのロード
			if ( !Faction.World_.ResourceContainer.LoadFactionTexture( Parameter.BuildingAnimation.Path ) )
				if ( Parameter.BuildingAnimation.Path != String.Empty )
					throw new LoadException( "{0} : {1} : {2} が見つかりません。", Faction.Name, Parameter.Name, Parameter.BuildingAnimation.Path );
		}

		/// <summary>
		/// Replaces the holder stored under target's key with a fresh holder built from
		/// newButtonParameter. The new holder is re-added to _buttonParameter only if it is
		/// non-local, which keeps that dictionary the non-local subset. Add throws if the new key
		/// already exists under a different button.
		/// </summary>
		public void ChangeButtonParameter( ButtonParameterHolder<IBuilding> target, ButtonParameterHolder<IBuilding> newButtonParameter )
		{
			var newParam = UserBuildingButtonParameter.GetButtonSettedParameter( newButtonParameter, this.Parameter );

			this.ButtonParameter.Remove( target.UpgradeButtonKey() );
			this.ButtonParameter.Add( newButtonParameter.UpgradeButtonKey(), new UserButtonParameterHolder<IBuilding>() { Current = newParam, UpgradeButtonParameterList = newParam.UpgradeButtonParameterList.ToList() } );

			_buttonParameter.Remove( target.UpgradeButtonKey() );
			if ( !newParam.IsLocal )
				_buttonParameter.Add( newButtonParameter.UpgradeButtonKey(), this.ButtonParameter[newButtonParameter.UpgradeButtonKey()] );
		}

		public bool GetButtonVisible( ButtonParameterHolder<IBuilding> target )
		{
			// The indexer throws KeyNotFoundException if target's key is not in ButtonParameter.
			return ButtonParameter[target.UpgradeButtonKey()].Visible;
		}

		public void SetButtonVisible( ButtonParameterHolder<IBuilding> target, bool visible )
		{
			ButtonParameter[target.UpgradeButtonKey()].Visible = visible;
		}
	}
}
