/*
 * The collision map of the native module, written as managed code: a square world holding circle
 * and rotated-rectangle objects in the order they were added, and queries (point, line with an
 * optional thickness, circle, rotated rectangle) that test every object the attribute lets through.
 * GetHit queries fill a hit list of the objects' user data (the GCHandles the public
 * CollisionObject stores) that the proxies read back as a count and an array pointer. The map is
 * cut into 64 x 64 buckets; an object is filed in the buckets its bounding circle covers and is
 * filed again whenever it moves or changes size, so a query finds moved objects at once and Update
 * has nothing to re-index. A query tests the objects of the buckets it covers in the order they
 * were made, so its answer never depends on bucket or hash order.
 */
namespace Collision.swig {

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal enum QueryKind { Point, Line, Circle, Rectangle }

/// <summary>
/// A query shape: a point (X, Y), a line from (X, Y) to (EndX, EndY) with Radius as its thickness, a
/// circle (X, Y, Radius) or a rectangle centred at (X, Y) with half sides HalfWidth and HalfHeight
/// turned by Rotation radians.
/// </summary>
internal struct QueryShape {
  public QueryKind Kind;
  public float X, Y, EndX, EndY, Radius, HalfWidth, HalfHeight, Rotation;
}

internal static class Geometry {
  /// <summary>
  /// Turns an offset from a rectangle's centre into the rectangle's own axes.
  /// </summary>
  public static void ToLocal(float dx, float dy, float rotation, out float lx, out float ly) {
    float c = (float)Math.Cos(rotation), s = (float)Math.Sin(rotation);
    lx = dx * c + dy * s;
    ly = -dx * s + dy * c;
  }

  /// <summary>
  /// Distance from a point to a centred box, negative inside (minus the depth to the nearest side).
  /// </summary>
  public static float BoxDistance(float lx, float ly, float hx, float hy) {
    float ax = Math.Abs(lx) - hx, ay = Math.Abs(ly) - hy;
    if (ax <= 0f && ay <= 0f) return Math.Max(ax, ay);
    float ox = Math.Max(ax, 0f), oy = Math.Max(ay, 0f);
    return (float)Math.Sqrt(ox * ox + oy * oy);
  }

  public static float SegmentPointDistance(float ax, float ay, float bx, float by, float px, float py) {
    float dx = bx - ax, dy = by - ay;
    float lengthSquared = dx * dx + dy * dy;
    float t = lengthSquared > 0f ? ((px - ax) * dx + (py - ay) * dy) / lengthSquared : 0f;
    t = Math.Max(0f, Math.Min(1f, t));
    float cx = ax + dx * t - px, cy = ay + dy * t - py;
    return (float)Math.Sqrt(cx * cx + cy * cy);
  }

  /// <summary>
  /// Distance from a segment (in the box's axes) to a centred box; negative when it runs through
  /// the inside.
  /// </summary>
  public static float SegmentBoxDistance(float ax, float ay, float bx, float by, float hx, float hy) {
    float t0 = 0f, t1 = 1f;
    if (Clip(-(bx - ax), ax + hx, ref t0, ref t1) && Clip(bx - ax, hx - ax, ref t0, ref t1)
        && Clip(-(by - ay), ay + hy, ref t0, ref t1) && Clip(by - ay, hy - ay, ref t0, ref t1)) {
      float tm = (t0 + t1) * 0.5f;
      return Math.Min(0f, BoxDistance(ax + (bx - ax) * tm, ay + (by - ay) * tm, hx, hy));
    }
    float d = Math.Min(BoxDistance(ax, ay, hx, hy), BoxDistance(bx, by, hx, hy));
    d = Math.Min(d, SegmentPointDistance(ax, ay, bx, by, hx, hy));
    d = Math.Min(d, SegmentPointDistance(ax, ay, bx, by, -hx, hy));
    d = Math.Min(d, SegmentPointDistance(ax, ay, bx, by, hx, -hy));
    return Math.Min(d, SegmentPointDistance(ax, ay, bx, by, -hx, -hy));
  }

  private static bool Clip(float p, float q, ref float t0, ref float t1) {
    if (p == 0f) return q >= 0f;
    float r = q / p;
    if (p < 0f) { if (r > t1) return false; if (r > t0) t0 = r; }
    else { if (r < t0) return false; if (r < t1) t1 = r; }
    return true;
  }

