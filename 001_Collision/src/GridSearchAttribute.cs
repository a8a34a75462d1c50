namespace Collision
{
    /// <summary>
    /// Who searches: TeamIndex (0-7; other values pass no obstacle) picks the cells the team may
    /// pass, Jump &gt; 0 searches the jump layer.
    /// </summary>
    public struct GridSearchAttribute
    {
        public int TeamIndex;
        public int Jump;
    }

    /// <summary>
    /// Ignore: the start cells count as free even where an obstacle lies.
    /// </summary>
    public enum GridSearchStartIgnoreHit
    {
        None = 0,
        Ignore = 1,
    }

    /// <summary>
    /// Nearest: when every start cell is blocked, the search starts from the nearest free cell.
    /// </summary>
    public enum GridSearchStartExtentionMode
    {
        None = 0,
        Nearest = 1,
    }
}
