/*
 * Converts a umw vector into the namespace's Vector2D by copying X and Y.
 */
namespace thrts.Extention
{
	internal static class VectorExtention
	{
		public static Vector2D ToModFormat( this umw.Vector2D vec )
		{
			return new Vector2D( vec.X, vec.Y );
		}
	}
}
