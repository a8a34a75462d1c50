
/*
 * Draws world-space effects attached to game objects each frame: status icons floating over units,
 * flames on damaged buildings, and path lines with ground markers for unit orders and building
 * rally points. Load is an iterator, so no texture or animation is set up until a caller
 * enumerates it, and it must run before any Show method. Update advances the shared counter
 * `time`, which drives animation frames, icon bobbing, marker pulsing and line scrolling. The Show
 * methods turn orders or rally points into a chain of positions and pass each link to DrawLine and
 * DrawTargetPoint, which draw through the World's FieldScene.
 */
namespace thrts.Game
{
	class ObjectDependencyEffects
	{
		public World World
		{
			get;
			private set;
		}
		/// <summary>
		/// Frame counter, raised by one on each Update call and read by every draw call in this
		/// class.
		/// </summary>
		int time;

		umw.Texture intermediateLine;
		umw.Texture flyingLine;
		umw.Texture targetPoint;

		/// <summary>
		/// One shared sheet; the four da_* animations read different cells of it through their
		/// Offset values.
		/// </summary>
		umw.Texture da;
		umw.Texture fire;
		TextureAnimation da_free;
		TextureAnimation da_alcohol;
		TextureAnimation da_reiryoku;
		TextureAnimation da_building;

		TextureAnimation fireAnimation;

		public ObjectDependencyEffects( World world )
		{
			this.World = world;
		}

		/// <summary>
		/// The body runs on the first MoveNext and then yields a single value, so one step of
		/// enumeration finishes all loading.
		/// </summary>
		public System.Collections.Generic.IEnumerable<object> Load()
		{
			intermediateLine = Utls.LoadTextureDDSorPNG( "System/Effect/IntermediateLine" );
			flyingLine = Utls.LoadTextureDDSorPNG( "System/Effect/FlyingLine" );
			targetPoint = Utls.LoadTextureDDSorPNG( "System/Effect/TargetPoint" );

			da = Utls.LoadTextureDDSorPNG( "System/Effect/da_images" );
			fire = Utls.LoadTextureDDSorPNG( "System/Effect/Fire" );

			// Eight 24x24 frames in one row of eight, centred on the draw point; the only da_*
			// animation with more than one frame.
			da_free = new TextureAnimation();
			da_free.Width = 24;
			da_free.Height = 24;
			da_free.LoopType = TextureAnimation.AnimetionLoopType.LoopRight;
			da_free.FrameCount = 8;
			da_free.FrameTime = 10;
			da_free.HasDirection = false;
			da_free.Count.X = 8;
			da_free.Count.Y = 1;
			da_free.CenterPosition = CenterPosition.MiddleMiddle;
			da_free.Center = new Point2D( 24 / 2, 24 / 2 );
			da_free.AlphaBlend = AlphaBlend.Blend;

			// A single static 32x32 cell at (96,32) of the da sheet; da_reiryoku and da_building
			// differ only in Offset.X (128 and 160), so the three icons sit in neighbouring
			// 32-pixel cells of one row.
			da_alcohol = new TextureAnimation();
			da_alcohol.Width = 32;
			da_alcohol.Height = 32;
			da_alcohol.LoopType = TextureAnimation.AnimetionLoopType.LoopRight;
			da_alcohol.FrameCount = 1;
			da_alcohol.FrameTime = 1;
			da_alcohol.HasDirection = false;
			da_alcohol.Count.X = 1;
			da_alcohol.Count.Y = 1;
			da_alcohol.CenterPosition = CenterPosition.MiddleMiddle;
			da_alcohol.Center = new Point2D( 32 / 2, 32 / 2 );
			da_alcohol.AlphaBlend = AlphaBlend.Blend;
			da_alcohol.Offset.X = 96;
			da_alcohol.Offset.Y = 32;

			da_reiryoku = new TextureAnimation();
			da_reiryoku.Width = 32;
			da_reiryoku.Height = 32;
			da_reiryoku.LoopType = TextureAnimation.AnimetionLoopType.LoopRight;
			da_reiryoku.FrameCount = 1;
			da_reiryoku.FrameTime = 1;
			da_reiryoku.HasDirection = false;
			da_reiryoku.Count.X = 1;
			da_reiryoku.Count.Y = 1;
			da_reiryoku.CenterPosition = CenterPosition.MiddleMiddle;
			da_reiryoku.Center = new Point2D( 32 / 2, 32 / 2 );
			da_reiryoku.AlphaBlend = AlphaBlend.Blend;
			da_reiryoku.Offset.X = 128;
			da_reiryoku.Offset.Y = 32;

			da_building = new TextureAnimation();
			da_building.Width = 32;
			da_building.Height = 32;
			da_building.LoopType = TextureAnimation.AnimetionLoopType.LoopRight;
			da_building.FrameCount = 1;
			da_building.FrameTime = 1;
			da_building.HasDirection = false;
			da_building.Count.X = 1;
			da_building.Count.Y = 1;
			da_building.CenterPosition = CenterPosition.MiddleMiddle;
			da_building.Center = new Point2D( 32 / 2, 32 / 2 );
			da_building.AlphaBlend = AlphaBlend.Blend;
			da_building.Offset.X = 160;
			da_building.Offset.Y = 32;

			// 32 frames of 64x64 in an 8x4 grid, blended additively and anchored at the lower
			// middle so each flame stands on its draw point.
			fireAnimation = new TextureAnimation();
			fireAnimation.Width = 64;
			fireAnimation.Height = 64;
			fireAnimation.LoopType = TextureAnimation.AnimetionLoopType.LoopRight;
			fireAnimation.FrameCount = 32;
			fireAnimation.FrameTime = 1;
			fireAnimation.HasDirection = false;
			fireAnimation.Count.X = 8;
			fireAnimation.Count.Y = 4;
			fireAnimation.CenterPosition = CenterPosition.LowerMiddle;
			fireAnimation.Center = new Point2D( 0, -3 );
			fireAnimation.AlphaBlend = AlphaBlend.Add;

			yield return 0;
		}

