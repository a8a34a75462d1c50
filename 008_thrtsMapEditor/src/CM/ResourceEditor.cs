/*
 * Lets the user place and select resource deposits by mouse, depending on the active tab.
 * SetEvents must be called after SelectedTab changes. It installs mouse-down and mouse-up
 * subscriptions on core that share core.OnEventFlag, so one left press produces one action. In the
 * Add tab a press on the terrain adds the selected resource at the clicked lattice point and at
 * every symmetric point from Utls. In the Edit tab a press replaces SelectedResourceInEditTab with
 * the resources under the cursor, which DeleteSelectedResources then removes through
 * core.ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using umw;
using UMWExtensionMethod;

namespace thrtsMapEditor.CM
{
  internal class ResourceEditor : PropertyChangedClass
  {
    // --------------------------------------------------

    public enum Tab
    {
       Add
      ,Edit
    }
    /// <summary>
    /// Only SetEvents reads this, so changing it has no effect until SetEvents runs again.
    /// </summary>
    public Tab SelectedTab
    {
      get;
      set;
    }

    // --------------------------------------------------

    private ResourceParameter selectedResourceInAddTab;

    public ResourceParameter SelectedResourceInAddTab
    {
      get { return selectedResourceInAddTab; }
      set
      {
        this.selectedResourceInAddTab = value;
        this.OnPropertyChanged("SelectedResourceInAddTab");

        // Resizing the cursor square to the parameter's Size keeps the placement preview matched
        // to the footprint; a null selection leaves the cursor as it was.
        if (this.selectedResourceInAddTab != null)
        {
          this.core.Cursor.SetObjectSquare(this.selectedResourceInAddTab.Parameter.Size);
        }
      }
    }

    /// <summary>
    /// Rebuilt on every press in the Edit tab, and emptied by DeleteSelectedResources and on
    /// entering the Edit tab.
    /// </summary>
    public List<Resource> SelectedResourceInEditTab
    {
      get;
      private set;
    }

    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    public ResourceEditor(Core core)
    {
      this.core = core;

      this.SelectedResourceInEditTab = new List<Resource>();
    }

    // --------------------------------------------------

    public void DeleteSelectedResources()
    {
      // Each resource is removed from the manager and destroyed before the selection is emptied,
      // so no destroyed resource stays selected.
      this.SelectedResourceInEditTab.ForEach(d => this.core.ResourceManager.Remove(d));
      this.SelectedResourceInEditTab.Clear();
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

      if (this.selectedResourceInAddTab != null)
      {
        this.core.Cursor.SetObjectSquare(this.selectedResourceInAddTab.Parameter.Size);
      }

      // The sentinel makes the first press never equal the previous one. A later press on the same
      // screen pixel is skipped, but the flag is already set, so the mouse-up still clears it.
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

          if (this.core.MapData.Terrain != null && this.selectedResourceInAddTab != null)
          {
            var gridPos = default(Point2D);

            if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref gridPos))
            {
              // Concat puts the clicked point last; with symmetry 0 the list is empty and only one
              // resource is placed.
              var symmetryPoints = Utls.GetSymmetryPoints(this.core, gridPos);
              var points = symmetryPoints.Concat(new[] { gridPos });
              foreach (var item in points)
              {
                this.core.ResourceManager.Add(
                  this.selectedResourceInAddTab,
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

      this.core.AddResetEvent(id1);
      this.core.AddResetEvent(id2);
    }

    private void SetEventEdit()
    {
      this.SelectedResourceInEditTab.Clear();

      this.core.SetDefaultMouseMoveEvent();

      this.core.Cursor.SetPoint();

      var id1 = this.core.MouseDownObservable
          .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
          .Subscribe(d =>
          {
            this.core.OnEventFlag = true;

            if (this.core.MapData.Terrain != null)
            {
              // Clearing first means a press over empty ground leaves nothing selected.
              this.SelectedResourceInEditTab.Clear();
              var resources = this.core.CoreScene.GetObjectsOnPointBasedOnScreenPosition<Resource>(new Point2D(d.X, d.Y));
              this.SelectedResourceInEditTab.AddRange(resources);
            }
          });

      var id2 = this.core.MouseUpObservable
        .Where(d => d.Button == MouseButtons.Left && this.core.OnEventFlag)
        .Subscribe(_ =>
        {
          this.core.OnEventFlag = false;
        });

      this.core.AddResetEvent(id1);
      this.core.AddResetEvent(id2);
    }
  }
}
