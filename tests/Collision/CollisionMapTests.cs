/*
 * Each test gets a fresh map from xUnit, which builds a new instance per test and calls Dispose
 * after it. The map holds a team-1 circle and a turned team-2 rectangle. The tests query the map
 * with circle, line and rectangle shapes, each filtered by a CollisionObjectAttribute, and check
 * the Is calls' yes/no answers and the Get calls' counts. A third object, an ObstacleObject, is
 * added only inside one test's try block.
 */
using System;
using Collision;
using Xunit;

namespace Tests.Collision
{
    public class CollisionMapTests : IDisposable
    {
        private readonly CollisionMap map = new CollisionMap(1024f, 1);
        private readonly CollisionObjectCircle circle;
        private readonly CollisionObjectRectangle rectangle;
        /// <summary>
        /// The shared result buffer for the GetHit calls. Only the first count slots are read, and
        /// eight is more than the three objects any test places.
        /// </summary>
        private readonly CollisionObject[] hits = new CollisionObject[8];

        public CollisionMapTests()
        {
            // A unit of team 1 (type group 128, mask 512) at (100,100), radius 20, and a building of
            // team 2, 80 x 20 turned by 45 degrees, at (300,300).
            circle = new CollisionObjectCircle(map, 20f, 128, 512) { PositionX = 100f, PositionY = 100f, IsHit = true, MyTeam = Team.Team1, TeamMask = Team.All };
            circle.UserData = "unit";
            rectangle = new CollisionObjectRectangle(map, 80f, 20f, 128, 512) { PositionX = 300f, PositionY = 300f, IsHit = true, MyTeam = Team.Team2, TeamMask = Team.All, Rotation = (float)(Math.PI / 4) };
            rectangle.UserData = "building";
        }

        /// <summary>
        /// The two shapes are released before the map they were created on, the reverse of
        /// construction order.
        /// </summary>
        public void Dispose()
        {
            circle.Dispose();
            rectangle.Dispose();
            map.Dispose();
        }

        /// <summary>
        /// A query that finds both fixture objects. Its first two arguments are the objects' 128
        /// and 512 in swapped order, and both team fields are set to all teams.
        /// </summary>
        private static CollisionObjectAttribute Everyone()
        {
            return new CollisionObjectAttribute(512, 128, Team.TeamAll, Team.TeamAll, 0);
        }

        [Fact]
        public void EachQueryShapeHitsAndMisses()
        {
            var attribute = Everyone();
            int count;

            // The unit has radius 20 and the query radius 10, so the two overlap when their
            // centres are less than 30 apart. 115 is 15 away, a hit; 135 is 35 away, a miss.
            Assert.True(map.IsHitCircle(115f, 100f, 10f, ref attribute));
            Assert.False(map.IsHitCircle(135f, 100f, 10f, ref attribute));
            map.GetHitCircle(115f, 100f, 10f, ref attribute, hits, out count);
            Assert.Equal(1, count);
            Assert.Equal("unit", hits[0].UserData);

            // The line passes 15 from the circle's centre; a parallel one 25 away misses.
            Assert.True(map.IsHitLine(0f, 115f, 200f, 115f, ref attribute));
            Assert.False(map.IsHitLine(0f, 125f, 200f, 125f, ref attribute));
            // The diagonal from (0,0) to (400,400) runs through both centres, (100,100) and
            // (300,300), so it finds both objects.
            map.GetHitLine(0f, 0f, 400f, 400f, ref attribute, hits, out count);
            Assert.Equal(2, count);

            // (325,325) lies on the turned rectangle's long axis; (335,300) would lie inside it unturned.
            Assert.True(map.IsHitRectangle(325f, 325f, 4f, 4f, 0f, ref attribute));
            // Turned by 45 degrees, the offset (35,0) lies 35/√2 ≈ 24.7 from the long axis. That
            // is more than the half-width 10 plus the query's 2.
            Assert.False(map.IsHitRectangle(335f, 300f, 4f, 4f, 0f, ref attribute));
            // A 300-long query turned +45 degrees about (200,200) reaches about 106 along each
            // axis, from (94,94) to (306,306), so it covers both objects. At -45 degrees it lies
            // across the diagonal, and each object's centre is about 141 off its axis.
            map.GetHitRectangle(200f, 200f, 300f, 20f, (float)(Math.PI / 4), ref attribute, hits, out count);
            Assert.Equal(2, count);
            map.GetHitRectangle(200f, 200f, 300f, 20f, (float)(-Math.PI / 4), ref attribute, hits, out count);
            Assert.Equal(0, count);
        }

