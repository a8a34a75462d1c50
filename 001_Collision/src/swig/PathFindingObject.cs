/*
 * Wraps one native moving unit so game code can steer it through the shared grid and collision
 * maps. Each member passes the stored native pointer and its arguments to a matching
 * CollisionModulePINVOKE entry point and returns the result unchanged. All unit state lives on the
 * native side; the wrapper holds only the handle and an ownership flag. A unit is created against
 * a GridMap, CollisionMap and CollisionObjectCircle, given a destination through Move or
 * MoveWithOffset, advanced with Update and the path methods, and released with Dispose_. Other
 * wrappers reach its native pointer through getCPtr, for example when one unit is passed as
 * another unit's Move target.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class PathFindingObject : IDisposable {
  /// <summary>
  /// The native pointer is held in a HandleRef, which keeps this wrapper from being collected while
  /// a native call that received it is still running.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper was built by the public constructor and so holds the native object as
  /// its own; Dispose checks it before clearing the handle.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing pointer; cMemoryOwn decides whether Dispose treats the object as owned.
  /// </summary>
  internal PathFindingObject(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives other wrappers the raw handle to pass on. A null wrapper becomes a zero handle, so
  /// Move(null, ...) hands a zero pointer to the native call instead of throwing here.
  /// </summary>
  internal static HandleRef getCPtr(PathFindingObject obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// An owned instance cannot be released here: the flag is cleared and MethodAccessException is
  /// thrown before the handle is reset. Objects made with the public constructor are therefore
  /// released through Dispose_. A non-owned wrapper only drops its handle, and the lock on this
  /// orders the call against Dispose_.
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
  /// Returns the native state code as a raw int; this wrapper applies no enum mapping to it.
  /// </summary>
  public int GetState() {
    int ret = CollisionModulePINVOKE.PathFindingObject_GetState(swigCPtr);
    return ret;
  }

  /// <summary>
  /// This and the other plain properties read and write a native field on every access and cache
  /// nothing, so a read returns the current native value.
  /// </summary>
  public bool Jump {
    set {
      CollisionModulePINVOKE.PathFindingObject_Jump_set(swigCPtr, value);
    } 
    get {
      bool ret = CollisionModulePINVOKE.PathFindingObject_Jump_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// PathNow and PathCount are set through separate native calls, and this wrapper does no range
  /// check between them.
  /// </summary>
  public int PathNow {
    set {
      CollisionModulePINVOKE.PathFindingObject_PathNow_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_PathNow_get(swigCPtr);
      return ret;
    } 
  }

  public int PathCount {
    set {
      CollisionModulePINVOKE.PathFindingObject_PathCount_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_PathCount_get(swigCPtr);
      return ret;
    } 
  }

  public bool IsShortPathPerfect {
    set {
      CollisionModulePINVOKE.PathFindingObject_IsShortPathPerfect_set(swigCPtr, value);
    } 
    get {
      bool ret = CollisionModulePINVOKE.PathFindingObject_IsShortPathPerfect_get(swigCPtr);
      return ret;
    } 
  }

  public int LongPathPointNow {
    set {
      CollisionModulePINVOKE.PathFindingObject_LongPathPointNow_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_LongPathPointNow_get(swigCPtr);
      return ret;
    } 
  }

  public int LongPathPointCount {
    set {
      CollisionModulePINVOKE.PathFindingObject_LongPathPointCount_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_LongPathPointCount_get(swigCPtr);
      return ret;
    } 
  }

  public float Velocity {
    set {
      CollisionModulePINVOKE.PathFindingObject_Velocity_set(swigCPtr, value);
    } 
    get {
      float ret = CollisionModulePINVOKE.PathFindingObject_Velocity_get(swigCPtr);
      return ret;
    } 
  }

  public float Angle {
    set {
      CollisionModulePINVOKE.PathFindingObject_Angle_set(swigCPtr, value);
    } 
    get {
      float ret = CollisionModulePINVOKE.PathFindingObject_Angle_get(swigCPtr);
      return ret;
    } 
  }

  public int TimeAfterPathFinding {
    set {
      CollisionModulePINVOKE.PathFindingObject_TimeAfterPathFinding_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_TimeAfterPathFinding_get(swigCPtr);
      return ret;
    } 
  }

  public bool isLongPathExhausted {
    set {
      CollisionModulePINVOKE.PathFindingObject_isLongPathExhausted_set(swigCPtr, value);
    } 
    get {
      bool ret = CollisionModulePINVOKE.PathFindingObject_isLongPathExhausted_get(swigCPtr);
      return ret;
    } 
  }

  public bool GetThroughOthers() {
    bool ret = CollisionModulePINVOKE.PathFindingObject_GetThroughOthers(swigCPtr);
    return ret;
  }

  public void SetThroughOthers(bool value) {
    CollisionModulePINVOKE.PathFindingObject_SetThroughOthers(swigCPtr, value);
  }

  public float GetPositionX() {
    float ret = CollisionModulePINVOKE.PathFindingObject_GetPositionX(swigCPtr);
    return ret;
  }

  public void SetPositionX(float value) {
    CollisionModulePINVOKE.PathFindingObject_SetPositionX(swigCPtr, value);
  }

  public float GetPositionY() {
    float ret = CollisionModulePINVOKE.PathFindingObject_GetPositionY(swigCPtr);
    return ret;
  }

  public void SetPositionY(float value) {
    CollisionModulePINVOKE.PathFindingObject_SetPositionY(swigCPtr, value);
  }

  public bool GetIsHit() {
    bool ret = CollisionModulePINVOKE.PathFindingObject_GetIsHit(swigCPtr);
    return ret;
  }

  public void SetIsHit(bool value) {
    CollisionModulePINVOKE.PathFindingObject_SetIsHit(swigCPtr, value);
  }

  public ushort GetTypeGroup() {
    ushort ret = CollisionModulePINVOKE.PathFindingObject_GetTypeGroup(swigCPtr);
    return ret;
  }

  public void SetTypeGroup(ushort value) {
    CollisionModulePINVOKE.PathFindingObject_SetTypeGroup(swigCPtr, value);
  }

  public ushort GetTypeMask() {
    ushort ret = CollisionModulePINVOKE.PathFindingObject_GetTypeMask(swigCPtr);
    return ret;
  }

  public void SetTypeMask(ushort value) {
    CollisionModulePINVOKE.PathFindingObject_SetTypeMask(swigCPtr, value);
  }

  /// <summary>
  /// The team travels across the native boundary as an int. Casting it back yields an eTeam even
  /// when the number matches no named member, so callers should not assume a defined value.
  /// </summary>
  public eTeam GetMyTeam() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.PathFindingObject_GetMyTeam(swigCPtr);
    return ret;
  }

  public void SetMyTeam(eTeam value) {
    CollisionModulePINVOKE.PathFindingObject_SetMyTeam(swigCPtr, (int)value);
  }

  public int TeamIndex {
    set {
      CollisionModulePINVOKE.PathFindingObject_TeamIndex_set(swigCPtr, value);
    } 
    get {
      int ret = CollisionModulePINVOKE.PathFindingObject_TeamIndex_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Uses the same int round-trip as GetMyTeam, with the mask carried in an eTeam value.
  /// </summary>
  public eTeam GetTeamMask() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.PathFindingObject_GetTeamMask(swigCPtr);
    return ret;
  }

  public void SetTeamMask(eTeam value) {
    CollisionModulePINVOKE.PathFindingObject_SetTeamMask(swigCPtr, (int)value);
  }

  public uint GetGroup() {
    uint ret = CollisionModulePINVOKE.PathFindingObject_GetGroup(swigCPtr);
    return ret;
  }

  public void SetGroup(uint group) {
    CollisionModulePINVOKE.PathFindingObject_SetGroup(swigCPtr, group);
  }

  public float GetRadius() {
    float ret = CollisionModulePINVOKE.PathFindingObject_GetRadius(swigCPtr);
    return ret;
  }

  public void SetRadius(float value) {
    CollisionModulePINVOKE.PathFindingObject_SetRadius(swigCPtr, value);
  }

  public ushort StayedGroup {
    set {
      CollisionModulePINVOKE.PathFindingObject_StayedGroup_set(swigCPtr, value);
    } 
    get {
      ushort ret = CollisionModulePINVOKE.PathFindingObject_StayedGroup_get(swigCPtr);
      return ret;
    } 
  }

  /// <summary>
  /// Creates a new native unit bound to the given maps and circle, and passes true so the wrapper
  /// owns it; it must therefore be released through Dispose_ rather than Dispose. Null arguments
  /// reach the native constructor as zero pointers via getCPtr.
  /// </summary>
  public PathFindingObject(GridMap gridMap, CollisionMap colMap, CollisionObjectCircle col, int size, float radius, ushort typegroup, ushort typemask, ushort stayedGroup) : this(CollisionModulePINVOKE.new_PathFindingObject(GridMap.getCPtr(gridMap), CollisionMap.getCPtr(colMap), CollisionObjectCircle.getCPtr(col), size, radius, typegroup, typemask, stayedGroup), true) {
  }

  /// <summary>
  /// Asks the native side to dispose the unit, then drops ownership and the handle under the same
  /// lock Dispose uses. Afterwards every member passes a zero handle to its native call, so the
  /// wrapper should not be used again.
  /// </summary>
  public void Dispose_() {
    lock(this) {
      CollisionModulePINVOKE.PathFindingObject_Dispose_(swigCPtr);
      swigCMemOwn = false;
      swigCPtr = new HandleRef(null, IntPtr.Zero);
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Free, Stop and Remove leave the handle and ownership flag untouched, unlike Dispose_, so the
  /// wrapper still points at the native object after any of them.
  /// </summary>
  public void Free() {
    CollisionModulePINVOKE.PathFindingObject_Free(swigCPtr);
  }

  public void Stop() {
    CollisionModulePINVOKE.PathFindingObject_Stop(swigCPtr);
  }

  /// <summary>
  /// The overload without remainingTime calls a separate native entry point that receives no time
  /// value.
  /// </summary>
  public void MoveWithOffset(float posX, float posY, float offsetX, float offsetY, int remainingTime) {
    CollisionModulePINVOKE.PathFindingObject_MoveWithOffset__SWIG_0(swigCPtr, posX, posY, offsetX, offsetY, remainingTime);
  }

  public void MoveWithOffset(float posX, float posY, float offsetX, float offsetY) {
    CollisionModulePINVOKE.PathFindingObject_MoveWithOffset__SWIG_1(swigCPtr, posX, posY, offsetX, offsetY);
  }

  /// <summary>
  /// Moves toward a point. radiusMin and radiusMax are passed through unchanged, and this wrapper
  /// does not check their order.
  /// </summary>
  public void Move(float posX, float posY, float radiusMin, float radiusMax, int remainingTime) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_0(swigCPtr, posX, posY, radiusMin, radiusMax, remainingTime);
  }

  public void Move(float posX, float posY, float radiusMin, float radiusMax) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_1(swigCPtr, posX, posY, radiusMin, radiusMax);
  }

  /// <summary>
  /// Targets an obstacle by its native pointer, so the target wrapper must still hold a live handle
  /// at the call. The shorter overloads drop remainingTime and then usingShort, each through its
  /// own native entry point.
  /// </summary>
  public void Move(ObstacleObject target, float radiusMin, float radiusMax, bool usingShort, int remainingTime) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_2(swigCPtr, ObstacleObject.getCPtr(target), radiusMin, radiusMax, usingShort, remainingTime);
  }

  public void Move(ObstacleObject target, float radiusMin, float radiusMax, bool usingShort) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_3(swigCPtr, ObstacleObject.getCPtr(target), radiusMin, radiusMax, usingShort);
  }

  public void Move(ObstacleObject target, float radiusMin, float radiusMax) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_4(swigCPtr, ObstacleObject.getCPtr(target), radiusMin, radiusMax);
  }

  /// <summary>
  /// Mirrors the obstacle overloads with another unit as target. Passing this same object as target
  /// is not rejected by the wrapper.
  /// </summary>
  public void Move(PathFindingObject target, float radiusMin, float radiusMax, bool usingShort, int remainingTime) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_5(swigCPtr, PathFindingObject.getCPtr(target), radiusMin, radiusMax, usingShort, remainingTime);
  }

  public void Move(PathFindingObject target, float radiusMin, float radiusMax, bool usingShort) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_6(swigCPtr, PathFindingObject.getCPtr(target), radiusMin, radiusMax, usingShort);
  }

  public void Move(PathFindingObject target, float radiusMin, float radiusMax) {
    CollisionModulePINVOKE.PathFindingObject_Move__SWIG_7(swigCPtr, PathFindingObject.getCPtr(target), radiusMin, radiusMax);
  }

  public void Remove() {
    CollisionModulePINVOKE.PathFindingObject_Remove(swigCPtr);
  }

  public void Update() {
    CollisionModulePINVOKE.PathFindingObject_Update(swigCPtr);
  }

  public void UpdatePathSync() {
    CollisionModulePINVOKE.PathFindingObject_UpdatePathSync(swigCPtr);
  }

  /// <summary>
  /// threadNumber is passed through unchanged, while UpdatePathSync sends no thread number at all.
  /// </summary>
  public void UpdatePath(int threadNumber) {
    CollisionModulePINVOKE.PathFindingObject_UpdatePath(swigCPtr, threadNumber);
  }

  /// <summary>
  /// Returns the native bool as is; velX, velY and push are passed through with no checks.
  /// </summary>
  public bool TryMove(float velX, float velY, bool push) {
    bool ret = CollisionModulePINVOKE.PathFindingObject_TryMove(swigCPtr, velX, velY, push);
    return ret;
  }

}

}
