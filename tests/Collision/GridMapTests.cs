/*
 * The fixture lays a wall of fixed keep-out obstacles down grid column 8, rows 1 to 14 except the
 * gap row, on a fresh grid and map for each test. Search updates the grid and asks DoFindPath for
 * a route from cell (3,8) to a radius-8 circle around cell (12,8). These two cells face each other
 * across the wall. Tests that add a gate put it into wall, so Dispose frees it with the rest.
 */
using Collision;
using Xunit;

namespace Tests.Collision
{
    /// <summary>
    /// A 16 x 16 map of 32-unit cells split by a wall of keep-out obstacles down column 8 (rows 1-14;
    /// rows 0 and 15 are the border), as KeepoutArea lays them; row 13 is left for a gap.
    /// </summary>
    public class GridMapTests : System.IDisposable
    {
        private const int GapRow = 13;
        private readonly GridMap grid = new GridMap(16, 16, 32f);
        private readonly CollisionMap map = new CollisionMap(16 * 32f, 1);
        private readonly System.Collections.Generic.List<ObstacleObject> wall = new System.Collections.Generic.List<ObstacleObject>();
        /// <summary>
        /// DoFindPath writes the route here, and only the first pointCount entries are valid.
        /// </summary>
        private readonly Point[] points = new Point[64];

        public GridMapTests()
        {
            for (int row = 1; row <= 14; row++)
            {
                if (row == GapRow) continue;
                wall.Add(NewKeepout(row));
            }
        }

        private ObstacleObject NewKeepout(int row)
        {
            // Cell centres sit at index * 32 + 16, so column 8 puts each obstacle at x 272, and
            // row r at y r * 32 + 16.
            var keepout = new ObstacleObject(grid, map, 1, 32f, 32f, 768, 768) { PositionX = 8 * 32 + 16, PositionY = row * 32 + 16, IsHit = true, TeamIndex = 8, IsFixed = true };
            return keepout;
        }

        public void Dispose()
        {
            // Obstacles, gates included, are released before the grid and map they were created
            // with.
            foreach (var obstacle in wall) obstacle.Dispose();
            grid.Dispose();
            map.Dispose();
        }

        private PathFindingResultType Search(int teamIndex, int maxNode, ref int pointCount)
        {
            // Every search follows an Update, including after a test adds a gate or changes its
            // PathFindingTeam.
            grid.Update();
            var attribute = new GridSearchAttribute { TeamIndex = teamIndex };
            // Start (112,272) and end (400,272) are both on row 8, on opposite sides of the wall.
            var start = new GridSearchStartParameter { CenterX = 3 * 32 + 16, CenterY = 8 * 32 + 16, Size = 1, IgnoreHit = (GridSearchStartIgnoreHit)1 };
            var end = new GridSearchEndParameter { Mode = GridSearchEndParameterMode.Circle, CenterX = 12 * 32 + 16, CenterY = 8 * 32 + 16, RadiusMax = 8f };
            var result = PathFindingResultType.Found;
            grid.DoFindPath(ref attribute, ref start, ref end, maxNode, ref result, points, ref pointCount);
            return result;
        }

        [Fact]
        public void PathGoesAroundTheWallThroughTheGap()
        {
            int pointCount = 0;
            // With 1000 nodes the route is found, and it has more than two points because it
            // cannot run straight along row 8.
            Assert.Equal(PathFindingResultType.Found, Search(0, 1000, ref pointCount));
            Assert.True(pointCount > 2);
            // One point on row 13 (y 432) shows the detour uses the gap. The last point is the end
            // circle's centre.
            Assert.Contains(System.Linq.Enumerable.Take(points, pointCount), p => p.Y == GapRow * 32 + 16);
            Assert.Equal(12 * 32 + 16, points[pointCount - 1].X);
            Assert.Equal(8 * 32 + 16, points[pointCount - 1].Y);

            // The game bounds its reachability test by 40 cells: the detour needs more.
            Assert.NotEqual(PathFindingResultType.Found, Search(0, 40, ref pointCount));
        }

        [Theory]
        [InlineData(0, PathFindingResultType.Found)]
        [InlineData(1, PathFindingResultType.NotFound)]
        public void NoPathThroughAClosedWallUnlessItsGateLetsTheTeamPass(int teamIndex, PathFindingResultType throughGate)
        {
            // The gate fills row 13, so the wall is solid from row 1 to row 14.
            var gate = NewKeepout(GapRow);
            wall.Add(gate);
            int pointCount = 0;
            // Even with 100000 nodes no route is found, and no points are reported.
            Assert.Equal(PathFindingResultType.NotFound, Search(teamIndex, 100000, ref pointCount));
            Assert.Equal(0, pointCount);

            // A building that lets only its own team (team index 0) through, as PathThroughOnlyAlly.
            gate.PathFindingTeam = Team.Team1;
            // After the change team index 0 gets through the gate and team index 1 does not, as
            // the InlineData rows say.
            Assert.Equal(throughGate, Search(teamIndex, 100000, ref pointCount));
        }

        [Fact]
        public void AllyPathwayCrossesOtherTeamsBuildingsOnly()
        {
            var gate = NewKeepout(GapRow);
            wall.Add(gate);
            // The gate belongs to team index 1. The grid is updated here because
            // GetAllyPathwayPoints is called directly, not through Search.
            gate.TeamIndex = 1;
            grid.Update();

            // Team 0's route crosses the other team's gate on row 13 and reaches the far side at x
            // 400.
            var route = grid.GetAllyPathwayPoints(0, 3 * 32 + 16, 8 * 32 + 16, 12 * 32 + 16, 8 * 32 + 16);
            Assert.Contains(route, p => p.Y == GapRow * 32 + 16);
            Assert.Equal(12 * 32 + 16, route[route.Length - 1].X);

            var ownRoute = grid.GetAllyPathwayPoints(1, 3 * 32 + 16, 8 * 32 + 16, 12 * 32 + 16, 8 * 32 + 16);
            // Team 1's route ends short of the wall, left of x 256, because its own gate is not
            // crossed.
            Assert.True(ownRoute[ownRoute.Length - 1].X < 8 * 32);
        }
    }
}
