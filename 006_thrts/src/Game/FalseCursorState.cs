using umw;
using Collision;
using thrts.Network;
using thrts.Manager;
using thrts.Extention;
using Hasse;

namespace thrts.Game
{
	class FalseCursorState : ICursorState
	{
		public void OutofValidArea( Point2D delta )
		{
		}

		public void Update( Actor.CursorActor cursor )
		{
		}

		public void DrawRectArea( Actor.CursorActor cursor, umw.RectI recti )
		{
		}

	}
}
