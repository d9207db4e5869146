/*
 * Wraps a native window rectangle with four int edges, held through a raw pointer. The
 * parameterless constructor creates and owns it, and Dispose deletes it only while it is owned.
 */
using System;

namespace SCS900DxfUnmanaged {

public class NativeWindowRect : IDisposable {
  private IntPtr swigCPtr;
  protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return ( swigCPtr == IntPtr.Zero );
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeWindowRect CreateNullPointer() {
    return new NativeWindowRect(IntPtr.Zero, false);
  }

  public NativeWindowRect(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeWindowRect obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeWindowRect() {
    Dispose();
  }

  /// <summary>
  /// Clearing swigCMemOwn before the native delete and zeroing the pointer after it make a second
  /// Dispose, or the finalizer, a no-op for the native side. SuppressFinalize runs even for a null
  /// or non-owned wrapper.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeWindowRect(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeWindowRect() : this(DxfNativeMethods.new_NativeWindowRect(), true) {
  }

  /// <summary>
  /// Each of the four edge properties reads and writes the native field on every access. The
  /// wrapper keeps no copy of its own.
  /// </summary>
  public int left {
    set {
      DxfNativeMethods.NativeWindowRect_left_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowRect_left_get(swigCPtr);
    } 
  }

  public int top {
    set {
      DxfNativeMethods.NativeWindowRect_top_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowRect_top_get(swigCPtr);
    } 
  }

  public int right {
    set {
      DxfNativeMethods.NativeWindowRect_right_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowRect_right_get(swigCPtr);
    } 
  }

  public int bottom {
    set {
      DxfNativeMethods.NativeWindowRect_bottom_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowRect_bottom_get(swigCPtr);
    } 
  }

}

}
