/*
 * Wraps a native rectangle collision object built from the map's native object, sizes and masks.
 * Each property reads or writes that native object directly and keeps no local copy.
 */
namespace Collision
{
    public class CollisionObjectRectangle : CollisionObject
    {
        private swig.CollisionObjectRectangle swigObject;

        public CollisionObjectRectangle(CollisionMap map, float width, float height, ushort group, ushort mask)
            : base(new swig.CollisionObjectRectangle(map.SwigObject, width, height, group, mask), map)
        {
            // Typed view of the base's native object; `as` gives null if it has another type.
            swigObject = SwigObject as swig.CollisionObjectRectangle;
        }

        public float Width
        {
            get { return swigObject.GetWidth(); }
        }

        public float Height
        {
            get { return swigObject.GetHeight(); }
        }

        public float Rotation
        {
            get { return swigObject.GetRotation(); }
            set { swigObject.SetRotation(value); }
        }
    }
}
