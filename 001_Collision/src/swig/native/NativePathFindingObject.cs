/*
 * The path-finding object (a moving unit) of the native module, written as managed code. It moves
 * its circle on the collision map: a Move order (to a point, an obstacle or another unit, within a
 * radius range) or a formation move (a point plus an offset) gets a long path from the grid map
 * (A* to the cells near the target, straightened where the line between points stays on free
 * cells), and each Update steps Velocity along it. A step that would run into another object the
 * circle's own filter hits is shortened, then turned aside by growing angles; an idle unit in the
 * way is pushed (straight on or to a side); ThroughOthers lets it pass other units. The order ends
 * (state Idle) when the gap to the target lies in the radius range, when the remaining time runs
 * out, or when the unit makes no way for a while (longer while other units hold it back). Everything runs on the caller's thread in a fixed order.
 */
namespace Collision.swig {

using System;
using System.Collections.Generic;

internal class NativePathFindingObject {
  private enum Order { None, Point, Obstacle, Agent }

  /// <summary>Cosine and sine of the turns a blocked step tries, left before right.</summary>
  private static readonly float[] turnCos = { 0.9238795f, 0.9238795f, 0.7071068f, 0.7071068f, 0.3826834f, 0.3826834f, 0f, 0f };
  private static readonly float[] turnSin = { 0.3826834f, -0.3826834f, 0.7071068f, -0.7071068f, 0.9238795f, -0.9238795f, 1f, -1f };
  private const int StuckLimit = 30;
  private const int SearchLimit = 16384;

  public NativeGridMap Grid;
  public NativeCollisionMap Map;
  public NativeCollisionObject Circle;
  public IntPtr Self;
  public readonly int Size;
  public ushort StayedGroup;
  public bool Jump, ThroughOthers, IsShortPathPerfect = true, IsLongPathExhausted = true, IsDisposed;
  public float Velocity, Angle;
  public int TeamIndex, State, TimeAfterPathFinding, PathNow, PathCount;
  public int LongPathPointNow { get { return PathNow; } set { PathNow = value; } }
  public int LongPathPointCount { get { return PathCount; } set { PathCount = value; } }

  private Order order;
  private float targetX, targetY, offsetX, offsetY, radiusMin, radiusMax;
  private NativeObstacleObject targetObstacle;
  private NativePathFindingObject targetAgent;
  private bool usingShort, pathRequested;
  private int remainingTime, stuckTime;
  /// <summary>The last step was held back by another unit (that waits longer before giving up).</summary>
  private bool blockedByMoving;
  private float pathGoalX, pathGoalY;
  private readonly List<float> path = new List<float>();
  private readonly List<int> cells = new List<int>();
  private readonly List<int> starts = new List<int>();
  private readonly List<NativeCollisionObject> near = new List<NativeCollisionObject>();

  public NativePathFindingObject(NativeGridMap grid, NativeCollisionMap map, NativeCollisionObject circle, int size, float radius, ushort typeGroup, ushort typeMask, ushort stayedGroup) {
    Grid = grid;
    Map = map;
    Circle = circle;
    Size = size;
    StayedGroup = stayedGroup;
    if (circle != null) {
      circle.Agent = this;
      circle.Radius = radius;
      circle.TypeGroup = typeGroup;
      circle.TypeMask = typeMask;
    }
    Self = NativeHandles.Add(this);
  }

  public float X { get { return Circle.X; } set { Circle.X = value; } }
  public float Y { get { return Circle.Y; } set { Circle.Y = value; } }

  /// <summary>
  /// The team index used on the grid follows MyTeam when it names one team.
  /// </summary>
  public int MyTeam {
    get { return Circle.Team; }
    set {
      Circle.Team = value;
      for (int i = 0; i < 8; i++) {
        if (value == 1 << i) TeamIndex = i;
      }
    }
  }

  public void Move(float x, float y, float min, float max, bool isShort, int time) {
    Begin(Order.Point, min, max, isShort, time);
    targetX = x;
    targetY = y;
  }

  public void Move(NativeObstacleObject target, float min, float max, bool isShort, int time) {
    if (target == null || target.IsDisposed) { Stop(); return; }
    Begin(Order.Obstacle, min, max, isShort, time);
    targetObstacle = target;
  }

  public void Move(NativePathFindingObject target, float min, float max, bool isShort, int time) {
    if (target == null || target == this) { Stop(); return; }
    Begin(Order.Agent, min, max, isShort, time);
    targetAgent = target;
  }

