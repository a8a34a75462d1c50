/*
 * Miscellaneous helpers. Lookup tables for eight directions, giving unit vectors and angles in
 * degrees, are built once in the static constructor. The class also loads textures with a format
 * fallback, computes draw priorities from screen Y and height, selects and draws a sprite-sheet
 * frame for an animation time, and adds damage to a target's per-team damage store.
 */
using System;
using umw;

namespace thrts.Game
{
	/// <summary>
	/// 雑多なメソッド
	/// </summary>
	class Utls
	{
		/// <summary>
		/// sqrt(3)/2 ≈ 0.866; height is divided by it when computing draw priority.
		/// </summary>
		private static readonly float RootThreeDividedTwo = (float)Math.Sqrt(3) / 2.0f;


		/// <summary>
		/// Both tables are indexed by the Direction2D value cast to int; each has 8 entries, so an
		/// index outside 0–7 throws.
		/// </summary>
		static Vector2D[] directions = null;
		static float[] directionAngles = null;
		static Utls()
		{
			// 0.7071 approximates 1/√2, so each diagonal vector has length ≈ 1, like the axis
			// vectors.
			float sqrt2div2 = 0.7071f;
			directions = new Vector2D[8];
			directions[(int)Direction2D.NorthWest] = new Vector2D(-sqrt2div2, -sqrt2div2);
			directions[(int)Direction2D.North] = new Vector2D(0, -1);
			directions[(int)Direction2D.NorthEast] = new Vector2D(sqrt2div2, -sqrt2div2);
			directions[(int)Direction2D.East] = new Vector2D(1, 0);
			directions[(int)Direction2D.SouthEast] = new Vector2D(sqrt2div2, sqrt2div2);
			directions[(int)Direction2D.South] = new Vector2D(0, 1);
			directions[(int)Direction2D.SouthWest] = new Vector2D(-sqrt2div2, sqrt2div2);
			directions[(int)Direction2D.West] = new Vector2D(-1, 0);

			directionAngles = new float[8];
			// Angles start with South at 0 and rise in steps of 45 through SouthEast, East and
			// NorthEast to North at 180, then continue to SouthWest at 315.
			directionAngles[(int)Direction2D.NorthWest] = 225;
			directionAngles[(int)Direction2D.North] = 180;
			directionAngles[(int)Direction2D.NorthEast] = 135;
			directionAngles[(int)Direction2D.East] = 90;
			directionAngles[(int)Direction2D.SouthEast] = 45;
			directionAngles[(int)Direction2D.South] = 0;
			directionAngles[(int)Direction2D.SouthWest] = 315;
			directionAngles[(int)Direction2D.West] = 270;
		}

		public static Vector2D GetDirectionVector(int direction)
		{
			return directions[direction];
		}
		public static float GetDirectionAngle(int direction)
		{
			return directionAngles[direction];
		}

		public static Texture LoadTextureDDSorPNG(string path)
		{
			Texture texture = null;
			// Tries the .dds file first; the .png file is loaded only when that attempt returns
			// null.
			texture = GraphicsManager.CreateTexture(path + ".dds");
			if (texture != null)
			{
				return texture;
			}
			texture = GraphicsManager.CreateTexture(path + ".png");
			// The .png result is returned as is, so the caller gets null when neither load
			// succeeds.
			return texture;
		}
		/// <summary>
		/// 指定した値によってオブジェクトの描画優先度を算出します
		/// </summary>
		/// <param name="screenY">画面座標でのY値</param>
		/// <param name="height">座標でのオブジェクトの高さ</param>
		/// <returns>描画優先度</returns>
		public static int GetObjectDrawingPriority(float screenY, float height = 0)
		{
			// Casts truncate each part separately; for example, screenY 100.7 and height 26 give
			// 100 + (int)(30.02) + 80 = 210.
			return (int)screenY + (int)(height / RootThreeDividedTwo) + 80;
		}

