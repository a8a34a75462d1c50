namespace Collision
{
    /// <summary>
    /// Found = 0 (a path reaches the end area), NotFound (no path), OverMaxNode (the search
    /// expanded maxNode cells without reaching it).
    /// </summary>
    public enum PathFindingResultType
    {
        Found = 0,
        NotFound = 1,
        OverMaxNode = 2,
    }

    /// <summary>
    /// One point of a found path: the world position of the cell centre and the cell.
    /// </summary>
    public struct PathFindingResultPoint
    {
        public float X;
        public float Y;
        public int GridX;
        public int GridY;
    }

    /// <summary>
    /// Idle = 0: no order or the order is done; Moving: on the way.
    /// </summary>
    public enum PathFindingObjectState
    {
        Idle = 0,
        Moving = 1,
    }
}
