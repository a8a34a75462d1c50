/*
 * A destructible map resource. The constructor registers a fixed collision obstacle sized from its
 * parameters, places it on grid-cell centres, sets the optional 3D model onto the terrain with a
 * downward ray cast, and caches its map-tip index. ReduceHP takes damage and, once HP reaches
 * zero, queues the resource with the world's resource manager for removal. Each frame Reset takes
 * the model out of the field scene and Draw puts it back only when it is near the screen and
 * visible to the current player's faction, dimmed if the area is known but not currently seen.
 * Dispose releases the model and the obstacle and is also called from the finalizer.
 */
using System;
using System.Linq;
using umw;
using Collision;

namespace thrts.Game
{
    using Color = umw.Color;
    internal class Resource : IResource, ITargetObject, ITargetObjectInternal, IDisposable
    {
        /// <summary>
        /// Stays null when the parameter has no model, and is set to null by Dispose; Draw and
        /// Reset check it before use.
        /// </summary>
        ModelObject3D modelObject;
        public Texture Thumbnail { get; private set; }
        public umw.Point2D MaptipPos { get; private set; }
        public World World_ { get; private set; }
        public IWorld World { get { return this.World_; } }
        public IFaction Faction { get; private set; }
        internal ObstacleObject ObstacleObject { get; private set; }
        public ResourceParameter Parameter { get; private set; }

        /// <summary>
        /// Shares X and Y with the obstacle centre. Z is written only by the terrain ray cast in
        /// the constructor.
        /// </summary>
        public Vector3D Position;
        public string Name { get; private set; }
        public int HP { get; private set; }
        public int[] Warnedtime { get; set; }
        public int[] DamageStore { get; set; }
        public int ClickedWidth { get; private set; }
        public int ClickedHeight { get; private set; }
        public int ResourceType { get; private set; }
        public int Size { get { return this.ObstacleObject.Size; } }
        public Vector3D Pos { get { return this.Position; } }
        public bool IsForbiddenSpelling { get; set; }
        public bool IsForbiddenAttacking { get; set; }
        public IModel3D Object { get; private set; }

        Action drawing;
        /// <summary>
        /// Handlers run from Draw, only on frames where the model was added to the scene.
        /// </summary>
        public event Action Drawing
        {
            add { this.drawing += value; }
            remove { this.drawing -= value; }
        }

        public bool Exists()
        {
            // HP only falls, through ReduceHP, so once this is false it stays false.
            return this.HP > 0;
        }
        public int KindID { get; private set; }