  /// <summary>
  /// A formation move: the unit's place is (x, y) plus its offset, or (x, y) itself where that
  /// place is off the map or on a blocked cell.
  /// </summary>
  public void MoveWithOffset(float x, float y, float ox, float oy, int time) {
    Begin(Order.Point, 0f, 0f, false, time);
    offsetX = ox;
    offsetY = oy;
    targetX = x + ox;
    targetY = y + oy;
    if (Grid != null) {
      int cx = Grid.CellOf(targetX), cy = Grid.CellOf(targetY);
      if (!Grid.Inside(cx, cy) || !CellFree(cy * Grid.Width + cx)) {
        targetX = x;
        targetY = y;
      }
    }
  }

  private void Begin(Order kind, float min, float max, bool isShort, int time) {
    order = kind;
    radiusMin = min;
    radiusMax = max;
    usingShort = isShort;
    remainingTime = time;
    targetObstacle = null;
    targetAgent = null;
    offsetX = offsetY = 0f;
    stuckTime = 0;
    pathRequested = true;
    State = (int)PathFindingObjectState.Moving;
  }

  public void Stop() {
    State = (int)PathFindingObjectState.Idle;
    pathRequested = false;
    stuckTime = 0;
  }

  /// <summary>
  /// Stops and lets go of the order and its target.
  /// </summary>
  public void Free() {
    Stop();
    order = Order.None;
    targetObstacle = null;
    targetAgent = null;
    path.Clear();
    PathNow = PathCount = 0;
    IsLongPathExhausted = true;
  }

  /// <summary>
  /// Takes the unit off the collision map (nothing hits it any more) and frees it.
  /// </summary>
  public void Remove() {
    Free();
    if (Map != null) Map.Remove(Circle);
  }

  public void Dispose() {
    Free();
    IsDisposed = true;
    if (Circle != null) Circle.Agent = null;
  }

  private bool CellFree(int cell) {
    return (Grid.Layer(Jump).Block[cell] & NativeGridMap.TeamBit(TeamIndex)) == 0;
  }

  /// <summary>
  /// The gap from the unit to its target: centre to point for a point, edge to edge for an
  /// obstacle's footprint or another unit.
  /// </summary>
  private float Gap(float x, float y) {
    switch (order) {
      case Order.Obstacle:
        return Geometry.BoxDistance(x - targetObstacle.X, y - targetObstacle.Y, targetObstacle.Width * 0.5f, targetObstacle.Height * 0.5f) - Circle.Radius;
      case Order.Agent: {
        float dx = x - targetAgent.X, dy = y - targetAgent.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy) - Circle.Radius - targetAgent.Circle.Radius;
      }
      default: {
        float dx = x - targetX, dy = y - targetY;
        return (float)Math.Sqrt(dx * dx + dy * dy);
      }
    }
  }

  private void TargetCentre(out float x, out float y) {
    switch (order) {
      case Order.Obstacle: x = targetObstacle.X; y = targetObstacle.Y; break;
      case Order.Agent: x = targetAgent.X; y = targetAgent.Y; break;
      default: x = targetX; y = targetY; break;
    }
  }

  public void UpdatePath() {
    if (!pathRequested || State == (int)PathFindingObjectState.Idle) return;
    pathRequested = false;
    TimeAfterPathFinding = 0;
    path.Clear();
    PathNow = 0;
    float tx, ty;
    TargetCentre(out tx, out ty);
    pathGoalX = tx;
    pathGoalY = ty;
    if (!usingShort && Grid != null) FindLongPath(tx, ty);
    PathCount = path.Count / 2;
    IsLongPathExhausted = PathCount == 0;
  }

  /// <summary>
  /// A* from the unit's cell to a free cell from which the target lies within reach (radiusMax plus
  /// half a cell); when none is reached within the search limit, to the nearest cell reached. The
  /// cells are then straightened: each kept point is the farthest one still seen on free cells.
  /// </summary>
  private void FindLongPath(float tx, float ty) {
    int width = Grid.Width;
    int sx = Grid.CellOf(X), sy = Grid.CellOf(Y);
    if (!Grid.Inside(sx, sy)) return;
    starts.Clear();
    starts.Add(sy * width + sx);
    float reach = radiusMax + Grid.GridLength * 0.5f;
    float targetExtent = order == Order.Obstacle ? (targetObstacle.Width + targetObstacle.Height) * 0.5f : order == Order.Agent ? targetAgent.Circle.Radius : 0f;
    int goalCell;
    var result = Grid.Search.Run(starts, Grid.Layer(Jump).Block, NativeGridMap.TeamBit(TeamIndex), null, cell => CellFree(cell) && Gap(Grid.CellCentre(cell % width), Grid.CellCentre(cell / width)) <= reach,
        Grid.CellOf(tx), Grid.CellOf(ty), SearchLimit, out goalCell, 14 * (int)(reach / Grid.GridLength + targetExtent / Grid.GridLength + 2f));
    int end = result == PathFindingResultType.Found ? goalCell : Grid.Search.BestCell;
    if (end < 0 || end == starts[0]) return;
    Grid.Search.Trace(end, cells);
    float fromX = X, fromY = Y;
    int i = 1;
    while (i < cells.Count) {
      int farthest = i;
      for (int j = cells.Count - 1; j > i; j--) {
        if (LineFree(fromX, fromY, Grid.CellCentre(cells[j] % width), Grid.CellCentre(cells[j] / width))) { farthest = j; break; }
      }
      fromX = Grid.CellCentre(cells[farthest] % width);
      fromY = Grid.CellCentre(cells[farthest] / width);
      path.Add(fromX);
      path.Add(fromY);
      i = farthest + 1;
    }
  }