  /// <summary>
  /// Separating-axis test of two rotated rectangles; touching sides do not overlap.
  /// </summary>
  public static bool RectanglesOverlap(float x1, float y1, float hx1, float hy1, float rotation1, float x2, float y2, float hx2, float hy2, float rotation2) {
    float c1 = (float)Math.Cos(rotation1), s1 = (float)Math.Sin(rotation1);
    float c2 = (float)Math.Cos(rotation2), s2 = (float)Math.Sin(rotation2);
    float dx = x2 - x1, dy = y2 - y1;
    return AxisOverlaps(c1, s1, dx, dy, hx1, hy1, c1, s1, hx2, hy2, c2, s2)
        && AxisOverlaps(-s1, c1, dx, dy, hx1, hy1, c1, s1, hx2, hy2, c2, s2)
        && AxisOverlaps(c2, s2, dx, dy, hx1, hy1, c1, s1, hx2, hy2, c2, s2)
        && AxisOverlaps(-s2, c2, dx, dy, hx1, hy1, c1, s1, hx2, hy2, c2, s2);
  }

  private static bool AxisOverlaps(float axisX, float axisY, float dx, float dy, float hx1, float hy1, float c1, float s1, float hx2, float hy2, float c2, float s2) {
    float r1 = hx1 * Math.Abs(c1 * axisX + s1 * axisY) + hy1 * Math.Abs(-s1 * axisX + c1 * axisY);
    float r2 = hx2 * Math.Abs(c2 * axisX + s2 * axisY) + hy2 * Math.Abs(-s2 * axisX + c2 * axisY);
    return Math.Abs(dx * axisX + dy * axisY) < r1 + r2;
  }
}

internal class NativeCollisionObject {
  private static int serials;

  public NativeCollisionMap Map;
  public ObjectType Type;
  public IntPtr Self;
  /// <summary>The order objects were made in, the order queries test them in.</summary>
  public readonly int Serial;
  /// <summary>The buckets the object is filed in (x0, y0, x1, y1), and the last query that met it.</summary>
  public int BucketX0, BucketY0, BucketX1 = -1, BucketY1 = -1, QueryStamp;
  private float x, y, radius, width, height, rotation;
  public bool Hit;
  public int Team = (int)eTeam.TeamAll, TeamMask = (int)eTeam.TeamAll;
  public ushort TypeGroup, TypeMask;
  public uint Group;
  public IntPtr UserData, UserData2;
  /// <summary>The path-finding object or obstacle this circle belongs to, if any.</summary>
  public NativePathFindingObject Agent;
  public NativeObstacleObject Obstacle;

  public NativeCollisionObject(NativeCollisionMap map, ObjectType type, ushort typeGroup, ushort typeMask) {
    Type = type;
    TypeGroup = typeGroup;
    TypeMask = typeMask;
    Serial = System.Threading.Interlocked.Increment(ref serials);
    Self = NativeHandles.Add(this);
    if (map != null) map.Add(this);
  }

  public float X { get { return x; } set { x = value; Refile(); } }
  public float Y { get { return y; } set { y = value; Refile(); } }
  public float Radius { get { return radius; } set { radius = value; Refile(); } }
  public float Width { get { return width; } set { width = value; Refile(); } }
  public float Height { get { return height; } set { height = value; Refile(); } }
  public float Rotation { get { return rotation; } set { rotation = value; } }

  private void Refile() {
    if (Map != null) Map.File(this);
  }

  /// <summary>
  /// The radius of a circle around the position that holds the whole object.
  /// </summary>
  public float BoundingRadius {
    get { return Type == ObjectType.Circle ? Radius : (float)Math.Sqrt(Width * Width + Height * Height) * 0.5f; }
  }

  /// <summary>
  /// Distance from a point to the object's outline, negative inside.
  /// </summary>
  public float SignedDistance(float px, float py) {
    if (Type == ObjectType.Circle) {
      float dx = px - X, dy = py - Y;
      return (float)Math.Sqrt(dx * dx + dy * dy) - Radius;
    }
    float lx, ly;
    Geometry.ToLocal(px - X, py - Y, Rotation, out lx, out ly);
    return Geometry.BoxDistance(lx, ly, Width * 0.5f, Height * 0.5f);
  }

