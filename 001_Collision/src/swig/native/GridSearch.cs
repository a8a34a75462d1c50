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
  private readonly List<Node> heap = new List<Node>();
  private int searchId, sequence;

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
  /// cells that pass free. The estimate is the octile distance to (targetX, targetY), none when
  /// targetX is negative.
  /// </summary>
  public PathFindingResultType Run(IList<int> starts, CellTest free, CellTest goal, int targetX, int targetY, int maxNode, out int goalCell) {
    searchId++;
    heap.Clear();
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
    while (heap.Count > 0) {
      Node node = Pop();
      if (closed[node.Cell] == searchId) continue;
      closed[node.Cell] = searchId;
      if (node.H < bestH || (node.H == bestH && cost[node.Cell] < bestCost)) {
        bestH = node.H;
        bestCost = cost[node.Cell];
        BestCell = node.Cell;
      }
      if (goal(node.Cell)) {
        goalCell = node.Cell;
        return PathFindingResultType.Found;
      }
      if (Expanded >= maxNode) return PathFindingResultType.OverMaxNode;
      Expanded++;
      int x = node.Cell % width, y = node.Cell / width;
      for (int i = 0; i < 8; i++) {
        int nx = x + stepX[i], ny = y + stepY[i];
        if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
        int next = ny * width + nx;
        if (closed[next] == searchId || !free(next)) continue;
        if (i >= 4 && (!free(y * width + nx) || !free(ny * width + x))) continue;
        int nextCost = cost[node.Cell] + (i >= 4 ? 14 : 10);
        if (seen[next] == searchId && cost[next] <= nextCost) continue;
        seen[next] = searchId;
        cost[next] = nextCost;
        parent[next] = node.Cell;
        int h = Estimate(next, targetX, targetY);
        Push(next, nextCost + h, h);
      }
    }
    return PathFindingResultType.NotFound;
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
    heap.Add(new Node { F = f, H = h, Sequence = sequence++, Cell = cell });
    int i = heap.Count - 1;
    while (i > 0) {
      int up = (i - 1) / 2;
      if (!heap[i].Before(heap[up])) break;
      Node swap = heap[i]; heap[i] = heap[up]; heap[up] = swap;
      i = up;
    }
  }

  private Node Pop() {
    Node top = heap[0];
    heap[0] = heap[heap.Count - 1];
    heap.RemoveAt(heap.Count - 1);
    int i = 0;
    while (true) {
      int left = i * 2 + 1, right = left + 1, least = i;
      if (left < heap.Count && heap[left].Before(heap[least])) least = left;
      if (right < heap.Count && heap[right].Before(heap[least])) least = right;
      if (least == i) break;
      Node swap = heap[i]; heap[i] = heap[least]; heap[least] = swap;
      i = least;
    }
    return top;
  }
}

}
