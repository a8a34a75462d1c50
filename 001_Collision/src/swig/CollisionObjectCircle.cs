/*
 * Wraps a native circle collision object as a subclass of the base collision-object wrapper. It
 * keeps its own handle to the circle while the base holds an upcast handle, so circle-specific
 * calls and the overridden position setters go through the circle handle.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class CollisionObjectCircle : CollisionObject {
  private HandleRef swigCPtr;

  /// <summary>
  /// The base receives the pointer converted by CollisionObjectCircle_SWIGUpcast and stores the
  /// ownership flag in the shared swigCMemOwn.
  /// </summary>
  internal CollisionObjectCircle(IntPtr cPtr, bool cMemoryOwn) : base(CollisionModulePINVOKE.CollisionObjectCircle_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CollisionObjectCircle obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CollisionObjectCircle() {
    Dispose();
  }

  /// <summary>
  /// Deletes through the circle entry point first and clears the shared swigCMemOwn, so the base
  /// Dispose that follows only zeroes its own handle and never deletes a second time.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_CollisionObjectCircle(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public CollisionObjectCircle(CollisionMap pManager, float radius, ushort group, ushort mask) : this(CollisionModulePINVOKE.new_CollisionObjectCircle(CollisionMap.getCPtr(pManager), radius, group, mask), true) {
  }

  public override void SetPosX(float x) {
    CollisionModulePINVOKE.CollisionObjectCircle_SetPosX(swigCPtr, x);
  }

  public override void SetPosY(float y) {
    CollisionModulePINVOKE.CollisionObjectCircle_SetPosY(swigCPtr, y);
  }

  /// <summary>
  /// GetPosX and GetPosY hide the base virtuals rather than override them, so a call through a base
  /// reference goes to the base entry points.
  /// </summary>
  public float GetPosX() {
    float ret = CollisionModulePINVOKE.CollisionObjectCircle_GetPosX(swigCPtr);
    return ret;
  }

  public float GetPosY() {
    float ret = CollisionModulePINVOKE.CollisionObjectCircle_GetPosY(swigCPtr);
    return ret;
  }

  public float GetRadius() {
    float ret = CollisionModulePINVOKE.CollisionObjectCircle_GetRadius(swigCPtr);
    return ret;
  }

  public void SetRadius(float radius) {
    CollisionModulePINVOKE.CollisionObjectCircle_SetRadius(swigCPtr, radius);
  }

  public override ObjectType GetObjectType() {
    ObjectType ret = (ObjectType)CollisionModulePINVOKE.CollisionObjectCircle_GetObjectType(swigCPtr);
    return ret;
  }

}

}
