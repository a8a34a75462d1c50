/*
 * The default cursor behaviour: scrolls the screen when the cursor leaves the valid area, dims the
 * cursor while any mouse button is held, and draws the drag-selection rectangle.
 */
using System;
using umw;
using Collision;
using thrts.Network;
using thrts.Extention;

namespace thrts.Game
{
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using Color = umw.Color;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	class NormalCursorState : ICursorState
	{
		UIScene uiScene;

		public NormalCursorState( UIScene uiScene )
		{
			this.uiScene = uiScene;
		}

		public void OutofValidArea( Point2D delta )
		{
			var v = Config.Instance.ConfigRoot.BasicSetting.ScreenScrollSetting.MouseScrollSpeed;
			// Each axis keeps only the sign of delta and gets a fixed speed: three quarters of the
			// configured speed when that axis's offset is under 10, the full speed otherwise. With
			// a speed of 20 and a delta of (-4, 15), the result is (-15, 20). A zero axis stays
			// zero because Math.Sign(0) is 0.
			delta = new Point2D( Math.Sign( delta.X ) * ( Math.Abs( delta.X ) < 10 ? v * 3 / 4 : v ), Math.Sign( delta.Y ) * ( Math.Abs( delta.Y ) < 10 ? v * 3 / 4 : v ) );
			uiScene.MoveScreenPosition( delta );
		}

		public void Update( CursorActor cursor )
		{
			// Left, wheel or right button down turns the cursor light gray; any other state
			// restores white.
			if ( ( cursor.MouseInfo.LeftState == MouseState.Down || cursor.MouseInfo.WheelState == MouseState.Down || cursor.MouseInfo.RightState == MouseState.Down ) )
			{
				cursor.Color = umw.Color.LightGray;
			}
			else
				cursor.Color = umw.Color.White;
		}

		/// <summary>
		/// Draws the rectangle outline as four green one-pixel lines: top, right, bottom, then
		/// left. The shared priority int.MaxValue / 8 is the same for all four.
		/// </summary>
		public void DrawRectArea( CursorActor cursor, umw.RectI recti )
		{
			cursor.Scene.DrawLine(
				new umw.Vector2D( recti.X, recti.Y ),
				new umw.Vector2D( recti.X + recti.Width, recti.Y ),
				Color.Green, Color.Green, 1.0f, umw.AlphaBlend.AlphaBlend, int.MaxValue / 8 );
			cursor.Scene.DrawLine(
				new umw.Vector2D( recti.X + recti.Width, recti.Y ),
				new umw.Vector2D( recti.X + recti.Width, recti.Y + recti.Height ),
				Color.Green, Color.Green, 1.0f, umw.AlphaBlend.AlphaBlend, int.MaxValue / 8 );
			cursor.Scene.DrawLine(
				new umw.Vector2D( recti.X + recti.Width, recti.Y + recti.Height ),
				new umw.Vector2D( recti.X, recti.Y + recti.Height ),
				Color.Green, Color.Green, 1.0f, umw.AlphaBlend.AlphaBlend, int.MaxValue / 8 );
			cursor.Scene.DrawLine(
				new umw.Vector2D( recti.X, recti.Y + recti.Height ),
				new umw.Vector2D( recti.X, recti.Y ),
				Color.Green, Color.Green, 1.0f, umw.AlphaBlend.AlphaBlend, int.MaxValue / 8 );
		}
	}
}
