/*
 * Owns or borrows a native grid map through a handle and forwards every call to the native module.
 * A caller builds the map with cell counts and a cell length, calls Update, and runs DoFindPath
 * with the search structs. It then reads the outcome through the result getters, choosing the jump
 * or non-jump data with the same flag it passes to each one. Selector maps come back as wrappers
 * around pointers into the native side.
 */
namespace Collision.swig {

using global::System;
using global::System.Runtime.InteropServices;

internal class GridMap : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose deletes the native object. The public constructor always sets it; the
  /// internal one takes whatever the caller passes.
  /// </summary>
  protected bool swigCMemOwn;

  internal GridMap(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// A null map yields a zero handle, so callers can pass null straight into native calls.
  /// </summary>
  internal static HandleRef getCPtr(GridMap obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~GridMap() {
    Dispose();
  }

  /// <summary>
  /// Clearing the ownership flag before deleting, and zeroing the handle afterwards, make repeat
  /// calls do nothing. The lock keeps two threads from both deleting the native object.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          CollisionModulePINVOKE.delete_GridMap(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public GridMap(int widthCount, int heightCount, float gridLength) : this(CollisionModulePINVOKE.new_GridMap(widthCount, heightCount, gridLength), true) {
  }

  public bool IsGridChangedX(float x, float beforeX, int size, int beforeSize) {
    bool ret = CollisionModulePINVOKE.GridMap_IsGridChangedX(swigCPtr, x, beforeX, size, beforeSize);
    return ret;
  }

  public bool IsGridChangedY(float y, float beforeY, int size, int beforeSize) {
    bool ret = CollisionModulePINVOKE.GridMap_IsGridChangedY(swigCPtr, y, beforeY, size, beforeSize);
    return ret;
  }

  public void Update() {
    CollisionModulePINVOKE.GridMap_Update(swigCPtr);
  }

  /// <summary>
  /// The structs go by reference, so the native search reads the caller's values in place and may
  /// write into them.
  /// </summary>
  public void DoFindPath(ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode, int thickness) {
    CollisionModulePINVOKE.GridMap_DoFindPath__SWIG_0(swigCPtr, ref attribute, ref startParameter, ref endParameter, maxNode, thickness);
  }

  public void DoFindPath(ref GridSearchAttribute attribute, ref GridSearchStartParameter startParameter, ref GridSearchEndParameter endParameter, int maxNode) {
    CollisionModulePINVOKE.GridMap_DoFindPath__SWIG_1(swigCPtr, ref attribute, ref startParameter, ref endParameter, maxNode);
  }

  public PathFindingResultType GetFindPathResultType(bool jump) {
    PathFindingResultType ret = CollisionModulePINVOKE.GridMap_GetFindPathResultType(swigCPtr, jump);
    return ret;
  }

  public int GetFindPathResultCount(bool jump) {
    int ret = CollisionModulePINVOKE.GridMap_GetFindPathResultCount(swigCPtr, jump);
    return ret;
  }

  /// <summary>
  /// Returns the raw native pointer as it is, so reading the data behind it is left to the caller.
  /// </summary>
  public IntPtr GetFindPathResult(bool jump) {
    IntPtr ret = CollisionModulePINVOKE.GridMap_GetFindPathResult(swigCPtr, jump);
    return ret;
  }

  public IntPtr GetFindPathResultPoints(bool jump) {
    IntPtr ret = CollisionModulePINVOKE.GridMap_GetFindPathResultPoints(swigCPtr, jump);
    return ret;
  }

  public IntPtr GetGrids(bool jump) {
    IntPtr ret = CollisionModulePINVOKE.GridMap_GetGrids(swigCPtr, jump);
    return ret;
  }

  public IntPtr GetObstaclesGrids(bool jump) {
    IntPtr ret = CollisionModulePINVOKE.GridMap_GetObstaclesGrids(swigCPtr, jump);
    return ret;
  }

  public float GetGridLength() {
    float ret = CollisionModulePINVOKE.GridMap_GetGridLength(swigCPtr);
    return ret;
  }

  public int GetWidthCount() {
    int ret = CollisionModulePINVOKE.GridMap_GetWidthCount(swigCPtr);
    return ret;
  }

  public int GetHeightCount() {
    int ret = CollisionModulePINVOKE.GridMap_GetHeightCount(swigCPtr);
    return ret;
  }

  public SelectorMap GetSelectorMap(int teamIndex, bool jump) {
    IntPtr cPtr = CollisionModulePINVOKE.GridMap_GetSelectorMap(swigCPtr, teamIndex, jump);
    // A zero pointer becomes null. Otherwise the wrapper is built with false as its ownership
    // flag, the flag these wrappers check before deleting native memory.
    SelectorMap ret = (cPtr == IntPtr.Zero) ? null : new SelectorMap(cPtr, false);
    return ret;
  }

  public SelectorMap GetAllySelectorMap(int teamIndex, bool jump) {
    IntPtr cPtr = CollisionModulePINVOKE.GridMap_GetAllySelectorMap(swigCPtr, teamIndex, jump);
    SelectorMap ret = (cPtr == IntPtr.Zero) ? null : new SelectorMap(cPtr, false);
    return ret;
  }

  public bool CanPathThrough(int teamIndex, bool jump, float startX, float startY, float endX, float endY) {
    bool ret = CollisionModulePINVOKE.GridMap_CanPathThrough(swigCPtr, teamIndex, jump, startX, startY, endX, endY);
    return ret;
  }

}

}
