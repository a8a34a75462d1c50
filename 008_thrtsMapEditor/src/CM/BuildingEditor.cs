/*
 * Holds the state of a building editor with two tabs: Add places buildings on the map and Edit
 * picks out buildings already placed. SetEvents reads SelectedTab and subscribes left-button
 * handlers to core's mouse-down and mouse-up streams, handing both subscriptions to
 * core.AddResetEvent. The shared core.OnEventFlag ties each left-down to its matching left-up, so
 * only one press is handled at a time. The property setters raise change notifications and set the
 * core cursor to match the chosen building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using umw;

namespace thrtsMapEditor.CM
{
    class BuildingEditor : PropertyChangedClass
    {
        public enum Tab
        {
            Add,
            Edit,
        }

        private Core core;
        /// <summary>
        /// SetEvents reads this only when it runs, so changing the tab has no effect on the
        /// handlers until SetEvents is called again.
        /// </summary>
        public Tab SelectedTab { get; set; }

        #region AddTab
        /// <summary>
        /// This is an index into core.Faction.Factions and also the player number passed to
        /// BuildingManager.Add.
        /// </summary>
        private int selectedPlayerInAddTab = 0;
        public int SelectedPlayerInAddTab
        {
            get { return selectedPlayerInAddTab; }
            set
            {
                selectedPlayerInAddTab = value;
                OnPropertyChanged("SelectedPlayerInAddTab");
                // Changing the player resets the cursor even if a building is still chosen;
                // SetEventAdd sets the square again when it next runs.
                core.Cursor.Reset();
            }
        }

        private BuildingParameter selectedBuildingInAddTab;
        public BuildingParameter SelectedBuildingInAddTab
        {
            get { return selectedBuildingInAddTab; }
            set
            {
                selectedBuildingInAddTab = value;
                OnPropertyChanged("SelectedBuildingInAddTab");
                // A chosen building gives a square cursor of its Size, and null resets the cursor.
                if (SelectedBuildingInAddTab != null)
                    core.Cursor.SetObjectSquare(SelectedBuildingInAddTab.Parameter.Size);
                else
                    core.Cursor.Reset();
            }
        }
        public FactionEditor.FactionInfomation SelectedFactionInAddTab
        {
            // This follows the add-tab player index, so that index must lie within
            // core.Faction.Factions.
            get { return core.Faction.Factions[selectedPlayerInAddTab]; }
        }
        #endregion

        #region EditTab
        /// <summary>
        /// Each left click in the Edit tab replaces this list, and DeleteSelectedBuildings empties
        /// it.
        /// </summary>
        public List<Building> SelectedBuildingInEditTab { get; private set; }
        #endregion

        public BuildingEditor(Core core)
        {
            this.core = core;
            SelectedBuildingInEditTab = new List<Building>();
        }

        /// <summary>
        /// BuildingManager.Remove also destroys each building. The list is cleared only after the
        /// loop, because changing a List during foreach throws.
        /// </summary>
        public void DeleteSelectedBuildings()
        {
            foreach (var target in SelectedBuildingInEditTab)
            {
                core.BuildingManager.Remove(target);
            }
            SelectedBuildingInEditTab.Clear();
        }

        /// <summary>
        /// Only Add and Edit subscribe anything; for any other value no handlers are set.
        /// </summary>
        public void SetEvents()
        {
            switch (SelectedTab)
            {
                case Tab.Add:
                    SetEventAdd();
                    break;

                case Tab.Edit:
                    SetEventEdit();
                    break;
            }
        }

        private void SetEventAdd()
        {
            // Starting at int.MinValue means the first real click can never equal it.
            Point2D clickedPos = new Point2D(int.MinValue, int.MinValue); // 前回クリックした位置、クリック連打によって同じ場所へ配置しないようにするために使用
            core.SetDefaultMouseMoveEvent();
            if (SelectedBuildingInAddTab != null)
                core.Cursor.SetObjectSquare(SelectedBuildingInAddTab.Parameter.Size);

            // A left press counts only when no press is already in progress.
            var downEvent = core.MouseDownObservable.Where(d => d.Button == MouseButtons.Left && !core.OnEventFlag).Subscribe(d =>
            {
                // The flag is set before the duplicate check, so a repeated click is skipped but
                // still needs its mouse-up to clear the flag.
                core.OnEventFlag = true;
                Point2D newClickedPos = new Point2D(d.X, d.Y);
                if (newClickedPos == clickedPos)
                    return;
                clickedPos = newClickedPos;

                if (core.MapData.Terrain != null && SelectedBuildingInAddTab != null)
                {
                    Point2D mousePosition = new Point2D();
                    // If the screen point does not map to a tile lattice point, nothing is placed.
                    if (core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref mousePosition))
                    {
                        // One building is added for each symmetry point and then one at the
                        // clicked point itself.
                        foreach (var pos in Utls.GetSymmetryPoints(core, mousePosition).Concat(new[] { mousePosition }))
                        {
                            // 上が対称点リスト、下が中央線に重なった点
                            // 建物のタイプによってどこにおくのか判定し、配置する
                            int size = SelectedBuildingInAddTab.Parameter.Size;
                            // The half-tile offset for odd sizes is applied inside
                            // BuildingManager.Add, not here.
                            if (size % 2 == 1) // 奇数
                                core.BuildingManager.Add(SelectedBuildingInAddTab, SelectedPlayerInAddTab, pos);
                            else // 偶数底辺が格子点上のパターン
                                core.BuildingManager.Add(SelectedBuildingInAddTab, SelectedPlayerInAddTab, pos);
                        }
                    }
                }
            });
            // Only a left release during a press clears the flag, which allows the next press.
            var upEvent = core.MouseUpObservable.Where(d => d.Button == MouseButtons.Left && core.OnEventFlag).Subscribe(_ =>
            {
                core.OnEventFlag = false;
            });
            core.AddResetEvent(downEvent);
            core.AddResetEvent(upEvent);
        }

        private void SetEventEdit()
        {
            // Any selection left from an earlier Edit session is dropped.
            SelectedBuildingInEditTab.Clear();
            core.SetDefaultMouseMoveEvent();
            core.Cursor.SetPoint();
            var downEvent = core.MouseDownObservable.Where(d => d.Button == MouseButtons.Left && !core.OnEventFlag).Subscribe(d =>
            {
                core.OnEventFlag = true;
                if (core.MapData.Terrain != null)
                {
                    // Each click replaces the selection rather than adding to it; clicking empty
                    // ground leaves it empty.
                    SelectedBuildingInEditTab.Clear();
                    var objects = core.CoreScene.GetObjectsOnPointBasedOnScreenPosition<Building>(new Point2D(d.X, d.Y));
                    SelectedBuildingInEditTab.AddRange(objects);
                }
            });
            var upEvent = core.MouseUpObservable.Where(d => d.Button == MouseButtons.Left && core.OnEventFlag).Subscribe(_ =>
            {
                core.OnEventFlag = false;
            });
            core.AddResetEvent(downEvent);
            core.AddResetEvent(upEvent);
        }
    }
}
