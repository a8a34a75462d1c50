/*
 * The grid map of the native module, written as managed code: width x height cells of gridLength,
 * in two layers, normal (walking units) and jump (units that jump over obstacles marked Jumped).
 * Update lays the obstacle objects and hit grid objects onto the cells, with a one-cell border that
 * nothing passes: per cell the team bits that may not pass, and the same with other teams'
 * obstacles left out for the ally selector maps. DoFindPath searches a layer from a start area to an
 * end area (square, annulus, cell type or free space), bounded by maxNode; the per-team selector
 * maps label the connected regions and give a coarse route between two cells.
 */
namespace Collision.swig {

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class NativeGridLayer {
  public readonly byte[] Obstacle, Block, AllyBlock, Type;
  public readonly NativeBuffer Grids, ObstacleGrids;
  public readonly NativeSelectorMap[] Selectors = new NativeSelectorMap[8];
  public readonly NativeSelectorMap[] AllySelectors = new NativeSelectorMap[8];
  public PathFindingResultType ResultType = PathFindingResultType.NotFound;
  public int ResultCount;
  public readonly NativeBuffer Result = new NativeBuffer(8 * 64);
  public readonly NativeBuffer ResultPoints = new NativeBuffer(16 * 64);

  public NativeGridLayer(NativeGridMap grid, int layerIndex) {
    int count = grid.Width * grid.Height;
    Obstacle = new byte[count];
    Block = new byte[count];
    AllyBlock = new byte[count];
    Type = new byte[count];
    Grids = new NativeBuffer(count * 4);
    ObstacleGrids = new NativeBuffer(count);
    for (int i = 0; i < 8; i++) {
      Selectors[i] = new NativeSelectorMap(grid, this, i, false);
      AllySelectors[i] = new NativeSelectorMap(grid, this, i, true);
    }
  }
}

internal class NativeObstacleObject {
  public NativeGridMap Grid;
  public NativeCollisionObject Circle;
  public readonly int Size;
  public float Width, Height;
  public bool EnableGrid = true, IsFixed, Jumped, IsDisposed;
  public int TeamIndex = 8, PathFindingTeam;
  public IntPtr Self;

  public NativeObstacleObject(NativeGridMap grid, NativeCollisionObject circle, int size, float width, float height) {
    Grid = grid;
    Circle = circle;
    Size = size;
    Width = width;
    Height = height;
    Self = NativeHandles.Add(this);
    if (circle != null) circle.Obstacle = this;
    if (grid != null) grid.Obstacles.Add(this);
    Changed();
  }

  public float X { get { return Circle.X; } set { Circle.X = value; Changed(); } }
  public float Y { get { return Circle.Y; } set { Circle.Y = value; Changed(); } }

  public void Changed() {
    if (Grid != null) Grid.Dirty = true;
  }

  /// <summary>
  /// Whether a circle touches the obstacle's footprint, Width x Height around its position.
  /// </summary>
  public bool IsHitToCircle(float x, float y, float radius) {
    return Geometry.BoxDistance(x - X, y - Y, Width * 0.5f, Height * 0.5f) < radius;
  }

  public void Dispose() {
    if (Grid != null) {
      Grid.Obstacles.Remove(this);
      Changed();
    }
    if (Circle != null) Circle.Obstacle = null;
    IsDisposed = true;
    Grid = null;
  }
}

internal class NativeGridObject {
  public NativeGridMap Grid;
  public float X, Y;
  public int Size = 1, Type, Team, TeamIndex = 8;
  public bool Hit, Fixed, Jumped;
}

internal class NativeGridMap {
  public readonly int Width, Height;
  public readonly float GridLength;
  public IntPtr Self;
  public bool Dirty = true;
  public readonly List<NativeObstacleObject> Obstacles = new List<NativeObstacleObject>();
  public readonly List<NativeGridObject> GridObjects = new List<NativeGridObject>();
  public readonly NativeGridLayer[] Layers = new NativeGridLayer[2];
  public readonly GridSearch Search;
  private readonly List<int> cells = new List<int>();
  private readonly List<int> starts = new List<int>();

  public NativeGridMap(int width, int height, float gridLength) {
    Width = width;
    Height = height;
    GridLength = gridLength;
    Search = new GridSearch(width, height);
    Layers[0] = new NativeGridLayer(this, 0);
    Layers[1] = new NativeGridLayer(this, 1);
    Self = NativeHandles.Add(this);
    Update();
  }

