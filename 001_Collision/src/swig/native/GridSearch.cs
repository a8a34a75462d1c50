/*
 * The grid search of the native module: an 8-neighbour A* over the cells of one grid map. Straight
 * steps cost 10, diagonal steps 14 and need both side cells free, so no corner is cut. Ties in the
 * open list go to the lower estimate and then to the earlier entry, so equal inputs always give the
 * same path. The search stops at the first goal cell taken from the open list, or after maxNode
 * expanded cells.
 */
namespace Collision.swig {

using System;
using System.Collections.Generic;

internal class GridSearch {
  public delegate bool CellTest(int cell);

  private struct Node {
    public int F, H, Sequence, Cell;
    public bool Before(Node other) {
      if (F != other.F) return F < other.F;
      if (H != other.H) return H < other.H;
      return Sequence < other.Sequence;
    }
  }

  private static readonly int[] stepX = { 1, 0, -1, 0, 1, -1, -1, 1 };
  private static readonly int[] stepY = { 0, 1, 0, -1, 1, 1, -1, -1 };

  private readonly int width, height;
  private readonly int[] cost, parent, seen, closed;
  private Node[] heap = new Node[1024];
  private int heapCount, searchId, sequence;

  /// <summary>Cells taken from the open list by the last search.</summary>
  public int Expanded { get; private set; }
  /// <summary>The expanded cell with the lowest estimate, where a path that misses ends.</summary>
  public int BestCell { get; private set; }

  public GridSearch(int width, int height) {
    this.width = width;
    this.height = height;
    cost = new int[width * height];
    parent = new int[width * height];
    seen = new int[width * height];
    closed = new int[width * height];
  }

  public static int Octile(int dx, int dy) {
    dx = Math.Abs(dx);
    dy = Math.Abs(dy);
    return 10 * Math.Max(dx, dy) + 4 * Math.Min(dx, dy);
  }

  /// <summary>
  /// Searches from the start cells (taken as they are) to a cell that passes goal, stepping only on
  /// free cells: those whose block bits miss teamBit, or that forced marks. The estimate is the
  /// octile distance to (targetX, targetY), none when targetX is negative; goal is asked only of
  /// cells whose estimate is at most goalEstimate.
  /// </summary>
  public PathFindingResultType Run(IList<int> starts, byte[] block, int teamBit, bool[] forced, CellTest goal, int targetX, int targetY, int maxNode, out int goalCell, int goalEstimate = int.MaxValue) {
    searchId++;
    heapCount = 0;
    sequence = 0;
    Expanded = 0;
    goalCell = -1;
    BestCell = -1;
    int bestH = int.MaxValue, bestCost = int.MaxValue;
    foreach (int start in starts) {
      if (seen[start] == searchId) continue;
      seen[start] = searchId;
      cost[start] = 0;
      parent[start] = -1;
      Push(start, 0, Estimate(start, targetX, targetY));
    }
    while (heapCount > 0) {
      Node node = Pop();
      int cell = node.Cell;
      if (closed[cell] == searchId) continue;
      closed[cell] = searchId;
      if (node.H < bestH || (node.H == bestH && cost[cell] < bestCost)) {
        bestH = node.H;
        bestCost = cost[cell];
        BestCell = cell;
      }
      if (node.H <= goalEstimate && goal(cell)) {
        goalCell = cell;
        return PathFindingResultType.Found;
      }
      if (Expanded >= maxNode) return PathFindingResultType.OverMaxNode;
      Expanded++;
      int x = cell % width, y = cell / width;
      for (int i = 0; i < 8; i++) {
        int nx = x + stepX[i], ny = y + stepY[i];
        if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
        int next = ny * width + nx;
        if (closed[next] == searchId || !Free(block, teamBit, forced, next)) continue;
        if (i >= 4 && (!Free(block, teamBit, forced, y * width + nx) || !Free(block, teamBit, forced, ny * width + x))) continue;
        int nextCost = cost[cell] + (i >= 4 ? 14 : 10);
        if (seen[next] == searchId && cost[next] <= nextCost) continue;
        seen[next] = searchId;
        cost[next] = nextCost;
        parent[next] = cell;
        int h = Estimate(next, targetX, targetY);
        Push(next, nextCost + h, h);
      }
    }
    return PathFindingResultType.NotFound;
  }

  private static bool Free(byte[] block, int teamBit, bool[] forced, int cell) {
    return (block[cell] & teamBit) == 0 || (forced != null && forced[cell]);
  }

  private int Estimate(int cell, int targetX, int targetY) {
    return targetX < 0 ? 0 : Octile(cell % width - targetX, cell / width - targetY);
  }

  /// <summary>
  /// The cells from a start to the given cell of the last search, with only the first, the last
  /// and those where the direction changes kept.
  /// </summary>
  public void Trace(int cell, List<int> cells) {
    cells.Clear();
    for (int c = cell; c != -1; c = parent[c]) cells.Add(c);
    cells.Reverse();
    for (int i = cells.Count - 2; i > 0; i--) {
      int ax = cells[i] % width - cells[i - 1] % width, ay = cells[i] / width - cells[i - 1] / width;
      int bx = cells[i + 1] % width - cells[i] % width, by = cells[i + 1] / width - cells[i] / width;
      if (ax == bx && ay == by) cells.RemoveAt(i);
    }
  }

  private void Push(int cell, int f, int h) {
    if (heapCount == heap.Length) Array.Resize(ref heap, heap.Length * 2);
    heap[heapCount] = new Node { F = f, H = h, Sequence = sequence++, Cell = cell };
    int i = heapCount++;
    while (i > 0) {
      int up = (i - 1) / 2;
      if (!heap[i].Before(heap[up])) break;
      Node swap = heap[i]; heap[i] = heap[up]; heap[up] = swap;
      i = up;
    }
  }

  private Node Pop() {
    Node top = heap[0];
    heap[0] = heap[--heapCount];
    int i = 0;
    while (true) {
      int left = i * 2 + 1, right = left + 1, least = i;
      if (left < heapCount && heap[left].Before(heap[least])) least = left;
      if (right < heapCount && heap[right].Before(heap[least])) least = right;
      if (least == i) break;
      Node swap = heap[i]; heap[i] = heap[least]; heap[least] = swap;
      i = least;
    }
    return top;
  }
}

}
