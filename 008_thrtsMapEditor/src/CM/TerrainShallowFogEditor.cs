/*
 * Binds the shallow-fog controls to core.ShallowFogManager. Enable creates or removes the fog
 * object, and Height and Density are pushed to that object whenever it exists. SetEvents installs
 * mouse handling that adds or removes a fog block at each left press on the terrain. Every setter
 * raises PropertyChanged after applying its value.
 */
using System;
using System.Linq;
using umw;
using System.Windows.Forms;
using System.Reactive.Linq;

namespace thrtsMapEditor.CM
{
  class TerrainShallowFogEditor : PropertyChangedClass
  {
    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    private bool enable;
    private float height;
    private float density = 0.04f;
    /// <summary>
    /// The mouse-down handler treats 0 as add and any other value as remove.
    /// </summary>
    private int editMode;

    public int EditMode
    {
      get { return this.editMode; }
      set { this.editMode = value; this.OnPropertyChanged("EditMode"); }
    }
    public bool Enable
    {
      get { return this.enable; }
      set
      {
        this.enable = value;
        // SetEnable must run before ApplyValues, because ApplyValues writes only to an existing
        // fog object; enabling therefore applies the stored height and density to the new object.
        this.SetEnable(value);
        this.ApplyValues();
        this.OnPropertyChanged("Enable");
      }
    }
    public float Height
    {
      get { return this.height; }
      set
      {
        this.height = value;
        this.ApplyValues();
        this.OnPropertyChanged("Height");
      }
    }
    public float Density
    {
      get { return this.density; }
      set
      {
        this.density = value;
        this.ApplyValues();
        this.OnPropertyChanged("Density");
      }
    }

    // --------------------------------------------------

    public TerrainShallowFogEditor(Core core, TerrainEditor editor)
    {
      this.core = core;
    }

    // --------------------------------------------------

    public void SetEvents()
    {
      this.core.SetDefaultMouseMoveEvent();

      var id1 = this.core.MouseDownObservable
        .Where(d => d.Button == MouseButtons.Left && !this.core.OnEventFlag)
        .Subscribe(d =>
        {
          this.core.OnEventFlag = true;

          // Presses are ignored while Enable is false, though the flag is still set and then
          // cleared on mouse-up.
          if (this.core.MapData.Terrain != null && this.Enable)
          {
            var gridPos = default(Point2D);
            if (this.core.CoreScene.GetTileLatticePointFromScreenPosition(new Point2D(d.X, d.Y), ref gridPos))
            {
              if (this.EditMode == 0)
              {
                // The lattice point is converted back to world units because AddArea and
                // RemoveArea divide by 32 themselves.
                this.core.ShallowFogManager.AddArea(gridPos.X * 32f, gridPos.Y * 32f);
              }
              else
              {
                this.core.ShallowFogManager.RemoveArea(gridPos.X * 32f, gridPos.Y * 32f);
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

    // --------------------------------------------------

    private void ApplyValues()
    {
      // While fog is disabled the values stay in the fields, and the next Enable assignment pushes
      // them.
      if(this.core.ShallowFogManager.ShallowFog != null)
      {
        this.core.ShallowFogManager.ShallowFog.Height = this.height;
        this.core.ShallowFogManager.ShallowFog.Density = this.density;
      }
    }

    private void SetEnable(bool value)
    {
      this.core.ShallowFogManager.SetEnable(value);
    }
  }
}
