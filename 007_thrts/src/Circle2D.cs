/*
 * Value type for a circle, given as a radius and a Vector2D center. The properties only read and
 * write the two private fields, and Utl.InCircle tests points against it.
 */
namespace thrts
{
    /// <summary>円の構造体</summary>
    public struct Circle2D
    {
        private float radius;
        private Vector2D position;

        /// <summary>円の半径</summary>
        public float Radius
        {
            set { this.radius = value; }
            get { return this.radius; }
        }
        /// <summary>円の座標</summary>
        public Vector2D Position
        {
            set { this.position = value; }
            get { return this.position; }
        }
        public Circle2D(float radius, Vector2D position)
        {
            this.radius = radius;
            this.position = position;
        }
    }
}
