/*
 * Keeps the set of shallow-fog blocks, each 16 by 16 grid cells and keyed by block indices, and
 * mirrors that set into a ShallowFogObject3D while fog is enabled. The set survives disabling, so
 * SetEnable(true) rebuilds the object's rectangles from it. Reset disables fog and empties the
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrtsMapEditor.CM
{
  class ShallowFogManager
  {
    public ShallowFogObject3D ShallowFog
    {
      get;
      private set;
    }

    private Core core;

    public HashSet<Tuple<int, int>> ShallowFogAreas = new HashSet<Tuple<int, int>>();

    public ShallowFogManager(Core core)
    {
      this.core = core;
    }

    public void AddArea(float x, float y)
    {
      // World coordinates are divided by 32 into grid cells, then by 16 into blocks: x = 1000
      // gives cell 31 and block 1, which covers world x 512 to 1024.
      int cx = (int)(x / 32f) / 16;
      int cy = (int)(y / 32f) / 16;

      var tuple = Tuple.Create(cx, cy);
      if (!this.ShallowFogAreas.Contains(tuple))
      {
        this.ShallowFogAreas.Add(tuple);
        if (this.ShallowFog != null)
        {
          this.ShallowFog.AddArea(new RectF(cx * 32f * 16, cy * 32f * 16, 16 * 32f, 16 * 32f));
        }
      }
    }

    public void RemoveArea(float x, float y)
    {
      int cx = (int)(x / 32f) / 16;
      int cy = (int)(y / 32f) / 16;

      var tuple = Tuple.Create(cx, cy);
      if (this.ShallowFogAreas.Contains(tuple))
      {
        this.ShallowFogAreas.Remove(tuple);
        if (this.ShallowFog != null)
        {
          // A single block is removed by clearing all areas and re-adding every block still in the
          // set.
          this.ShallowFog.ClearArea();
          foreach (var item in this.ShallowFogAreas)
          {
            this.ShallowFog.AddArea(new RectF(item.Item1 * 32f * 16, item.Item2 * 32f * 16, 16 * 32f, 16 * 32f));
          }
        }
      }
    }

    public void Reset()
    {
      this.SetEnable(false);
      this.ShallowFogAreas.Clear();
    }

    public bool GetEnabled()
    {
      return this.ShallowFog != null;
    }

    public void SetEnable(bool value)
    {
      if (value)
      {
        if (this.ShallowFog == null)
        {
          // CoreScene must be a Scene3D here, otherwise the cast throws InvalidCastException.
          this.ShallowFog = GraphicsManager.CreateShallowFogObject3D();
          ((Scene3D)this.core.CoreScene).AddObject(this.ShallowFog);

          var texture = this.core.MapData.ShallowFogTexture;
          this.ShallowFog.SetTexture(texture);
          this.ShallowFog.Scale = new Vector2D(512, 512);

          foreach (var item in this.ShallowFogAreas)
          {
            this.ShallowFog.AddArea(new RectF(item.Item1 * 32f * 16, item.Item2 * 32f * 16, 16 * 32f, 16 * 32f));
          }
        }
      }
      else
      {
        if (this.ShallowFog != null)
        {
          ((Scene3D)this.core.CoreScene).RemoveObject(this.ShallowFog);
          this.ShallowFog = null;
        }
      }
    }
  }
}
