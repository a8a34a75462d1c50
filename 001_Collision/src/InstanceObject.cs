/*
 * Base type whose subclasses return pathfinding and obstacle views of themselves.
 */
namespace Collision
{
    public abstract class InstanceObject
    {
        public abstract PathFindingObject GetThisAsPathfindingObject();

        public abstract ObstacleObject GetThisAsObstacleObject();

    }
}
