/*
 * Places a resource on the map. The constructor samples the terrain height once, builds the model
 * from the parameter's object path and adds it to the core scene, and registers a collision
 * rectangle with side size * 2 * 16 that belongs to all teams and points back to the resource.
 * Unlike an obstacle, it has no offset, rotation or scale, and it never reapplies its placement.
 * Destroy removes the model from the scene and disposes the collision.
 */
using umw;
using Collision;

namespace thrtsMapEditor.CM
{
    class Resource
    {
        Core core;
        public ResourceParameter Parameter { get; private set; }

        private Vector3D position = new Vector3D();
        public Vector3D Position
        {
            get
            {
                return this.position;
            }
        }
        private Model3D model;
        private ModelObject3D modelObject;
        private Collision.CollisionObject collision;

        public Resource(Core core, ResourceParameter parameter, Vector2D position)
        {
            this.core = core;
            this.Parameter = parameter;
            
            this.position.X = position.X;
            this.position.Y = position.Y;
            float height = 0.0f;
            core.CoreScene.GetHeight(position, out height);
            // Height is sampled only here, so later terrain edits do not move the resource.
            this.position.Z = height;

            this.model = GraphicsManager.CreateModel3D(parameter.Parameter.ObjectPath);
            this.modelObject = GraphicsManager.CreateModelObject3D(this.model);
            var size = this.Parameter.Parameter.Size;
            this.collision = new Collision.CollisionObjectRectangle(core.CoreScene.CollisionMap, size * 2 * 16.0f, size * 2 * 16.0f, 1, 1);
            this.collision.PositionX = position.X;
            this.collision.PositionY = position.Y;
            this.collision.MyTeam = Team.TeamAll;
            this.collision.TeamMask = Team.TeamAll;
            this.collision.UserData = this;
            this.collision.IsHit = true;
            // The model's vertical axis is Y, so the map's Y goes into the model's Z.
            Vector3D modelPos = new Vector3D(position.X, this.position.Z, position.Y);
            this.modelObject.SetPosition(ref modelPos);
            this.core.CoreScene.AddObject(this.modelObject);
        }



        public void Destroy()
        {
            this.core.CoreScene.RemoveObject(this.modelObject);
            if (this.collision != null)
            {
                this.collision.Dispose();
            }
        }

        public void Draw()
        {
        }
    }
}
