/*
 * Simulates and draws one projectile per frame. Short-range shots strike their target on the first
 * tick. Long-range shots move by Velocity, lose Velocity.Z to gravity and test collisions at
 * sampled points along each step. Hits pass through CollisionBullet's filters to CollisionEvent,
 * which applies damage, splash, vision sharing and warnings. Misses go through MissEvent. Both end
 * in Vanish, which clears Exists. Stats are copied from the BulletParameter at construction, so
 * later parameter changes do not affect shots already fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using thrts.Game;
using umw;

namespace thrts.Game
{
	/// <summary>
	/// 弾
	/// </summary>
	internal class Bullet : IBullet
	{
		/// <summary>
		/// Pos.Z is multiplied by this factor and subtracted from the screen Y in Draw, so higher
		/// bullets are drawn further up the screen.
		/// </summary>
		public const float DrawZ = 0.8660254f;
		// 特殊効果であるテクスチャ //
		private Texture texture;
		// 描画順 //
		private int drawPriority;
		private umw.Point2D maptipPos;
		// 狙っている目標 //
		private ITargetObject target;

		// 撃った時点のスタッツ //
		// Note. 物を超えて飛ぶビームは弾速と到達距離が比例しないため。
		private int attack;
		//最小射程
		private float minRange;
		//最大射程
		private float maxRange;
		private float radius;

		// 試験 //
		int time;
		/// <summary>
		/// Travel limit passed to the constructor; UpdateGame uses it, not MaxRange, to end
		/// long-range shots with Duration 0.
		/// </summary>
		float range;
		/// <summary>
		/// Firing position; it is the origin for both the MinRange check and the travelled-distance
		/// check.
		/// </summary>
		Vector3D posFirst;
		/// <summary>
		/// Public and not set in these constructors; the ground-miss check only fires while Pos.Z
		/// is below this Z.
		/// </summary>
		public Vector3D posTargetFirst;

		/// <summary>
		/// Each setter clamps negatives to zero, so for example Attack = -5 stores 0.
		/// </summary>
		private void setAttack(int value) { attack = Math.Max(value, 0); }
		private  void setMinRange(float value) { minRange = Math.Max(value, 0.0f); }
		private void setMaxRange(float value) { maxRange = Math.Max(value, 0.0f); }
		private void setRadius(float value) { radius = Math.Max(value, 0.0f); }

		public int Attack { get { return attack; } set { setAttack(value); } }
		public float MinRange { get { return minRange; } set { setMinRange(value); } }
		public float MaxRange { get { return maxRange; } set { setMaxRange(value); } }
		public float Radius { get { return radius; } set { setRadius(value); } }

		// 公開フィールド

		/// <summary>
		/// 弾の位置です。
		/// </summary>
		public Vector3D Pos;
		/// <summary>
		/// 弾の移動量です。
		/// </summary>
		public Vector3D Velocity;
		// プロパティ
		#region プロパティ

		/// <summary>
		/// 弾の位置です。
		/// </summary>
		public Vector3D Position { get { return Pos; } }
		/// <summary>
		/// 弾の移動量です。
		/// </summary>
		public Vector3D Vector { get { return Velocity; } }

		public void SetVector(Vector3D v)
		{
			Velocity = v;
		}

		public void SetPosition(Vector3D p)
		{
			Pos = p;
		}
		public float Rotation_rad { get; set; }
		/// <summary>
		/// Degrees with the sign flipped relative to Rotation_rad: setting 90 stores about -1.5708
		/// radians, and reading that back gives 90.
		/// </summary>
		public float Rotation
		{
			get { return (float)(((float)(-1.0f * Rotation_rad) * 180) / Math.PI); }
			set { Rotation_rad = (float)((-1.0f * value * Math.PI) / 180); }
		}

		//弾丸パラメータ
		public BulletParameter Parameter { get; private set; }
		// 搭載シーン //
		public World World { get; private set; }
		/// <summary>
		/// 弾を撃ったユニットまたは施設です。
		/// </summary>
		public ITargetObject Generator { get; private set; }
		/// <summary>
		/// 狙った目標です。
		/// </summary>
		public ITargetObject Target { get { return target; } }

		/// <summary>
		/// 存在しているかです。
		/// </summary>
		public bool Exists { get; private set; }

		#endregion // プロパティ

		// イベント
		#region イベント

		/// <summary>
		/// 毎回更新処理を行うときに起こります。
		/// </summary>
		public event Action<IBullet> Updating;
		/// <summary>
		/// 消えるときに起こります。
		/// </summary>
		public event Action<IBullet> Vanished;


		/// <summary>
		/// Screen-space position, recomputed on each Draw call from Pos and the camera.
		/// </summary>
		private umw.Vector2D position = default(umw.Vector2D);
		public bool Earth = true;
		public bool Sky = true;
		/// <summary>
		/// Penetrate adds each struck object here so it is not hit again. Again also pushes its
		/// cooldown into Hittime at the same index, keeping the two lists aligned.
		/// </summary>
		List<object> Hit = new List<object>();//地上のみ
		List<int> Hittime = new List<int>();//地上のみ
		#endregion // イベント

		// コンストラクタ
		#region コンストラクタ

		/// <summary>
		/// 弾を作ります。
		/// </summary>
		/// <param name="world">弾が存在する戦況です。</param>
		/// <param name="pos">弾の位置です。</param>
		/// <param name="vel">弾の移動量です。</param>
		/// <param name="generator">弾を撃つユニットまたは施設です。</param>
		/// <param name="target">狙われた目標です。</param>
		public Bullet(World world, BulletParameterValue parameter, Vector3D pos, Vector3D vel, float range, ITargetObject generator, ITargetObject target,int atk)
		{
			// Stats are copied from the parameter and clamped through the property setters; the
			// atk argument is not read here.
			this.World = world;
			this.Parameter = parameter.Parameter;
			this.texture = parameter.Texture;
			this.Pos = pos;
			this.posFirst = pos;
			this.Velocity = vel;
			this.target = target;
			this.Generator = generator;
			this.Exists = true;
			this.Rotation = 0;
			time = 0;
			this.Attack = Parameter.Attack;
			this.MaxRange = Parameter.MaxRange;
			this.MinRange = Parameter.MinRange;
			this.Radius = Parameter.Radius;
			// 試験 //
			this.range = range;
			// Handlers defined on the parameter are subscribed alongside any added later through
			// AddOnHitEvent or AddOnMissEvent.
			if (Parameter.OnHit != null) this.OnHit += Parameter.OnHit;
			if (Parameter.OnMiss != null) this.OnMiss += Parameter.OnMiss;
			if (Parameter.Updating != null) this.Updating += Parameter.Updating;
			if (Parameter.Vanished != null) this.Vanished += Parameter.Vanished;

			// Earth and Sky depend only on the parameter's SpaceType and decide which collision
			// maps and flying states this bullet can hit.
			this.Earth = IsEarth(target);
			this.Sky = IsSky(target);
		}

		/// <summary>
		/// Same setup as the other constructor, but the stats come from bulletParam and MaxRange is
		/// taken from range. Velocity is first truncated to multiples of 1/16, for example 3.37
		/// becomes 53/16 = 3.3125 and -3.37 becomes -3.3125.
		/// </summary>
		public Bullet(World world, BulletParameterValue parameter, BulletParameter bulletParam, Vector3D pos, Vector3D vel, float range, ITargetObject generator, ITargetObject target, int atk)	 //for multi
		{
			//速度誤差によるずれをなくす
			int x = (int)(vel.X * 16);
			int y = (int)(vel.Y * 16);
			int z = (int)(vel.Z * 16);
			vel.X = x / 16.0f;
			vel.Y = y / 16.0f;
			vel.Z = z / 16.0f;
		
			this.World = world;
			this.Parameter = bulletParam;
			this.texture = parameter.Texture;
			this.Pos = pos;
			this.posFirst = pos;
			this.Velocity = vel;
			this.target = target;
			this.Generator = generator;
			this.Exists = true;
			this.Rotation = 0;
			time = 0;
			this.Attack = Parameter.Attack;
			this.MaxRange = range;
			this.MinRange = Parameter.MinRange;
			this.Radius = Parameter.Radius;
			// 試験 //
			this.range = range;
			if (Parameter.OnHit != null) this.OnHit += Parameter.OnHit;
			if (Parameter.OnMiss != null) this.OnMiss += Parameter.OnMiss;
			if (Parameter.Updating != null) this.Updating += Parameter.Updating;
			if (Parameter.Vanished != null) this.Vanished += Parameter.Vanished;

			this.Earth = IsEarth(target);
			this.Sky = IsSky(target);
		}
		#endregion //コンストラクタ

		// 公開メソッド
		public void Update()
		{
			// Nothing advances while the world cannot progress, and Updating fires before movement
			// so handlers see the pre-step state.
			if (World.CanProgressGames())
			{
				if (Updating != null) Updating(this);
				UpdateGame();
			}
		}
		/// <summary>
		/// Order per tick: movement and collision by Type, Again cooldowns, travel limit, ground
		/// miss, then time++ and the Duration expiry. A return from a miss skips the time
		/// increment.
		/// </summary>
		private void UpdateGame()
		{
			//Type - 型
			//0:ShortRange
			//1:LongRange

			//ShortRange - 近距離攻撃
			//LongRange - 離距離攻撃

			if (Parameter.Type == BulletType.ShortRange)
			{
				UpdateShortrange();
			}
			else if (Parameter.Type == BulletType.LongRange)
			{
				//移動処理
				Pos.X += Velocity.X;
				Pos.Y += Velocity.Y;
				Pos.Z += Velocity.Z;

				//重力移動
				Velocity.Z -= Parameter.Gravity;

				//弾の現在位置
				float posx = Pos.X;
				// Keeps the real post-move position, because the sampling loop below overwrites
				// Pos.
				float posy = Pos.Y;
				float posz = Pos.Z;

				// Samples every 8 units back along this step. With velLength 24, i=8 gives out_v =
				// 16*64/24 = 42 and i=16 gives out_v = 21. That places samples about two thirds
				// and one third back from the new position. Steps of 8 or less take no samples.
				int velLength = (int)(Velocity.Length);

				//弾がどこを通過したか移動量8で計算
				for (int i = 8; i < velLength; i += 8)
				{
					if (Exists == false) break;

					//計算誤差を防ぐためのずれ
					int out_v = ((velLength - i) * 64) / velLength;

					// Coordinates are truncated to integers and the back-offset uses the
					// gravity-adjusted Velocity, in 1/64 steps.
					Pos.X = (int)posx - (int)(Velocity.X * out_v) / 64;
					Pos.Y = (int)posy - (int)(Velocity.Y * out_v)/ 64;
					Pos.Z = (int)posz - (int)(Velocity.Z * out_v)/ 64;

					// Collision is only queried at sample points whose height falls in one of the
					// bands accepted by DoesUnitsExistsOnZ.
					if (Exists && DoesUnitsExistsOnZ(Pos))
					{
						UpdateCollision();

						if (Exists == false) break;
					}
				}

				//計算誤差を防ぐためずれた座標を現在地に戻す
				Pos.X = posx;
				// Restores the saved position before the final collision test at the bullet's
				// actual location.
				Pos.Y = posy;
				Pos.Z = posz;

				// A bullet removed by a sampled hit skips this test.
				if (Exists) UpdateCollision();
			}

			//ヒットタイプ
			//0:first時のみ
			//1:同じ物はヒットしない
			//2:同じ物はAgain間隔でヒット

			//Again//

			if (Parameter.HitType == BulletHitType.Again)
			{
				// Each tick lowers every Again cooldown by one until it reaches zero;
				// CollisionBullet refuses a repeat hit while its entry is above zero.
				for (int i = 0; i < Hittime.Count; i++)
				{
					if (Hittime[i] > 0) Hittime[i]--;
				}
			}

			//弾丸は距離を飛んだら消える弾丸
			if (Parameter.Duration == 0 && Parameter.Type == BulletType.LongRange)
			{
				//First以外かHitリストが空な時のみ
				if (Parameter.HitType != BulletHitType.First || Hit.IsEmpty())
				{
					if (this.Exists)
					{
						// Squared planar distance from posFirst in truncated integers, compared
						// against range squared to avoid a square root.
						int length = 0;//現在の距離
						int x = (int)this.Pos.X - (int)this.posFirst.X;
						int y = (int)this.Pos.Y - (int)this.posFirst.Y;
						length = x * x + y * y;

						int range = (int)this.range;//指定距離
						if (target != null && target.Exists() && Parameter.HitType == BulletHitType.First)
						{
							// While a First-type shot's target still exists the limit is extended,
							// by 160 for gravity up to 0.5 and by 32 otherwise, so homing shots
							// are not cut short just before impact.
							if (Parameter.Gravity <= 0.5f) range += 160;
							else range += 32;
						}

						//飛距離がrange以上で処理
						if (length > range * range)
						{
							// Moves the bullet back to where the distance along its path equals
							// range. Example: posFirst (0,0), range 100, Pos (105,0), Velocity
							// (10,0). Then p1 = (95,0), a = 95, b = 5, z = 10, and Pos.X becomes
							// 95 + 10*5/10 = 100. Z is left unchanged.
							float length2 = (float)Math.Sqrt(length);
							Vector2D line = new Vector2D((Pos.X - posFirst.X) / length2, (Pos.Y - posFirst.Y) / length2);//移動量正規化

							Vector3D p1 = this.Pos - this.Velocity;

							//飛距離がrangeになる座標出力
							float a = (float)((p1.X - posFirst.X) * line.X + (p1.Y - posFirst.Y) * line.Y);
							float b = range - a;
							float z = Velocity.X * line.X + Velocity.Y * line.Y;
							Pos.X = p1.X + Velocity.X * b / z;
							Pos.Y = p1.Y + Velocity.Y * b / z;

							//座標を出力した飛距離の座標に設定後、Vanishする
							MissEvent();
							// Returning here skips the ground check and the time increment for
							// this tick.
							return;
						}
					}
				}
			}

			//弾丸は地面につくと縮む
			if (this.Exists)
			{
				// Without an OnMiss handler the bullet may sink 128 below the ground before it
				// misses; with one, 1 is enough.
				if (Pos.Z <= World.GetGroundHeightAtPos(Pos) - (Parameter.OnMiss == null ? 128 : 1) && Pos.Z < posTargetFirst.Z)
				{
					MissEvent();
					return;
				}
			}

			//時間を加算
			time++;

			//弾丸は時間が経つと消える弾丸
			if (Parameter.Duration != 0 && time > Parameter.Duration)
			{
				//Vanishする
				Vanish();
			}
		}

		private void UpdateShortrange()
		{
			// On the first tick the target is struck at once if its flying state matches Earth or
			// Sky. Non-unit targets always get CollisionEvent, which returns on null. On later
			// ticks the bullet lives only as long as one animation loop, or vanishes on tick 1
			// when there is no animation.
			if (time == 0)
			{
				//ShortRangeでは追尾性能はなく、着弾した時飛行タイプがあっていればコールする
				if (target is Unit)
				{
					Unit t = target as Unit;
					if ((Sky && (t.FlyingState == FlyingState.Low || t.FlyingState == FlyingState.High)) || (Earth && (t.FlyingState == FlyingState.Ground || t.FlyingState == FlyingState.Under)))
					{
						CollisionEvent(target);
					}
				}
				else
				{
					CollisionEvent(target);
				}
			}
			else
			{
				if (Parameter.TextureAnimation != null)
				{
					//時間がテクスチャアニメーションよりも超えていた場合Miseventを呼び出す
					if (time >= Parameter.TextureAnimation.GetOneLoopTime()) MissEvent();
				}
				else
				{
					//テクスチャアニメーションが無かった場合、弾丸の時間を使い終わった時に消える
					//Vanishする
					Vanish();
				}
			}			
		}
	
		private void UpdateLongRange()
		{
		}

		public void UpdateCollision()
		{
			// Short-range hits are resolved in UpdateShortrange, not here.
			if (Parameter.Type == BulletType.ShortRange)
			{
				return;
			}

			//DoesHitOnlyTarget - ターゲットにしか当たらないフラグ
			// t - ターゲット

			if (Parameter.DoesHitOnlyTarget)
			{
                // Only the aimed target is tested. A unit needs to exist, not be escaping and
                // overlap the bullet's circle. A building is tested with a box of Size*32 per
                // side.
                Unit t = target as Unit;
                Building kenti = target as Building;
				//ターゲットが通常ユニットでExitsで逃げを使っておらずかつ当たり判定があっている場合当たる
                if (t != null && t.Exists() && !t.IsEscaping && Collision.Utls.IsHit(Pos.X, Pos.Y, Radius, t.Position.X, t.Position.Y, t.Radius))
				{
                    CollisionBullet(t, false);
				}
                //対象が施設（建築物）でExitsでかつ当たり判定があっている場合当たる
                if (kenti!=null && kenti.Exists() && Collision.Utls.IsHit(Pos.X, Pos.Y, Radius, kenti.Position.X, kenti.Position.Y, kenti.Size*32, kenti.Size*32))
                {
                    CollisionBullet(kenti, false);
                }
			}
			else
			{
				int hitCount = 0;
				
				//指定する属性の構造体を生成
				Collision.CollisionObjectAttribute ob_att = new Collision.CollisionObjectAttribute();
				// The same attribute filter is used for both the ground and sky queries below.
				ob_att.TypeGroup = 512;
				ob_att.TypeMask = 128;
				ob_att.Team = Collision.Team.All;
				ob_att.TeamMask = Collision.Team.All;

				switch (Parameter.CollisionType)
				{
					//当たり判定の計算
					case BulletCollisionType.Circle:
						// Both queries write into the shared static Objects buffer, so each result
						// set is consumed by AnyGetHit before the next query overwrites it.
						if (Earth)
						{
							World.FieldScene.CollisionMap.GetHitCircle(this.Pos.X, this.Pos.Y, Radius, ref ob_att, Objects, out hitCount);
							AnyGetHit(hitCount);
						}
						if (Sky)
						{
							World.FieldScene.CollisionMapSky.GetHitCircle(Pos.X, Pos.Y, Radius, ref ob_att, Objects, out hitCount);
							AnyGetHit(hitCount);
						}
						break;
					case BulletCollisionType.Rectangle:
						//矩形の場合ここを通る
						float OffsetX = 0;
						float OffsetY = 0;
						
						//長さチェック。片方でも長さが無ければ判定出来ないで終了
						if (Parameter.LengthX == 0 || Parameter.LengthY == 0)
						{
							return;
						}
						//UseRotを使っているか確認
						if (Parameter.UseRot)
						{
							//オフセットを計算
							float d1 = Parameter.LengthX / 2f - (Parameter.RotateCenterX);
							// Shifts the rectangle so it rotates about RotateCenterX rather than
							// its middle. With LengthX 64, RotateCenterX 0 and Rotation_rad 0,
							// OffsetX is 32 and OffsetY is 0.
							OffsetX = (float)(((float)Math.Cos(Rotation_rad)) * d1);
							OffsetY = (float)(((float)Math.Sin(Rotation_rad)) * d1);
						}
						if (Earth)
						{
							World.FieldScene.CollisionMap.GetHitRectangle(Pos.X + OffsetX, Pos.Y + OffsetY, Parameter.LengthX, Parameter.LengthY, Rotation_rad, ref ob_att, Objects, out hitCount);
							AnyGetHit(hitCount);
						}
						if (Sky)
						{
							World.FieldScene.CollisionMapSky.GetHitRectangle(Pos.X + OffsetX, Pos.Y + OffsetY, Parameter.LengthX, Parameter.LengthY, Rotation_rad, ref ob_att, Objects, out hitCount);
							AnyGetHit(hitCount);
						}
						break;
				}
			}
		}

		//当たっている物の処理
		public void AnyGetHit(int count)
		{
			// Reads the first count entries of Objects. It damages units first and buildings
			// second, and each loop stops once the bullet has vanished, so a First-type shot
			// strikes at most one object.
			if (count > 0)
			{
				//被ダメが先
				for (int i = 0; i < count; i++)
				{
					if (Exists == false) break;
					Unit unit = null;
					// The collision entry's UserData may be either wrapper type; only the one that
					// casts supplies the game object.
					var p = Objects[i].UserData as Collision.PathFindingObject;
					var o = Objects[i].UserData as Collision.ObstacleObject;
					if (p != null) unit = p.UserData as Unit;
					if (o != null) unit = o.UserData as Unit;
					if (unit != null)
					{
						if (!unit.IsntHitWithBullet) CollisionBullet(unit, false);
					}
				}
				//被ダメが後
				for (int i = 0; i < count; i++)
				{
					if (Exists == false) return;
					Building building = null;
					var p = Objects[i].UserData as Collision.PathFindingObject;
					var o = Objects[i].UserData as Collision.ObstacleObject;
					if (p != null) building = p.UserData as Building;
					if (o != null) building = o.UserData as Building;
					if (building != null)
					{
						// Buildings that exist only as construction plans are ignored.
						if (building.Exists() && building.State != BuildingStatus.ConstructionPlanned) CollisionBullet(building, false);
					}
				}
			}
		}

		
		//IBulletにダメージを当てるメソッド
		public void CollisionBullet(ITargetObject o, bool check)
		{
			// Filters run in order: existence, type, only-target, minimum range, ally and enemy,
			// Penetrate repeat, Again cooldown, then flying state. Any failure drops the hit
			// silently. With check set, circle overlap or a building box decides the hit;
			// otherwise height alone does.
			if (Exists == false) return;//もう存在していないなら戻す
			Unit u = null;
			Building b = null;
			if (o is Unit) u = (Unit)o;//対象がユニットならユニットに代入
			else if (o is Building) b = (Building)o;//対象が施設ならビルに代入
			else return;

			if (Parameter.DoesHitOnlyTarget && o != target) return;//当たり判定がターゲットでは無いなら戻す

			// The distance is measured from the firing point, not the bullet. With MinRange 50, an
			// object 30,40 away gives 2500 <= 2500 and is ignored.
			if (MinRange > 0)
			{
				//射程内か確認
				int x1 = (int)o.Pos.X;
				int x2 = (int)posFirst.X;
				int y1 = (int)o.Pos.Y;
				int y2 = (int)posFirst.Y;
				int min = (int)MinRange;
				int lenght = (x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2);
				if (lenght <= min * min) return;
			}
			//対象の陣営が味方だと当たり判定取らないか
			if (Parameter.HitAlly == false && World.IsSameTeam(Generator.Faction, o.Faction)) return;

			//敵だと取らないか
			if (Parameter.HitEnemy == false && World.IsSameTeam(Generator.Faction, o.Faction) == false) return;

			//同じターゲットの当たり判定取らないならスルー
			if (Parameter.HitType == BulletHitType.Penetrate && Hit.Contains(o)) return;
			//Againがあるなら判定がとれないか取るか
			if (Parameter.HitType == BulletHitType.Again)
			{
				// Scans every stored hit on that object, since Again can add the same object more
				// than once.
				for (int i = 0; i < Hit.Count; i++)
				{
					if (Hit[i] == o && Hittime[i] > 0) return;
				}
			}

			//ターゲットの飛行状態に弾が合っていなければ戻す
			if (u != null && (Sky == false || (u.FlyingState != FlyingState.Low && u.FlyingState != FlyingState.High)) && (Earth == false || (u.FlyingState != FlyingState.Ground && u.FlyingState != FlyingState.Under))) return;

			//突き抜けの際移動量分てユニットと当たったかの計算
			if (check)
			{
				//ターゲットがユニットかCollusion typeが円か
				if (u != null && Parameter.CollisionType == BulletCollisionType.Circle)
				{
					//自分のX,Y対象のX,Y
					int x1 = (int)Pos.X;
					// Truncated circle overlap. A bullet of radius 8 at (0,0) and a unit of radius
					// 8 at (10,10) gives 200 < 256, so it hits.
					int y1 = (int)Pos.Y;
					int x2 = (int)u.Pos.X;
					int y2 = (int)u.Pos.Y;

					//それぞれのx,yの差を計算
					int x = x1 - x2;
					int y = y1 - y2;

					//弾の半径と対象の半径を足した半径
					int r1 = (int)Radius;
					int r2 = (int)u.Radius;

					//差の二乗+差の二乗が半径の二乗よりも小さいか(ユニットと弾が半径足した円の範囲内にいるのか)をチェック
					if (x * x + y * y < (r1+r2)*(r1+r2))
					{
						//但しSkyとEarthに当たっている時のみ
						if ((Sky && (u.FlyingState == FlyingState.Low || u.FlyingState == FlyingState.High)) || (Earth && (u.FlyingState == FlyingState.Ground || u.FlyingState == FlyingState.Under)))
						{
							CollisionEvent(u);
						}
					}

					return;
				}
				else if (b != null && Earth && Parameter.CollisionType == BulletCollisionType.Circle)
				{
					// A building counts as hit when the bullet is within half its footprint plus
					// Radius on X and Y, and within 32 on Z.
					if ((Math.Abs(this.Pos.X - b.Pos.X) <= ((b.Parameter.Size * 32f) / 2f) + this.Radius) && (Math.Abs(this.Pos.Y - b.Pos.Y) <= ((b.Parameter.Size * 32f) / 2f) + this.Radius) && (Math.Abs(this.Pos.Z - b.Pos.Z) <= 32)) CollisionEvent(b);

					return;
				}
			}

			//高さが合っていれば当たる
			if (DoesTargetExistsOnZ(o)) CollisionEvent(o);
		}

		/// <summary>
		/// 弾がぶつかったときの処理です。
		/// </summary>
		public void CollisionEvent(ITargetObject o)
		{
			// Records the hit for Penetrate or Again, splashes, then raises OnHit before damage
			// for units and buildings. It shares the shooter's vision with the victim's faction,
			// raises a warning, and removes First-type long-range bullets.
			if (o == null) return; //対象が存在しない場合戻す

			switch (Parameter.HitType)
			{
				// First records nothing here, because such bullets are removed at the end of this
				// method.
				case BulletHitType.Penetrate: Hit.Add(o); break;
				case BulletHitType.Again:
					Hit.Add(o);
					Hittime.Add(Parameter.Again);
					break;
			}

			// Splash runs before the direct damage; splash excludes o, so the direct target is not
			// damaged twice.
			if (Parameter.HasSplash) splash(o);

			//HPが減る
			//おまけで攻撃を受けた時の処理を実行

			//ターゲットがUnit型の場合
			if (o is Unit)
			{
				Unit u = (Unit)o;

				// LastHit and LastHitPosition are set before OnHit so handlers can read them.
				LastHit = u;
				LastHitPosition = Pos;

				if (OnHit != null) OnHit(this, u);

				if (attack > 0) u.BeDamaged(this, attack);

				//撃った物の視界を相手に見せる
				if ((Generator != null) && (target != null))
				{
					Unit gan = Generator as Unit;
					Building gbui = Generator as Building;
					// Only a shooter that is a Unit or Building has its vision shared, through the
					// matching manager.
					if (gan != null) World.UnitManager_.AddBulletHitViewRangeController(o.Faction, gan);
					if (gbui != null) World.BuildingManager_.AddBulletHitViewRangeController(o.Faction, gbui);
				}

				// A unit that is hit by a Unit shooter also calls Cover with that shooter.
				Warning(World, Generator.Faction, u);
				if (Generator is Unit) u.Cover((Unit)Generator);
			}
			//ターゲットがビルだった場合
			if (o is Building)
			{
				Building b = (Building)o;

				LastHit = b;
				LastHitPosition = Pos;

				if (OnHit != null) OnHit(this, b);

				if (attack > 0) b.BeDamaged(this);

				if ((Generator != null) && (target != null))
				{
					Unit gan = Generator as Unit;
					Building gbui = Generator as Building;
					if (gan != null) World.UnitManager_.AddBulletHitViewRangeController(o.Faction, gan);
					if (gbui != null) World.BuildingManager_.AddBulletHitViewRangeController(o.Faction, gbui);
				}

				Warning(World, Generator.Faction, b);
			}

			//死んだら消える
			if (Parameter.HitType == BulletHitType.First && Parameter.Type == BulletType.LongRange) //ビームは自動消去しない
			{
				// Beam-like bullets of other hit types stay alive after a hit.
				Vanish();
			}
		}
		/// <summary>
		/// 引数oはbuildingかunitを使用すること
		/// </summary>
		private void splash(ITargetObject o = null) {
			// Damages nearby objects by distance bands taken from SplashDamageRates, whose keys
			// are radii and whose values are damage multipliers of Attack.
			if (!Parameter.HasSplash) return;
			if (Parameter.SplashDamageRates == null) return;
			if (Parameter.SplashDamageRates.IsEmpty()) return;

			//最大の範囲を調べて円範囲内のユニットのID
			float max = Parameter.SplashDamageRates.Max(a => a.Key);
			// A short-range splash centres on the struck object; otherwise, including misses where
			// o is null, it centres on the bullet.
			Vector2D p;
			if(o!=null && Parameter.Type == BulletType.ShortRange) {p.X = o.Pos.X; p.Y = o.Pos.Y;}
			else {p.X = this.Pos.X; p.Y = this.Pos.Y;}

			// Objects are gathered within the largest radius, then the direct target and any side
			// that HitAlly or HitEnemy excludes are filtered out.
			var list = this.Generator.Faction.World.GetObjectFromCircle(new Circle2D(max, p));

			//タイプによるフィルタ
			list = list.Where(
				a => 
				(
					o==null || a != o
				) &&
				( 
					(Parameter.HitAlly && World.IsSameTeam(a.Faction,Generator.Faction)) 
					||
					(Parameter.HitEnemy && !World.IsSameTeam(a.Faction,Generator.Faction))
				)
			);

			foreach (var o2 in list) {
				// Only applies when allies can be hit, so the shooter is skipped unless
				// DoesHitSplashMyself allows it.
				if(Parameter.HitAlly && Parameter.DoesHitSplashMyself == false && o2.UniqueID == Generator.UniqueID) continue;
				float xx = (o2.Pos.X - p.X) * (o2.Pos.X - p.X);
				float yy = (o2.Pos.Y - p.Y) * (o2.Pos.Y - p.Y);

				// The smallest band whose radius exceeds the distance is used. With bands {32:1.0,
				// 64:0.5} and a distance of 40, 1024 is not above 1600 but 4096 is, so Attack 30
				// deals (int)(30*0.5) = 15.
				foreach (var gl in Parameter.SplashDamageRates.OrderBy(a => a.Key)) {
					if (gl.Key * gl.Key > xx + yy) {
						int at = (int)(this.Attack * gl.Value);
						if (o2 is Unit) {
							Unit unit = o2 as Unit;
							// A unit whose flying state does not match gets no damage, and at = 0
							// also skips the vision sharing below.
							if ((Sky && (unit.FlyingState == FlyingState.Low || unit.FlyingState == FlyingState.High)) || (Earth && (unit.FlyingState == FlyingState.Ground || unit.FlyingState == FlyingState.Under))) {
								if (Parameter.OnHitSplash != null) {
									at = Parameter.OnHitSplash(this, o2, at);
								}
								unit.BeDamaged(this, at);
							}
							else {
								//空と地面どちらにも当たらない場合は
								//0を入力
								at = 0;
							}
						}
						if (o2 is Building) {
							if (Parameter.OnHitSplash != null) {
								at = Parameter.OnHitSplash(this, o2, at);
							}
							(o2 as Building).BeDamaged(this, at);
						}

						// Vision is shared only when the final splash damage is positive.
						if (at > 0 && Generator != null && o2 != null) {
							Unit gan = Generator as Unit;
							Building gbui = Generator as Building;
							if (gan != null) World.UnitManager_.AddBulletHitViewRangeController(o2.Faction, gan);
							if (gbui != null) World.BuildingManager_.AddBulletHitViewRangeController(o2.Faction, gbui);
						}
						break;
					}
				}
			}
		}
		/// <summary>
		/// 弾が外したきの処理です。
		/// </summary>
		public void MissEvent()
		{
			// Splash on a miss centres on the bullet's own position.
			if (Parameter.HasSplash && Parameter.IsSplashMissHit) splash();
			if (OnMiss != null) OnMiss(this);
			
			//消滅処理
			Vanish();
		}

		public bool IsSky(ITargetObject o)
		{
			// Derived from SpaceType alone: Sky and Both give true, and any other value gives
			// false.
			switch (this.Parameter.SpaceType)
			{
				case BulletSpaceType.Earth: return false;
				case BulletSpaceType.Sky: return true;
				case BulletSpaceType.Both: return true;
				default: return false;
			}
		}

		public bool IsEarth(ITargetObject o)
		{
			// Earth and Both give true, and any other value gives false.
			switch (this.Parameter.SpaceType)
			{
				case BulletSpaceType.Earth: return true;
				case BulletSpaceType.Sky: return false;
				case BulletSpaceType.Both: return true;
				default: return false;
			}
		}

		/// <summary>
		/// Requires the bullet's Z strictly within 32 of the target. Buildings then need Earth;
		/// ground or under units need Earth, other units need Sky, and any other target type fails.
		/// </summary>
		public bool DoesTargetExistsOnZ(ITargetObject o)
		{
			//閾値(64)以上離れていて対象と対象の距離が距離より大きい場合return false
			if (this.Pos.Z < o.Pos.Z + 32 && this.Pos.Z > o.Pos.Z - 32)
			{
				//対象の型が施設でかつ地面の場合
				if (o is Building && this.Earth) return true;

				//対象の型がユニットの場合
				Unit u = o as Unit;
				if (u != null)
				{
					//地面系か空系に当たったかの処理を行う
					if (u.FlyingState == FlyingState.Ground || u.FlyingState == FlyingState.Under)
					{
						if (this.Earth != true) return false;
						else return true;
					}
					else
					{
						if (this.Sky != true) return false;
						else return true;
					}
				}
			}
			return false;
		}

		public bool DoesUnitsExistsOnZ(Vector3D P)
		{
			// Accepts three height bands: within 10 of the terrain, within 10 of terrain+100, and
			// Z between 90 and 110 where the terrain is below -10. With a terrain height of 20, Z
			// in (10,30) or (110,130) passes.
			float heightOnPoint = this.World.Map_.GetHeightOnPoint(P.X, P.Y);
			if (heightOnPoint < -10 && P.Z < 110 && P.Z > 90) return true;
			if (P.Z < heightOnPoint + 100 + 10 && P.Z > heightOnPoint + 100 - 10) return true;
			if (P.Z < heightOnPoint + 10 && P.Z > heightOnPoint - 10) return true;
			return false;
		}

		#region 消滅も含めて処理

		/// <summary>
		/// ターゲットを攻撃したときに呼ばれるイベントハンドラを登録します。
		/// onHit には第1引数に弾、第2引数にターゲットが入ります。
		/// </summary>
		public void AddOnHitEvent(Action<IBullet, ITargetObject> onHit)
		{
			// Adds to the same delegate that CollisionEvent invokes for both units and buildings.
			OnHit += onHit;
		}

		/// <summary>
		/// ターゲットを攻撃したときに呼ばれるイベントハンドラを削除します。
		/// </summary>
		public void RemoveOnHitEvent(Action<IBullet, ITargetObject> onHit)
		{
			OnHit -= onHit;
		}

		/// <summary>
		/// 攻撃をミスしたときに呼ばれるイベントハンドラを登録します。
		/// onMiss の第 1 引数に弾が入ります。
		/// </summary>
		public void AddOnMissEvent(Action<IBullet> onMiss)
		{
			OnMiss += onMiss;
		}

		/// <summary>
		/// 攻撃をミスしたときに呼ばれるイベントハンドラを削除します。
		/// </summary>
		public void RemoveOnMissEvent(Action<IBullet> onMiss)
		{
			OnMiss -= onMiss;
		}

		/// <summary>
		/// 強制的に弾を消滅させます。
		/// </summary>
		public void Vanish()
		{
			// Clearing Exists stops the loops in UpdateGame, AnyGetHit and CollisionBullet, and
			// makes Draw return early.
			this.Exists = false;
			this.Hit.Clear();
			if (Vanished != null) Vanished(this);
		}

		/// <summary>
		/// Public delegates, so handlers can also be attached directly, besides the Add and Remove
		/// methods.
		/// </summary>
		public Action<Bullet, ITargetObject> OnHit;
		public Action<Bullet> OnMiss;
		public ITargetObject LastHit;
		public Vector3D LastHitPosition;
		#endregion
		/// <summary>
		/// 描画
		/// </summary>
		public void Draw()
		{
			// Skips bullets more than 256 pixels off screen, and enemy bullets on map tiles the
			// current player cannot see.
			if (Exists == false) return;//存在しないなら戻す

			//座標から画面上での座標に変換(対象-自分)
			float x, y;
			Utl.MapPostoScreenPos(out x, out y, Pos.X, Pos.Y);
			this.position.X = x - this.World.UIScene.ViewStatus.ScreenPosition.X;
			// The screen Y is lifted by Z times DrawZ to show height.
			this.position.Y = y - this.World.UIScene.ViewStatus.ScreenPosition.Y - Pos.Z * DrawZ;

			//描画範囲外にあるなら戻す
			if (this.position.X < -256 || this.position.X > ScreenConfiguration.ScreenWidth + 256 || this.position.Y < -256 || this.position.Y > ScreenConfiguration.ScreenHeight + 256) return;

			//弾の位置からマップチップの位置を求める
			World.Map_.GetMapTipIndex(out maptipPos, Pos.X, Pos.Y);

			//Generatorがプレイヤーの所属でないかつマップに見えていなかったら戻す
			if (World.IsSameTeam(this.Generator.Faction, this.World.UIScene.ViewStatus.Faction) == false && World.Map_.BeSeen(this.World.Factions[this.World.UIScene.CurrentPlayerID], this.maptipPos.X, this.maptipPos.Y) == false) return;

			//描画順の設定
			this.drawPriority = Utls.GetObjectDrawingPriority(this.position.Y, 0);

			// Direction stays 0 for bullets moving only vertically.
			int direction = 0;

			//進んでいる方向ベクトルを計算
			if (this.Velocity.X != 0 || this.Velocity.Y != 0)
			{
				direction = Utl.GetDirection(Velocity.X, Velocity.Y);
			}

			umw.Vector3D position = new umw.Vector3D(this.Pos.X, this.Pos.Y, this.Pos.Z);
			umw.Color color = umw.Color.White;
			// Bullets without a texture animation are never drawn.
			if (Parameter.TextureAnimation != null) this.World.FieldScene.DrawBullet(ref position, Parameter.TextureAnimation, this.texture, time, ref color, direction);			
		}

		/// <summary>
		/// Alerts the target's owner, with a log line, a map marker and a sound for the local
		/// player, only while the counter for the attacking faction reads zero. It then sets that
		/// counter to 180 on the target and on same-faction objects within 192.
		/// </summary>
		internal static void Warning(World world, IFaction faction, ITargetObject target)
		{
			//対象が中立ならスルー
			if (target.Faction.IsNeutral) return;

			//自分と相手が同じ陣営ならスルー
			if (world.IsSameTeam(target.Faction, faction)) return;

			//当たり判定がとれてた時初回だったら以下を行う
			if (target.Warnedtime[faction.Index] == 0)
			{
				// The log message is only shown to the player who owns the target; otherwise only
				// the marker is set.
				if (world.UIScene.CurrentPlayerID == target.Faction.Index)
				{
					//何かに攻撃されてますメッセージ
					if (faction.PlayerName != String.Empty)
					{
						world.UIScene.AppendLogMessage(faction.PlayerName + "に攻撃されています!!!", world.Factions_[target.Faction.Index].Color);
					}
					else
					{
						world.UIScene.AppendLogMessage("何者かに攻撃されています!!!", world.Factions_[target.Faction.Index].Color);
					}
				}

				//ターゲットまたはビルの位置に攻撃マークをつける
				world.Factions_[target.Faction.Index].point.SetPoint(target.Pos.X, target.Pos.Y, PointMessageType.Warning, PointMessage.WTIME*6);
				// Only the local player hears the sound.
				if (target.Faction.Index == world.UIScene.CurrentPlayerID) world.InternalSoundEffect["Warning"].Play(false);
			}

			//敵が危機的状況にいるとマックスの値を入れる
			target.Warnedtime[faction.Index] = 180;
			// Nearby allies of the target are given the same counter value, so they also skip the
			// alert for this faction's next hits.
			var list = world.GetObjectFromCircle(new Circle2D(192, new Vector2D(target.Pos.X, target.Pos.Y)));
			list = list.Where(a => a != target && a.Faction == target.Faction);
			foreach (var o in list)
			{
				o.Warnedtime[faction.Index] = 180;
			}
		}

		/// <summary>
		/// A single buffer shared by all bullets for collision query results, holding up to 256
		/// entries.
		/// </summary>
		static readonly Collision.CollisionObject[] Objects = new Collision.CollisionObject[256];
	}
}
