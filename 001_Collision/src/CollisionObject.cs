/*
 * Managed front for a native collision object: it holds the wrapper and exposes native state as
 * properties that forward each read and write. At construction it allocates a GCHandle to itself
 * and stores it as the native user data, so native code carries a reference back to this managed
 * object. Dispose frees that handle and the native object in one step. The managed UserData is
 * kept separately and never reaches native code.
 */
namespace Collision {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Abstract, so instances come only from derived types, which pass in a native wrapper that already
/// exists.
/// </summary>
public abstract class CollisionObject : IDisposable
{
    /// <summary>
    /// userData is whatever callers set. userData2 takes the same value only when a
    /// PathFindingObject or ObstacleObject is assigned, and it keeps that value through later
    /// assignments of other types.
    /// </summary>
    private Object userData;
    private Object userData2;

    /// <summary>
    /// The SWIG object.
    /// </summary>
    internal swig.CollisionObject SwigObject { get; private set; }

    /// <summary>
    /// Constructor of the CollisionObject class.
    /// </summary>
    internal CollisionObject(swig.CollisionObject o, CollisionMap map)
    {
        SwigObject = o;



        // GCHandle.Alloc with no type argument makes a normal handle, not a pinned one. The IntPtr
        // cast gives a value that a (GCHandle) cast turns back into the handle, as Dispose does.
        var pinned = (IntPtr)GCHandle.Alloc(this);
        SwigObject.SetUserData(pinned);
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~CollisionObject()
    {
        Dispose();
    }

    /// <summary>
    /// Disposes the object.
    /// </summary>
    public void Dispose()
    {
        // Disposing twice is harmless: after the first call SwigObject is null, so only
        // SuppressFinalize runs.
        lock (this)
        {
            if (SwigObject != null)
            {
                // The handle must be read back while the native object still exists. Zeroing the
                // user data before the native Dispose leaves no stale handle in native memory.
                var pinned = SwigObject.GetUserData();
                var pin = (GCHandle)pinned;
                pin.Free();
                SwigObject.SetUserData(IntPtr.Zero);
                SwigObject.Dispose();
                this.SwigObject = null;
            }
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The x position of the center of the collision hull.
    /// </summary>
    public float PositionX
    {
        // After Dispose, SwigObject is null, so every property here throws NullReferenceException.
        // The setter reaches a subclass override such as the circle's, while the getter uses the
        // base declaration.
        get { return SwigObject.GetPosX(); }
        set { SwigObject.SetPosX(value); }
    }
    /// <summary>
    /// The y position of the center of the collision hull.
    /// </summary>
    public float PositionY
    {
        get { return SwigObject.GetPosY(); }
        set { SwigObject.SetPosY(value); }
    }
    /// <summary>
    /// Gets whether the object is hit by at least one collision check. 
    /// or set whether the object is hit by a collision test
    /// Usually used by the collision test methods of <see cref="CollisionMap"/>.
    /// </summary>
    public bool IsHit
    {
        get { return SwigObject.GetHit(); }
        set { SwigObject.SetHit(value); }
    }
   /// <summary>
   /// Gets the definite type of the collision object.
   /// Used to distinguish collision objects from each other
   /// <para>
   ///	the type group and type mask are responsible
   ///	for characterising the type, too.
   /// </para>
   /// or sets the definite type of the collision object.
   /// Use to distinguish collision objects from each other
   /// <para>
   /// the type group and type maks are responsible
   /// for characterising the type.
   /// </para>
   /// </summary>
    public ushort TypeGroup
    {
        get { return SwigObject.GetTypeGroup(); }
        set { SwigObject.SetTypeGroup(value); }
    }
    /// <summary>
    /// Gets the filter of the definite type of the
    /// collision objects that interact with the collision object.
    /// Usually used to prevent collisions with allies.
    /// <para>
    /// Uses the bitwise AND operator & with the mask and
	/// the type group's type mask for an exclusive check.
    /// </para>
    /// or sets the filter of the definite type of the
	/// collision objects that interact with the collision object.
	/// Usually used to prevent collisions with allies.
	/// <para>
	/// Uses the bitwise AND operator & with the mask and
	/// the type group's type mask for an exclusive check.
    /// </para>
    /// </summary>
    public ushort TypeMask
    {
        get { return SwigObject.GetTypeMask(); }
        set { SwigObject.SetTypeMask(value); }
    }
    /// <summary>
    /// Gets the team of the collision object.
    /// Used to distinguish between collision objects from different teams.
    /// or sets the team of the collision object.
    /// Used to distinguish between collision objects from different teams.
    /// </summary>
    public Team MyTeam
    {
        // Team and swig.eTeam are cast directly to each other, so their numeric values must match
        // one to one.
        get { return (Team)SwigObject.GetTeam(); }
        set { SwigObject.SetTeam((swig.eTeam)value); }
    }
    /// <summary>
    /// Gets the filter of the team of the collision objects that interacts with the collision object.
    /// Usually used to check for collisions between the geometry
	/// hulls and collision hulls.
	/// <para>
	/// If both kinds try to check for collisions without a filter,
	/// the collisions would result every time.
	/// </para>
	/// Uses the bitwise AND operator & with the mask and the team
	///for an exclusive check.
    /// or sets the filter of the team of the collision objects that interacts with the collision object.
    /// Usually used to check for collisions between the geometry
	///	hulls and collision hulls.
	/// <para>
	/// If both kinds try to check for collisions without a filter,
	/// the collisions would result every time.
	/// </para>
	/// Uses the bitwise AND operator & with the mask and the team
	/// for an exclusive check.
    /// </summary>
    public Team TeamMask
    {
        get { return (Team)SwigObject.GetTeamMask(); }
        set { SwigObject.SetTeamMask((swig.eTeam)value); }
    }

    /// <summary>
    /// Gets the collision object's group. 
    /// Used to assign a group of collision
    /// objects that a fix pathway is assigned to.
    /// or sets the collision object's group. 
    /// Used to assign a group of collision
    /// objects that a fix pathway is assigned to.
    /// </summary>
    public uint Group
    {
        get { return SwigObject.GetGroup(); }
        set { SwigObject.SetGroup(value); }
    }

    /// <summary>
    /// Get or Set the user data.
    /// </summary>
    public object UserData
    {
        get { return userData; }
        set
        {
            userData = value;
            if (userData is PathFindingObject) { userData2 = userData; }//替代方案――一般不使用，给extGeometryHandle使用防止userData被修改
            if (userData is ObstacleObject) { userData2 = userData; }//把障碍物对象也挂上，防止被正常对象修改
        }
    }
    /// <summary>
    /// 获得pxPhysicsServer真正的user数据
    /// </summary>
    public object GetUserObjects2()
    {
        // Returns the last PathFindingObject or ObstacleObject assigned to UserData, or null if
        // none was ever assigned.
        return userData2;
    }

    /// <summary>
    /// Reads the native address on each access, so it throws NullReferenceException after Dispose.
    /// </summary>
    internal IntPtr This { get { return SwigObject.GetThis(); } }
}
}