  /// <summary>
  /// Whether every cell the line crosses is free (the first one aside).
  /// </summary>
  private bool LineFree(float x0, float y0, float x1, float y1) {
    float length = Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
    int steps = (int)(length / (Grid.GridLength * 0.25f)) + 1;
    int first = Grid.CellOf(y0) * Grid.Width + Grid.CellOf(x0);
    for (int i = 1; i <= steps; i++) {
      float x = x0 + (x1 - x0) * i / steps, y = y0 + (y1 - y0) * i / steps;
      int cx = Grid.CellOf(x), cy = Grid.CellOf(y);
      if (!Grid.Inside(cx, cy)) return false;
      int cell = cy * Grid.Width + cx;
      if (cell != first && !CellFree(cell)) return false;
    }
    return true;
  }

  public void Update() {
    if (State == (int)PathFindingObjectState.Idle || order == Order.None) return;
    if ((order == Order.Obstacle && targetObstacle.IsDisposed) || (order == Order.Agent && targetAgent.IsDisposed)) { Free(); return; }
    if (remainingTime > 0 && --remainingTime == 0) { Stop(); return; }
    if (order == Order.Agent && TimeAfterPathFinding > 15 && Grid != null) {
      float dx = targetAgent.X - pathGoalX, dy = targetAgent.Y - pathGoalY;
      if (dx * dx + dy * dy > 4f * Grid.GridLength * Grid.GridLength) pathRequested = true;
    }
    UpdatePath();
    TimeAfterPathFinding++;
    float gap = Gap(X, Y);
    if (gap <= radiusMax && gap >= radiusMin) { Stop(); return; }

    float nextX, nextY;
    bool last = PathNow >= PathCount;
    while (!last) {
      nextX = path[PathNow * 2];
      nextY = path[PathNow * 2 + 1];
      float dx = nextX - X, dy = nextY - Y;
      if (dx * dx + dy * dy > Velocity * Velocity * 0.25f) break;
      PathNow++;
      last = PathNow >= PathCount;
    }
    IsLongPathExhausted = last;
    if (!last) {
      nextX = path[PathNow * 2];
      nextY = path[PathNow * 2 + 1];
    } else if (gap < radiusMin) {
      float cx, cy;
      TargetCentre(out cx, out cy);
      nextX = X + (X - cx);
      nextY = Y + (Y - cy);
    } else {
      TargetCentre(out nextX, out nextY);
    }

    float ddx = nextX - X, ddy = nextY - Y;
    float distance = (float)Math.Sqrt(ddx * ddx + ddy * ddy);
    if (distance <= 0f) { Stop(); return; }
    float step = Math.Min(Velocity, distance);
    if (last && order == Order.Point && gap > radiusMax) step = Math.Min(step, gap - radiusMax + 0.01f);
    float ux = ddx / distance, uy = ddy / distance;
    float beforeX = X, beforeY = Y;
    Steer(ux, uy, step);
    float movedX = X - beforeX, movedY = Y - beforeY;
    if (movedX * movedX + movedY * movedY > 0f) Angle = (float)Math.Atan2(movedY, movedX);
    if (movedX * movedX + movedY * movedY < step * step * 0.01f) {
      stuckTime++;
      if (stuckTime == StuckLimit / 2) pathRequested = true;
      if (stuckTime >= (blockedByMoving ? StuckLimit * 8 : StuckLimit)) Stop();
    } else {
      stuckTime = 0;
    }
  }

