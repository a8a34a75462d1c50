/*
 * Places a fixed, unselectable scenery model on the map and submits it for drawing when it is
 * visible. The constructor sets the height from the terrain, maps the map axes (Z up) onto the
 * model axes, and records which tile the object stands on. Draw skips models far off screen or on
 * tiles the current player may not see. Otherwise it adds the model to the field scene on each
 * call, while Reset and Dispose remove it.
 */
using System;
using umw;

namespace thrts.Game
{
	using Vector3D = umw.Vector3D;
	using Color = umw.Color;
	using Point2D = umw.Point2D;
	// 移動不可障害物
	// 壊れたりするオブジェクトはVehicleクラスと同じ扱い
	class UnselectableObstacle
	{
		public World World_ { get; private set; }
		public UnselectableObstacleParameter Parameter { get; private set; }
		public Point2D MaptipPos { get; private set; }
		public Vector3D Position;
		public Vector3D Pos
		{
			get { return Position; }
		}

		public IWorld World
		{
			get { return World_; }
		}

		ModelObject3D modelObject;

		public IModel3D Object { get; private set; }

		// オブジェクトが描画される直前に呼ばれる
		public event Action Drawing;
		public int ObstacleArea { get; private set; }

		
		/// <summary>
		/// posZ is an offset above the terrain hit, not a height. If the ray misses or there is no
		/// model, Position.Z stays 0.
		/// </summary>
		public UnselectableObstacle(World world, int uniqueID, UnselectableObstacleParameterValue parameter, int obstacleArea, float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float scaleX, float scaleY, float scaleZ)
		{
			World_ = world;
			Parameter = parameter.Parameter;

			ObstacleArea = obstacleArea;

			Position.X = posX;
			Position.Y = posY;

			if (parameter.Model != null)
			{
				// The ray runs down from Z=400 to Z=-300, so terrain outside that band gives no
				// hit.
				Vector3D a = new Vector3D(Position.X, Position.Y, 400.0f);
				Vector3D b = new Vector3D(Position.X, Position.Y, -300.0f);
				Vector3D result;
				if (World_.Map_.RayCastInField(ref a, ref b, out result))
				{
					Position.Z = result.Z + posZ;
				}

				modelObject = GraphicsManager.CreateModelObject3D(parameter.Model);

				// 座標系を変換する
				Vector3D position;

				// Y and Z are swapped for position, rotation and scale alike.
				position.X = Position.X;
				position.Y = Position.Z;
				position.Z = Position.Y;
				
				Vector3D rotation = new Vector3D(rotX, rotZ, rotY);
				modelObject.SetRotation(ref rotation);

				Vector3D scale = new Vector3D(scaleX, scaleZ, scaleY);
				modelObject.SetScale(ref scale);

				modelObject.SetPosition(ref position);
				Object = new Model3D(modelObject);
			}

			// 所属しているタイル座標
			MaptipPos = World_.Map_.GetMapTipIndex(Position.X, Position.Y);
		}

		~UnselectableObstacle()
		{
			Dispose();
		}

		public void Dispose()
		{
			lock (this)
			{
				if (modelObject != null)
				{
					World_.FieldScene.RemoveObject(modelObject);

					modelObject = null;
				}

				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Scratch screen offset reused by Draw, separate from Position.
		/// </summary>
		Vector2D position;

		public void Reset()
		{
			// ステージがリセット（リプレイが最初から再生されたとき）
			// したときに呼ばれる

			if (modelObject != null)
				World_.FieldScene.RemoveObject(modelObject);
		}

		// 描画する
		public bool Draw(int time)
		{
			if (modelObject == null)
				return false;

			// 画面からはみ出していたら描画しない
			{
				float x, y;
				// Height is passed as 0, so culling uses the ground point.
				Utl.MapPostoScreenPos(out x, out y, Position.X, Position.Y, 0);
				position.X = x - World_.UIScene.ViewStatus.ScreenPosition.X;
				position.Y = y - World_.UIScene.ViewStatus.ScreenPosition.Y;
			}
			// The 256-pixel margin keeps partly visible models. For screen width W, X may run from
			// -256 to W+256.
			if (position.X < -256 || position.X > ScreenConfiguration.ScreenWidth + 256 ||
				position.Y < -256 || position.Y > ScreenConfiguration.ScreenHeight + 256)
				return false;

			Color diffuse = Color.White;
			
			// A tile that is not seen now is still drawn, dimmed, if the mission has HasMapSeen
			// set or the tile was opened.
			if (
			    World_.Map_.BeSeen(World.Factions [World_.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y) == false)
			{
				// 一度見たことなかったら描画しない
				// ただし探索マップなどの場合一度も見たことがなくても
				// 一度も選択済み ならば表示する
				if (World_.Mission.HasMapSeen == false &&
				    World_.Map_.BeOpened (World.Factions [World_.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y) == false)
					return false;

				diffuse.R = diffuse.G = diffuse.B = 0.5f;
			}

			// The tint is set on every call because visibility can change between frames.
			for (int i = 0; i < modelObject.MaterialCount; i++)
				modelObject.SetVertexColor(i, ref diffuse);

			World_.FieldScene.AddObject(modelObject);

			// Drawing fires only after the model was actually added.
			if (Drawing != null)
				Drawing();

			return true;
		}
	}
}