		public void Update()
		{
			time++;
		}

		/// <summary>
		/// Passes `time` as the frame argument so the icon animates; it sits 32 units above the
		/// unit.
		/// </summary>
		public void ShowFree( Unit unit )
		{
			umw.Vector3D pos = new umw.Vector3D();
			pos.X = unit.Pos.X;
			pos.Y = unit.Pos.Y;
			pos.Z = unit.Pos.Z + 32;
			umw.Color col = umw.Color.White;

			this.World.FieldScene.DrawTextureEffect( ref pos, da_free, da, time, ref col, 0, false );
		}

		public void ShowAlcohol( Unit unit )
		{
			umw.Vector3D pos = new umw.Vector3D();
			pos.X = unit.Pos.X;
			pos.Y = unit.Pos.Y;
			// Bobbing: time % 30 > 15 holds for 16..29, so the icon sits 2 units higher for 14 of
			// every 30 ticks (time 20 gives Pos.Z + 18, time 10 gives Pos.Z + 16). Frame 0 is
			// passed because the animation has one frame.
			pos.Z = unit.Pos.Z + 16 + ((time % 30 > 15) ? 2 : 0);
			umw.Color col = umw.Color.White;

			this.World.FieldScene.DrawTextureEffect( ref pos, da_alcohol, da, 0, ref col, 0, false );
		}

		public void ShowReiryoku( Unit unit )
		{
			umw.Vector3D pos = new umw.Vector3D();
			pos.X = unit.Pos.X;
			pos.Y = unit.Pos.Y;
			pos.Z = unit.Pos.Z + 16 + ( ( time % 30 > 15 ) ? 2 : 0 );
			umw.Color col = umw.Color.White;

			this.World.FieldScene.DrawTextureEffect( ref pos, da_reiryoku, da, 0, ref col, 0, false );
		}

		public void ShowBuilding( Unit unit )
		{
			umw.Vector3D pos = new umw.Vector3D();
			pos.X = unit.Pos.X;
			pos.Y = unit.Pos.Y;
			pos.Z = unit.Pos.Z + 16 + ( ( time % 30 > 15 ) ? 2 : 0 );
			umw.Color col = umw.Color.White;

			this.World.FieldScene.DrawTextureEffect( ref pos, da_building, da, 0, ref col, 0, false );
		}

