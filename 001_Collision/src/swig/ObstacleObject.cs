/*
 * Wraps a native obstacle so game code can place it on the grid, set its team and group filters,
 * and test circles against it. Every member passes the stored native pointer to a
 * CollisionModulePINVOKE entry point and returns the result as is, so nothing is cached on the
 * managed side. An obstacle is built from the same GridMap, CollisionMap and CollisionObjectCircle
 * as a moving unit. It can be handed to PathFindingObject.Move as a target through getCPtr and is
 * released with Dispose_.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class ObstacleObject : IDisposable {
  /// <summary>
  /// A HandleRef to the native obstacle; holding this wrapper inside it keeps the wrapper alive for
  /// the length of each native call.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ObstacleObject(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null obstacle maps to a zero handle, which is what a Move call receives when given a null
  /// target.
  /// </summary>
  internal static HandleRef getCPtr(ObstacleObject obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// As in the unit wrapper, an owned obstacle makes this throw MethodAccessException after the
  /// flag is cleared, and the handle stays set. Only non-owned wrappers are emptied here.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          throw new MethodAccessException("C++ destructor does not have public access");
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Returns a bare native address with no wrapper or ownership attached. It stays meaningful only
  /// while this obstacle has not been disposed.
  /// </summary>
  public IntPtr GetCollisionPtr() {
    IntPtr ret = CollisionModulePINVOKE.ObstacleObject_GetCollisionPtr(swigCPtr);
    return ret;
  }

  public float GetPositionX() {
    float ret = CollisionModulePINVOKE.ObstacleObject_GetPositionX(swigCPtr);
    return ret;
  }

  public void SetPositionX(float value) {
    CollisionModulePINVOKE.ObstacleObject_SetPositionX(swigCPtr, value);
  }

  public float GetPositionY() {
    float ret = CollisionModulePINVOKE.ObstacleObject_GetPositionY(swigCPtr);
    return ret;
  }

  public void SetPositionY(float value) {
    CollisionModulePINVOKE.ObstacleObject_SetPositionY(swigCPtr, value);
  }

  public bool GetIsHit() {
    bool ret = CollisionModulePINVOKE.ObstacleObject_GetIsHit(swigCPtr);
    return ret;
  }

  public void SetIsHit(bool value) {
    CollisionModulePINVOKE.ObstacleObject_SetIsHit(swigCPtr, value);
  }

  public ushort GetTypeGroup() {
    ushort ret = CollisionModulePINVOKE.ObstacleObject_GetTypeGroup(swigCPtr);
    return ret;
  }

  public void SetTypeGroup(ushort value) {
    CollisionModulePINVOKE.ObstacleObject_SetTypeGroup(swigCPtr, value);
  }

  public ushort GetTypeMask() {
    ushort ret = CollisionModulePINVOKE.ObstacleObject_GetTypeMask(swigCPtr);
    return ret;
  }

  public void SetTypeMask(ushort value) {
    CollisionModulePINVOKE.ObstacleObject_SetTypeMask(swigCPtr, value);
  }

  public eTeam GetMyTeam() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.ObstacleObject_GetMyTeam(swigCPtr);
    return ret;
  }

  public void SetMyTeam(eTeam value) {
    CollisionModulePINVOKE.ObstacleObject_SetMyTeam(swigCPtr, (int)value);
  }

  public eTeam GetTeamMask() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.ObstacleObject_GetTeamMask(swigCPtr);
    return ret;
  }

  public void SetTeamMask(eTeam value) {
    CollisionModulePINVOKE.ObstacleObject_SetTeamMask(swigCPtr, (int)value);
  }

  /// <summary>
  /// A third team value kept beside MyTeam and TeamMask, carried over the native boundary as an int
  /// like them.
  /// </summary>
  public eTeam GetPathFindingTeam() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.ObstacleObject_GetPathFindingTeam(swigCPtr);
    return ret;
  }

  public void SetPathFindingTeam(eTeam value) {
    CollisionModulePINVOKE.ObstacleObject_SetPathFindingTeam(swigCPtr, (int)value);
  }

  public uint GetGroup() {
    uint ret = CollisionModulePINVOKE.ObstacleObject_GetGroup(swigCPtr);
    return ret;
  }

  public void SetGroup(uint group) {
    CollisionModulePINVOKE.ObstacleObject_SetGroup(swigCPtr, group);
  }

  /// <summary>
  /// Size has only a getter, so it is fixed through the constructor's size argument.
  /// </summary>
  public int GetSize() {
    int ret = CollisionModulePINVOKE.ObstacleObject_GetSize(swigCPtr);
    return ret;
  }

  public bool GetEnableGrid() {
    bool ret = CollisionModulePINVOKE.ObstacleObject_GetEnableGrid(swigCPtr);
    return ret;
  }

  public void SetEnableGrid(bool value) {
    CollisionModulePINVOKE.ObstacleObject_SetEnableGrid(swigCPtr, value);
  }

  public int GetTeamIndex() {
    int ret = CollisionModulePINVOKE.ObstacleObject_GetTeamIndex(swigCPtr);
    return ret;
  }

  public void SetTeamIndex(int value) {
    CollisionModulePINVOKE.ObstacleObject_SetTeamIndex(swigCPtr, value);
  }

  public bool GetIsFixed() {
    bool ret = CollisionModulePINVOKE.ObstacleObject_GetIsFixed(swigCPtr);
    return ret;
  }

  public void SetIsFixed(bool value) {
    CollisionModulePINVOKE.ObstacleObject_SetIsFixed(swigCPtr, value);
  }

  public bool GetJumped() {
    bool ret = CollisionModulePINVOKE.ObstacleObject_GetJumped(swigCPtr);
    return ret;
  }

  public void SetJumped(bool value) {
    CollisionModulePINVOKE.ObstacleObject_SetJumped(swigCPtr, value);
  }

  /// <summary>
  /// Reads and writes a native field. Clearing the managed handle with Dispose_ does not go through
  /// this property.
  /// </summary>
  public bool IsDisposed {
    set {
      CollisionModulePINVOKE.ObstacleObject_IsDisposed_set(swigCPtr, value);
    } 
    get {
      bool ret = CollisionModulePINVOKE.ObstacleObject_IsDisposed_get(swigCPtr);
      return ret;
    } 
  }

  public float Width {
    set {
      CollisionModulePINVOKE.ObstacleObject_Width_set(swigCPtr, value);
    } 
    get {
      float ret = CollisionModulePINVOKE.ObstacleObject_Width_get(swigCPtr);
      return ret;
    } 
  }

  public float Height {
    set {
      CollisionModulePINVOKE.ObstacleObject_Height_set(swigCPtr, value);
    } 
    get {
      float ret = CollisionModulePINVOKE.ObstacleObject_Height_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Passes width and height with size at creation; the Width and Height properties can read or
  /// change them later. The wrapper is marked owned.
  /// </summary>
  public ObstacleObject(GridMap gridMap, CollisionMap colMap, CollisionObjectCircle col, int size, float width, float height, ushort typegroup, ushort typemask) : this(CollisionModulePINVOKE.new_ObstacleObject(GridMap.getCPtr(gridMap), CollisionMap.getCPtr(colMap), CollisionObjectCircle.getCPtr(col), size, width, height, typegroup, typemask), true) {
  }

  /// <summary>
  /// The native dispose runs first; then the flag and handle are cleared under the lock, so any
  /// later call sends a zero handle.
  /// </summary>
  public void Dispose_() {
    lock(this) {
      CollisionModulePINVOKE.ObstacleObject_Dispose_(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Asks the native side whether the circle centred at (posX, posY) with the given radius hits
  /// this obstacle. This wrapper does no check on the radius.
  /// </summary>
  public bool IsHitToCircle(float posX, float posY, float radius) {
    bool ret = CollisionModulePINVOKE.ObstacleObject_IsHitToCircle(swigCPtr, posX, posY, radius);
    return ret;
  }

}

}
