/*
 * Renders the editor's 3D view and answers screen-to-terrain picking. An orbit camera is defined
 * by elevation, azimuth, distance and a ground target. CalculateCamera and ResizePerspective each
 * rebuild the combined view-projection matrix and its inverse, and every screen query unprojects
 * through that inverse. Terrain ray casts use a Y-up space, while the editor side keeps ground
 * position in X/Y and height in Z, so inputs and results swap Y and Z at that boundary. OnUpdated
 * runs each frame: it updates the collision map, editor and cursor, then draws selection markers,
 * the optional grid and the managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts.GameCommon;
using umw;

namespace thrtsMapEditor.CM
{
	class CoreScene : FieldSceneBase
	{
		Core core;

		/// <summary>
		/// Mouse position in pixels, set from outside and turned into a terrain readout each frame
		/// by OnUpdated.
		/// </summary>
		public Point2D MousePosition;

		Texture texSelectionCircle1;
		/// <summary>
		/// Square selection markers indexed by object size minus one, so sizes 1 to 4 use slots 0
		/// to 3.
		/// </summary>
		Texture[] texSelectionSquares = new Texture[4];

		LineRenderer3D gridRenderer;
		SpriteRenderer3D areaRenderer;

		/// <summary>
		/// Orbit camera: elevation above the ground plane and azimuth around the target, both in
		/// degrees, plus distance from the target in world units.
		/// </summary>
		float freeCameraRotX = 30f;
		float freeCameraRotY = -135f;
		float freeCameraDistance = 800f;
		/// <summary>
		/// Orbit centre on the ground plane; X maps to world X and Y to world Z, at height 0.
		/// </summary>
		Vector2D freeCameraTarget;

		Matrix44 projectionMat;
		Matrix44 cameraMat;
		Matrix44 cameraProjectionMat;
		/// <summary>
		/// Inverse of the combined view-projection matrix, used to unproject screen points in
		/// GetRayFromScreenPosition and MoveCamera.
		/// </summary>
		Matrix44 cameraProjectionInvMat;

		Point2D displaySize;

		public CoreScene( Core core, int width, int height, Scene3DShaderFlags flags ) :
			base( width, height, flags )
		{
			this.core = core;

			texSelectionCircle1 = LoadTextureDDSorPNG( "System/UI/SelectionCircle1" );

			texSelectionSquares[0] = LoadTextureDDSorPNG( "System/UI/SelectionSquare1" );
			texSelectionSquares[1] = LoadTextureDDSorPNG( "System/UI/SelectionSquare2" );
			texSelectionSquares[2] = LoadTextureDDSorPNG( "System/UI/SelectionSquare3" );
			texSelectionSquares[3] = LoadTextureDDSorPNG( "System/UI/SelectionSquare4" );

			core.Environment.Param.Apply( this );

			gridRenderer = AddLineRenderer( SpriteRenderer3DStage.BeforeTransparentBackGroundSprite, (byte)0 );

			// Area rectangles neither write nor test depth, so terrain never hides them.
			areaRenderer = AddSpriteRenderer( SpriteRenderer3DStage.BeforeTransparentBackGroundSprite, (byte)0 );
			areaRenderer.DepthWrite = false;
			areaRenderer.DepthTest = false;

			ResizePerspective( width, height );
		}

		public void SetFreeCameraTarget( Vector2D target )
		{
			freeCameraTarget = target;
			CalculateCamera();
		}

		/// <summary>
		/// Places the eye on a sphere around the target. Elevation gives the height
		/// sin(rotX)·distance and the horizontal radius cos(rotX)·distance, and the azimuth splits
		/// that radius into x and z. With the defaults 30°, -135° and 800, the height is about 400
		/// and the radius about 693, so the eye sits about 490 back along both negative X and
		/// negative Z.
		/// </summary>
		void CalculateCamera()
		{
			float h;
			GetHeight( freeCameraTarget, out h );

			float y = (float)Math.Sin( freeCameraRotX / 180f * 3.14 ) * freeCameraDistance;

			float yzr = (float)Math.Cos( freeCameraRotX / 180f * 3.14 ) * freeCameraDistance;

			float z = (float)Math.Cos( freeCameraRotY / 180f * 3.14 ) * yzr;
			float x = (float)Math.Sin( freeCameraRotY / 180f * 3.14 ) * yzr;

			Vector3D cp = new Vector3D( freeCameraTarget.X, 0, freeCameraTarget.Y ) + new Vector3D( x, y, z );
			Vector3D ct = new Vector3D( freeCameraTarget.X, 0, freeCameraTarget.Y );
			Vector3D uv = new Vector3D( 0, 1, 0 );

			SetViewpointCamera(
				0, 
				cp,
				ct, 
				uv );

			// This matrix copy mirrors the engine camera so that picking sees the same view; the
			// product and its inverse must be rebuilt whenever either matrix changes.
			cameraMat.LookAtRH( ref cp, ref ct, ref uv );
			Matrix44.Mul( ref cameraProjectionMat, ref cameraMat, ref projectionMat );
			Matrix44.Inverse( ref cameraProjectionInvMat, ref cameraProjectionMat );
		}

		/// <summary>
		/// Near and far planes follow the zoom distance. At 800 they are 200 and 7800; at a
		/// distance of 650 or less, near stays at 50.
		/// </summary>
		public void ResizePerspective( int width, int height )
		{
			displaySize.X = width;
			displaySize.Y = height;
			float near = Math.Max( freeCameraDistance - 600f, 50f );
			float far = freeCameraDistance + 7000f;

			float fov = 0.5f;
			float aspect = (float)width / (float)height;

			SetViewpointEnable( 0, true );
			SetViewpointTarget( 0, new RectI( 0, 0, width, height ) );
			SetViewpointPerspectiveProjection( 0, fov, aspect, near, far );

			projectionMat.PerspectiveFovRH( fov, aspect, near, far );
			Matrix44.Mul( ref cameraProjectionMat, ref cameraMat, ref projectionMat );
			Matrix44.Inverse( ref cameraProjectionInvMat, ref cameraProjectionMat );
		}

		/// <summary>
		/// Unprojects a pixel into a world segment from depth 0 (near plane) to depth 1 (far
		/// plane). Pixels map to -1..1 with Y flipped, so on an 800×600 view pixel (200,150)
		/// becomes (-0.5, 0.5). Each point is divided by its w to undo the perspective.
		/// </summary>
		public void GetRayFromScreenPosition( Point2D screenPos, out Vector3D start, out Vector3D end )
		{
			Vector3D screenStart = new Vector3D( ((float)screenPos.X / (float)displaySize.X) * 2.0f - 1.0f, ((float)-screenPos.Y / (float)displaySize.Y) * 2.0f + 1.0f, 0.0f );
			Vector3D screenEnd = new Vector3D( ((float)screenPos.X / (float)displaySize.X) * 2.0f - 1.0f, ((float)-screenPos.Y / (float)displaySize.Y) * 2.0f + 1.0f, 1.0f );

			float w1;
			Vector3D.Transform( out start, out w1, ref screenStart, ref cameraProjectionInvMat );

			float w2;
			Vector3D.Transform( out end, out w2, ref screenEnd, ref cameraProjectionInvMat );

			start.X = start.X / w1;
			start.Y = start.Y / w1;
			start.Z = start.Z / w1;

			end.X = end.X / w2;
			end.Y = end.Y / w2;
			end.Z = end.Z / w2;
		}

		void SetSSAO()
		{
			base.SetSSAOParameters( 16, 3600f, 0.00001f, 300, 10 );
		}

		public override void OnUpdated()
		{
			SetSSAO();

			CollisionMap.Update();

			core.UpdateEditor();

			core.Cursor.Update();

			{
				var pos = new umw.Point2D();
				pos.X = core.CoreScene.MousePosition.X;
				pos.Y = core.CoreScene.MousePosition.Y;
				Vector3D r = new Vector3D();
				if( GetPointFromScreenPosition( pos, ref r ) )
				{
					core.MousePosition = string.Format( "({0},{1},{2})({3},{4})", ((int)r.X).ToString( "00000" ), ((int)r.Y).ToString( "00000" ), ((int)r.Z).ToString( "00000" ), ((int)r.X / 32).ToString( "00000" ), ((int)r.Y / 32).ToString( "00000" ) );
				}
			}

			// Markers appear only while the Unit, Building or Resource editor is on its Edit
			// subtab.
			if( core.SelectedTab == Core.Tab.Unit && core.Unit.SelectedTab == UnitEditor.Tab.Edit )
			{
				foreach( var unit in core.Unit.SelectedUnitInEditTab )
				{
					DrawMarkers( unit.Position.X, unit.Position.Y, unit.Position.Z, texSelectionCircle1 );
				}
			}
			else if( core.SelectedTab == Core.Tab.Building && core.Building.SelectedTab == BuildingEditor.Tab.Edit )
			{
				foreach( var building in core.Building.SelectedBuildingInEditTab )
				{
					DrawMarkers( building.Position.X, building.Position.Y, building.Position.Z, texSelectionSquares[ building.Parameter.Parameter.Size - 1] );
				}
			}
			else if( core.SelectedTab == Core.Tab.Resource && core.Resource.SelectedTab == ResourceEditor.Tab.Edit )
			{
				foreach( var resource in core.Resource.SelectedResourceInEditTab )
				{
					DrawMarkers( resource.Position.X, resource.Position.Y, resource.Position.Z, texSelectionSquares[resource.Parameter.Parameter.Size -1] );
				}
			}

			if( core.ShowGrid )
			{
				DrawGrids();
			}

			core.UnitManager.Draw();
			core.AreaManager.Draw();
		}

		/// <summary>
		/// Draws a 41 by 41 cell grid of 32-unit tiles around the target, snapped to a multiple of
		/// 32 by truncation (X 100 gives 96). Each cell adds one edge along X and one along Z. Each
		/// edge is split at its midpoint so it follows the terrain at three samples, raised 0.5
		/// above the surface. Lines on multiples of half the map size times 32 get the third
		/// colour, other multiples of 512 the second, and the rest the first. The half-map test
		/// comes first, so it wins when a line is both.
		/// </summary>
		void DrawGrids()
		{
			float gridx = freeCameraTarget.X;
			float gridy = freeCameraTarget.Y;

			gridx = (int)( gridx / 32 ) * 32;
			gridy = (int)( gridy / 32 ) * 32;

			for( int iy = -20; iy <= 20; iy++ )
			{
				for( int ix = -20; ix <= 20; ix++ )
				{
					float h = 0;
					Vector3D a = new Vector3D( gridx + ix * 32, 0, gridy + iy * 32 );
					Vector3D c = new Vector3D( gridx + ix * 32+16, 0, gridy + iy * 32 );
					Vector3D b = new Vector3D( gridx + ix * 32 + 32, 0, gridy + iy * 32 );

					GetHeight( new Vector2D( a.X, a.Z ), out h );
					a.Y = h + 0.5f;
					GetHeight( new Vector2D( c.X, c.Z ), out h );
					c.Y = h + 0.5f;
					GetHeight( new Vector2D( b.X, b.Z ), out h );
					b.Y = h + 0.5f;

					var grid1 = new Color( 1f, 0.5f, 0f, 1f );
					var grid2 = new Color( 1f, 0.9f, 0f, 1f );
					var grid3 = new Color( 0.5f, 0.9f, 0f, 1f );

					if( (int)a.Z % (core.MapData.Size / 2 * 32) == 0 )
					{
						gridRenderer.DrawLine(
							ref a,
							ref c,
							ref grid3,
							ref grid3,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c,
							ref b,
							ref grid3,
							ref grid3,
							AlphaBlend.Alpha
							);
					}
					else if( (int)a.Z % 512 == 0 )
					{
						gridRenderer.DrawLine(
							ref a,
							ref c,
							ref grid2,
							ref grid2,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c,
							ref b,
							ref grid2,
							ref grid2,
							AlphaBlend.Alpha
							);
					}
					else
					{
						gridRenderer.DrawLine(
							ref a,
							ref c,
							ref grid1,
							ref grid1,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c,
							ref b,
							ref grid1,
							ref grid1,
							AlphaBlend.Alpha
							);
					}

					h = 0;
					Vector3D a2 = new Vector3D( gridx + ix * 32, 0, gridy + iy * 32 );
					Vector3D c2 = new Vector3D( gridx + ix * 32, 0, gridy + iy * 32+16 );
					Vector3D b2 = new Vector3D( gridx + ix * 32, 0, gridy + iy * 32 + 32 );

					GetHeight( new Vector2D( a2.X, a2.Z ), out h );
					a2.Y = h+0.5f;
					GetHeight( new Vector2D( c2.X, c2.Z ), out h );
					c2.Y = h+0.5f;
					GetHeight( new Vector2D( b2.X, b2.Z ), out h );
					b2.Y = h+0.5f;

					// Same colour choice for the edges running along Z, keyed on their X
					// coordinate.
					if( (int)a2.X % (core.MapData.Size / 2 * 32) == 0 )
					{
						gridRenderer.DrawLine(
							ref a2,
							ref c2,
							ref grid3,
							ref grid3,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c2,
							ref b2,
							ref grid3,
							ref grid3,
							AlphaBlend.Alpha
							);
					}
					else if( (int)a2.X % 512 == 0 )
					{
						gridRenderer.DrawLine(
							ref a2,
							ref c2,
							ref grid2,
							ref grid2,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c2,
							ref b2,
							ref grid2,
							ref grid2,
							AlphaBlend.Alpha
							);
					}
					else
					{
						gridRenderer.DrawLine(
							ref a2,
							ref c2,
							ref grid1,
							ref grid1,
							AlphaBlend.Alpha
							);
						gridRenderer.DrawLine(
							ref c2,
							ref b2,
							ref grid1,
							ref grid1,
							AlphaBlend.Alpha
							);
					}
				}
			}
			
		}


		/// <summary>
		/// Pans the target by a drag. Unprojecting NDC (0,0), (2,0) and (0,-2) at far depth gives
		/// world vectors for one full screen width rightward and one full height downward on the
		/// far plane. The drag's fraction of the viewport scales these, so 80 pixels on an 800-wide
		/// view moves a tenth of that width. Only the X and Z parts move the target.
		/// </summary>
		public void MoveCamera( float dx, float dy )
		{
			Vector3D posNear = new Vector3D( 0, 0, 1 );
			Vector3D posFarX = new Vector3D( 2, 0, 1 );
			Vector3D posFarY = new Vector3D( 0, -2, 1 );

			float w;
			Vector3D.Transform( out posNear, out w, ref posNear, ref cameraProjectionInvMat );

			float w2;
			Vector3D.Transform( out posFarX, out w2, ref posFarX, ref cameraProjectionInvMat );

			float w3;
			Vector3D.Transform( out posFarY, out w3, ref posFarY, ref cameraProjectionInvMat );

			posNear.X = posNear.X / w;
			posNear.Y = posNear.Y / w;
			posNear.Z = posNear.Z / w;

			posFarX.X = posFarX.X / w2;
			posFarX.Y = posFarX.Y / w2;
			posFarX.Z = posFarX.Z / w2;

			posFarY.X = posFarY.X / w3;
			posFarY.Y = posFarY.Y / w3;
			posFarY.Z = posFarY.Z / w3;

			posFarX -= posNear;
			posFarY -= posNear;

			float rdx = (float)dx / displaySize.X;
			float rdy = (float)dy / displaySize.Y;

			freeCameraTarget.X += posFarX.X * rdx + posFarY.X * rdy;
			freeCameraTarget.Y += posFarX.Z * rdx + posFarY.Z * rdy;
			
			SetFreeCameraTarget( freeCameraTarget );
		}

		public void RotCamera( float dx, float dy )
		{
			freeCameraRotX -= dy;
			freeCameraRotY -= dx;

			CalculateCamera();
		}

		/// <summary>
		/// Refreshes the near and far planes, which depend on the distance, before moving the eye.
		/// </summary>
		public void ZoomCamera( int d )
		{
			freeCameraDistance += d;
			ResizePerspective( displaySize.X, displaySize.Y );
			CalculateCamera();
		}

		/// <summary>
		/// Returns false, leaving result untouched, when there is no map or no hit; otherwise the
		/// hit comes back as (X, ground Y, height).
		/// </summary>
		public bool GetPointFromScreenPosition( Point2D screen, ref Vector3D result )
		{
			if( core.MapData == null ) return false;

	        Vector3D start, end;
	        GetRayFromScreenPosition( screen, out start, out end );

			Vector3D hit;
			if( core.MapData.Terrain.RayCast( ref start, ref end, out hit ) )
			{
				result = new Vector3D( hit.X, hit.Z, hit.Y );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adding 16 before dividing by 32 rounds to the nearest tile corner, so X 47 gives 1 and X
		/// 48 gives 2. Corners run from 0 to Size inclusive, and lattice is written only on
		/// success. Because the cast truncates toward zero, hits from just above -48 up to 16 all
		/// give 0.
		/// </summary>
		public bool GetTileLatticePointFromScreenPosition( Point2D screen, ref Point2D lattice )
		{
			if( core.MapData == null ) return false;

			float x, y;

			Vector3D start, end;
			GetRayFromScreenPosition( screen, out start, out end );

			Vector3D hit;
			if( core.MapData.Terrain.RayCast( ref start, ref end, out hit ) )
			{
				x = hit.X;
				y = hit.Z;
			}
			else
			{
				return false;
			}

			int lx = (int)( ( x + 16 ) / 32 );
			int ly = (int)( ( y + 16 ) / 32 );

			if( lx < 0 ) return false;
			if( ly < 0 ) return false;
			if( lx > core.MapData.Size ) return false;
			if( ly > core.MapData.Size ) return false;

			lattice.X = lx;
			lattice.Y = ly;

			return true;
		}


		/// <summary>
		/// Collects objects in collision type group 1, on any team, that meet a radius-1 circle at
		/// the picked ground point and whose UserData has the requested type. Returns an empty
		/// array when nothing is picked; the hit buffer holds 16 entries.
		/// </summary>
		public Type[] GetObjectsOnPointBasedOnScreenPosition<Type>( Point2D screen ) where Type : class
		{
			Vector3D r = new Vector3D();
			if( !GetPointFromScreenPosition( screen, ref r ) )
			{
				return new Type[0];
			}

			Collision.CollisionObject[] objs = new Collision.CollisionObject[16];
			int hitNum;

			Collision.CollisionObjectAttribute attr = new Collision.CollisionObjectAttribute();
			attr.TypeGroup = 1;
			attr.TypeMask = 1;
			attr.Team = Collision.Team.TeamAll;
			attr.TeamMask = Collision.Team.TeamAll;
			core.CoreScene.CollisionMap.GetHitCircle( r.X, r.Y, 1.0f, ref attr, objs, out hitNum );

			List<Type> ret = new List<Type>();

			for( int i = 0; i < hitNum; i++ )
			{
				if( objs[i].UserData is Type )
				{
					ret.Add( objs[i].UserData as Type );
				}
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Takes a ground-plane point (world X and Z in render space); always returns true and
		/// needs core.MapData to be set.
		/// </summary>
		public bool GetHeight( Vector2D pos, out float height )
		{
			height = core.MapData.Terrain.GetHeightOnPoint( pos.X, pos.Y );
			return true;
		}

		/// <summary>
		/// Takes editor-side points and swaps them into terrain space on copies, so the caller's
		/// from and to stay unchanged. The swap back on result runs even when the ray misses.
		/// </summary>
		public bool RayCastInField( ref Vector3D from, ref Vector3D to, out Vector3D result )
		{
			var f1 = from;
			var t1 = to;

			{
				float w = f1.Y;
				f1.Y = f1.Z;
				f1.Z = w;

				w = t1.Y;
				t1.Y = t1.Z;
				t1.Z = w;
			}

			var ret = core.MapData.Terrain.RayCast( ref f1, ref t1, out result );

			{
				float w = result.Y;
				result.Y = result.Z;
				result.Z = w;
			}

			return ret;
		}

		/// <summary>
		/// The centre is editor-side (height in Z); width runs along X and height along the ground
		/// Y axis, at the centre's height.
		/// </summary>
		public void DrawAreaRectangle( Vector3D center, float width, float height, Color color )
		{

			// Each edge becomes a flat quad two units wide: the direction rotated 90° in the
			// horizontal plane gives a ±1 offset to each side.
			Action<Vector3D, Vector3D> drawLine = ( sp, ep ) =>
			{
				var uv0 = new RectF( 0, 0, 1, 1 );

				var normal = ep - sp;
				normal.Normalize();

				var xvec = normal;
				xvec.X = normal.Z;
				xvec.Z = -normal.X;

				var lup = new Vector3D( sp.X - xvec.X, sp.Y, sp.Z - xvec.Z );
				var rup = new Vector3D( sp.X + xvec.X, sp.Y, sp.Z + xvec.Z );
				var ldown = new Vector3D( ep.X - xvec.X, ep.Y, ep.Z - xvec.Z );
				var rdown = new Vector3D( ep.X + xvec.X, ep.Y, ep.Z + xvec.Z );

				areaRenderer.DrawPolygon( ref lup, ref rup, ref ldown, ref rdown, ref color, ref uv0, null, false, false, AlphaBlend.Alpha );
			};

			var c = new Vector3D( center.X, center.Z, center.Y );

			drawLine( c + new Vector3D( width / 2, 0f, -height / 2 ), c + new Vector3D( -width / 2, 0f, -height / 2 ) );
			drawLine( c + new Vector3D( width / 2, 0f, height / 2 ), c + new Vector3D( -width / 2, 0f, height / 2 ) );
			drawLine( c + new Vector3D( -width / 2, 0f, -height / 2 ), c + new Vector3D( -width / 2, 0f, height / 2 ) );
			drawLine( c + new Vector3D( width / 2, 0f, -height / 2 ), c + new Vector3D( width / 2, 0f, height / 2 ) );

		}

		/// <summary>
		/// Tries .dds first and falls back to .png; returns whatever the second attempt gives.
		/// </summary>
		public static Texture LoadTextureDDSorPNG( string path )
		{
			var t = GraphicsManager.CreateTexture( path + ".dds" );
			if( t == null )
			{
				t = GraphicsManager.CreateTexture( path + ".png" );
			}
			return t;
		}
	}
}