  public NativeGridLayer Layer(bool jump) {
    return Layers[jump ? 1 : 0];
  }

  /// <summary>
  /// The first cell of a footprint of size cells centred at x (a building of odd size stands on a
  /// cell centre, one of even size on a cell corner).
  /// </summary>
  public int FootprintStart(float x, int size) {
    return (int)Math.Floor((x - size * GridLength * 0.5f) / GridLength + 0.5f);
  }

  public int CellOf(float x) {
    return (int)Math.Floor(x / GridLength);
  }

  public float CellCentre(int index) {
    return (index + 0.5f) * GridLength;
  }

  public bool Inside(int x, int y) {
    return x >= 0 && y >= 0 && x < Width && y < Height;
  }

  /// <summary>
  /// The bit a team index tests in the block masks; other indices (8 = neutral) pass nothing.
  /// </summary>
  public static int TeamBit(int teamIndex) {
    return teamIndex >= 0 && teamIndex < 8 ? 1 << teamIndex : 0xFF;
  }

  /// <summary>
  /// The block bits of a layer for a thickness: above 1, a cell takes the bits of the whole
  /// thickness x thickness block around it (off the map blocks all).
  /// </summary>
  private byte[] Thicken(byte[] block, int thickness) {
    if (thickness <= 1) return block;
    var result = new byte[block.Length];
    for (int cell = 0; cell < block.Length; cell++) {
      int x0 = cell % Width - (thickness - 1) / 2, y0 = cell / Width - (thickness - 1) / 2;
      for (int y = y0; y < y0 + thickness; y++) {
        for (int x = x0; x < x0 + thickness; x++) {
          result[cell] |= Inside(x, y) ? block[y * Width + x] : (byte)0xFF;
        }
      }
    }
    return result;
  }

  public void Update() {
    if (!Dirty) return;
    Dirty = false;
    foreach (var layer in Layers) {
      Array.Clear(layer.Obstacle, 0, layer.Obstacle.Length);
      Array.Clear(layer.Block, 0, layer.Block.Length);
      Array.Clear(layer.AllyBlock, 0, layer.AllyBlock.Length);
      Array.Clear(layer.Type, 0, layer.Type.Length);
      for (int x = 0; x < Width; x++) {
        Mark(layer, x, 0, 0xFF, 0xFF);
        Mark(layer, x, Height - 1, 0xFF, 0xFF);
      }
      for (int y = 0; y < Height; y++) {
        Mark(layer, 0, y, 0xFF, 0xFF);
        Mark(layer, Width - 1, y, 0xFF, 0xFF);
      }
    }
    foreach (var obstacle in Obstacles) {
      if (!obstacle.EnableGrid) continue;
      int block = ~obstacle.PathFindingTeam & 0xFF;
      int allyBlock = block & TeamBit(obstacle.TeamIndex);
      MarkFootprint(obstacle.X, obstacle.Y, obstacle.Size, obstacle.Jumped, block, allyBlock, -1);
    }
    foreach (var gridObject in GridObjects) {
      if (!gridObject.Hit) continue;
      int block = ~gridObject.Team & 0xFF;
      MarkFootprint(gridObject.X, gridObject.Y, gridObject.Size, gridObject.Jumped, block, block & TeamBit(gridObject.TeamIndex), gridObject.Type);
    }
    byte[] grids = new byte[Width * Height * 4];
    foreach (var layer in Layers) {
      for (int i = 0; i < layer.Obstacle.Length; i++) {
        grids[i * 4] = layer.Obstacle[i];
        grids[i * 4 + 1] = layer.Block[i];
        grids[i * 4 + 2] = layer.AllyBlock[i];
        grids[i * 4 + 3] = layer.Type[i];
      }
      Marshal.Copy(grids, 0, layer.Grids.Pointer, grids.Length);
      Marshal.Copy(layer.Obstacle, 0, layer.ObstacleGrids.Pointer, layer.Obstacle.Length);
      for (int i = 0; i < 8; i++) {
        layer.Selectors[i].Dirty = true;
        layer.AllySelectors[i].Dirty = true;
      }
    }
  }

