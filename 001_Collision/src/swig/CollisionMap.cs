/*
 * Wraps a native collision map that holds collision objects and answers shape queries against
 * them. Objects are added, removed or cleared through their native handles, and Update runs the
 * native map's update. Each IsHit query returns a bool computed natively from the shape and the
 * attribute passed by ref. The GetHit queries return nothing, and GetHitCollisionObjectCount and
 * the user-data array pointer are the shown way to read hit results.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class CollisionMap : IDisposable {
  /// <summary>
  /// swigCMemOwn is true only for maps made by the public constructor. Dispose then deletes the
  /// native map once, clearing the flag first so that a second call makes no native delete.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CollisionMap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CollisionMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer runs the same Dispose, so an owning map that was never disposed is still deleted
  /// when it is collected.
  /// </summary>
  ~CollisionMap() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_CollisionMap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Creates the native map and takes ownership of it by passing cMemoryOwn as true; layerCount is
  /// a byte, so it is limited to 0–255.
  /// </summary>
  public CollisionMap(float sideLength, byte layerCount) : this(CollisionModulePINVOKE.new_CollisionMap(sideLength, layerCount), true) {
  }

  public bool AddCollision(CollisionObject pCollision) {
    // A null pCollision is not rejected here; getCPtr turns it into a zero handle before the
    // native call.
    bool ret = CollisionModulePINVOKE.CollisionMap_AddCollision(swigCPtr, CollisionObject.getCPtr(pCollision));
    return ret;
  }

  public bool RemoveCollision(CollisionObject pCollision) {
    bool ret = CollisionModulePINVOKE.CollisionMap_RemoveCollision(swigCPtr, CollisionObject.getCPtr(pCollision));
    return ret;
  }

  public void AddReassignedCollision(CollisionObject pCollision) {
    CollisionModulePINVOKE.CollisionMap_AddReassignedCollision(swigCPtr, CollisionObject.getCPtr(pCollision));
  }

  public bool ClearCollision() {
    bool ret = CollisionModulePINVOKE.CollisionMap_ClearCollision(swigCPtr);
    return ret;
  }

  public void Update() {
    CollisionModulePINVOKE.CollisionMap_Update(swigCPtr);
  }

  public bool IsHitPoint(float x, float y, ref CollisionObjectAttribute attribute) {
    bool ret = CollisionModulePINVOKE.CollisionMap_IsHitPoint(swigCPtr, x, y, ref attribute);
    return ret;
  }

  public void GetHitPoint(float x, float y, ref CollisionObjectAttribute attribute) {
    CollisionModulePINVOKE.CollisionMap_GetHitPoint(swigCPtr, x, y, ref attribute);
  }

  public bool IsHitCircle(float x, float y, float radius, ref CollisionObjectAttribute attribute) {
    bool ret = CollisionModulePINVOKE.CollisionMap_IsHitCircle(swigCPtr, x, y, radius, ref attribute);
    return ret;
  }

  public void GetHitCircle(float x, float y, float radius, ref CollisionObjectAttribute attribute) {
    CollisionModulePINVOKE.CollisionMap_GetHitCircle(swigCPtr, x, y, radius, ref attribute);
  }

  /// <summary>
  /// The two IsHitLine overloads call separate native entry points, and only this one passes
  /// targetRadius.
  /// </summary>
  public bool IsHitLine(float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute, float targetRadius) {
    bool ret = CollisionModulePINVOKE.CollisionMap_IsHitLine__SWIG_0(swigCPtr, startx, starty, endx, endy, ref attribute, targetRadius);
    return ret;
  }

  public bool IsHitLine(float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    bool ret = CollisionModulePINVOKE.CollisionMap_IsHitLine__SWIG_1(swigCPtr, startx, starty, endx, endy, ref attribute);
    return ret;
  }

  public void GetHitLine(float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    CollisionModulePINVOKE.CollisionMap_GetHitLine__SWIG_0(swigCPtr, startx, starty, endx, endy, ref attribute);
  }

  /// <summary>
  /// Unlike IsHitLine, this overload takes the radius as its first argument rather than its last.
  /// </summary>
  public void GetHitLine(float radius, float startx, float starty, float endx, float endy, ref CollisionObjectAttribute attribute) {
    CollisionModulePINVOKE.CollisionMap_GetHitLine__SWIG_1(swigCPtr, radius, startx, starty, endx, endy, ref attribute);
  }

  public bool IsHitRectangle(float x, float y, float width, float height, float rotation, ref CollisionObjectAttribute attribute) {
    bool ret = CollisionModulePINVOKE.CollisionMap_IsHitRectangle(swigCPtr, x, y, width, height, rotation, ref attribute);
    return ret;
  }

  public void GetHitRectangle(float x, float y, float width, float height, float rotation, ref CollisionObjectAttribute attribute) {
    CollisionModulePINVOKE.CollisionMap_GetHitRectangle(swigCPtr, x, y, width, height, rotation, ref attribute);
  }

  /// <summary>
  /// Returns a raw native pointer, not a copy; pair it with GetHitCollisionObjectCount to get the
  /// number of entries.
  /// </summary>
  public IntPtr GetHitCollisionObjectUserDataArrayPointer() {
    return CollisionModulePINVOKE.CollisionMap_GetHitCollisionObjectUserDataArrayPointer(swigCPtr);
  }

  public int GetHitCollisionObjectCount() {
    int ret = CollisionModulePINVOKE.CollisionMap_GetHitCollisionObjectCount(swigCPtr);
    return ret;
  }

}

}
