/*
 * Places one building of a given type and owner on the terrain. The constructor sets its height
 * from the scene's ground at the given X/Y, loads the model, adds it to the 3D scene and registers
 * a square collision shape whose UserData points back to the building. Destroy undoes the scene
 * and collision registrations. IsEnable checks whether the owning player's faction lists this
 * building type.
 */
using System;
using System.Linq;
using umw;

namespace thrtsMapEditor.CM
{
    class Building
    {
        public int Player { get; private set;}
        public BuildingParameter Parameter { get; private set; }
        public Vector3D Position
        {
            get { return position; }
        }
        

        Vector3D position;
        Core core;
        
        Model3D model;
        ModelObject3D modelObject;
        Collision.CollisionObject collision;


        public Building(Core core, BuildingParameter parameter, int player, Vector2D position)
        {
            this.core = core;
         
            
            Parameter = parameter;
            Player = player;
            this.position.X = position.X;
            this.position.Y = position.Y;
            float h = 0;
            core.CoreScene.GetHeight(position, out h);
            // Z holds the ground height under the X/Y position, so the building always starts on
            // the terrain surface.
            this.position.Z = h;

            model = GraphicsManager.CreateModel3D(parameter.Parameter.ObjectPath);
            modelObject = GraphicsManager.CreateModelObject3D(model);
            // The side length is Size * 2 * 16, which equals Size * 32; a building of Size 3
            // covers a 96 by 96 square.
            collision = new Collision.CollisionObjectRectangle(core.CoreScene.CollisionMap,
                                                                           parameter.Parameter.Size * 2 * 16,
                                                                           parameter.Parameter.Size * 2 * 16,
                                                                           0x0001,
                                                                           0x0001);
            collision.PositionX = position.X;
            collision.PositionY = position.Y;
            collision.MyTeam = Collision.Team.TeamAll;
            collision.TeamMask = Collision.Team.TeamAll;
            // UserData links the collision object back to this building, so hit queries on the
            // collision map can give back the Building.
            collision.UserData = this;
            collision.IsHit = true;
            
            // The model's position takes height as its second component, so the map's (X, Y,
            // height) is passed as (X, height, Y).
            var p = new Vector3D(position.X, this.position.Z, position.Y);
            modelObject.SetPosition(ref p);
            ((Scene3D)core.CoreScene).AddObject(modelObject);
        }

        /// <summary>
        /// Call this when the building is taken off the map, so the model leaves the scene and the
        /// collision shape is disposed.
        /// </summary>
        public void Destroy()
        {
            ((Scene3D)core.CoreScene).RemoveObject(modelObject);
            if(collision != null) collision.Dispose();
        }

        public void Draw()
        {
        }

        /// <summary>
        /// Maps Player 0 to 12 onto the matching faction slot in core.Faction and reports whether
        /// that faction's building list contains this building's parameter.
        /// </summary>
        public bool IsEnable()
        {
            FactionParameter selects = null;
            if (Player == 0)
            {
                selects = core.Faction.Faction0.Faction;
            }
            else if (Player == 1)
            {
                selects = core.Faction.Faction1.Faction;
            }
            else if (Player == 2)
            {
                selects = core.Faction.Faction2.Faction;
            }
            else if (Player == 3)
            {
                selects = core.Faction.Faction3.Faction;
            }
            else if (Player == 4)
            {
                selects = core.Faction.Faction4.Faction;
            }
            else if (Player == 5)
            {
                selects = core.Faction.Faction5.Faction;
            }
            else if (Player == 6)
            {
                selects = core.Faction.Faction6.Faction;
            }
            else if (Player == 7)
            {
                selects = core.Faction.Faction7.Faction;
            }
            else if (Player == 8)
            {
                selects = core.Faction.Faction8.Faction;
            }
            else if (Player == 9)
            {
                selects = core.Faction.Faction9.Faction;
            }
            else if (Player == 10)
            {
                selects = core.Faction.Faction10.Faction;
            }
            else if (Player == 11)
            {
                selects = core.Faction.Faction11.Faction;
            }
            else if (Player == 12)
            {
                selects = core.Faction.Faction12.Faction;
            }
            // A player number outside 0 to 12 leaves selects null, so the building counts as
            // disabled.
            if (selects == null) return false;
            return selects.Buildings.Contains(Parameter);
        }
    }
}
