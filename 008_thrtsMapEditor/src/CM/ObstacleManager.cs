/*
 * Builds and owns the editor's unselectable obstacles. When constructed, the manager wraps every
 * obstacle parameter in the script cache so the user can pick one. AddUnselectableObstacle creates
 * an obstacle and tracks it in a list. Each obstacle loads its model into the core scene,
 * registers a collision rectangle on the scene's collision map and places itself on the terrain.
 * It keeps a height offset, a rotation snapped to whole numbers and a scale snapped to one
 * decimal, and it reapplies position, rotation and scale to the model whenever one of them
 * changes. Remove, RemoveAll and Destroy take obstacles out of the scene and dispose their
 * collision objects.
 */
using System.Collections.Generic;
using System.Linq;
using umw;

namespace thrtsMapEditor.CM
{
    class ObstacleManager
    {
        Core core;

        /// <summary>
        /// Tracked obstacles; the public property exposes this same list, not a copy.
        /// </summary>
        List<UnselectableObstacle> unselectableObstacles = new List<UnselectableObstacle>();
        public ICollection<UnselectableObstacle> UnselectableObstacles
        {
            get
            {
                return this.unselectableObstacles;
            }
        }
        public UnselectableObstacleParameter[] UnselectableObstacleParameters { get; private set; }

        public ObstacleManager(Core core)
        {
            this.core = core;

            var params_ = new List<UnselectableObstacleParameter>();
            // Calls Create on each cached parameter entry and wraps the result, so
            // UnselectableObstacleParameters follows the cache order.
            foreach (var p in thrts.Script.Cache.UnselectableObstacleParameterInstance)
            {
                params_.Add(new UnselectableObstacleParameter(p.Create()));
            }
            this.UnselectableObstacleParameters = params_.ToArray();
        }

        public UnselectableObstacle AddUnselectableObstacle(UnselectableObstacleParameter parameter, Vector2D pos)
        {
            // The obstacle adds itself to the scene in its constructor, so it is visible as soon
            // as this call returns.
            var obstacle = new UnselectableObstacle(this.core, parameter, pos);
            this.unselectableObstacles.Add(obstacle);
            return obstacle;
        }

        public void Remove(UnselectableObstacle unselectableObstacle)
        {
            // Destroy runs even when the obstacle was not in the list.
            this.unselectableObstacles.Remove(unselectableObstacle);
            unselectableObstacle.Destroy();
        }

        public void RemoveAll()
        {
            // Each obstacle is destroyed first and the list is then cleared in one step, so the
            // list is not changed while the loop runs.
            foreach (var o in this.unselectableObstacles)
            {
                o.Destroy();
            }
            this.unselectableObstacles.Clear();
        }

        public void Destroy()
        {
            RemoveAll();
        }

        public void Draw()
        {
            // Each obstacle's Draw has an empty body, so this loop does no drawing.
            foreach (var o in this.unselectableObstacles)
            {
                o.Draw();
            }
        }
    }

    /// <summary>
    /// Map obstacle with a model in the scene and a collision rectangle. X and Y are set by the
    /// caller; Z is always taken from the terrain height plus HeightOffset.
    /// </summary>
    class UnselectableObstacle
    {
        Core core;
        public UnselectableObstacleParameter Parameter { get; private set; }

