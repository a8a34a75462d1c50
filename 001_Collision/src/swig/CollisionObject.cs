/*
 * Wraps a native collision object and forwards every property read and write to native code
 * through its handle. The position accessors and GetObjectType are virtual, so the circle wrapper
 * can route them to its own native entry points. Ownership follows the constructor flag: only an
 * owning wrapper deletes the native object, on Dispose or on finalization.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class CollisionObject : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CollisionObject(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Subclasses keep their own handle in a separate field, so this always returns the base handle
  /// that was set at construction.
  /// </summary>
  internal static HandleRef getCPtr(CollisionObject obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CollisionObject() {
    Dispose();
  }

  /// <summary>
  /// Clearing swigCMemOwn before the native delete and zeroing the handle afterwards turns repeated
  /// Dispose calls into no-ops.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_CollisionObject(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void SetPosX(float x) {
    CollisionModulePINVOKE.CollisionObject_SetPosX(swigCPtr, x);
  }

  public virtual void SetPosY(float y) {
    CollisionModulePINVOKE.CollisionObject_SetPosY(swigCPtr, y);
  }

  public virtual float GetPosX() {
    float ret = CollisionModulePINVOKE.CollisionObject_GetPosX(swigCPtr);
    return ret;
  }

  public virtual float GetPosY() {
    float ret = CollisionModulePINVOKE.CollisionObject_GetPosY(swigCPtr);
    return ret;
  }

  public bool GetHit() {
    bool ret = CollisionModulePINVOKE.CollisionObject_GetHit(swigCPtr);
    return ret;
  }

  public void SetHit(bool isHit) {
    CollisionModulePINVOKE.CollisionObject_SetHit(swigCPtr, isHit);
  }

  /// <summary>
  /// The team crosses the boundary as an int and is cast to eTeam with no range check, so unknown
  /// native values come through unchanged.
  /// </summary>
  public eTeam GetTeam() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.CollisionObject_GetTeam(swigCPtr);
    return ret;
  }

  public void SetTeam(eTeam team) {
    CollisionModulePINVOKE.CollisionObject_SetTeam(swigCPtr, (int)team);
  }

  public eTeam GetTeamMask() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.CollisionObject_GetTeamMask(swigCPtr);
    return ret;
  }

  public void SetTeamMask(eTeam team) {
    CollisionModulePINVOKE.CollisionObject_SetTeamMask(swigCPtr, (int)team);
  }

  /// <summary>
  /// The type group and type mask are 16-bit values, so each can hold at most 16 bit flags.
  /// </summary>
  public ushort GetTypeGroup() {
    ushort ret = CollisionModulePINVOKE.CollisionObject_GetTypeGroup(swigCPtr);
    return ret;
  }

  public ushort GetTypeMask() {
    ushort ret = CollisionModulePINVOKE.CollisionObject_GetTypeMask(swigCPtr);
    return ret;
  }

  public void SetTypeGroup(ushort value) {
    CollisionModulePINVOKE.CollisionObject_SetTypeGroup(swigCPtr, value);
  }

  public void SetTypeMask(ushort value) {
    CollisionModulePINVOKE.CollisionObject_SetTypeMask(swigCPtr, value);
  }

  public uint GetGroup() {
    uint ret = CollisionModulePINVOKE.CollisionObject_GetGroup(swigCPtr);
    return ret;
  }

  public void SetGroup(uint group) {
    CollisionModulePINVOKE.CollisionObject_SetGroup(swigCPtr, group);
  }

  public virtual ObjectType GetObjectType() {
    ObjectType ret = (ObjectType)CollisionModulePINVOKE.CollisionObject_GetObjectType(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The user data is an opaque pointer; the managed CollisionObject stores a GCHandle to itself
  /// here.
  /// </summary>
  public IntPtr GetUserData() {
    return CollisionModulePINVOKE.CollisionObject_GetUserData(swigCPtr);
  }

  public void SetUserData(IntPtr pUserData) {
    CollisionModulePINVOKE.CollisionObject_SetUserData(swigCPtr, pUserData);
  }

  public IntPtr GetUserData2() {
    return CollisionModulePINVOKE.CollisionObject_GetUserData2(swigCPtr);
  }

  public void SetUserData2(IntPtr pUserData2) {
    CollisionModulePINVOKE.CollisionObject_SetUserData2(swigCPtr, pUserData2);
  }

  /// <summary>
  /// Returns the raw native address of the object, which the managed CollisionObject exposes
  /// through its This property.
  /// </summary>
  public IntPtr GetThis() {
    return CollisionModulePINVOKE.CollisionObject_GetThis(swigCPtr);
  }

}

}
