/*
 * Wraps a native rectangle shape, a kind of CollisionObject, that can be moved and rotated. The
 * constructor gives the base class an upcast pointer, while this class keeps the rectangle's own
 * pointer for rectangle-specific calls. Dispose deletes the native rectangle when owned and then
 * lets the base class run its own Dispose.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class CollisionObjectRectangle : CollisionObject {
  /// <summary>
  /// Points to the rectangle itself, separate from the upcast pointer held by CollisionObject.
  /// </summary>
  private HandleRef swigCPtr;

  internal CollisionObjectRectangle(IntPtr cPtr, bool cMemoryOwn) : base(CollisionModulePINVOKE.CollisionObjectRectangle_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CollisionObjectRectangle obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs Dispose if the wrapper is collected without being disposed; once Dispose has run it
  /// suppresses this.
  /// </summary>
  ~CollisionObjectRectangle() {
    Dispose();
  }

  /// <summary>
  /// Deletes only when the handle is non-zero and the wrapper owns it. The flag is cleared before
  /// the delete and the handle zeroed afterwards, so a second call, from code or the finalizer,
  /// finds a zero handle and skips the delete.
  /// </summary>
  public override void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_CollisionObjectRectangle(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  /// <summary>
  /// Both constructors mark the rectangle owned, so Dispose or the finalizer deletes it. This
  /// overload takes no rotation argument.
  /// </summary>
  public CollisionObjectRectangle(CollisionMap pManager, float width, float height, ushort group, ushort mask) : this(CollisionModulePINVOKE.new_CollisionObjectRectangle__SWIG_0(CollisionMap.getCPtr(pManager), width, height, group, mask), true) {
  }

  public CollisionObjectRectangle(CollisionMap pManager, float width, float height, float rotation, ushort group, ushort mask) : this(CollisionModulePINVOKE.new_CollisionObjectRectangle__SWIG_1(CollisionMap.getCPtr(pManager), width, height, rotation, group, mask), true) {
  }

  public override void SetPosX(float x) {
    CollisionModulePINVOKE.CollisionObjectRectangle_SetPosX(swigCPtr, x);
  }

  public override void SetPosY(float y) {
    CollisionModulePINVOKE.CollisionObjectRectangle_SetPosY(swigCPtr, y);
  }

  public override float GetPosX() {
    float ret = CollisionModulePINVOKE.CollisionObjectRectangle_GetPosX(swigCPtr);
    return ret;
  }

  public override float GetPosY() {
    float ret = CollisionModulePINVOKE.CollisionObjectRectangle_GetPosY(swigCPtr);
    return ret;
  }

  public float GetWidth() {
    float ret = CollisionModulePINVOKE.CollisionObjectRectangle_GetWidth(swigCPtr);
    return ret;
  }

  public float GetHeight() {
    float ret = CollisionModulePINVOKE.CollisionObjectRectangle_GetHeight(swigCPtr);
    return ret;
  }

  public float GetRotation() {
    float ret = CollisionModulePINVOKE.CollisionObjectRectangle_GetRotation(swigCPtr);
    return ret;
  }

  public void SetRotation(float rotation) {
    CollisionModulePINVOKE.CollisionObjectRectangle_SetRotation(swigCPtr, rotation);
  }

  /// <summary>
  /// The native type code arrives as an int and is cast to ObjectType without a check that it is a
  /// named member.
  /// </summary>
  public override ObjectType GetObjectType() {
    ObjectType ret = (ObjectType)CollisionModulePINVOKE.CollisionObjectRectangle_GetObjectType(swigCPtr);
    return ret;
  }

}

}
