/*
 * Pairs a pathfinding agent with the circle it occupies in a collision map, and forwards nearly
 * every property and command to one native pathfinding object. The constructor creates the circle
 * first, then hands the circle's native object, along with the native grid and collision maps, to
 * the native agent. Move, MoveWithOffset or TryMove issue movement requests, Update, UpdatePath
 * and UpdatePathSync advance the agent, and State reports on it. Dispose releases the native agent
 * and then the circle, after which the forwarding members can no longer be used.
 */
using System;
using Collision.swig;

namespace Collision
{
    public class PathFindingObject
    {
        private CollisionObjectCircle colObject;
        private swig.PathFindingObject pathfindingObject;
        /// <summary>
        /// Managed copy of the native flag; the ThroughOthers getter reads this copy, not the
        /// native side.
        /// </summary>
        private bool throughOthers = false;

        /// <summary>
        /// Kept for internal use and cleared by Dispose.
        /// </summary>
        internal GridMap gridMap { get; private set; }
        internal CollisionMap colMap { get; private set; }

        public float Velocity
        {
            get { return pathfindingObject.Velocity; }
            set { pathfindingObject.Velocity = value; }
        }

        public float PositionX
        {
            get { return pathfindingObject.GetPositionX(); }
            set { pathfindingObject.SetPositionX(value); }
        }

        public float PositionY
        {
            get { return pathfindingObject.GetPositionY(); }
            set { pathfindingObject.SetPositionY(value); }
        }

        public bool IsHit
        {
            get { return pathfindingObject.GetIsHit(); }
            set { pathfindingObject.SetIsHit(value); }
        }
        public ushort TypeGroup
        {
            get { return pathfindingObject.GetTypeGroup(); }
            internal set { pathfindingObject.SetTypeGroup(value); }
        }

        public ushort TypeMask
        {
            get { return pathfindingObject.GetTypeMask(); }
            set { pathfindingObject.SetTypeMask(value); }
        }
        public Team MyTeam
        {
            // Team values are converted to and from the native eTeam by cast, so the two must line
            // up value for value.
            get { return (Team)pathfindingObject.GetMyTeam(); }
            set { pathfindingObject.SetMyTeam((eTeam)value); }
        }
        public int TeamIndex { get { return pathfindingObject.TeamIndex; } }
        public Team TeamMask
        {
            get { return (Team)pathfindingObject.GetTeamMask(); }
            set { pathfindingObject.SetTeamMask((eTeam)value); }
        }
        public uint Group
        {
            get { return pathfindingObject.GetGroup(); }
            set { pathfindingObject.SetGroup(value); }
        }

        public float Radius
        {
            get { return pathfindingObject.GetRadius(); }
            set { pathfindingObject.SetRadius(value); }
        }

        public bool Jump
        {
            get { return pathfindingObject.Jump; }
            set { pathfindingObject.Jump = value; }
        }
        public ushort StayedGroup
        {
            get { return pathfindingObject.StayedGroup; }
            internal set { pathfindingObject.StayedGroup = value; }
        }

        public PathFindingObjectState State
        {
            get { return (PathFindingObjectState)pathfindingObject.GetState(); }
        }

        public bool ThroughOthers
        {
            set
            {
                // Calls the native side only when the value actually changes, so assigning the
                // same value again costs no native call.
                if (throughOthers != value)
                {
                    throughOthers = value;
                    pathfindingObject.SetThroughOthers(value);
                }
            }
            get { return throughOthers; }
        }



        /// <summary>
        /// Slot for caller data; nothing in this class reads it.
        /// </summary>
        public object UserData { get; set; }

