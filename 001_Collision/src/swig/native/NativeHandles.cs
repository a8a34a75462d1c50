/*
 * The managed native module keeps its objects behind IntPtr handles, as the swig proxies expect:
 * a handle is a GCHandle to the object, freed when the object is deleted. Handles are only compared
 * and turned back into objects, never ordered, so nothing depends on their values.
 */
namespace Collision.swig {

using System;
using System.Runtime.InteropServices;

internal static class NativeHandles {
  public static IntPtr Add(object value) {
    return GCHandle.ToIntPtr(GCHandle.Alloc(value));
  }

  public static T Get<T>(HandleRef handle) where T : class {
    return Get<T>(handle.Handle);
  }

  public static T Get<T>(IntPtr handle) where T : class {
    return handle == IntPtr.Zero ? null : (T)GCHandle.FromIntPtr(handle).Target;
  }

  public static void Free(HandleRef handle) {
    if (handle.Handle != IntPtr.Zero) GCHandle.FromIntPtr(handle.Handle).Free();
  }
}

/// <summary>
/// Unmanaged memory that the proxies read through raw pointers (hit lists, path results, grids).
/// </summary>
internal class NativeBuffer {
  public IntPtr Pointer { get; private set; }
  private int capacity;

  public NativeBuffer(int bytes) {
    capacity = Math.Max(bytes, 16);
    Pointer = Marshal.AllocHGlobal(capacity);
  }

  public void Ensure(int bytes) {
    if (bytes <= capacity) return;
    while (capacity < bytes) capacity *= 2;
    Marshal.FreeHGlobal(Pointer);
    Pointer = Marshal.AllocHGlobal(capacity);
  }

  public void Free() {
    if (Pointer != IntPtr.Zero) Marshal.FreeHGlobal(Pointer);
    Pointer = IntPtr.Zero;
  }
}

}