        public int UniqueID { get; private set; }
        public int ResourceArea { get; private set; }
        public Resource(World world, int uniqueID, ResourceParameterValue parameter, int kindID, int resourceArea, int gridX, int gridY)
        {
            this.World_ = world;
            this.UniqueID = uniqueID;
            this.Parameter = parameter.Parameter;
            this.ResourceArea = resourceArea;
            IsForbiddenSpelling = false;
            IsForbiddenAttacking = false;

            KindID = kindID;

            ushort existZ = 900;
            ushort maxHeightZ = 772;
            this.ObstacleObject = new ObstacleObject(
                    this.World_.FieldScene.GridMap,
                    this.World_.FieldScene.CollisionMap,
                    this.Parameter.Size,
                    this.Parameter.Size * 32f,
                    this.Parameter.Size * 32f,
                    existZ,
                    maxHeightZ
                );
            // Odd sizes are shifted half a cell to the centre of the middle cell. For example,
            // Size 3 at gridX 5 gives 5*32+16 = 176, while Size 2 gives 160, which lies on a cell
            // boundary.
            ObstacleObject.PositionX = gridX * 32f + (Parameter.Size % 2 == 1 ? 16f : 0f);
            ObstacleObject.PositionY = gridY * 32f + (Parameter.Size % 2 == 1 ? 16f : 0f);
            ObstacleObject.IsHit = true;
            ObstacleObject.UserData = this;
            ObstacleObject.TeamIndex = 8;
            ObstacleObject.IsFixed = true;
            // Copying the obstacle centre means hit tests, drawing and the minimap all use the
            // same point.
            this.Position.X = ObstacleObject.PositionX;
            this.Position.Y = ObstacleObject.PositionY;

            this.Name = Parameter.Name;
            this.ClickedWidth = Parameter.ClickedWidth;
            this.ClickedHeight = Parameter.ClickedHeight;
            this.ResourceType = Parameter.ResourceType;
            if (parameter.Model != null)
            {
                umw.Vector3D from = new umw.Vector3D(Position.X, Position.Y, 300f);
                umw.Vector3D to = new umw.Vector3D(Position.X, Position.Y, -100f);
                umw.Vector3D put;
                // Casts a ray from height 300 down to -100. If it misses, Position.Z keeps its
                // earlier value.
                if (World_.Map_.RayCastInField(ref from, ref to, out put))
                {
                    Position.Z = put.Z;
                }

                this.modelObject = GraphicsManager.CreateModelObject3D(parameter.Model);
                // The model's space swaps axes: map Y becomes model Z, and terrain height becomes
                // model Y.
                umw.Vector3D uv = default(umw.Vector3D);
                uv.X = Position.X;
                uv.Y = Position.Z;
                uv.Z = Position.Y;
                this.modelObject.SetPosition(ref uv);
                this.Object = new Model3D(modelObject);
            }
            this.Thumbnail = World_.GetThumbnailTexture(parameter.Parameter.ThumbnailPath);
            this.HP = Parameter.HP;
            // Computed once because the resource never moves. Draw and DrawMiniMap use it for
            // fog-of-war checks.
            this.MaptipPos = World_.Map_.GetMapTipIndex(Position.X, Position.Y);
        }
        ~Resource()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // The null checks make a second call do nothing, whether it comes from Dispose or from
            // the finalizer.
            lock(this)
            {
                if (modelObject != null)
                {
                    World_.FieldScene.RemoveObject(modelObject);
                    modelObject = null;
                }
                if (ObstacleObject != null)
                {
                    ObstacleObject.Dispose();
                    ObstacleObject = null;
                }
                GC.SuppressFinalize(this);
            }
        }

        public int ReduceHP(int value)
        {
            // Returning early stops a dead resource from being queued for removal a second time.
            if (HP == 0)
                return 0;
            // Returns the amount actually removed. With HP 50, a value of 20 leaves 30 and returns
            // 20; a value of 80 returns 50, sets HP to 0 and queues the resource.
            if (HP > value)
            {
                HP -= value;
                return value;
            }
            else
            {
                int rtn = HP;
                this.HP = 0;
                World_.ResourceManager_.AddRemovingQueue(this);
                return rtn;
            }
        }

		/// <summary>
		/// Tests whether a circle at (posX, posY) overlaps the square of side Size*32 centred on
		/// Position. In corner regions it measures the distance to the nearest corner; in side
		/// bands it compares one axis. For example, Size 1 at (100,100) against a circle at (70,70)
		/// with radius 10: both offsets are 30, which is at least 16, leaving 14 and 14, and 392 is
		/// not below 100, so the result is false.
		/// </summary>
		public bool IsHit(float posX, float posY, float radius)
		{
			float tmpx = this.Position.X - posX;
			float tmpy = this.Position.Y - posY;
			float size = this.Size * 32.0f;
			
			if (tmpx >= size / 2 && tmpy >= size / 2)
			{
				tmpx -= size / 2;
				tmpy -= size / 2;
				return ((tmpx * tmpx + tmpy * tmpy) < radius * radius);
			}
			else if (tmpx <= -size / 2 && tmpy >= size / 2)
			{
				tmpx += size / 2;
				tmpy -= size / 2;
				return ((tmpx * tmpx + tmpy * tmpy) < radius * radius);
			}
			else if (tmpx >= size / 2 && tmpy <= -size / 2)
			{
				tmpx -= size / 2;
				tmpy += size / 2;
				return ((tmpx * tmpx + tmpy * tmpy) < radius * radius);
			}
			else if (tmpx <= -size / 2 && tmpy <= -size / 2)
			{
				tmpx += size / 2;
				tmpy += size / 2;
				return ((tmpx * tmpx + tmpy * tmpy) < radius * radius);
			}
			else if (tmpx <= -size / 2)
			{
				tmpx += size / 2;
				return (tmpx > -radius);
			}
			else if (tmpx >= size / 2)
			{
				tmpx -= size / 2;
				return (tmpx < radius);
			}
			else if (tmpy <= -size / 2)
			{
				tmpy += size / 2;
				return (tmpy > -radius);
			}
			else if (tmpy >= size / 2)
			{
				tmpy -= size / 2;
				return (tmpy < radius);
			}
			else
				return true;
		}

