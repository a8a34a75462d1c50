/*
 * Wraps a native obstacle from the swig layer together with a circular collision object, and
 * exposes the native state through forwarding properties. The constructor builds the collision
 * circle first, tags it with this wrapper, and passes its native handle to the native obstacle
 * along with the grid and collision maps. Width and Height are kept on the managed side. Dispose
 * releases the native obstacle before the circle, and the finalizer only reports a missed Dispose.
 */
using System;
using Collision.swig;

namespace Collision
{
    public class ObstacleObject
    {
        internal Collision.swig.ObstacleObject obstacleObject;
        internal CollisionObjectCircle colObject;

        internal GridMap gridMap { get; private set; }
        internal CollisionMap colMap { get; private set; }

        /// <summary>
        /// Each forwarding accessor reads or writes the native object, so it can only be used until
        /// Dispose sets that reference to null.
        /// </summary>
        public float PositionX { get => obstacleObject.GetPositionX(); set => obstacleObject.SetPositionX(value); }
        public float PositionY { get => obstacleObject.GetPositionY(); set => obstacleObject.SetPositionY(value); }
        public bool IsHit { get => obstacleObject.GetIsHit(); set => obstacleObject.SetIsHit(value); }
        public ushort TypeGroup { get => obstacleObject.GetTypeGroup(); set => obstacleObject.SetTypeGroup(value); }
        public ushort TypeMask { get => obstacleObject.GetTypeMask(); set => obstacleObject.SetTypeMask(value); }
        /// <summary>
        /// Team and eTeam are converted by plain enum casts, so their underlying values must line
        /// up.
        /// </summary>
        public Team MyTeam { get => (Team)obstacleObject.GetMyTeam(); set => obstacleObject.SetMyTeam((eTeam)value); }
        public Team TeamMask { get => (Team)obstacleObject.GetTeamMask(); set => obstacleObject.SetTeamMask((eTeam)value); }
        public Team PathFindingTeam { get => (Team)obstacleObject.GetPathFindingTeam(); set => obstacleObject.SetPathFindingTeam((eTeam)value); }
        public uint Group { get => obstacleObject.GetGroup(); set => obstacleObject.SetGroup(value); }
        public int Size { get => obstacleObject.GetSize(); }
        public bool EnableGrid { get => obstacleObject.GetEnableGrid(); set => obstacleObject.SetEnableGrid(value); }
        public int TeamIndex { get => obstacleObject.GetTeamIndex(); set => obstacleObject.SetTeamIndex(value); }
        public bool IsFixed { get => obstacleObject.GetIsFixed(); set => obstacleObject.SetIsFixed(value); }
        public bool Jumped { get => obstacleObject.GetJumped(); set => obstacleObject.SetJumped(value); }
        public IntPtr CollisionPtr { get => obstacleObject.GetCollisionPtr(); }
        public bool IsDisposed { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public object UserData { get; set; }

        public ObstacleObject(GridMap gridMap, CollisionMap colMap, int size, float width, float height, ushort typegroup, ushort typemask)
        {
            this.gridMap = gridMap;
            this.colMap = colMap;

            Width = width;
            Height = height;

            // The radius is half the mean of width and height, e.g. width 4 and height 2 give (4 +
            // 2) / 4 = 1.5.
            colObject = new CollisionObjectCircle(colMap, (width + height) / 4, typegroup, typemask);
            // Stores a back-reference so code that holds only the collision circle can reach this
            // obstacle.
            colObject.UserData = this;

            obstacleObject = new Collision.swig.ObstacleObject(gridMap.SwigObject, colMap.SwigObject, (swig.CollisionObjectCircle)colObject.SwigObject, size, width, height, typegroup, typemask);

            IsDisposed = false;
        }
        /// <summary>
        /// Frees nothing itself; it only logs when Dispose was never called.
        /// </summary>
        ~ObstacleObject()
        {
            if (obstacleObject != null)
            {
                System.Diagnostics.Debug.WriteLine("obstacleObject is not null.");
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                // A null native reference marks an earlier Dispose, so repeated calls do nothing.
                if (obstacleObject == null)
                    return;

                obstacleObject.Dispose_();
                obstacleObject = null;

                colObject.Dispose();
                colObject = null;

                gridMap = null;
                colMap = null;

                IsDisposed = true;

                // The finalizer is suppressed only after a real dispose, since its only job is to
                // flag a skipped one.
                GC.SuppressFinalize(this);
            }
        }

        public bool IsHitToCircle(float posX, float posY, float radius)
        {
            return obstacleObject.IsHitToCircle(posX, posY, radius);
        }
    }
}
