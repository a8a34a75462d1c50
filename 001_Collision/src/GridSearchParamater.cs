/*
 * Holds plain data structs and an enum naming the start and end settings of a grid search, with no
 * logic of their own.
 */
namespace Collision
{
	public struct GridSearchEndParameter
	{
		/// <summary>
		/// A default-initialised struct has Mode equal to Square, because Square is the zero value.
		/// </summary>
		public GridSearchEndParameterMode Mode;
		public float CenterX;
		public float CenterY;
		public float RadiusMin;
		public float RadiusMax;
		public int Size;
		public int Type;
	}

	public enum GridSearchEndParameterMode
	{
		Square = 0,
		Circle = 1,
		Type = 2,
		FreeSpace = 3,
	}

	public struct GridSearchStartParameter
	{
		public GridSearchStartExtentionMode ExtentionMode;
		public GridSearchStartIgnoreHit IgnoreHit;
		public float CenterX;
		public float CenterY;
		public int Size;
	}
}
