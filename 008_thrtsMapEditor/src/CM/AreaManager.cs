/*
 * Stores and draws the map's placement areas: two sets of 32-unit tile cells (building-restriction
 * and keep-out) and a list of general-purpose area objects. The add and remove methods turn a
 * world X/Y position into a tile index by dividing by 32, so one cell is stored per tile no matter
 * where inside the tile the click lands. Draw reads the Core's tab state and renders only the set
 * that belongs to the active Area sub-tab. Each drawn rectangle is lifted just above the terrain
 * height sampled at its center.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using umw;
using thrts;
using Color = umw.Color;
using Vector2D = umw.Vector2D;
using Vector3D = umw.Vector3D;

namespace thrtsMapEditor.CM
{
    class AreaManager
    {
        private Core core;

        /// <summary>
        /// Each entry is a (column, row) tile index, not a world position; the HashSet keeps each
        /// tile at most once.
        /// </summary>
        public HashSet<Tuple<int, int>> BuildingRestrictionArea  { get; private set; }
        public HashSet<Tuple<int, int>> KeepoutArea              { get; private set; }
        public ObservableCollection<Area> Area                   { get; private set; }

        public AreaManager (Core core)
        {
            this.core = core;
            BuildingRestrictionArea = new HashSet<Tuple<int, int>>();
            KeepoutArea = new HashSet<Tuple<int, int>>();
            Area = new ObservableCollection<Area>(new List<Area>());
        }

        public void AddBuildingRestrictionArea(float fx, float fy)
        {
            // Dividing by 32 and casting truncates toward zero, so world (70, 100) becomes tile
            // (2, 3), and every point from 64 to 95 maps to column 2.
            var p = Tuple.Create((int)(fx / 32), (int)(fy / 32));
            if (!BuildingRestrictionArea.Contains(p))
            {
                BuildingRestrictionArea.Add(p);
            }
        }
        public void RemoveBuildingRestrictionArea(float fx, float fy)
        {
            var p = Tuple.Create((int)(fx / 32), (int)(fy / 32));
            // Removing a tile that is not in the set leaves it unchanged.
            BuildingRestrictionArea.Remove(p);
        }
        public void AddKeepoutArea(float fx, float fy)
        {
            var p = Tuple.Create((int)(fx / 32), (int)(fy / 32));
            if (!KeepoutArea.Contains(p))
            {
                KeepoutArea.Add(p);
            }
        }
        public void RemoveKeepoutArea(float fx, float fy)
        {
            var p = Tuple.Create((int)(fx / 32), (int)(fy / 32));
            KeepoutArea.Remove(p);
        }
        public void AddArea(Area area)
        {
            // Keeps each area at most once, by the Area type's equality.
            if (!Area.Contains(area))
            {
                Area.Add(area);
            }
        }
        public void RemoveArea(Area area)
        {
            Area.Remove(area);
        }
        public void RemoveAll()
        {
            KeepoutArea.Clear();
            BuildingRestrictionArea.Clear();
            Area.Clear();
        }


        public void Draw()
        {
            
            // Nothing is drawn unless the Area tab is open, and then only the set for the chosen
            // sub-tab.
            if (core.SelectedTab != Core.Tab.Area) return;
            
            if(core.Area.SelectedTab == AreaEditor.Tab.Keepout)
            {
                foreach (var p in KeepoutArea)
                {
                    var color = Color.Blue;
                    color.A = 0.7f;
                    // Turns the tile index back into the tile's center, e.g. tile (2, 3) gives
                    // (80, 112).
                    float sx = p.Item1 * 32 + 16, sy = p.Item2 * 32 + 16, h = 0;
                    core.CoreScene.GetHeight(new Vector2D(sx,sy), out h);
                    // The 32 by 32 rectangle is placed 4 units above the sampled ground so it is
                    // not hidden by the terrain.
                    core.CoreScene.DrawAreaRectangle(new Vector3D(sx, sy, h + 4), 32, 32, color);
                }
            }
            else if(core.Area.SelectedTab == AreaEditor.Tab.BuildingRestriction)
            {
                
            
                foreach (var p in BuildingRestrictionArea)
                {
                    var color = Color.Blue;
                    color.A = 0.7f;
                    float sx = p.Item1 * 32 + 16, sy = p.Item2 * 32 + 16, h = 0;
                    core.CoreScene.GetHeight(new Vector2D(sx, sy), out h);
                    core.CoreScene.DrawAreaRectangle(new Vector3D(sx, sy, h + 4), 32, 32, color);
                }
            }
            else if (core.Area.SelectedTab == AreaEditor.Tab.AllPurposeArea)
            {
                //選択中のエリア
                if (core.Area.SelectedArea != null)
                {
                    var a = core.Area.SelectedArea;
                    var rect = a as AreaRectangle;
                    if (rect != null)
                    {
                        var color = Color.Blue;
                        color.A = 0.7f;
                        // Start and End are in tile units; Start (1, 1) and End (4, 3) give
                        // corners (32, 32) and (128, 96), so a 96 by 64 rectangle centered on (80,
                        // 64).
                        var s = new Vector2D(rect.Start.X * 32, rect.Start.Y * 32);
                        var e = new Vector2D(rect.End.X * 32, rect.End.Y * 32);
                        float h = 0;
                        core.CoreScene.GetHeight(new Vector2D((s.X + e.X) / 2, (s.Y + e.Y) / 2), out h);
                        core.CoreScene.DrawAreaRectangle(new Vector3D((s.X + e.X) / 2, (s.Y + e.Y) / 2, h + 4), Math.Abs(s.X - e.X), Math.Abs(s.Y - e.Y), color);
                    }
                }
                //他のエリア
                foreach (var a in core.Area.AreaList)
                {
                    if (a != core.Area.SelectedArea)
                    {
                        var rect = a as AreaRectangle;
                        if (rect != null)
                        {
                            var color = Color.Blue;
                            // Setting R and G to 0.4 makes unselected areas look different from
                            // the plain blue of the selected one.
                            color.R = 0.4f;
                            color.G = 0.4f;
                            color.A = 0.7f;
                            var s = new Vector2D(rect.Start.X * 32, rect.Start.Y * 32);
                            var e = new Vector2D(rect.End.X * 32, rect.End.Y * 32);
                            float h = 0;
                            core.CoreScene.GetHeight(new Vector2D((s.X + e.X) / 2, (s.Y + e.Y) / 2), out h);
                            core.CoreScene.DrawAreaRectangle(new Vector3D((s.X + e.X) / 2, (s.Y + e.Y) / 2, h + 4), Math.Abs(s.X - e.X), Math.Abs(s.Y - e.Y), color);

                        }
                    }
                }
            }
            
                
        }
    }
}
