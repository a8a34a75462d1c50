/*
 * Builds a wall of fixed obstacles down column 8 of a shared grid and collision map, then checks
 * how path-finding units move around it. The checks cover routing round the wall, following
 * another unit, pushing an idle one aside, blocked single steps, and going idle when the target is
 * null. The constructor places every wall obstacle before calling grid.Update once. NewUnit
 * registers each unit so that Run steps it and Dispose releases it. Run advances all units
 * together, frame by frame, until the unit under test reaches state 0 or the frame cap.
 */
using Collision;
using Xunit;

namespace Tests.Collision
{
    /// <summary>
    /// Units on a 16 x 16 map of 32-unit cells with a keep-out wall down column 8 and a gap in row 13,
    /// made as Unit.CreateGroundCollision makes them.
    /// </summary>
    public class PathFindingObjectTests : System.IDisposable
    {
        /// <summary>
        /// 16 cells of 32 units give 512 world units a side, the same size passed to the collision
        /// map below.
        /// </summary>
        private readonly GridMap grid = new GridMap(16, 16, 32f);
        private readonly CollisionMap map = new CollisionMap(16 * 32f, 7);
        private readonly System.Collections.Generic.List<ObstacleObject> wall = new System.Collections.Generic.List<ObstacleObject>();
        private readonly System.Collections.Generic.List<PathFindingObject> units = new System.Collections.Generic.List<PathFindingObject>();

        public PathFindingObjectTests()
        {
            // Rows 1 to 14 get an obstacle, except row 13. Rows 0, 13 and 15 stay open in column
            // 8.
            for (int row = 1; row <= 14; row++)
            {
                if (row == 13) continue;
                // Each obstacle sits at its cell's centre, x = 8 * 32 + 16 = 272, so it spans x
                // 256 to 288.
                wall.Add(new ObstacleObject(grid, map, 1, 32f, 32f, 768, 768) { PositionX = 8 * 32 + 16, PositionY = row * 32 + 16, IsHit = true, TeamIndex = 8, IsFixed = true });
            }
            // Called once, after the whole wall exists and before any unit is made.
            grid.Update();
        }

        private PathFindingObject NewUnit(float x, float y)
        {
            ushort moveMask = 768;
            // Both unit masks include 768, the value each wall obstacle is given, combined with
            // further bits.
            var unit = new PathFindingObject(grid, map, 1, 8f, (ushort)(moveMask | 64 | 128), (ushort)(moveMask | 64 | 512), 1024);
            unit.PositionX = x;
            unit.PositionY = y;
            unit.IsHit = true;
            unit.MyTeam = Team.Team1;
            unit.TeamMask = Team.All;
            unit.Velocity = 4f;
            units.Add(unit);
            return unit;
        }

        public void Dispose()
        {
            foreach (var unit in units) unit.Dispose();
            foreach (var obstacle in wall) obstacle.Dispose();
            grid.Dispose();
            map.Dispose();
        }

        private int Run(PathFindingObject unit, int frames)
        {
            int frame = 0;
            // The cap bounds the loop if the unit never reaches state 0. Other units keep being
            // stepped until then.
            while (frame < frames && unit.State != (PathFindingObjectState)0)
            {
                // Every unit plans before any unit moves, so all plans in a frame come from the
                // same positions.
                foreach (var u in units) u.UpdatePath(0);
                foreach (var u in units) u.Update();
                frame++;
            }
            return frame;
        }

        [Fact]
        public void UnitGoesRoundTheWallToItsTarget()
        {
            var unit = NewUnit(3 * 32 + 16, 8 * 32 + 16);
            // Start (112, 272) and target (400, 272) are 288 apart in one row, so 288 / 4 = 72
            // frames in a straight line. The wall lies between them.
            unit.Move(12 * 32 + 16, 8 * 32 + 16, 0f, 16f);
            Assert.Equal(PathFindingObjectState.Moving, unit.State);

            int frames = Run(unit, 1000);

            Assert.Equal(PathFindingObjectState.Idle, unit.State);
            float dx = unit.PositionX - (12 * 32 + 16), dy = unit.PositionY - (8 * 32 + 16);
            Assert.True(dx * dx + dy * dy <= 16f * 16f, unit.PositionX + "," + unit.PositionY);
            // Straight through would take 72 frames; the way through the gap in row 13 is longer.
            Assert.True(frames > 100, frames.ToString());
        }

        [Fact]
        public void UnitFollowsAnotherUntilWithinRangeAndPushesAnIdleOneAside()
        {
            var leader = NewUnit(11 * 32 + 16, 3 * 32 + 16);
            var follower = NewUnit(11 * 32 + 16, 10 * 32 + 16);
            var idle = NewUnit(11 * 32 + 16, 7 * 32 + 16);
            // Follows the leader until it is within range 4 of it.
            follower.Move(leader, 0f, 4f, false, 0);

            Run(follower, 1000);

            Assert.Equal(PathFindingObjectState.Idle, follower.State);
            float dx = follower.PositionX - leader.PositionX, dy = follower.PositionY - leader.PositionY;
            // Both units have radius 8, so 16 is taken off the centre distance to get the space
            // between their edges.
            float gap = (float)System.Math.Sqrt(dx * dx + dy * dy) - 16f;
            Assert.InRange(gap, 0f, 4f);
            // The idle unit stands at row 7, between the follower at row 10 and the leader at row
            // 3, so reaching range means moving it.
            Assert.False(idle.PositionX == 11 * 32 + 16 && idle.PositionY == 7 * 32 + 16);
        }

        [Fact]
        public void TryMoveStopsAtObstaclesAndPushesUnitsOnlyWhenAsked()
        {
            // At x = 230 with radius 8, a step of 24 would put the right edge at 262, past the
            // wall's edge at 256.
            var unit = NewUnit(7 * 32 + 6, 5 * 32 + 16);
            Assert.False(unit.TryMove(24f, 0f, true));
            Assert.Equal(7 * 32 + 6, unit.PositionX);

            var other = NewUnit(3 * 32 + 16, 3 * 32 + 16);
            var pushed = NewUnit(3 * 32 + 32, 3 * 32 + 16);
            // The two units are 16 apart, edges touching, so a 4-unit step fails unless pushing is
            // allowed.
            Assert.False(other.TryMove(4f, 0f, false));
            Assert.True(other.TryMove(4f, 0f, true));
            // The pushed unit moves the same 4 units, from 128 to 132.
            Assert.Equal(3 * 32 + 36, pushed.PositionX);
        }

        [Fact]
        public void MovingToAResourceWhoseObstacleIsGoneStopsTheUnit()
        {
            var unit = NewUnit(3 * 32 + 16, 8 * 32 + 16);
            // Starts a move first, so the null move below has a Moving state to leave.
            unit.Move(12 * 32 + 16, 8 * 32 + 16, 0f, 16f);

            // No obstacle to go to, as a Resource leaves its ObstacleObject after Dispose.
            unit.Move((ObstacleObject)null, 0f, 16f, false, 0);

            Assert.Equal(PathFindingObjectState.Idle, unit.State);
        }
    }
}
