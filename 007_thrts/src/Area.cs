/*
 * Named map regions: Area holds a name and a string value and prints its name; AreaRectangle adds
 * two corner points.
 */
namespace thrts
{
    public class Area
    {
        public string Name = string.Empty;
        public string Value = string.Empty;
        public override string ToString()
        {
            return this.Name;
        }
    }

    public class AreaRectangle : Area
    {
        public Point2D Start;
        public Point2D End;
    }
}
