/*
 * Wraps a faction parameter and, on first request, builds arrays of unit and building wrappers
 * from the names that the faction lists. Each name is matched by FullName in the script cache, and
 * the matching entry's Create result is wrapped. The array is then kept, so later reads return the
 * same objects. A faction without a parameter gives empty arrays and shows as "Open".
 */
using System.Collections.Generic;
using System.Linq;

namespace thrtsMapEditor.CM
{
    class FactionParamater
    {
        public thrts.FactionParamater Paramater { get; private set; }
        UnitParamater[] units;
        BuildingParamater[] buildings;
        public UnitParamater[] Units
        {
            // Each read runs LoadUnit, which does work only the first time.
            get
            {
                LoadUnit();
                return units;
            }
        }
        public BuildingParamater[] Buildings
        {
            get { LoadBuilding(); return buildings; }
        }
        public FactionParamater(thrts.FactionParamater param)
        {
            this.Paramater = param;
        }
        private void LoadUnit()
        {
            // A non-null array, even an empty one, means loading already ran, so lookups and
            // Create calls happen at most once.
            if (units != null)
            {
                return;
            }
            if (Paramater == null)
            {
                units = new UnitParamater[0];
                return;
            }
            var result = new List<UnitParamater>();
            foreach (var unit in Paramater.Units)
            {
                // First throws if no cached entry has this FullName. Items keep the listed order,
                // and a repeated name yields a separate created item.
                var src = thrts.Script.Cache.UnitParamaterInstance.Where(d => d.FullName == unit).First();
                var item = new UnitParamater(src.Create());
                result.Add(item);
            }
            units = result.ToArray();
        }

        private void LoadBuilding()
        {
            if (buildings != null)
            {
                return;
            }
            if (Paramater == null)
            {
                buildings = new BuildingParamater[0];
                return;
            }
            var result = new List<BuildingParamater>();
            foreach (var unit in Paramater.Buildings)
            {
                var src = thrts.Script.Cache.BuildingParamaterInstance.Where(d => d.FullName == unit).First();
                var item = new BuildingParamater(src.Create());
                result.Add(item);
            }
            buildings = result.ToArray();
        }
        public override string ToString()
        {
            // A faction with no parameter is shown as "Open" instead of a name.
            if(Paramater == null)
            {
                return "Open";
            }
            return Paramater.Name;
        }
    }
}