  /// <summary>
  /// The type test needs both directions (the query's group in the object's mask and the object's
  /// group in the query's mask), the team test likewise; a non-zero group leaves out objects of the
  /// same group; Exception and ExceptionSelf leave out those objects.
  /// </summary>
  public bool Matches(ref CollisionObjectAttribute attribute) {
    if (!Hit) return false;
    if (attribute.Exception != IntPtr.Zero && attribute.Exception == Self) return false;
    if (attribute.ExceptionSelf != IntPtr.Zero && attribute.ExceptionSelf == Self) return false;
    if ((attribute.TypeGroup & TypeMask) == 0 || (TypeGroup & attribute.TypeMask) == 0) return false;
    if (((int)attribute.Team & TeamMask) == 0 || (Team & (int)attribute.TeamMask) == 0) return false;
    if (attribute.Group != 0 && attribute.Group == Group) return false;
    return true;
  }

  public bool Overlaps(ref QueryShape query) {
    switch (query.Kind) {
      case QueryKind.Point:
        return SignedDistance(query.X, query.Y) < 0f;
      case QueryKind.Circle:
        return SignedDistance(query.X, query.Y) < query.Radius;
      case QueryKind.Line:
        if (Type == ObjectType.Circle) {
          return Geometry.SegmentPointDistance(query.X, query.Y, query.EndX, query.EndY, X, Y) < Radius + query.Radius;
        } else {
          float ax, ay, bx, by;
          Geometry.ToLocal(query.X - X, query.Y - Y, Rotation, out ax, out ay);
          Geometry.ToLocal(query.EndX - X, query.EndY - Y, Rotation, out bx, out by);
          return Geometry.SegmentBoxDistance(ax, ay, bx, by, Width * 0.5f, Height * 0.5f) < query.Radius;
        }
      default:
        if (Type == ObjectType.Circle) {
          float lx, ly;
          Geometry.ToLocal(X - query.X, Y - query.Y, query.Rotation, out lx, out ly);
          return Geometry.BoxDistance(lx, ly, query.HalfWidth, query.HalfHeight) < Radius;
        }
        return Geometry.RectanglesOverlap(X, Y, Width * 0.5f, Height * 0.5f, Rotation, query.X, query.Y, query.HalfWidth, query.HalfHeight, query.Rotation);
    }
  }

  public void Delete() {
    if (Map != null) Map.Remove(this);
  }
}

internal class NativeCollisionMap {
  private const int BucketCount = 64;

  public readonly float SideLength;
  public readonly byte LayerCount;
  public IntPtr Self;
  public readonly List<NativeCollisionObject> Objects = new List<NativeCollisionObject>();
  private readonly float bucketLength;
  private readonly List<NativeCollisionObject>[] buckets = new List<NativeCollisionObject>[BucketCount * BucketCount];
  private readonly List<NativeCollisionObject> hits = new List<NativeCollisionObject>();
  private readonly NativeBuffer hitBuffer = new NativeBuffer(IntPtr.Size * 64);
  private int queryStamp;

  public NativeCollisionMap(float sideLength, byte layerCount) {
    SideLength = sideLength;
    LayerCount = layerCount;
    bucketLength = Math.Max(sideLength, 1f) / BucketCount;
    for (int i = 0; i < buckets.Length; i++) buckets[i] = new List<NativeCollisionObject>();
    Self = NativeHandles.Add(this);
  }

  public bool Add(NativeCollisionObject value) {
    if (value == null || value.Map == this) return false;
    if (value.Map != null) value.Map.Remove(value);
    value.Map = this;
    Objects.Add(value);
    File(value);
    return true;
  }

  public bool Remove(NativeCollisionObject value) {
    if (value == null || value.Map != this) return false;
    Objects.Remove(value);
    Unfile(value);
    value.Map = null;
    return true;
  }

  public bool Clear() {
    foreach (var value in Objects) {
      Unfile(value);
      value.Map = null;
    }
    Objects.Clear();
    return true;
  }