        [Fact]
        public void FiltersLeaveOutOtherTeamsTypesExceptedAndDisabledObjects()
        {
            int count;
            // Enemies of team 1 only: the building of team 2.
            var enemies = new CollisionObjectAttribute(512, 128, Team.TeamAll, (Team)(0xff ^ (int)Team.Team1), 0);
            map.GetHitLine(0f, 0f, 400f, 400f, ref enemies, hits, out count);
            Assert.Equal(1, count);
            Assert.Equal("building", hits[0].UserData);

            // The object's group must be in the query's mask and the query's group in the object's mask.
            var otherType = new CollisionObjectAttribute(512, 64, Team.TeamAll, Team.TeamAll, 0);
            // otherType differs from Everyone only in the second argument, and maskNotMet only in
            // the first. Either change alone makes a query centred on the unit miss it.
            Assert.False(map.IsHitCircle(100f, 100f, 10f, ref otherType));
            var maskNotMet = new CollisionObjectAttribute(256, 128, Team.TeamAll, Team.TeamAll, 0);
            Assert.False(map.IsHitCircle(100f, 100f, 10f, ref maskNotMet));

            // A building queries around itself without finding its own obstacle.
            var grid = new GridMap(32, 32, 32f);
            // The obstacle's centre (200,200) is also on the diagonal, so the unfiltered line
            // finds three objects.
            var obstacle = new ObstacleObject(grid, map, 1, 32f, 32f, 128, 512) { PositionX = 200f, PositionY = 200f, IsHit = true };
            // The fixture's Dispose does not know these two, so finally releases them even when an
            // assertion throws, obstacle before grid.
            try
            {
                var everyoneButObstacle = Everyone();
                map.GetHitLine(0f, 0f, 400f, 400f, ref everyoneButObstacle, hits, out count);
                Assert.Equal(3, count);
                // Setting ExceptionSelf to the obstacle's CollisionPtr drops only that object from
                // the result.
                everyoneButObstacle.ExceptionSelf = obstacle.CollisionPtr;
                map.GetHitLine(0f, 0f, 400f, 400f, ref everyoneButObstacle, hits, out count);
                Assert.Equal(2, count);
                Assert.DoesNotContain(obstacle, new[] { hits[0].UserData, hits[1].UserData });
            }
            finally
            {
                obstacle.Dispose();
                grid.Dispose();
            }

            var everyone = Everyone();
            // Turning IsHit off hides the unit even from a query at its own centre. The change
            // stays in this test's fixture.
            circle.IsHit = false;
            Assert.False(map.IsHitCircle(100f, 100f, 10f, ref everyone));
        }

        [Fact]
        public void UtlsTestsCircleAgainstCircleAndRectangle()
        {
            // Two radius-5 circles touch when their centres are at most 10 apart: 9 hits and 11
            // misses.
            Assert.True(Utls.IsHit(0f, 0f, 5f, 9f, 0f, 5f));
            Assert.False(Utls.IsHit(0f, 0f, 5f, 11f, 0f, 5f));
            // The assertions fit a rectangle centred on its position. For 32 x 32 at (20,0) the
            // near edge is at x 4, within radius 5. For 20 x 20 at (20,20) the nearest corner
            // (10,10) is about 14.1 away.
            Assert.True(Utls.IsHit(0f, 0f, 5f, 20f, 0f, 32f, 32f));
            Assert.False(Utls.IsHit(0f, 0f, 5f, 20f, 20f, 20f, 20f));
        }
    }
}
