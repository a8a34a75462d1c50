/*
 * Exposes native hit tests as static methods that need no instance: one tests two circles, the
 * other a circle against a rectangle given by width and height. An instance can still be created;
 * it owns its native object, which Dispose or the finalizer releases.
 */
namespace Collision.swig {

using global::System;
using global::System.Runtime.InteropServices;

internal class CollisionUtls : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal CollisionUtls(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(CollisionUtls obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CollisionUtls() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_CollisionUtls(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public static bool IsHit(float x1, float y1, float radius1, float x2, float y2, float radius2) {
    bool ret = CollisionModulePINVOKE.CollisionUtls_IsHit__SWIG_0(x1, y1, radius1, x2, y2, radius2);
    return ret;
  }

  /// <summary>
  /// Shares its name with the circle test and differs only by the extra argument. The second shape
  /// is given by x2, y2, width2 and height2 instead of a radius.
  /// </summary>
  public static bool IsHit(float x1, float y1, float radius1, float x2, float y2, float width2, float height2) {
    bool ret = CollisionModulePINVOKE.CollisionUtls_IsHit__SWIG_1(x1, y1, radius1, x2, y2, width2, height2);
    return ret;
  }

  public CollisionUtls() : this(CollisionModulePINVOKE.new_CollisionUtls(), true) {
  }

}

}