		/// <summary>
		/// The number of flames grows with the HP ratio: above 0.7 none, above 0.5 one, above 0.3
		/// three, otherwise six. Offsets scale with Size * 32, so Size 2 puts the first flame at X
		/// + 6.4, Y + 25.6. With MaxHP 0, float division gives Infinity for positive HP, which
		/// returns early, or NaN for zero HP, which fails every comparison and draws six flames.
		/// </summary>
		public void ShowFire( Building building, umw.Color color )
		{
			float hp = (float)building.HP / (float)building.MaxHP;
			if ( hp > 0.7f )
				return;

			// fpos is rebuilt from building.Pos before every draw, so each offset starts from the
			// building origin even though DrawTextureEffect receives it by ref.
			umw.Vector3D fpos = new umw.Vector3D();
			if ( hp > 0.5f )
			{
				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.1f;
				fpos.Y += building.Size * 32 * 0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );
			}
			else if ( hp > 0.3f )
			{
				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.1f;
				fpos.Y += building.Size * 32 * 0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.3f;
				fpos.Y += building.Size * 32 * 0.1f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.3f;
				fpos.Y += building.Size * 32 * 0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );
			}
			else
			{
				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.1f;
				fpos.Y += building.Size * 32 * 0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.3f;
				fpos.Y += building.Size * 32 * 0.1f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0.3f;
				fpos.Y += building.Size * 32 * 0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				// The lowest band adds three more flames, at (0, -0.4), (-0.4, 0) and the building
				// centre, to the three used above.
				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0;
				fpos.Y += building.Size * 32 * -0.4f;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * -0.4f;
				fpos.Y += building.Size * 32 * 0;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );

