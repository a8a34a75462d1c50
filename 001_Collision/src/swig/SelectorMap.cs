/*
 * Wraps one native selector map behind a HandleRef so that path searches on it run in native code.
 * Callers run FindPath first and then read this same map's result count, point buffer and success
 * flag, which all describe the latest search.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal class SelectorMap : IDisposable {
  /// <summary>
  /// Handle to the native map. getCPtr returns it, or a zero handle for a null wrapper, so other
  /// wrappers can pass this map on to native calls.
  /// </summary>
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal SelectorMap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SelectorMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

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

  public int GetLabelValue(int x, int y) {
    int ret = CollisionModulePINVOKE.SelectorMap_GetLabelValue(swigCPtr, x, y);
    return ret;
  }

  public void FindPath(int startX, int startY, int startSize, int endX, int endY, int endSize, bool forcedStart, bool forcedEnd) {
    CollisionModulePINVOKE.SelectorMap_FindPath(swigCPtr, startX, startY, startSize, endX, endY, endSize, forcedStart, forcedEnd);
  }

  /// <summary>
  /// Returns a raw pointer into native memory, not a copy. GridMap reads GetResultCount points from
  /// it, each as two floats.
  /// </summary>
  public IntPtr GetResultPoints() {
    return CollisionModulePINVOKE.SelectorMap_GetResultPoints(swigCPtr);
  }

  public int GetResultCount() {
    int ret = CollisionModulePINVOKE.SelectorMap_GetResultCount(swigCPtr);
    return ret;
  }

  public bool IsResultSuceed() {
    bool ret = CollisionModulePINVOKE.SelectorMap_IsResultSuceed(swigCPtr);
    return ret;
  }

}

}
