/*
 * Lets the user place and select units by mouse. In the Add tab each left press on the terrain
 * adds the selected unit for the selected player at the clicked world point and at each symmetric
 * point from Utls. In the Edit tab each press replaces SelectedUnitInEditTab with the units under
 * the cursor, and DeleteSelectedUnits removes them through core.UnitManager. Mouse-down and
 * mouse-up share core.OnEventFlag, so one press gives one action. SetEvents must be called again
 * after SelectedTab changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reactive.Linq;
using umw;
using UMWExtensionMethod;

namespace thrtsMapEditor.CM
{
  internal class UnitEditor : PropertyChangedClass
  {
    // --------------------------------------------------

    public enum Tab
    {
       Add
      ,Edit
    }
    public Tab SelectedTab
    {
      get;
      set;
    }

    // --------------------------------------------------

    private int selectedPlayerInAddTab;
    private UnitParameter selectedUnitInAddTab;

    public int SelectedPlayerInAddTab
    {
      get { return selectedPlayerInAddTab; }
      set { this.selectedPlayerInAddTab = value; this.OnPropertyChanged("SelectedPlayerInAddTab"); }
    }

    public UnitParameter SelectedUnitInAddTab
    {
      get { return selectedUnitInAddTab; }
      set { this.selectedUnitInAddTab = value; this.OnPropertyChanged("SelectedUnitInAddTab"); }
    }

    /// <summary>
    /// The selected player is the index into core.Faction.Factions, so it must be a valid index
    /// there.
    /// </summary>
    public FactionEditor.FactionInfomation SelectedFactionInAddTab
    {
      get { return this.core.Faction.Factions[this.selectedPlayerInAddTab]; }
    }

    public List<Unit> SelectedUnitInEditTab
    {
      get;
      private set;
    }

    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    public UnitEditor(Core core)
    {
      this.core = core;

      this.SelectedUnitInEditTab = new List<Unit>();
    }

    // --------------------------------------------------

    public void DeleteSelectedUnits()
    {
      // Each unit is removed from the manager and destroyed, then the list is emptied so no
      // destroyed unit stays selected.
      this.SelectedUnitInEditTab.ForEach(d => this.core.UnitManager.Remove(d));
      this.SelectedUnitInEditTab.Clear();
    }

    public void SetEvents()
    {
      switch (this.SelectedTab)
      {
        case Tab.Add:
          this.SetEventAdd();
          break;

        case Tab.Edit:
          this.SetEventEdit();
          break;
      }
    }

    private void SetEventAdd()
    {
      var clickedPos = default(Point2D);

      this.core.SetDefaultMouseMoveEvent();

      // The sentinel ensures the first press is never taken as a repeat. A later press on the same
      // screen pixel is skipped, while the mouse-up still clears the flag.
      clickedPos = new Point2D(int.MinValue, int.MinValue);

      var id1 = this.core.MouseDownObservable
        .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
        .Subscribe(d =>
        {
          this.core.OnEventFlag = true;

          var newClickedPos = new Point2D(d.X, d.Y);

          if (newClickedPos == clickedPos)
            return;

          clickedPos = newClickedPos;

          if (this.core.MapData.Terrain != null && selectedUnitInAddTab != null)
          {
            var pos = default(Vector3D);
            // Units use the exact terrain point rather than a lattice point, so the Vector2D
            // overload of GetSymmetryPoints applies; every copy gets the same player.
            if (this.core.CoreScene.GetPointFromScreenPosition(new Point2D(d.X, d.Y), ref pos))
            {
              var symmetryPoints = Utls.GetSymmetryPoints(this.core, new Vector2D(pos.X, pos.Y));
              var points = symmetryPoints.Concat(new[] { new Vector2D(pos.X, pos.Y) });
              foreach (var item in points)
              {
                this.core.UnitManager.Add(
                  selectedUnitInAddTab,
                  this.selectedPlayerInAddTab,
                  item
                );
              }
            }
          }
        });

      var id2 = this.core.MouseUpObservable
        .Where(d => d.Button == MouseButtons.Left && this.core.OnEventFlag)
        .Subscribe(_ =>
        {
          this.core.OnEventFlag = false;
        });

      // 予約
      this.core.AddResetEvent(id1);
      this.core.AddResetEvent(id2);
    }

    private void SetEventEdit()
    {
      this.SelectedUnitInEditTab.Clear();

      this.core.SetDefaultMouseMoveEvent();

      var id1 = this.core.MouseDownObservable
         .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
         .Subscribe(d =>
         {
           this.core.OnEventFlag = true;

           if (this.core.MapData.Terrain != null)
           {
             // Clearing before AddRange means a press over empty ground empties the selection.
             this.SelectedUnitInEditTab.Clear();
             var units = this.core.CoreScene.GetObjectsOnPointBasedOnScreenPosition<Unit>(new Point2D(d.X, d.Y));
             this.SelectedUnitInEditTab.AddRange(units);
           }
         });

      var id2 = this.core.MouseUpObservable
        .Where(d => d.Button == MouseButtons.Left && this.core.OnEventFlag)
        .Subscribe(_ =>
        {
          this.core.OnEventFlag = false;
        });

      // 予約
      this.core.AddResetEvent(id1);
      this.core.AddResetEvent(id2);
    }
  }
}