				fpos = new umw.Vector3D(building.Pos.X, building.Pos.Y, building.Pos.Z);
				fpos.X += building.Size * 32 * 0;
				fpos.Y += building.Size * 32 * 0;
				fpos.Z += 8;
				this.World.FieldScene.DrawTextureEffect( ref fpos, fireAnimation, fire, time, ref color, 0, false );
			}
		}

		/// <summary>
		/// A flying unit gets a depth-tested line from the terrain height below it up to the unit.
		/// The order chain starts 4 units above the unit. The engaging order only places a marker
		/// and moves the chain start; it draws no line. Each queued order then links to the
		/// previous valid point, and invalid orders are skipped without breaking the chain.
		/// </summary>
		public void Show( Unit unit )
		{
			if ( unit.FlyingState != FlyingState.NotFlying )
			{
				Vector3D flyingStartPosition = unit.Pos;
				float tHeight = this.World.Map.GetHeightOnPoint( flyingStartPosition.X, flyingStartPosition.Y );
				DrawLine( new Vector3D( flyingStartPosition.X, flyingStartPosition.Y, tHeight ), flyingStartPosition, true, flyingLine );
			}

			if ( unit.OrderEnagaging != null )
			{
				Vector3D lastPos = unit.Pos + new Vector3D( 0, 0, 4 );

				Vector3D pos = new Vector3D();
				bool markerShouldShow = false;
				// Receives the validity result of GetTargetPoint and is overwritten on every call.
				// markerShouldShow is set only on valid results, and it is read only when this is
				// true.
				bool first = false;
				GetTargetPoint( unit, unit.OrderEnagaging, ref first, ref pos, ref markerShouldShow );

				if ( first )
				{
					if ( markerShouldShow )
					{
						DrawTargetPoint( pos );
					}

					lastPos = pos;
				}

				foreach ( var order in unit.Orders )
				{
					GetTargetPoint( unit, order, ref first, ref pos, ref markerShouldShow );

					if ( first )
					{
						if ( markerShouldShow )
						{
							DrawTargetPoint( pos );
						}

						DrawLine( pos, lastPos, false );
						lastPos = pos;
					}
				}
			}
		}

		/// <summary>
		/// The chain starts at the top of the building (Pos raised by Parameter.Height). A point
		/// whose target object no longer exists is skipped, and the next line starts from the last
		/// point that was drawn.
		/// </summary>
		public void Show( Building building )
		{
			if ( building.RallyPoint.Enable )
			{
				Vector3D src = building.Pos + new Vector3D( 0, 0, building.Parameter.Height );
				foreach ( var item in building.RallyPoint.Points )
				{
					// Left unassigned here; both branches below set all three components before
					// dest is read.
					Vector3D dest;

					if ( item.Target == null || item.Target.Exists() )
					{
						if ( item.Target != null && item.Target.Exists() )
						{
							dest = item.Target.Pos;
							dest.Z += 4;
						}
						else
						{
							// No live target: the point's stored position is lifted 4 units above
							// the height GetHeight finds by ray cast.
							var p = item.TargetPosition;
							dest.X = p.X;
							dest.Y = p.Y;
							dest.Z = this.GetHeight( p.X, p.Y ) + 4;
						}

						DrawTargetPoint( dest );
						DrawLine( dest, src, false );

						src = dest;
					}
				}
			}
		}

		/// <summary>
		/// Sets valid to false for orders that fail IsValid or IsValidFor, and for order types not
		/// listed here, leaving pos and showMarker unchanged. Each recognised type lifts its marker
		/// position by 4. Only moves to ground positions add the ray-cast height and show a marker.
		/// Moves to a unit, building or resource, attacks and builds use the returned position as
		/// it is and show no marker.
		/// </summary>
		void GetTargetPoint( Unit unit, UnitOrder order, ref bool valid, ref Vector3D pos, ref bool showMarker )
		{
			if ( !order.IsValid() || !order.IsValidFor( unit ) )
			{
				valid = false;
				return;
			}

			valid = true;
			var moveOrder = order as UnitOrderMove;
			var moveSingleOrder = order as UnitOrderMoveSingle;
			var attackOrder = order as UnitOrderAttack;
			var buildOrder = order as UnitOrderBuild;

			if ( moveOrder != null )
			{
				pos = moveOrder.GetMakerPosition() + new Vector3D( 0, 0, 4 );
				if ( moveOrder.TargetUnit != null || moveOrder.TargetBuilding != null || moveOrder.TargetResource != null )
				{
					showMarker = false;
				}
				else
				{
					pos.Z += GetHeight( pos.X, pos.Y );
					showMarker = true;
				}
			}
			else if ( moveSingleOrder != null )
			{
				pos = moveSingleOrder.GetMakerPosition() + new Vector3D( 0, 0, 4 );
				pos.Z += GetHeight( pos.X, pos.Y );
				showMarker = true;
			}
			else if ( attackOrder != null )
			{
				pos = attackOrder.GetMakerPosition() + new Vector3D( 0, 0, 4 );
				showMarker = false;
			}
			else if ( buildOrder != null )
			{
				pos = buildOrder.GetMakerPosition() + new Vector3D( 0, 0, 4 );
				showMarker = false;
			}
			else
			{
				valid = false;
			}
		}

		/// <summary>
		/// Colour is fixed. The fourth value cycles 0, 0.03 … 0.27 every 10 ticks (time 7 gives
		/// 0.21).
		/// </summary>
		void DrawTargetPoint( Vector3D pos )
		{
			var color = new umw.Color( 1.0f, 0.47058824f, 0.3137255f, 1 );
			World.FieldScene.DrawHorizontalMarker( new umw.Vector3D( pos.X, pos.Y, pos.Z ), time % 10 * 0.03f, color, targetPoint );
		}

		/// <summary>
		/// Falls back to intermediateLine when no texture is given. The value time * 12 grows by 12
		/// per tick. zetest is passed through: the flying line uses true and order and rally lines
		/// use false.
		/// </summary>
		void DrawLine( Vector3D start, Vector3D end, bool zetest, umw.Texture texture = null )
		{
			if ( texture == null )
			{
				texture = intermediateLine;
			}

			this.World.FieldScene.DrawLine( new umw.Vector3D( start.X, start.Y, start.Z ), new umw.Vector3D( end.X, end.Y, end.Z ), time * 12, 6, texture, zetest );
		}

		/// <summary>
		/// Casts a vertical ray at (fx, fy) from Z 300 down to Z -100 and returns the Z of the hit.
		/// It returns 0 when nothing is hit, which includes terrain outside that range. It uses
		/// Map_, while the flying line in Show uses Map.GetHeightOnPoint.
		/// </summary>
		float GetHeight( float fx, float fy )
		{
			umw.Vector3D myOrigin = new umw.Vector3D( fx, fy, 300 );
			umw.Vector3D myEnd = new umw.Vector3D( fx, fy, -100 );
			umw.Vector3D point;
			if ( World.Map_.RayCastInField( ref myOrigin, ref myEnd, out point ) )
				return point.Z;

			return 0.0f;
		}
	}
}
