namespace Collision
{
    /// <summary>
    /// One cell of a grid map layer (GridMap.GetGrids): Obstacle is 1 where an obstacle or the
    /// border lies, BlockTeams the team bits (1 &lt;&lt; team index) that may not pass, AllyBlockTeams the
    /// same with other teams' obstacles left out (the ally selector maps), Type the type of a grid
    /// object on the cell.
    /// </summary>
    public struct Grid
    {
        public byte Obstacle;
        public byte BlockTeams;
        public byte AllyBlockTeams;
        public byte Type;
    }
}