        public PathFindingObject(GridMap gridMap, CollisionMap colMap, int size, float radius, ushort typegroup, ushort typemask, ushort stayedGroup)
        {
            this.gridMap = gridMap;
            this.colMap = colMap;

            // The circle is created before the native agent because the agent is built around the
            // circle's native object.
            colObject = new CollisionObjectCircle(colMap, radius, typegroup, typemask);
            // Lets code that finds this circle in the collision map get back to the owning
            // PathFindingObject.
            colObject.UserData = this;

            this.pathfindingObject = new swig.PathFindingObject(gridMap.SwigObject, colMap.SwigObject, (swig.CollisionObjectCircle)colObject.SwigObject, size, radius, typegroup, typemask, stayedGroup);
        }

        ~PathFindingObject()
        {
            if (pathfindingObject == null)
            {
                return;
            }
        }

        public void Dispose()
        {
            // Locking on the instance makes concurrent Dispose calls run one at a time, and the
            // null check below makes every call after the first return at once.
            lock (this)
            {
                if (pathfindingObject == null)
                {
                    return;
                }

                // The native agent is released before the circle it was constructed with.
                pathfindingObject.Dispose_();

                // Null marks the object as disposed; later calls to the forwarding members will
                // throw NullReferenceException.
                pathfindingObject = null;

                colObject.Dispose();
                colObject = null;

                gridMap = null;
                colMap = null;
                GC.SuppressFinalize(this);
            }
        }

        public void Free()
        {
            pathfindingObject.Free();
        }

        public void Stop()
        {
            pathfindingObject.Stop();
        }

        public void MoveWithOffset(float posX, float posY, float offsetX, float offsetY, int threadNo = 0)
        {
            pathfindingObject.MoveWithOffset(posX, posY, offsetX, offsetY, threadNo);
        }

        public void Move(float posX, float posY, float radiusMin, float radiusMax, int remainingTime = 0)
        {
            pathfindingObject.Move(posX, posY, radiusMin, radiusMax, remainingTime);
        }

        public void Move(ObstacleObject target, float radiusMin, float radiusMax, bool isCircle = false, int threadNo = 0)
        {
            // A non-null target without a native obstacle object throws; a null target is allowed
            // and forwarded as a null native obstacle.
            if (target != null && target.obstacleObject == null) throw new Exception("target.obstacleObject is null");
            if (target != null)
            {
                pathfindingObject.Move(target.obstacleObject, radiusMin, radiusMax, isCircle, threadNo);
            }
            else
            {
                // The typed local picks the native overload that takes an obstacle, because a bare
                // null would be ambiguous with the PathFindingObject overload.
                swig.ObstacleObject obb = null;
                pathfindingObject.Move(obb, radiusMin, radiusMax, isCircle, threadNo);
            }
        }

        public void Move(PathFindingObject target, float radiusMin, float radiusMax, bool isCircle = false, int threadNo = 0)
        {
            // Unlike the obstacle overload, a null target throws here, and so does a disposed
            // target or a disposed self, each with its own message.
            if (target == null) throw new Exception("target is null");
            if (target.pathfindingObject == null) throw new Exception("target.pathfindingObject is null");
            if (pathfindingObject == null) throw new Exception("pathfindingObject is null");
            if (target != null)
            {
                pathfindingObject.Move(target.pathfindingObject, radiusMin, radiusMax, isCircle, threadNo);
            }
            else
            {
                swig.PathFindingObject pfObject = null;
                pathfindingObject.Move(pfObject, radiusMin, radiusMax, isCircle, threadNo);
            }
        }

        public void Remove()
        {
            pathfindingObject.Remove();
        }

        public void Update()
        {
            pathfindingObject.Update();
        }

        /// <summary>
        /// Unlike UpdatePath, this takes no thread number.
        /// </summary>
        public void UpdatePathSync()
        {
            pathfindingObject.UpdatePathSync();
        }

        public void UpdatePath(int threadNumber)
        {
            pathfindingObject.UpdatePath(threadNumber);
        }

        /// <summary>
        /// The bool comes straight from the native TryMove.
        /// </summary>
        public bool TryMove(float velX, float velY, bool push)
        {
            return pathfindingObject.TryMove(velX, velY, push);
        }
    }
}
