/*
 * Groups the layer, material and shallow-fog sub-editors, each built with core and this editor.
 * SetEvents is forwarded to the sub-editor matching SelectedTab, which starts as Layer. Call
 * SetEvents after changing SelectedTab to install that tab's mouse handling.
 */
using System.Reactive.Linq;
using System.Windows.Forms;
using umw;

namespace thrtsMapEditor.CM
{
  internal class TerrainEditor : PropertyChangedClass
  {
    // --------------------------------------------------

    public enum Tab
    {
      Layer,
      Material,
      ShallowFog,
    }
    public Tab SelectedTab
    {
      get;
      set;
    }

    public TerrainLayerEditor Layer
    {
      get;
      private set;
    }

    public TerrainMaterialEditor Material
    {
      get;
      private set;
    }

    public TerrainShallowFogEditor ShallowFog
    {
      get;
      private set;
    }

    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    public TerrainEditor(Core core)
    {
      this.core = core;

      this.SelectedTab = Tab.Layer;

      this.Layer = new TerrainLayerEditor(core, this);
      this.Material = new TerrainMaterialEditor(core, this);
      this.ShallowFog = new TerrainShallowFogEditor(core, this);
    }

    // --------------------------------------------------

    public void SetEvents()
    {
      // Each call installs the handlers of one sub-editor only.
      switch (this.SelectedTab)
      {
        case Tab.Layer:
          this.Layer.SetEvents();
          break;

        case Tab.Material:
          this.Material.SetEvents();
          break;

        case Tab.ShallowFog:
          this.ShallowFog.SetEvents();
          break;
      }
    }
  }
}