  /// <summary>
  /// Takes the straight step if free; else pushes an idle unit in the way and tries again; else the
  /// longest free part of it; else the first free turn.
  /// </summary>
  private void Steer(float ux, float uy, float step) {
    NativeCollisionObject blocker;
    IsShortPathPerfect = true;
    blockedByMoving = false;
    if (TryStep(ux * step, uy * step, out blocker)) return;
    if (blocker != null && blocker.Agent != null && blocker.Agent != this && blocker.Agent.State == (int)PathFindingObjectState.Idle) {
      var idle = blocker.Agent;
      if (idle.Shove(ux * step, uy * step, 2, true) || idle.Shove(-uy * step, ux * step, 2, true) || idle.Shove(uy * step, -ux * step, 2, true)) {
        if (TryStep(ux * step, uy * step, out blocker)) return;
      }
    }
    blockedByMoving = blocker != null && blocker.Agent != null && blocker.Agent != this;
    IsShortPathPerfect = false;
    float low = 0f, high = step;
    for (int i = 0; i < 5; i++) {
      float middle = (low + high) * 0.5f;
      if (Blocked(X + ux * middle, Y + uy * middle) == null) low = middle; else high = middle;
    }
    if (low >= step * 0.1f) {
      X += ux * low;
      Y += uy * low;
      return;
    }
    for (int i = 0; i < turnCos.Length; i++) {
      float vx = ux * turnCos[i] - uy * turnSin[i], vy = ux * turnSin[i] + uy * turnCos[i];
      if (TryStep(vx * step, vy * step, out blocker)) return;
    }
  }

  private bool TryStep(float vx, float vy, out NativeCollisionObject blocker) {
    blocker = Blocked(X + vx, Y + vy);
    if (blocker != null) return false;
    X += vx;
    Y += vy;
    return true;
  }

  /// <summary>
  /// Moves by (vx, vy) when free; with push, units in the way are first moved the same way
  /// (without pushing further).
  /// </summary>
  public bool TryMove(float vx, float vy, bool push) {
    return Shove(vx, vy, push ? 1 : 0, false);
  }

  /// <summary>
  /// Moves by (vx, vy), first moving the units in the way the same way, they in turn moving theirs,
  /// down to depth levels (only idle ones when onlyIdle).
  /// </summary>
  private bool Shove(float vx, float vy, int depth, bool onlyIdle) {
    NativeCollisionObject blocker;
    if (TryStep(vx, vy, out blocker)) return true;
    if (depth == 0 || Map == null) return false;
    bool pushed = false;
    var attribute = Attribute();
    var query = new QueryShape { Kind = QueryKind.Circle, X = X + vx, Y = Y + vy, Radius = Circle.Radius };
    var near = new List<NativeCollisionObject>();
    Map.Candidates(query.X - query.Radius, query.Y - query.Radius, query.X + query.Radius, query.Y + query.Radius, near);
    foreach (var other in near) {
      if (other == Circle || other.Agent == null || !other.Matches(ref attribute) || !other.Overlaps(ref query)) continue;
      if (onlyIdle && other.Agent.State != (int)PathFindingObjectState.Idle) continue;
      pushed |= other.Agent.Shove(vx, vy, depth - 1, onlyIdle);
    }
    return pushed && TryStep(vx, vy, out blocker);
  }

  private CollisionObjectAttribute Attribute() {
    return new CollisionObjectAttribute(Circle.TypeGroup, Circle.TypeMask, (Team)Circle.Team, (Team)Circle.TeamMask, Circle.Group, Circle.Self);
  }

  /// <summary>
  /// The first object (in the order made) that the circle at (x, y) would run into, or null. An object
  /// already overlapped does not hold the circle back from moving out of it; a blocked cell of the
  /// grid (other than the one the unit stands on) holds it back like an object (the circle itself
  /// is returned); so does the edge of the map.
  /// </summary>
  private NativeCollisionObject Blocked(float x, float y) {
    if (Map == null || Circle == null) return null;
    float radius = Circle.Radius;
    if (x < 0f || y < 0f || x > Map.SideLength || y > Map.SideLength) return Circle;
    if (Grid != null) {
      int cx = Grid.CellOf(x), cy = Grid.CellOf(y);
      if (!Grid.Inside(cx, cy)) return Circle;
      int cell = cy * Grid.Width + cx;
      if (cell != Grid.CellOf(Y) * Grid.Width + Grid.CellOf(X) && !CellFree(cell)) return Circle;
    }
    var attribute = Attribute();
    Map.Candidates(Math.Min(x, X) - radius, Math.Min(y, Y) - radius, Math.Max(x, X) + radius, Math.Max(y, Y) + radius, near);
    foreach (var other in near) {
      if (other == Circle || !other.Matches(ref attribute)) continue;
      if (ThroughOthers && other.Agent != null) continue;
      float reach = radius + other.BoundingRadius;
      if (Math.Abs(other.X - x) >= reach || Math.Abs(other.Y - y) >= reach) continue;
      float after = other.SignedDistance(x, y);
      if (after >= radius) continue;
      float before = other.SignedDistance(X, Y);
      if (before < radius && after >= before) continue;
      return other;
    }
    return null;
  }
}

}