  /// <summary>
  /// An obstacle marked Jumped blocks the normal layer only; jumping units pass it.
  /// </summary>
  private void MarkFootprint(float x, float y, int size, bool jumped, int block, int allyBlock, int type) {
    int x0 = FootprintStart(x, size), y0 = FootprintStart(y, size);
    for (int l = 0; l < (jumped ? 1 : 2); l++) {
      for (int cy = y0; cy < y0 + size; cy++) {
        for (int cx = x0; cx < x0 + size; cx++) {
          if (!Inside(cx, cy)) continue;
          Mark(Layers[l], cx, cy, block, allyBlock);
          if (type >= 0) Layers[l].Type[cy * Width + cx] = (byte)type;
        }
      }
    }
  }

  private void Mark(NativeGridLayer layer, int x, int y, int block, int allyBlock) {
    int cell = y * Width + x;
    layer.Obstacle[cell] = 1;
    layer.Block[cell] |= (byte)block;
    layer.AllyBlock[cell] |= (byte)allyBlock;
  }

  /// <summary>
  /// The cells of a size x size footprint around (x, y) that lie on the map.
  /// </summary>
  public void FootprintCells(float x, float y, int size, List<int> result) {
    result.Clear();
    size = Math.Max(size, 1);
    int x0 = FootprintStart(x, size), y0 = FootprintStart(y, size);
    for (int cy = y0; cy < y0 + size; cy++) {
      for (int cx = x0; cx < x0 + size; cx++) {
        if (Inside(cx, cy)) result.Add(cy * Width + cx);
      }
    }
  }

  public void DoFindPath(ref GridSearchAttribute attribute, ref GridSearchStartParameter start, ref GridSearchEndParameter end, int maxNode, int thickness) {
    var layer = Layer(attribute.Jump > 0);
    int teamBit = TeamBit(attribute.TeamIndex);
    byte[] block = Thicken(layer.Block, thickness);
    GridSearch.CellTest free = cell => (block[cell] & teamBit) == 0;
    layer.ResultCount = 0;

    FootprintCells(start.CenterX, start.CenterY, start.Size, starts);
    if (start.IgnoreHit != GridSearchStartIgnoreHit.Ignore) {
      starts.RemoveAll(cell => !free(cell));
      if (starts.Count == 0 && start.ExtentionMode == GridSearchStartExtentionMode.Nearest) {
        int nearest = NearestFree(CellOf(start.CenterX), CellOf(start.CenterY), free, 16);
        if (nearest >= 0) starts.Add(nearest);
      }
    }
    if (starts.Count == 0) {
      layer.ResultType = PathFindingResultType.NotFound;
      return;
    }

    GridSearch.CellTest goal;
    var endParameter = end;
    float half = GridLength * 0.5f;
    int targetX = CellOf(end.CenterX), targetY = CellOf(end.CenterY);
    switch (end.Mode) {
      case GridSearchEndParameterMode.Square: {
        int size = Math.Max(end.Size, 1);
        int x0 = FootprintStart(end.CenterX, size), y0 = FootprintStart(end.CenterY, size);
        goal = cell => free(cell) && cell % Width >= x0 && cell % Width < x0 + size && cell / Width >= y0 && cell / Width < y0 + size;
        break;
      }
      case GridSearchEndParameterMode.Circle:
        goal = cell => {
          if (!free(cell)) return false;
          float dx = Math.Abs(CellCentre(cell % Width) - endParameter.CenterX), dy = Math.Abs(CellCentre(cell / Width) - endParameter.CenterY);
          float nearest = Math.Max(0f, Geometry.BoxDistance(dx, dy, half, half));
          float farthest = (float)Math.Sqrt((dx + half) * (dx + half) + (dy + half) * (dy + half));
          return nearest <= endParameter.RadiusMax && farthest >= endParameter.RadiusMin;
        };
        break;
      case GridSearchEndParameterMode.Type:
        targetX = -1;
        goal = cell => free(cell) && (layer.Type[cell] == endParameter.Type || NeighbourHasType(layer, cell, endParameter.Type));
        break;
      default: {
        targetX = -1;
        var space = new List<int>();
        goal = cell => {
          if (!free(cell)) return false;
          int size = Math.Max(endParameter.Size, 1);
          FootprintCells(CellCentre(cell % Width), CellCentre(cell / Width), size, space);
          return space.Count == size * size && space.TrueForAll(c => free(c));
        };
        break;
      }
    }

    int goalCell;
    layer.ResultType = Search.Run(starts, block, teamBit, null, goal, targetX, targetY, maxNode <= 0 ? int.MaxValue : maxNode, out goalCell);
    if (layer.ResultType != PathFindingResultType.Found) return;
    Search.Trace(goalCell, cells);
    layer.ResultCount = cells.Count;
    layer.Result.Ensure(cells.Count * 8);
    layer.ResultPoints.Ensure(cells.Count * 16);
    for (int i = 0; i < cells.Count; i++) {
      int x = cells[i] % Width, y = cells[i] / Width;
      var point = new PathFindingResultPoint { X = CellCentre(x), Y = CellCentre(y), GridX = x, GridY = y };
      Marshal.StructureToPtr(new Point(point.X, point.Y), layer.Result.Pointer + i * 8, false);
      Marshal.StructureToPtr(point, layer.ResultPoints.Pointer + i * 16, false);
    }
  }