        /// <summary>
        /// 描画前にゲームが呼ぶ。
        /// </summary>
        public void Reset()
        {
            // Draw re-adds the model each frame, so the scene holds only resources that passed
            // this frame's checks.
            if (modelObject != null)
                World_.FieldScene.RemoveObject(modelObject);
        }
        /// <summary>
        /// 描画を行う。
        /// </summary>
        /// <param name="time">1Fあたりの経過時間[ms]</param>
        /// <returns>描画を行った場合にはtrue、行わなかった場合にはfalse</returns>
        public bool Draw(int time)
        {
            if (modelObject == null)
                return false;
            float mapToScreenX, mapToScreenY;
            // The map position is turned into screen coordinates minus the scroll offset. A
            // 256-pixel margin keeps models just off screen drawn.
            Utl.MapPostoScreenPos(out mapToScreenX, out mapToScreenY, Position.X, Position.Y, 0 );
            position.X = mapToScreenX - World_.UIScene.ViewStatus.ScreenPosition.X;
            position.Y = mapToScreenY - World_.UIScene.ViewStatus.ScreenPosition.Y;
            if (position.X >= -256 && position.X <= ScreenConfiguration.ScreenWidth + 256 &&
                position.Y >= -256 && position.Y <= ScreenConfiguration.ScreenHeight + 256)
            {
                Color color = Color.White;
                // If the tile is not currently seen, the model is drawn at half brightness only
                // when the mission reveals the map or the tile was opened earlier. Otherwise it
                // stays out of the scene.
                if (!World_.Map_.BeSeen(this.World.Factions[World_.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
                {
                    if (World_.Mission.HasMapSeen || World_.Map_.BeOpened(this.World.Factions[World_.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
                    {
                        color.R = 0.5f;
                        color.G = 0.5f;
                        color.B = 0.5f;
                    }
                    else
                        return false;
                }

                // The colour is written to every material each frame, so a grey tint from an
                // earlier frame returns to white once the tile is seen.
                for (int i = 0; i < modelObject.MaterialCount; i++)
                    modelObject.SetVertexColor(i, ref color);
                World_.FieldScene.AddObject(modelObject);
                
                if (drawing != null){
                    drawing();
                }
                return true;
            }
            return false;
        }

        public bool IsStationableObject()
        {
            // Resources never accept stationed units, whatever the unit.
            return false;
        }

        public bool IsNowStationable(IUnit u)
        {
            return false;
        }

        public void DrawMiniMap()
        {
            if (!Exists())
                return;

            // Unlike Draw, the minimap needs only an opened tile, not current sight.
            if (!World_.Mission.HasMapSeen && !World_.Map_.BeOpened(this.World.Factions[World_.UIScene.CurrentPlayerID], MaptipPos.X, MaptipPos.Y))
                return;

            World_.MiniMap.ResourceDraw(this.Position.X, this.Position.Y, 10);
        }

        /// <summary>
        /// Holds the screen position computed in the last Draw call.
        /// </summary>
        umw.Vector2D position = default(umw.Vector2D);
    }
}