        private Vector3D position = new Vector3D();
        public Vector3D Position
        {
            get
            {
                return this.position;
            }
        }
        private float heightOffset = 0.0f;
        public float HeightOffset
        {
            get
            {
                return this.heightOffset;
            }
            set
            {
                this.heightOffset = value;
                this.ApplyChangedParameter();
            }
        }
        /// <summary>
        /// Default rotation is 180 about Z.
        /// </summary>
        private Vector3D rotation = new Vector3D(0.0f, 0.0f, 180.0f);
        public Vector3D Rotation
        {
            get
            {
                return this.rotation;
            }
            set
            {
                this.rotation = value;
                // Each component is cut toward zero to a whole number, so 45.7 becomes 45 and
                // -12.9 becomes -12.
                this.rotation.X = (int)this.rotation.X;
                this.rotation.Y = (int)this.rotation.Y;
                this.rotation.Z = (int)this.rotation.Z;
                this.ApplyChangedParameter();
            }
        }
        private Vector3D scale = new Vector3D(1.0f, 1.0f, 1.0f);
        public Vector3D Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
                // Cuts each component down to one decimal; for 1.27, (int)12.7 = 12, which gives
                // 1.2.
                this.scale.X = (int)(this.scale.X * 10) / 10.0f;
                this.scale.Y = (int)(this.scale.Y * 10) / 10.0f;
                this.scale.Z = (int)(this.scale.Z * 10) / 10.0f;
                this.ApplyChangedParameter();
            }
        }
        private Model3D model;
        private ModelObject3D modelObject;
        private Collision.CollisionObject collision;

        public UnselectableObstacle(Core core, UnselectableObstacleParameter parameter, Vector2D position)
        {
            this.core = core;
            this.Parameter = parameter;
            
            this.position.X = position.X;
            this.position.Y = position.Y;

            this.model = GraphicsManager.CreateModel3D(parameter.Parameter.ObjectPath);
            this.modelObject = GraphicsManager.CreateModelObject3D(this.model);
            var size = this.Parameter.Parameter.Size;
            // The rectangle side is size * 2 * 16, so a size of 1 gives 32 on each axis.
            this.collision = new Collision.CollisionObjectRectangle(this.core.CoreScene.CollisionMap, size * 2 * 16.0f, size * 2 * 16.0f, 1, 1);
            // Setting both the team and the mask to TeamAll makes the rectangle count for every
            // team. UserData points back here so a collision hit can be traced to this obstacle.
            this.collision.MyTeam = Collision.Team.TeamAll;
            this.collision.TeamMask = Collision.Team.TeamAll;
            this.collision.UserData = this;
            this.collision.IsHit = true;
            // Places the model and the collision before the model is added to the scene.
            this.ApplyChangedParameter();
            this.core.CoreScene.AddObject(this.modelObject);
        }

        /// <summary>
        /// Moves only X and Y; ApplyChangedParameter samples the terrain height again at the new
        /// spot.
        /// </summary>
        public void Warp(float x, float y)
        {
            this.position.X = x;
            this.position.Y = y;
            this.ApplyChangedParameter();
        }

        public void Destroy()
        {
            this.core.CoreScene.RemoveObject(this.modelObject);
            if (this.collision != null)
            {
                this.collision.Dispose();
            }
        }

        /// <summary>
        /// Sets Z to the terrain height at X and Y plus the offset. The Y and Z components are
        /// swapped for the model's position, rotation and scale, so map (x, y, z) becomes model (x,
        /// z, y). The collision receives only X and Y.
        /// </summary>
        public void ApplyChangedParameter()
        {
            float height = 0.0f;
            this.core.CoreScene.GetHeight(new Vector2D(this.position.X, this.position.Y), out height);
            this.position.Z = height + this.heightOffset;
            Vector3D modelPos = new Vector3D(this.position.X, this.position.Z, this.position.Y);
            this.modelObject.SetPosition(ref modelPos);
            Vector3D modelRot = new Vector3D(this.rotation.X, this.rotation.Z, this.rotation.Y);
            this.modelObject.SetRotation(ref modelRot);
            Vector3D modelScale = new Vector3D(this.scale.X, this.scale.Z, this.scale.Y);
            this.modelObject.SetScale(ref modelScale);

            this.collision.PositionX = this.position.X;
            this.collision.PositionY = this.position.Y;
        }

        public void Draw()
        {
        }
    }

    /// <summary>
    /// Editor-side wrapper around a script obstacle parameter; ToString supplies the name shown for
    /// it in a list.
    /// </summary>
    class UnselectableObstacleParameter
    {
        public thrts.UnselectableObstacleParameter Parameter { get; private set; }

        public UnselectableObstacleParameter(thrts.UnselectableObstacleParameter param)
        {
            this.Parameter = param;
        }

        public override string ToString()
        {
            return this.Parameter.Name;
        }
    }
}
