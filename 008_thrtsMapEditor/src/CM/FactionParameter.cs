/*
 * Wraps a faction definition and builds its unit and building parameter lists lazily on first
 * access, then keeps them. A null definition gives empty lists and the label Open.
 */
using System.Collections.Generic;
using System.Linq;

namespace thrtsMapEditor.CM
{
	class FactionParameter
	{
		UnitParameter[] units;
		BuildingParameter[] buildings;

		public thrts.FactionParameter Parameter { get; private set; }

		public UnitParameter[] Units
		{
			get
			{
				LoadUnit();
				return units;
			}
		}
		public BuildingParameter[] Buildings
		{
			get
			{
				LoadBuilding();
				return buildings;
			}
		}

		public FactionParameter( thrts.FactionParameter param )
		{
			Parameter = param;
		}

		/// <summary>
		/// Matches each unit name against the script cache by FullName and creates a fresh
		/// instance; First throws InvalidOperationException when no entry matches.
		/// </summary>
		void LoadUnit()
		{
			if( units != null ) return;

			if( Parameter == null )
			{
				units = new UnitParameter[0];
				return;
			}

			var list = new List<UnitParameter>();

			foreach( var u in Parameter.Units )
			{
				var unit = thrts.Script.Cache.UnitParameterInstance.Where( s => s.FullName == u ).First();
				var iUnit = new UnitParameter( unit.Create() );

				list.Add( iUnit );
			}

			units = list.ToArray();
		}

		/// <summary>
		/// Built the same way as units, from the faction's building names.
		/// </summary>
		void LoadBuilding()
		{
			if( buildings != null ) return;

			if(Parameter==null)
			{
				buildings = new BuildingParameter[0];
				return;
			}

			var list = new List<BuildingParameter>();

			foreach(var u in Parameter.Buildings )
			{
				var building = thrts.Script.Cache.BuildingParameterInstance.Where( s => s.FullName == u ).First();
				var iBuilding = new BuildingParameter( building.Create());

				list.Add( iBuilding );
			}

			buildings = list.ToArray();
		}

		public override string ToString()
		{
			if( Parameter == null ) return "Open";
			return Parameter.Name;
		}
	}
}
