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

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.pg(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeWindowRect() : this(DxfNativeMethods.pf(), true) {
  }

  public int left {
    set {
      DxfNativeMethods.ph(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.pi(swigCPtr);
    } 
  }

  public int top {
    set {
      DxfNativeMethods.pj(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.pk(swigCPtr);
    } 
  }

  public int right {
    set {
      DxfNativeMethods.pl(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.pm(swigCPtr);
    } 
  }

  public int bottom {
    set {
      DxfNativeMethods.pn(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.po(swigCPtr);
    } 
  }

}

}
