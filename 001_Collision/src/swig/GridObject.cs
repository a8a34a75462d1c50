/*
 * Wraps a native object placed on a grid map. Every getter and setter forwards straight to native
 * code through the handle, so the wrapper holds no state of its own beyond that handle and its
 * ownership flag.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class GridObject : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal GridObject(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(GridObject obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~GridObject() {
    Dispose();
  }

  /// <summary>
  /// Deletes the native object only when this wrapper owns it, clearing the flag and the handle so
  /// later calls make no native call; the finalizer uses this same path.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_GridObject(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// After the native constructor returns, any exception it left pending in SWIGPendingException is
  /// retrieved and thrown here.
  /// </summary>
  public GridObject(GridMap map) : this(CollisionModulePINVOKE.new_GridObject(GridMap.getCPtr(map)), true) {
    if (CollisionModulePINVOKE.SWIGPendingException.Pending) throw CollisionModulePINVOKE.SWIGPendingException.Retrieve();
  }

  public bool GetHit() {
    bool ret = CollisionModulePINVOKE.GridObject_GetHit(swigCPtr);
    return ret;
  }

  public void SetHit(bool hit) {
    CollisionModulePINVOKE.GridObject_SetHit(swigCPtr, hit);
  }

  public float GetPositionX() {
    float ret = CollisionModulePINVOKE.GridObject_GetPositionX(swigCPtr);
    return ret;
  }

  public void SetPositionX(float positionX) {
    CollisionModulePINVOKE.GridObject_SetPositionX(swigCPtr, positionX);
  }

  public float GetPositionY() {
    float ret = CollisionModulePINVOKE.GridObject_GetPositionY(swigCPtr);
    return ret;
  }

  public void SetPositionY(float positionY) {
    CollisionModulePINVOKE.GridObject_SetPositionY(swigCPtr, positionY);
  }

  public int GetSize() {
    int ret = CollisionModulePINVOKE.GridObject_GetSize(swigCPtr);
    return ret;
  }

  public void SetSize(int size) {
    CollisionModulePINVOKE.GridObject_SetSize(swigCPtr, size);
  }

  /// <summary>
  /// This GetType hides object.GetType() and returns the native int type code, while a call through
  /// an object reference still returns the runtime Type.
  /// </summary>
  public int GetType() {
    int ret = CollisionModulePINVOKE.GridObject_GetType(swigCPtr);
    return ret;
  }

  public void SetType(int type) {
    CollisionModulePINVOKE.GridObject_SetType(swigCPtr, type);
  }

  /// <summary>
  /// The team is stored natively as an int and cast to eTeam, while GetTeamIndex and SetTeamIndex
  /// carry a separate plain int.
  /// </summary>
  public eTeam GetTeam() {
    eTeam ret = (eTeam)CollisionModulePINVOKE.GridObject_GetTeam(swigCPtr);
    return ret;
  }

  public void SetTeam(eTeam team) {
    CollisionModulePINVOKE.GridObject_SetTeam(swigCPtr, (int)team);
  }

  public bool GetFixed() {
    bool ret = CollisionModulePINVOKE.GridObject_GetFixed(swigCPtr);
    return ret;
  }

  public void SetFixed(bool value) {
    CollisionModulePINVOKE.GridObject_SetFixed(swigCPtr, value);
  }

  public int GetTeamIndex() {
    int ret = CollisionModulePINVOKE.GridObject_GetTeamIndex(swigCPtr);
    return ret;
  }

  public void SetTeamIndex(int value) {
    CollisionModulePINVOKE.GridObject_SetTeamIndex(swigCPtr, value);
  }

  public bool GetJumped() {
    bool ret = CollisionModulePINVOKE.GridObject_GetJumped(swigCPtr);
    return ret;
  }

  public void SetJumped(bool jumped) {
    CollisionModulePINVOKE.GridObject_SetJumped(swigCPtr, jumped);
  }

}

}
