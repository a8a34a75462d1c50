/*
 * Models orders given to units as a small class hierarchy. The base class keeps two sets: units
 * assigned to an order and units actually engaging it. Subclasses decide through IsValid and
 * IsValidFor whether the order still applies, through GetMakerPosition where its marker goes, and
 * through ToString a compact text form. Orders built from a target object copy its position at
 * construction as a fallback, while their marker follows the target's own Pos. Only UnitOrderMove
 * acts when a unit engages, starting its path finding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    /// <summary>
    /// A plain UnitOrder is never valid, because IsValid and IsValidFor return false here; usable
    /// orders come from subclasses that override them.
    /// </summary>
    class UnitOrder
    {
        /// <summary>
        /// Units assigned to the order. As a HashSet, adding the same unit twice keeps one entry,
        /// and the private setter lets subclasses read the set but not replace it.
        /// </summary>
        protected HashSet<Unit> units { get; private set; }
        /// <summary>
        /// Filled only through AddEngagingUnit and emptied only through RemoveEnagingUnit,
        /// independently of the assigned units.
        /// </summary>
        protected HashSet<Unit> engagingUnits { get; private set; }

        public UnitOrder()
        {
            units = new HashSet<Unit>();
            engagingUnits = new HashSet<Unit>();
        }

        /// <summary>
        /// Not virtual, unlike the other add and remove methods, so subclasses cannot react to a
        /// unit being assigned.
        /// </summary>
        public void AddUnit(Unit unit)
        {
            units.Add(unit);
        }
        public virtual void RemoveUnit(Unit unit)
        {
            units.Remove(unit);
        }
        public virtual void AddEngagingUnit(Unit unit)
        {
            engagingUnits.Add(unit);
        }
        public virtual void RemoveEnagingUnit(Unit unit)
        {
            engagingUnits.Remove(unit);
        }
        public virtual bool IsValid()
        {
            return false;
        }
        public virtual bool IsValidFor(Unit unit)
        {
            return false;
        }
        /// <summary>
        /// マーカーを配置する座標を取得する. マーカーを配置できない（マーカーを配置する必要がない）場合は，(0,0,0)を返す
        /// </summary>
        /// <returns></returns>
        public virtual Vector3D GetMakerPosition()
        {
            return new Vector3D();
        }
    }

    /// <summary>
    /// Group move order aimed at a position, a unit, a building or a resource. Each constructor
    /// sets one target kind and also fills TargetPosition, so a fallback destination always exists.
    /// </summary>
    class UnitOrderMove : UnitOrder
    {
        public umw.Vector2D TargetPosition { get; private set; }
        public IUnit TargetUnit { get; private set; }
        public IBuilding TargetBuilding { get; private set; }
        public IResource TargetResource { get; private set; }
        public bool IsAttackMoveMode { get; private set; }
        /// <summary>
        /// Extra displacement used only on the position branch of AddEngagingUnit, so it must be
        /// set before units engage for it to have any effect.
        /// </summary>
        public umw.Vector2D Offset { get; set; }

        public UnitOrderMove(Collision.GridMap map, umw.Vector2D pos, bool isAttackMoveMode = false)
        {
            TargetPosition = pos;
            IsAttackMoveMode = isAttackMoveMode;
        }
        public UnitOrderMove(IUnit target, bool isAttackMoveMode = false)
        {
            TargetUnit = target;
            // Snapshot of the target's position when the order is made. It stays fixed if the
            // target moves, and becomes the destination once the target no longer exists or is
            // escaping.
            TargetPosition = new umw.Vector2D(TargetUnit.Pos.X, TargetUnit.Pos.Y);
            IsAttackMoveMode = isAttackMoveMode;
        }
        public UnitOrderMove(IBuilding target, bool isAttackMoveMode = false)
        {
            TargetBuilding = target;
            TargetPosition = new umw.Vector2D(TargetBuilding.Pos.X, TargetBuilding.Pos.Y);
            IsAttackMoveMode = isAttackMoveMode;
        }
        public UnitOrderMove(IResource target, bool isAttackMoveMode = false)
        {
            TargetResource = target;
            TargetPosition = new umw.Vector2D(TargetResource.Pos.X, TargetResource.Pos.Y);
            IsAttackMoveMode = isAttackMoveMode;
        }
        public void UpdatePath(int threadNo)
        {
        }
        /// <summary>
        /// Starts the unit's path finding when it engages, and the checks fall through in order. A
        /// unit target that exists and is not escaping is followed, passing 0 and the sum of both
        /// radii (radii 8 and 6 give 14). An existing building or resource gets 0 and 4. Otherwise
        /// the unit heads for TargetPosition plus Offset, which means a dead or escaping unit
        /// target sends it to the snapshot position instead.
        /// </summary>
        public override void AddEngagingUnit(Unit unit)
        {
            if (TargetUnit != null && TargetUnit.Exists() && !TargetUnit.IsEscaping)
                unit.PathFindingObject.Move((TargetUnit as Unit).PathFindingObject, 0.0f, TargetUnit.Radius + unit.Radius, isCircle:false, threadNo: 0);
            else if (TargetBuilding != null && TargetBuilding.Exists())
                unit.PathFindingObject.Move((TargetBuilding as Building).ObstacleObject, 0, 4, isCircle:false, threadNo: 0);
            else if (TargetResource != null && TargetResource.Exists())
                unit.PathFindingObject.Move((TargetResource as Resource).ObstacleObject, 0, 4, isCircle:false, threadNo: 0);
            else
            {
                // PathFindingを使って行き先を決める
                unit.PathFindingObject.MoveWithOffset(TargetPosition.X, TargetPosition.Y, Offset.X, Offset.Y, threadNo: 0);
            }

            // Runs after the path request in every branch, so the unit joins engagingUnits even
            // when it fell back to the position path.
            base.AddEngagingUnit(unit);
        }
        /// <summary>
        /// The order stays valid while any unit is still assigned, whatever the state of the
        /// target. IsValidFor ignores its argument and applies the same test.
        /// </summary>
        public override bool IsValid()
        {
            return units.Count > 0;
        }
        public override bool IsValidFor(Unit unit)
        {
            return units.Count > 0;
        }
        /// <summary>
        /// Checks only for null, not for existence, so a target that no longer exists still
        /// supplies its Pos. The snapshot is used only for a plain position order.
        /// </summary>
        public override Vector3D GetMakerPosition()
        {
            if (TargetUnit != null)
                return TargetUnit.Pos;
            if (TargetBuilding != null)
                return TargetBuilding.Pos;
            if (TargetResource != null)
                return TargetResource.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        /// <summary>
        /// Produces text such as Move(Unit,12) or Move(Position,(10,20)). Units and buildings are
        /// named by Index and resources by UniqueID.
        /// </summary>
        public override string ToString()
        {
            if (TargetUnit != null)
                return string.Format("Move(Unit,{0})", (TargetUnit as Unit).Index);
            if (TargetBuilding != null)
                return string.Format("Move(Building,{0})", (TargetBuilding as Building).Index);
            if (TargetResource != null)
                return string.Format("Move(Resource,{0})", (TargetResource as Resource).UniqueID);
            return string.Format("Move(Position,({0},{1}))", TargetPosition.X, TargetPosition.Y);
        }
    }
    /// <summary>
    /// Move order with a minimum and maximum radius. Unlike UnitOrderMove it has no engaging logic
    /// of its own and is always valid.
    /// </summary>
    class UnitOrderMoveSingle : UnitOrder
    {
        public Vector2D TargetPosition { get; private set; }
        public ITargetObject Target { get; private set; }
        public float MinRadius { get; private set; }
        public float MaxRadius { get; private set; }
        public bool IsAttackMoveMode { get; private set; }
        public UnitOrderMoveSingle(ITargetObject target, float minRadius, float maxRadius, bool isAttackMoveMode = false)
        {
            Target = target;
            // Reading target.Pos means a null target throws here; the position constructor below
            // leaves Target null instead.
            TargetPosition = new Vector2D(target.Pos.X, target.Pos.Y);
            MinRadius = minRadius;
            MaxRadius = maxRadius;
            IsAttackMoveMode = isAttackMoveMode;
        }
        public UnitOrderMoveSingle(Vector2D target, float minRadius, float maxRadius, bool isAttackMoveMode = false)
        {
            TargetPosition = target;
            MinRadius = minRadius;
            MaxRadius = maxRadius;
            IsAttackMoveMode = isAttackMoveMode;
        }
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override Vector3D GetMakerPosition()
        {
            if (Target != null)
                return Target.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        /// <summary>
        /// For example, a position target (3,4) with radii 0 and 2 yields
        /// Move(Position,(3,4),(0,2)).
        /// </summary>
        public override string ToString()
        {
            if (Target is Unit)
                return string.Format("Move(Unit,{0},({1},{2}))", (Target as Unit).Index, MinRadius, MaxRadius);
            if (Target is Building)
                return string.Format("Move(Building,{0},({1},{2}))", (Target as Building).Index, MinRadius, MaxRadius);
            if (Target is Resource)
                return string.Format("Move(Resource,{0},({1},{2}))", (Target as Resource).UniqueID, MinRadius, MaxRadius);
            return string.Format("Move(Position,({0},{1}),({2},{3}))", TargetPosition.X, TargetPosition.Y, MinRadius, MaxRadius);
        }
    }
    /// <summary>
    /// Attack order that stays valid only while its target exists.
    /// </summary>
    class UnitOrderAttack : UnitOrder
    {
        public ITargetObject Target { get; private set; }
        private umw.Vector2D TargetPosition;
        public UnitOrderAttack(ITargetObject target)
        {
            Target = target;
            // Fallback copy of the target's position. GetMakerPosition reads it if Target is null,
            // and ToString reads it when the target is not a Unit, Building or Resource.
            TargetPosition = new umw.Vector2D(target.Pos.X, target.Pos.Y);
        }
        /// <summary>
        /// Validity depends on the target rather than on assigned units, unlike UnitOrderMove, so
        /// an attack order with no units can still be valid.
        /// </summary>
        public override bool IsValid()
        {
            return Target.Exists();
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override Vector3D GetMakerPosition()
        {
            if (Target != null)
                return Target.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        public override string ToString()
        {
            if (Target is Unit)
                return string.Format("Attack(Unit,{0})", (Target as Unit).Index);
            if (Target is Building)
                return string.Format("Attack(Building,{0})", (Target as Building).Index);
            if (Target is Resource)
                return string.Format("Attack(Resource,{0})", (Target as Resource).UniqueID);
            return string.Format("Attack(Position,({0},{1}))", TargetPosition.X, TargetPosition.Y);
        }
    }

    class UnitOrderBuild : UnitOrder
    {
        public IBuilding Target { get; private set; }
        private umw.Vector2D TargetPosition;
        public UnitOrderBuild(IBuilding target)
        {
            Target = target;
            TargetPosition = new umw.Vector2D(target.Pos.X, target.Pos.Y);
        }
        /// <summary>
        /// Valid only while the building exists and is not yet complete, so finishing construction
        /// ends the order.
        /// </summary>
        public override bool IsValid()
        {
            return Target.Exists() && !Target.IsComplete;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override Vector3D GetMakerPosition()
        {
            if (Target != null)
                return Target.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        public override string ToString()
        {
            if (Target is Unit)
                return string.Format("Build(Unit,{0})", (Target as Unit).Index);
            if (Target is Building)
                return string.Format("Build(Building,{0})", (Target as Building).Index);
            if (Target is Resource)
                return string.Format("Build(Resource,{0})", (Target as Resource).UniqueID);
            return string.Format("Build(Position,({0},{1}))", TargetPosition.X, TargetPosition.Y);
        }
    }

    /// <summary>
    /// Station order on any target object. It is valid while that target exists and otherwise has
    /// the same shape as UnitOrderAttack.
    /// </summary>
    class UnitOrderStation : UnitOrder
    {
        public ITargetObject Target { get; private set; }
        private umw.Vector2D TargetPosition;
        public UnitOrderStation(ITargetObject target)
        {
            Target = target;
            TargetPosition = new umw.Vector2D(target.Pos.X, target.Pos.Y);
        }
        public override bool IsValid()
        {
            return Target.Exists();
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override Vector3D GetMakerPosition()
        {
            if (Target != null)
                return Target.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        public override string ToString()
        {
            if (Target is Unit)
                return string.Format("Station(Unit,{0})", (Target as Unit).Index);
            if (Target is Building)
                return string.Format("Station(Building,{0})", (Target as Building).Index);
            if (Target is Resource)
                return string.Format("Station(Resource,{0})", (Target as Resource).UniqueID);
            return string.Format("Station(Position,({0},{1}))", TargetPosition.X, TargetPosition.Y);
        }
    }

    /// <summary>
    /// Gathering order on a resource, valid while the resource exists.
    /// </summary>
    class UnitOrderGetResource : UnitOrder
    {
        public IResource Target { get; private set; }
        private umw.Vector2D TargetPosition;
        public UnitOrderGetResource(IResource target)
        {
            Target = target;
            TargetPosition = new umw.Vector2D(target.Pos.X, target.Pos.Y);
        }
        public override bool IsValid()
        {
            return Target.Exists();
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override Vector3D GetMakerPosition()
        {
            if (Target != null)
                return Target.Pos;
            return new Vector3D(TargetPosition.X, TargetPosition.Y, 0);
        }
        /// <summary>
        /// A Resource target prints its unique ID, and any other IResource implementation falls
        /// back to the stored position.
        /// </summary>
        public override string ToString()
        {
            if (Target is Resource)
                return string.Format("GetResource(Resource,{0})", (Target as Resource).UniqueID);
            return string.Format("GetResource(Position,({0},{1}))", TargetPosition.X, TargetPosition.Y);
        }
    }

    /// <summary>
    /// Patrol order holding an ordered list of waypoints, each a position or an object. It is
    /// always valid and returns a zero marker position.
    /// </summary>
    class UnitOrderPatrol : UnitOrder
    {
        /// <summary>
        /// Waypoint: each constructor sets just one of Position and Object. ToString treats a
        /// waypoint whose Object is not a Unit, Building or Resource as a position.
        /// </summary>
        public class Target
        {
            public umw.Vector2D Position;
            public ITargetObject Object;
            public Target(umw.Vector2D position)
            {
                Position = position;
            }
            public Target(ITargetObject o)
            {
                Object = o;
            }
        }

        /// <summary>
        /// Starts empty, since the constructor adds nothing; the list is public and can be filled
        /// after construction.
        /// </summary>
        public List<Target> Targets = new List<Target>();

        public UnitOrderPatrol()
        {
        }
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return true;
        }
        /// <summary>
        /// Returns the zero vector, which the base class documents as meaning no marker is placed.
        /// </summary>
        public override Vector3D GetMakerPosition()
        {
            return new Vector3D(0, 0, 0);
        }
        /// <summary>
        /// Builds, for example, Patrol((Unit,3),(5,7)) from a unit waypoint and a position
        /// waypoint. Each entry is followed by a comma except the last, which closes the list.
        /// </summary>
        public override string ToString()
        {
            string res = "Patrol(";
            for (int i = 0; i < Targets.Count(); ++i)
            {
                Target t = Targets[i];
                if (t.Object is Unit)
                    res += string.Format("(Unit,{0})", (t.Object as Unit).Index);
                else if (t.Object is Building)
                    res += string.Format("(Building,{0})", (t.Object as Building).Index);
                else if (t.Object is Resource)
                    res += string.Format("(Resource,{0})", (t.Object as Resource).UniqueID);
                else
                    res += string.Format("({0},{1})", t.Position.X, t.Position.Y);

                if (i == Targets.Count - 1)
                    res += ")";
                else
                    res += ",";
            }
            // With no waypoints the loop adds nothing, so the closing parenthesis is added here,
            // giving Patrol().
            if (Targets.Count == 0)
                res += ")";
            return res;
        }
    }

    /// <summary>
    /// Always valid. It does not override GetMakerPosition, so it gets the base default position.
    /// </summary>
    class UnitOrderStop : UnitOrder
    {
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override string ToString()
        {
            return "Stop";
        }
    }
    /// <summary>
    /// Same shape as UnitOrderStop; only the text differs.
    /// </summary>
    class UnitOrderHoldPosition : UnitOrder
    {
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override string ToString()
        {
            return "HoldPosition";
        }
    }



    /// <summary>
    /// Holds two delegates that the subclass constructors set. It overrides no validity method, so
    /// an instance of this class alone stays invalid.
    /// </summary>
    class UnitOrderPrivilegeMode : UnitOrder
    {
        /// <summary>
        /// Funcの戻り値が移動してきた物体の情報
        /// </summary>
        public Func<IEnumerable<object>> Func { get; protected set; }
        /// <summary>
        /// Set together with Func by each subclass constructor; the protected setters keep both
        /// fixed from outside the hierarchy.
        /// </summary>
        public Action Finished { get; protected set; }
    }
    class UnitOrderPrivilegeModeNoTarget : UnitOrderPrivilegeMode
    {
        public UnitOrderPrivilegeModeNoTarget(Func<IEnumerable<object>> func, Action finished)
        {
            Func = func;
            Finished = finished;
        }
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override string ToString()
        {
            return "Priv(NoTarget)";
        }
    }
    /// <summary>
    /// Privilege mode aimed at a fixed position with a radius range; for example target (5,6) with
    /// radii 1 and 3 prints Priv(Pos(5,6),1,3).
    /// </summary>
    class UnitOrderPrivilegeModeTargetPosition : UnitOrderPrivilegeMode
    {
        public float MinRadius { get; private set; }
        public float MaxRadius { get; private set; }
        public Vector2D Target { get; private set; }

        public UnitOrderPrivilegeModeTargetPosition(Func<IEnumerable<object>> func, Action finished, Vector2D target, float minRadius, float maxRadius)
        {
            Func = func;
            Finished = finished;
            MinRadius = minRadius;
            MaxRadius = maxRadius;
            this.Target = target;
        }
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        public override string ToString()
        {
            return string.Format("Priv(Pos({0},{1}),{2},{3})", Target.X, Target.Y, MinRadius, MaxRadius);
        }
    }
    class UnitOrderPrivilegeModeTargetObject : UnitOrderPrivilegeMode
    {
        public float MinRadius { get; private set; }
        public float MaxRadius { get; private set; }
        public ITargetObject Target { get; private set; }

        public UnitOrderPrivilegeModeTargetObject(Func<IEnumerable<object>> func, Action finished, ITargetObject target, float minRadius, float maxRadius)
        {
            Func = func;
            Finished = finished;
            MinRadius = minRadius;
            MaxRadius = maxRadius;
            this.Target = target;
        }
        public override bool IsValid()
        {
            return true;
        }
        public override bool IsValidFor(Unit unit)
        {
            return IsValid();
        }
        /// <summary>
        /// Names every target by UniqueID, unlike the other orders, which use Index for units and
        /// buildings.
        /// </summary>
        public override string ToString()
        {
            if (Target is Unit)
                return string.Format("Priv(Unit({0}),{1},{2})", (Target as Unit).UniqueID, MinRadius, MaxRadius);
            if (Target is Building)
                return string.Format("Priv(Building({0}),{1},{2})", (Target as Building).UniqueID, MinRadius, MaxRadius);
            if (Target is Resource)
                return string.Format("Priv(Resource({0}),{1},{2})", (Target as Resource).UniqueID, MinRadius, MaxRadius);
            return string.Format("Prive(UnknownTarget)");
        }
    }
}
