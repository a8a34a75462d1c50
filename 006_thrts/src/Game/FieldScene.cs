/*
 * Runs the game field scene and sets the order of each frame's updates across the world's managers
 * before drawing them. OnUpdating and OnUpdated run most game logic only when
 * World.CanProgressGames is true. While it is false, only bullets, effects, unit drawing state,
 * the world and faction OnUpdated hooks and drawing keep running. OnUpdating clears the effect
 * lines and computes statuses before orders are checked and computer players update. OnUpdated
 * then updates factions and managers, refreshes grid and collision maps and unit paths, and ends
 * with Draw.
 */
using Point3D = umw.Point3D;

namespace thrts.Game
{
    using thrts.GameCommon;
    using thrts.Extention;
    using Collision;
    using umw;


    internal class FieldScene : FieldSceneBase
    {
        private const float ViewMagnification = 1.4142135f;
        private const float InvViewMagnification = 0.70710677f;
        private const float Root2 = 1.4142135f;
        private const float Root3 = 1.7320508f;
        private const float InvRoot3 = 0.57735026f;

        public World World { get; private set; }
        /// <summary>
        /// Registered at construction for the stage before particle rendering; EffectManager draws
        /// its queued lines through it.
        /// </summary>
        public LineRenderer3D LineRenderer { get; private set; }

        private int polygonCount;
        private Polygon2DParamater[] polygons = new Polygon2DParamater[16384 / 2];

        /// <summary>
        /// 新しいインスタンスを作成します。
        /// </summary>
        /// <param name="world">所属ワールド</param>
        public FieldScene(World world, Scene3DShaderFlags flags) : base(ScreenConfiguration.ScreenWidth, ScreenConfiguration.ScreenHeight, flags)
        {
            this.World = world;
            this.LineRenderer = base.AddLineRenderer(SpriteRenderer3DStage.BeforeParticleRendering, 1);
            this.SetSSAO();
        }

        /// <summary>
        /// The effect line list is cleared first, so only this tick's DrawLine requests are shown.
        /// Both CalculateStatus calls run before either CheckOrders call.
        /// </summary>
        public override void OnUpdating()
        {
            if (this.World.CanProgressGames())
            {
                this.World.EffectManager_.Reset();
                this.World.UnitManager_.CalculateStatus();
                this.World.BuildingManager_.CalculateStatus();
                this.World.UnitManager_.CheckOrders();
                this.World.BuildingManager_.CheckOrders();

                foreach (var com in this.World.COMs)
                {
                    com.Update();
                }
            }
        }

        private void SetSSAO()
        {
            this.SetSSAOParameters(4.0f, 3600.0f, .01f, 100.0f, 5.0f );
        }


        /// <summary>
        /// 更新します。
        /// </summary>
        public override void OnUpdated()
        {
            if (this.World.CanProgressGames())
            {
                foreach (var faction in this.World.Factions_)
                {
                    faction.Update();
                }

                this.World.UnitManager_.Update();
                this.World.BuildingManager_.Update();

                this.World.ResourceManager_.Update();
                this.World.ObstacleManager.Update();
            }

            // Bullets and effects keep updating even when the game cannot progress.
            this.World.BulletManager_.Update();
            this.World.EffectManager_.Update();
            if (this.World.CanProgressGames())
            {
                // Grid and collision maps refresh after units and buildings have updated in this
                // tick, and paths are updated after the maps.
                GridMap.Update();
                CollisionMap.Update();
                GridMapSky.Update();
                CollisionMapSky.Update();

                this.World.UnitManager_.UpdatePath();
            }
            this.World.UnitManager_.UpdateDrawing();

            this.World.OnUpdated();
            foreach (var faction in this.World.Factions_)
            {
                faction.OnUpdated();
            }

            // Drawing runs last, after every update of the frame.
            this.Draw();
        }

        /// <summary>
        /// 描画します。
        /// </summary>
        private void Draw()
        {
            this.World.ResourceManager_.Draw();
            this.World.ObstacleManager.Draw();
            this.World.BulletManager_.Draw();
            this.World.EffectManager_.Draw();
            this.World.UnitManager_.Draw();
            this.World.BuildingManager_.Draw();
        }

        private void DrawPathFinding(PathFindingObject o)
        {
        }

        private void ShowCollision()
        {
        }

        /// <summary>
        /// シーンを終了します。
        /// </summary>
        public override void OnDestruct()
        {
            // Resource and obstacle managers are disposed before the base scene is torn down.
            World w = this.World;
            w.ResourceManager_.Dispose();
            w.ObstacleManager.Dispose();
            base.OnDestruct();
        }
    }
}