  private int Bucket(float position) {
    return Math.Max(0, Math.Min(BucketCount - 1, (int)Math.Floor(position / bucketLength)));
  }

  /// <summary>
  /// Files the object in the buckets its bounding circle covers (those at the edge hold what lies
  /// off the map).
  /// </summary>
  public void File(NativeCollisionObject value) {
    float reach = value.BoundingRadius;
    int x0 = Bucket(value.X - reach), y0 = Bucket(value.Y - reach), x1 = Bucket(value.X + reach), y1 = Bucket(value.Y + reach);
    if (x0 == value.BucketX0 && y0 == value.BucketY0 && x1 == value.BucketX1 && y1 == value.BucketY1) return;
    Unfile(value);
    value.BucketX0 = x0; value.BucketY0 = y0; value.BucketX1 = x1; value.BucketY1 = y1;
    for (int by = y0; by <= y1; by++) {
      for (int bx = x0; bx <= x1; bx++) buckets[by * BucketCount + bx].Add(value);
    }
  }

  private void Unfile(NativeCollisionObject value) {
    for (int by = value.BucketY0; by <= value.BucketY1; by++) {
      for (int bx = value.BucketX0; bx <= value.BucketX1; bx++) buckets[by * BucketCount + bx].Remove(value);
    }
    value.BucketX1 = value.BucketY1 = -1;
  }

  /// <summary>
  /// The objects filed in the buckets that the box (x0, y0)-(x1, y1) covers, in the order they
  /// were made.
  /// </summary>
  public void Candidates(float x0, float y0, float x1, float y1, List<NativeCollisionObject> result) {
    result.Clear();
    queryStamp++;
    int bx0 = Bucket(x0), by0 = Bucket(y0), bx1 = Bucket(x1), by1 = Bucket(y1);
    for (int by = by0; by <= by1; by++) {
      for (int bx = bx0; bx <= bx1; bx++) {
        foreach (var value in buckets[by * BucketCount + bx]) {
          if (value.QueryStamp == queryStamp) continue;
          value.QueryStamp = queryStamp;
          result.Add(value);
        }
      }
    }
    result.Sort((a, b) => a.Serial.CompareTo(b.Serial));
  }

  private void Candidates(ref QueryShape query, List<NativeCollisionObject> result) {
    float reach, x0, y0, x1, y1;
    switch (query.Kind) {
      case QueryKind.Line:
        reach = query.Radius;
        x0 = Math.Min(query.X, query.EndX); x1 = Math.Max(query.X, query.EndX);
        y0 = Math.Min(query.Y, query.EndY); y1 = Math.Max(query.Y, query.EndY);
        break;
      case QueryKind.Rectangle:
        reach = (float)Math.Sqrt(query.HalfWidth * query.HalfWidth + query.HalfHeight * query.HalfHeight);
        x0 = x1 = query.X; y0 = y1 = query.Y;
        break;
      default:
        reach = query.Radius;
        x0 = x1 = query.X; y0 = y1 = query.Y;
        break;
    }
    Candidates(x0 - reach, y0 - reach, x1 + reach, y1 + reach, result);
  }

  private readonly List<NativeCollisionObject> candidates = new List<NativeCollisionObject>();

  public bool IsHit(ref QueryShape query, ref CollisionObjectAttribute attribute) {
    Candidates(ref query, candidates);
    foreach (var value in candidates) {
      if (value.Matches(ref attribute) && value.Overlaps(ref query)) return true;
    }
    return false;
  }

  public void GetHit(ref QueryShape query, ref CollisionObjectAttribute attribute) {
    hits.Clear();
    Candidates(ref query, candidates);
    foreach (var value in candidates) {
      if (value.Matches(ref attribute) && value.Overlaps(ref query)) hits.Add(value);
    }
    hitBuffer.Ensure(hits.Count * IntPtr.Size);
    for (int i = 0; i < hits.Count; i++) {
      Marshal.WriteIntPtr(hitBuffer.Pointer, i * IntPtr.Size, hits[i].UserData);
    }
  }

  public int HitCount { get { return hits.Count; } }

  public IntPtr HitUserDataPointer { get { return hitBuffer.Pointer; } }

  public void Delete() {
    Clear();
    hitBuffer.Free();
  }
}

}
