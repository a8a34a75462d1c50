/*
 * A fixed square obstacle that blocks an area of the ground or sky collision map, with the
 * KeepoutArea stored as the obstacle's UserData.
 */
using Collision;
using umw;
using thrts.Extention;

namespace thrts.Game
{
	class KeepoutArea
	{
		ObstacleObject collision;

		/// <summary>建物を置ける(がけ、水没ゾーンの)レイヤ1のエリアかどうか</summary>
		public bool Layer1 { get; private set; }

		public KeepoutArea( World world, float x, float y, float length, bool layer1, bool toSky )
		{
			ushort collisionMask = 0;
			ushort collisionLabel = 0;
			this.Layer1 = layer1;

			// Layer-1 areas use a different collision mask and label value from other keep-out
			// areas, and are also marked Jumped.
			if ( layer1 )
			{
				collisionMask = 512;
				collisionLabel = 512;
			}
			else
			{
				collisionMask = 768;
				collisionLabel = 768;
			}

			var col = world.FieldScene.CollisionMap;
			var grid = world.FieldScene.GridMap;
			// toSky swaps both the collision map and the grid map, so the obstacle is registered
			// only on the sky layer.
			if ( toSky )
			{
				col = world.FieldScene.CollisionMapSky;
				grid = world.FieldScene.GridMapSky;
			}

			var temp = new ObstacleObject( grid, col, 1, length, length, collisionMask, collisionLabel );
			temp.PositionX = x;
			temp.PositionY = y;
			temp.IsHit = true;
			temp.UserData = this;
			temp.TeamIndex = 8;
			temp.IsFixed = true;
			if ( layer1 ) temp.Jumped = true;
			this.collision = temp;
		}

		/// <summary>
		/// Clears IsHit before disposing, so the obstacle stops taking part in hits even if Dispose
		/// leaves it referenced.
		/// </summary>
		public void Dispose()
		{
			this.collision.IsHit = false;
			this.collision.Dispose();
		}
	}
}
