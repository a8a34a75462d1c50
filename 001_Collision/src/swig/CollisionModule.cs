/*
 * An empty module class in the swig namespace with only a parameterless constructor.
 */
namespace Collision.swig
{
    public class CollisionModule
    {
        public CollisionModule()
        {
        }
    }
}