  private bool NeighbourHasType(NativeGridLayer layer, int cell, int type) {
    int x = cell % Width, y = cell / Width;
    return (x > 0 && layer.Type[cell - 1] == type) || (x < Width - 1 && layer.Type[cell + 1] == type)
        || (y > 0 && layer.Type[cell - Width] == type) || (y < Height - 1 && layer.Type[cell + Width] == type);
  }

  /// <summary>
  /// The nearest free cell in square rings around (x, y), rings walked in a fixed order.
  /// </summary>
  public int NearestFree(int x, int y, GridSearch.CellTest free, int maxRing) {
    for (int ring = 0; ring <= maxRing; ring++) {
      for (int dy = -ring; dy <= ring; dy++) {
        for (int dx = -ring; dx <= ring; dx++) {
          if (Math.Max(Math.Abs(dx), Math.Abs(dy)) != ring || !Inside(x + dx, y + dy)) continue;
          int cell = (y + dy) * Width + x + dx;
          if (free(cell)) return cell;
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// Whether a cell changes when a footprint moves from (before, beforeSize) to (now, size).
  /// </summary>
  public bool IsGridChanged(float now, float before, int size, int beforeSize) {
    return FootprintStart(now, size) != FootprintStart(before, beforeSize) || size != beforeSize;
  }

  public bool CanPathThrough(int teamIndex, bool jump, float startX, float startY, float endX, float endY) {
    var selector = Layer(jump).Selectors[Math.Max(0, Math.Min(7, teamIndex))];
    int label = selector.GetLabelValue(CellOf(startX), CellOf(startY));
    return label != 0 && label == selector.GetLabelValue(CellOf(endX), CellOf(endY));
  }

  public void Delete() {
    foreach (var layer in Layers) {
      layer.Grids.Free();
      layer.ObstacleGrids.Free();
      layer.Result.Free();
      layer.ResultPoints.Free();
      for (int i = 0; i < 8; i++) {
        layer.Selectors[i].Delete();
        layer.AllySelectors[i].Delete();
      }
    }
  }
}

/// <summary>
/// One team's region map of a layer: cells the team may pass (for an ally map, other teams'
/// obstacles count as passable) labelled by connected region, and a coarse route between cells.
/// </summary>
internal class NativeSelectorMap {
  private readonly NativeGridMap grid;
  private readonly NativeGridLayer layer;
  private readonly int teamBit;
  private readonly bool ally;
  private int[] labels;
  private bool[] forcedMark, endMark;
  private readonly List<int> starts = new List<int>(), ends = new List<int>(), cells = new List<int>();
  private readonly NativeBuffer results = new NativeBuffer(8 * 64);
  public bool Dirty = true;
  public IntPtr Self;
  public int ResultCount { get; private set; }
  public bool Succeed { get; private set; }
  public IntPtr ResultPointer { get { return results.Pointer; } }

  public NativeSelectorMap(NativeGridMap grid, NativeGridLayer layer, int teamIndex, bool ally) {
    this.grid = grid;
    this.layer = layer;
    this.teamBit = NativeGridMap.TeamBit(teamIndex);
    this.ally = ally;
    Self = NativeHandles.Add(this);
  }

  private bool Passable(int cell) {
    return ((ally ? layer.AllyBlock : layer.Block)[cell] & teamBit) == 0;
  }

  /// <summary>
  /// Labels the 4-connected regions 1, 2, ... in row order (a diagonal step needs both side cells
  /// free, so 4-connection is what the search can walk); 0 = blocked.
  /// </summary>
  private void EnsureLabels() {
    if (!Dirty && labels != null) return;
    Dirty = false;
    int count = grid.Width * grid.Height;
    if (labels == null) labels = new int[count];
    Array.Clear(labels, 0, count);
    var queue = new int[count];
    int next = 0;
    for (int cell = 0; cell < count; cell++) {
      if (labels[cell] != 0 || !Passable(cell)) continue;
      next++;
      int head = 0, tail = 0;
      queue[tail++] = cell;
      labels[cell] = next;
      while (head < tail) {
        int c = queue[head++], x = c % grid.Width, y = c / grid.Width;
        if (x > 0) Visit(c - 1, next, queue, ref tail);
        if (x < grid.Width - 1) Visit(c + 1, next, queue, ref tail);
        if (y > 0) Visit(c - grid.Width, next, queue, ref tail);
        if (y < grid.Height - 1) Visit(c + grid.Width, next, queue, ref tail);
      }
    }
  }

  private void Visit(int cell, int label, int[] queue, ref int tail) {
    if (labels[cell] != 0 || !Passable(cell)) return;
    labels[cell] = label;
    queue[tail++] = cell;
  }

  public int GetLabelValue(int x, int y) {
    if (!grid.Inside(x, y)) return 0;
    EnsureLabels();
    return labels[y * grid.Width + x];
  }

  private void Cells(int x, int y, int size, List<int> result) {
    result.Clear();
    size = Math.Max(size, 1);
    for (int cy = y - (size - 1) / 2; cy < y - (size - 1) / 2 + size; cy++) {
      for (int cx = x - (size - 1) / 2; cx < x - (size - 1) / 2 + size; cx++) {
        if (grid.Inside(cx, cy)) result.Add(cy * grid.Width + cx);
      }
    }
  }

  /// <summary>
  /// A route from the start cells to the end cells. A forced start (end) may stand on a blocked
  /// cell; otherwise a blocked start or end, or one in another region, finds nothing. When the end is
  /// not reached the route runs to the nearest cell reached and Succeed is false. The points are
  /// cell coordinates.
  /// </summary>
  public void FindPath(int startX, int startY, int startSize, int endX, int endY, int endSize, bool forcedStart, bool forcedEnd) {
    EnsureLabels();
    ResultCount = 0;
    Succeed = false;
    int count = grid.Width * grid.Height;
    if (forcedMark == null) { forcedMark = new bool[count]; endMark = new bool[count]; }
    Cells(startX, startY, startSize, starts);
    Cells(endX, endY, endSize, ends);
    if (!forcedStart) starts.RemoveAll(cell => labels[cell] == 0);
    if (!forcedEnd) ends.RemoveAll(cell => labels[cell] == 0);
    if (starts.Count == 0 || ends.Count == 0) return;
    if (!forcedStart && !forcedEnd && !starts.Exists(s => ends.Exists(e => labels[e] == labels[s]))) return;
    foreach (int cell in starts) forcedMark[cell] = true;
    foreach (int cell in ends) forcedMark[cell] = endMark[cell] = true;
    int goalCell;
    var result = grid.Search.Run(starts, ally ? layer.AllyBlock : layer.Block, teamBit, forcedMark, cell => endMark[cell], endX, endY, int.MaxValue, out goalCell);
    foreach (int cell in starts) forcedMark[cell] = false;
    foreach (int cell in ends) forcedMark[cell] = endMark[cell] = false;
    Succeed = result == PathFindingResultType.Found;
    grid.Search.Trace(Succeed ? goalCell : grid.Search.BestCell, cells);
    ResultCount = cells.Count;
    results.Ensure(cells.Count * 8);
    for (int i = 0; i < cells.Count; i++) {
      Marshal.StructureToPtr(new Point(cells[i] % grid.Width, cells[i] / grid.Width), results.Pointer + i * 8, false);
    }
  }

  public void Delete() {
    results.Free();
    NativeHandles.Free(new HandleRef(this, Self));
  }
}

}
