/*
 * A short cut-in banner for a bomb: a textured actor that slides in from the right edge of the
 * screen, fades in, holds, fades out and then removes itself. The constructor does all the set-up.
 * It sizes the source rectangle to the texture, picks the banner's height from the display width,
 * and queues position and alpha movers. OnDraw draws the texture each frame with the actor's
 * current Color, so the alpha movers control visibility.
 */
using umw;
using Collision;

namespace thrts.Game
{
	using Vector2D = umw.Vector2D;
	using CenterPosition = umw.CenterPosition;
	using Color = umw.Color;
	using AlphaBlend = umw.AlphaBlend;
	using RectF = umw.RectF;
	class BombCutinActor : Actor2D
	{
		Vector2D pos = new Vector2D( 0, 0 ), scale = new Vector2D( 1, 1 );
		RectF rect = new RectF( 0, 0, 256, 256 ), backgroundRect;
		umw.Color backgroundColor = umw.Color.Black;
		Texture texture;
		int priority;

		World world;

		public BombCutinActor( World world, Texture texture, int priority )
		{
			this.world = world;
			this.priority = priority;
			// Alpha starts at 0, so the banner is invisible until the first alpha mover raises it.
			this.Color = umw.Color.White;
			this.Color.A = 0.0f;
			this.texture = texture;

			this.rect.Width = texture.Size.X;
			this.rect.Height = texture.Size.Y;
			this.backgroundRect.Width = ScreenConfiguration.ScreenWidth;
			this.backgroundRect.Height = ScreenConfiguration.ScreenHeight;

			int Height = 0;

			// An 800-wide display places the banner at Y 100; any other display width places it at
			// Y 150.
			if ( Core.DisplaySize.X == 800 )
			{
				Height = 100;
			}
			else
			{
				Height = 150;
			}

			// Starts at the right screen edge so the position movers slide it leftwards into view.
			Position.X = ScreenConfiguration.ScreenWidth * 1.0f;
			Position.Y = Height;

			// Fade-out and vanish are chained as completion callbacks. The banner fades in, the
			// fade-out is queued with arguments 15 and 10 once the fade-in ends, and BeVanished
			// runs only after the fade-out finishes.
			this.AddMover( Actor2DMover.EaseAlphaTo( 1.0f, EasingStart.StartSlowly1, EasingEnd.End ), 0, 10,
				a => a.AddMover( Actor2DMover.EaseAlphaTo( 0.0f, EasingStart.StartSlowly1, EasingEnd.End ), 15, 10,
					a_ => a_.BeVanished() ) );

			// The first mover overshoots to X -30 and the second eases back to X 0, which gives a
			// small bounce at the left edge.
			this.AddMover( Actor2DMover.EasePositionTo( new Vector2D( -30, Height ), EasingStart.StartSlowly1, EasingEnd.EndSlowly3 ), 0, 7, null );
			this.AddMover( Actor2DMover.EasePositionTo( new Vector2D( 0, Height ), EasingStart.StartSlowly1, EasingEnd.EndSlowly4 ), 7, 3, null );

			this.IsShown = true;
			this.IsUpdated = true;
		}

		public override void OnVanish( Actor2DReasonForVanished reason )
		{
		}

		public override void OnDraw()
		{
			this.DrawRectangle(
				pos,
				Vector2D.Zero,
				CenterPosition.LeftTop,
				0,
				scale,
				rect,
				this.texture,
				this.Color,
				AlphaBlend.AlphaBlend,
				priority );
		}
	}
}
