/*
 * Static hit tests that pass their arguments unchanged to the swig.CollisionUtls.IsHit overloads.
 */
namespace Collision
{
    public class Utls
    {
        public static bool IsHit(float x1, float y1, float radius1, float x2, float y2, float radius2)
        {
            return swig.CollisionUtls.IsHit(x1, y1, radius1, x2, y2, radius2);
        }

        /// <summary>
        /// Here the second shape takes a width and height where the first overload takes a radius.
        /// </summary>
        public static bool IsHit(float x1, float y1, float radius1, float x2, float y2, float width2, float height2)
        {
            return swig.CollisionUtls.IsHit(x1, y1, radius1, x2, y2, width2, height2);
        }
    }
}
