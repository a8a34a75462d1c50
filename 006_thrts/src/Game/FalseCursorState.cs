/*
 * A cursor state in which every callback does nothing: no edge scrolling, no recolouring and no
 * selection rectangle.
 */
using umw;
using Collision;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game
{
	class FalseCursorState : ICursorState
	{
		public void OutofValidArea( Point2D delta )
		{
		}

		public void Update( CursorActor cursor )
		{
		}

		public void DrawRectArea( CursorActor cursor, umw.RectI recti )
		{
		}

	}
}
