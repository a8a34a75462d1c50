/*
 * Owns the list of placed buildings. It creates each one at a pixel position worked out from a
 * lattice point and the building size, removes and destroys buildings, and draws every building in
 * turn.
 */
using System.Collections.Generic;
using umw;

namespace thrtsMapEditor.CM
{
    class BuildingManager
    {
        private Core core;
        /// <summary>
        /// This returns the live internal list typed as ICollection, so changes callers make reach
        /// the manager.
        /// </summary>
        public ICollection<Building> Buildings { get { return buildings; } }
        private List<Building> buildings = new List<Building>();

        public BuildingManager(Core core)
        {
            this.core = core;
        }

        public Building Add(BuildingParameter parameter, int player, Point2D gridPosition) // グリッドの格子点はposition、建物の中心とは異なることに注意
        {
            // Tiles are 32 pixels, and odd sizes are shifted half a tile to a tile centre. Size 3
            // at (2,5) gives (80,176); size 2 at (2,5) gives (64,160).
            Vector2D position = new Vector2D(gridPosition.X * 32f + ((parameter.Parameter.Size % 2 == 1) ? 16f : 0f), gridPosition.Y * 32f + ((parameter.Parameter.Size % 2 == 1) ? 16f : 0f));
            var building = new Building(core, parameter, player, position);
            buildings.Add(building);
            return building;
        }

        public void Remove(Building building)
        {
            buildings.Remove(building);
            building.Destroy();
        }

        public void RemoveAll()
        {
            foreach (var building in buildings)
            {
                building.Destroy();
            }
            buildings.Clear();
        }

        /// <summary>
        /// Disabled buildings are collected first and removed afterwards, because removing from a
        /// List while enumerating it throws.
        /// </summary>
        public void RemoveDisableBuildings()
        {
            List<Building> removes = new List<Building>();
            foreach (var building in buildings)
            {
                if (!building.IsEnable())
                    removes.Add(building);
            }
            foreach (var remove in removes)
            {
                Remove(remove);
            }
        }

        public void Destroy()
        {
            RemoveAll();
        }

        public void Draw()
        {
            foreach (var building in buildings)
            {
                building.Draw();
            }
        }
    }
}
