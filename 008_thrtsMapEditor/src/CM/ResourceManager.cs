/*
 * Owns the placed resource deposits. Add converts a grid position to a world position and creates
 * a Resource, Remove and RemoveAll destroy resources, and Draw draws each one in list order. The
 * constructor builds one ResourceParameter wrapper per entry of the script cache, which the editor
 * offers as choices.
 */
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrtsMapEditor.CM
{
  internal class ResourceManager
  {
    // --------------------------------------------------

    private List<Resource> resources = new List<Resource>();

    public ICollection<Resource> Resources
    {
      get
      {
        return this.resources;
      }
    }

    public ResourceParameter[] ResourceParameters
    {
      get;
      private set;
    }

    // --------------------------------------------------

    private Core core;

    // --------------------------------------------------

    public ResourceManager(Core core)
    {
      this.core = core;

      var list = new List<ResourceParameter>();
      foreach (var item in thrts.Script.Cache.ResourceParameterInstance)
      {
        list.Add(new ResourceParameter(item.Create()));
      }
      this.ResourceParameters = list.ToArray();
    }

    // --------------------------------------------------

    public Resource Add(ResourceParameter parameter, Point2D gridPosition)
    {
      // Odd sizes are centred on a cell and even sizes sit on the lattice point: for grid (3,5),
      // Size 1 gives (112,176) and Size 2 gives (96,160).
      var pos = new Vector2D(
        gridPosition.X * 32.0f + (parameter.Parameter.Size % 2 == 1 ? 16 : 0),
        gridPosition.Y * 32.0f + (parameter.Parameter.Size % 2 == 1 ? 16 : 0));

      var unit = new Resource(this.core, parameter, pos);

      this.resources.Add(unit);

      return unit;
    }

    public void Remove(Resource resource)
    {
      resources.Remove(resource);
      resource.Destroy();
    }

    public void RemoveAll()
    {
      // Every resource is destroyed before Clear, so the list is not changed while it is
      // enumerated.
      foreach (var resource in resources)
      {
        resource.Destroy();
      }
      resources.Clear();
    }

    public void Destroy()
    {
      this.RemoveAll();
    }

    // --------------------------------------------------

    public void Draw()
    {
      foreach (var item in this.resources)
      {
        item.Draw();
      }
    }
  }

  // ----------------------------------------------------------------------------------------------

  internal class ResourceParameter
  {
    public thrts.ResourceParameter Parameter
    {
      get;
      private set;
    }

    public ResourceParameter(thrts.ResourceParameter param)
    {
      this.Parameter = param;
    }

    /// <summary>
    /// Returning the parameter's Name is what list controls show for each entry.
    /// </summary>
    public override string ToString()
    {
      return this.Parameter.Name;
    }
  }
}