		/// <summary>
		/// Static scratch values that are overwritten on every DrawTextureAnimation call.
		/// </summary>
		private static umw.Vector2D drawCenterPosition;
		private static umw.Vector2D drawScale;
		private static umw.RectF drawRect;
		public static void DrawTextureAnimation(Scene2D target, TextureAnimation animation, umw.Texture texture, int time, ref umw.Vector2D pos, int drawPriority, umw.Color color, int direction = 0 )
		{
			drawCenterPosition.X = animation.Center.X;
			drawCenterPosition.Y = animation.Center.Y;
			drawScale.X = 1f;
			drawScale.Y = 1f;
			// Frame index is elapsed time divided by frame time; for example, time 23 with
			// FrameTime 5 gives frame 4.
			int animationCount = time / animation.FrameTime;
			if (animationCount >= animation.FrameCount)
			{
				// ONE holds the last frame; any other loop type except LOOP leaves the count past
				// the end.
				if (animation.LoopType == TextureAnimation.AnimetionLoopType.ONE)
				{
					animationCount = animation.FrameCount - 1;
				}
				else if (animation.LoopType == TextureAnimation.AnimetionLoopType.LOOP)
				{
					// Frames before FrameLoopStart play once, and the rest repeat. For example,
					// FrameCount 6, FrameLoopStart 2 and count 7 give ((7−2) % 4) + 2 = 3.
					animationCount = ((animationCount - animation.FrameLoopStart) % (animation.FrameCount - animation.FrameLoopStart)) + animation.FrameLoopStart;
				}
			}
			if (animation.HasDirection)
			{
				// In a directional sheet, columns are frames and rows are directions.
				drawRect.X = animation.Offset.X + (animation.Width) * animationCount;
				drawRect.Y = animation.Offset.Y + (animation.Height) * direction;
			}
			else
			{
				// Otherwise the frame wraps within a Count.X × Count.Y grid read row by row; for
				// example, Count.X 4 and frame 6 select column 2, row 1.
				animationCount %= animation.Count.X * animation.Count.Y;
				drawRect.X = animation.Offset.X + (animation.Width) * (animationCount % animation.Count.X);
				drawRect.Y = animation.Offset.Y + (animation.Height) * (animationCount / animation.Count.X);
			}

			drawRect.Width = animation.Width;
			drawRect.Height = animation.Height;

			target.DrawRectangle(pos, drawCenterPosition, (umw.CenterPosition)animation.CenterPosition, 0, drawScale, drawRect, texture, color, (umw.AlphaBlend)animation.AlphaBlend, drawPriority);
		}

		/// <summary>
		/// ダメージログに非中立のユニットからのダメージを入れる処理を行います
		/// </summary>
		/// <param name="o">ダメージを受けたユニット（オブジェクト）</param>
		/// <param name="src">ダメージを与えたオブジェクト</param>
		/// <param name="damage">ダメージ量</param>
		public static void SetDamagePercent(World world, ITargetObject o, object src, int damage)
		{

			// A null source or target adds nothing and returns without error.
			if (src == null)
			{
				return;
			}

			if (o == null)
			{
				return;
			}

			IFaction srcFaction = null;
			Bullet b = src as Bullet;
			if (b != null)
			{
				if (b.Generator != null)
				{
					srcFaction = b.Generator.Faction;
				}
			}
			// When src is both a Bullet and an ITargetObject, this later assignment wins and its
			// own faction is used.
			ITargetObject o2 = src as ITargetObject;
			if (o2 != null)
			{
				srcFaction = o2.Faction;
			}

			//ダメージ相手が自陣じゃないことを確認する
			if (srcFaction != null && !world.IsSameTeam(srcFaction, o.Faction) && !srcFaction.IsNeutral)
			{
				// Damage accumulates into the slot of the source faction's team.
				o.DamageStore[srcFaction.Team] += damage;
			}
			return;
		}

	}
}
