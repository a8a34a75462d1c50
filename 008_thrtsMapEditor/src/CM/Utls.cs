/*
 * Computes the extra positions that mirror a placement under core.Symmetry, not including the
 * original point. Value 0 yields none, 1 the three quarter-turn rotations, 2 and 3 a reflection
 * across x or y, 4 the point reflection through the centre, and 5 all three of those. Any other
 * value throws.
 */
using System;
using umw;

namespace thrtsMapEditor.CM
{
  class Utls
  {
    public static Point2D[] GetSymmetryPoints(Core core, Point2D point)
    {
      if (core.Symmetry == 0)
      {
        return new Point2D[0];
      }

      int mapSize = core.MapData.Size;
      if (core.Symmetry == 1)
      {
        var d = new Point2D[3];
        // Each step maps (x, y) to (size - y, x); with size 100, (10,20) gives (80,10), then
        // (90,80), then (20,90).
        d[0].X = mapSize - point.Y;
        d[0].Y = point.X;

        d[1].X = mapSize - d[0].Y;
        d[1].Y = d[0].X;

        d[2].X = mapSize - d[1].Y;
        d[2].Y = d[1].X;

        return d;
      }
      else if (core.Symmetry == 2)
      {
        var d = new Point2D[1];
        d[0].X = mapSize - point.X;
        d[0].Y = point.Y;

        return d;
      }
      else if (core.Symmetry == 3)
      {
        var d = new Point2D[1];
        d[0].X = point.X;
        d[0].Y = mapSize - point.Y;

        return d;
      }
      else if (core.Symmetry == 4)
      {
        var d = new Point2D[1];
        d[0].X = mapSize - point.X;
        d[0].Y = mapSize - point.Y;

        return d;
      }
      else if (core.Symmetry == 5)
      {
        var d = new Point2D[3];
        // The order is point reflection, then x mirror, then y mirror.
        d[0].X = mapSize - point.X;
        d[0].Y = mapSize - point.Y;
        d[1].X = mapSize - point.X;
        d[1].Y = point.Y;
        d[2].X = point.X;
        d[2].Y = mapSize - point.Y;

        return d;
      }

      throw new Exception();
    }

    public static Vector2D[] GetSymmetryPoints(Core core, Vector2D pos)
    {
      if (core.Symmetry == 0)
      {
        return new Vector2D[0];
      }

      // The continuous overload reflects across (Size + 1) × 32 world units: with Size 63, x = 100
      // maps to 2048 - 100 = 1948.
      int mapSize = core.MapData.Size + 1;
      if (core.Symmetry == 1)
      {
        var d = new Vector2D[3];
        d[0].X = mapSize * 32f - pos.Y;
        d[0].Y = pos.X;

        d[1].X = mapSize * 32f - d[0].Y;
        d[1].Y = d[0].X;

        d[2].X = mapSize * 32f - d[1].Y;
        d[2].Y = d[1].X;

        return d;
      }
      else if (core.Symmetry == 2)
      {
        var d = new Vector2D[1];
        d[0].X = mapSize * 32f - pos.X;
        d[0].Y = pos.Y;

        return d;
      }
      else if (core.Symmetry == 3)
      {
        var d = new Vector2D[1];
        d[0].X = pos.X;
        d[0].Y = mapSize * 32f - pos.Y;

        return d;
      }
      else if (core.Symmetry == 4)
      {
        var d = new Vector2D[1];
        d[0].X = mapSize * 32f - pos.X;
        d[0].Y = mapSize * 32f - pos.Y;

        return d;
      }
      else if (core.Symmetry == 5)
      {
        var d = new Vector2D[3];
        d[0].X = mapSize * 32f - pos.X;
        d[0].Y = mapSize * 32f - pos.Y;
        d[1].X = mapSize * 32f - pos.X;
        d[1].Y = pos.Y;
        d[2].X = pos.X;
        d[2].Y = mapSize * 32f - pos.Y;

        return d;
      }

      throw new Exception();
    }
  }
}
