/*
 * Keeps non-selectable map obstacles in a 16×16 grid of buckets keyed by map position, along with
 * a list of keep-out area collisions. Create puts each obstacle into the bucket for its X/Y
 * position. Draw converts the screen corners to map coordinates and visits only the buckets they
 * span, widened by one. It records the obstacles whose Draw returned true, and the next Update
 * calls Reset on those and empties the record, so Draw and Update are meant to alternate. Dispose
 * releases the keep-out areas and every obstacle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
	class ObstacleManager
	{
		/// <summary>
		/// With the divide by 32 and then by this count, each bucket covers 512 map units per side,
		/// so the grid spans map positions 0 up to 8192 on each axis.
		/// </summary>
		const int DivisionCount = 16;

		public World World { get; private set; }

		/// <summary>
		/// Buckets are indexed row-major as divY * DivisionCount + divX.
		/// </summary>
		List<UnselectableObstacle>[] resources = new List<UnselectableObstacle>[ DivisionCount * DivisionCount ];

		/// <summary>
		/// Obstacles that reported drawing in the last Draw, waiting for Reset in Update.
		/// </summary>
		List<UnselectableObstacle> drawn = new List<UnselectableObstacle>();

		List<KeepoutArea> keepoutAreaCollisions = new List<KeepoutArea>();

		Queue<Resource> removingQueue = new Queue<Resource>();

		Dictionary<int, Resource> uniqueIDtoResource = new Dictionary<int, Resource>();

		public ObstacleManager( World world )
		{
			World = world;

			for( int i = 0; i < resources.Length; i++ )
			{
				resources[ i ] = new List<UnselectableObstacle>();
			}
		}

		/// <summary>
		/// 0レイヤに進入禁止エリアを作ります
		/// </summary>
		/// <param name="fx"></param>
		/// <param name="fy"></param>
		/// <param name="length"></param>
		public void CreateKeepoutAreaLayer1( float fx, float fy, float length )
		{
			keepoutAreaCollisions.Add( new KeepoutArea( World, fx, fy, length, true, false ) ); 
		}

		/// <summary>
		/// 進入禁止エリアを作ります
		/// </summary>
		/// <param name="fx"></param>
		/// <param name="fy"></param>
		/// <param name="length"></param>
		public void CreateKeepoutArea( float fx, float fy, float length )
		{
			keepoutAreaCollisions.Add( new KeepoutArea( World, fx, fy, length, false, false ) );
		}

		/// <summary>
		/// 上空仕様進入禁止エリアを作ります
		/// </summary>
		/// <param name="fx"></param>
		/// <param name="fy"></param>
		/// <param name="length"></param>
		public void CreateKeepoutAreaToSky( float fx, float fy, float length )
		{
			keepoutAreaCollisions.Add( new KeepoutArea( World, fx, fy, length, false, true ) );
		}

		/// <summary>
		/// 進入禁止エリアを解除します
		/// </summary>
		public void ResetCollisions()
		{
			foreach( var c in this.keepoutAreaCollisions )
			{
				c.Dispose();
			}
			// Emptying the list after disposal keeps a later call from disposing the same areas
			// twice.
			this.keepoutAreaCollisions.Clear();
		}

		/// <summary>
		/// オブジェクトを作成します
		/// </summary>
		public UnselectableObstacle Create( UnselectableObstacleParameterValue parameter, float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float scaleX, float scaleY, float scaleZ )
		{
			// Example: posX 1000 gives 1000/32 = 31.25, truncated to 31, then 31/16 = 1, so column
			// 1.
			int divX = (int)( posX / 32f ) / DivisionCount;
			int divY = (int)( posY / 32f ) / DivisionCount;
			int division = divY * DivisionCount + divX;

			int uniqueID = World.GetUniqueID();

			var resource = new UnselectableObstacle( World, uniqueID, parameter, division, posX, posY, posZ, rotX, rotY, rotZ, scaleX, scaleY, scaleZ );
			resources[ division ].Add( resource );
			
			return resource;
		}

		/// <summary>
		/// オブジェクトを作成します
		/// </summary>
		public UnselectableObstacle Create( string parameter, float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float scaleX, float scaleY, float scaleZ )
		{
			// Matches on the full type name of each parameter's Parameter object; with no match p
			// is null and is passed on as is.
			var p = World.Map_.UnselectableParameters.FirstOrDefault( r => r.Parameter.GetType().FullName == parameter );

			return Create( p, posX, posY, posZ, rotX, rotY, rotZ, scaleX, scaleY, scaleZ );
		}

		/// <summary>
		/// Frame counter handed to each obstacle's Draw, advanced once per Draw call.
		/// </summary>
		int time;

		/// <summary>
		/// オブジェクトを更新します
		/// </summary>
		public void Update()
		{
			foreach( var r in drawn )
			{
				r.Reset();
			}

			drawn.Clear();
		}

		/// <summary>
		/// オブジェクトを描画します
		/// </summary>
		public void Draw()
		{
			float screenEdgeX, screenEdgeY;
			Utl.ScreenPostoMapPos( (float)World.UIScene.ViewStatus.ScreenPosition.X, (float)World.UIScene.ViewStatus.ScreenPosition.Y, out screenEdgeX, out screenEdgeY );
			
			float screenEdgeX2, screenEdgeY2;
			Utl.ScreenPostoMapPos( (float)( World.UIScene.ViewStatus.ScreenPosition.X + ScreenConfiguration.ScreenWidth ), (float)( World.UIScene.ViewStatus.ScreenPosition.Y + ScreenConfiguration.ScreenHeight ), out screenEdgeX2, out screenEdgeY2 );

			int fromX = (int)( screenEdgeX / 32f ) / DivisionCount;
			int fromY = (int)( screenEdgeY / 32f ) / DivisionCount;
			int toX = (int)( screenEdgeX2 / 32f ) / DivisionCount;
			int toY = (int)( screenEdgeY2 / 32f ) / DivisionCount;
			
			// The projected corners need not come out in increasing order, so min and max restore
			// a proper range.
			int fromX1 = Math.Min( fromX, toX );
			int toX1 = Math.Max( fromX, toX );
			int fromY1 = Math.Min( fromY, toY );
			int toY1 = Math.Max( fromY, toY );

			// 余裕をもって少し拡げる
			fromX1 -= 1;
			fromY1 -= 1;
			toX1 += 1;
			toY1 += 1;

			// Clamping after the one-bucket margin keeps indices inside 0..15 so resources is
			// never indexed outside its bounds.
			fromX1 = Math.Max( 0, fromX1 );
			fromY1 = Math.Max( 0, fromY1 );
			toX1 = Math.Min( DivisionCount - 1, toX1 );
			toY1 = Math.Min( DivisionCount - 1, toY1 );

			for( int y = fromY1; y <= toY1; y++ )
			{
				for( int x = fromX1; x <= toX1; x++ )
				{
					foreach( var r in resources[ y * DivisionCount + x ] )
					{
						if( r.Draw( time ) )
						{
							drawn.Add( r );
						}
					}
				}
			}
			
			time++;
		}

		~ObstacleManager()
		{
			Dispose();
		}

		public void Dispose()
		{
			lock( this )
			{
				ResetCollisions();

				foreach( var list in resources )
				{
					foreach( var resource in list )
					{
						if( resource != null ) resource.Dispose();
					}
				}

				// Stops the finalizer from running Dispose again once it has been called
				// explicitly.
				GC.SuppressFinalize( this );
			}
		}
	}
}
