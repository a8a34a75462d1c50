/*
 * A circle collision object: the constructor builds a native circle in the map's native world, and
 * Radius reads and writes it directly.
 */
namespace Collision
{
    public class CollisionObjectCircle : CollisionObject
    {
        private swig.CollisionObjectCircle swigObject;
        public CollisionObjectCircle(CollisionMap map, float radius, ushort group, ushort mask) : base(new swig.CollisionObjectCircle(map.SwigObject, radius, group, mask), map)
        {
            // Cached downcast of the base object, used by Radius.
            swigObject = SwigObject as swig.CollisionObjectCircle;
        }

        public float Radius
        {
            get { return swigObject.GetRadius(); }
            set { swigObject.SetRadius(value); }
        }
    }
}
