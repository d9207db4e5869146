/*
 * Wraps a native closed-area DXF reader held through a raw pointer, and forwards each read into a
 * NativeDxfFile to native entry points. Its public constructors create a native object and own it.
 * The IntPtr constructor adopts an existing pointer with the ownership flag it is given. Dispose
 * or the finalizer deletes the native object only while it is owned.
 */
using System;

namespace SCS900DxfUnmanaged {

public class NativeClosedAreaDxfReader : IDisposable {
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

  public static NativeClosedAreaDxfReader CreateNullPointer() {
    return new NativeClosedAreaDxfReader(IntPtr.Zero, false);
  }

  public NativeClosedAreaDxfReader(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeClosedAreaDxfReader obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeClosedAreaDxfReader() {
    Dispose();
  }

  /// <summary>
  /// Ownership is cleared before the native delete, and the pointer is zeroed after it. This way a
  /// repeated Dispose or a later finalizer never deletes the same object twice.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeClosedAreaDxfReader(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeClosedAreaDxfReader(bool bIsXNorthing) : this(DxfNativeMethods.new_NativeClosedAreaDxfReader__SWIG_0(bIsXNorthing), true) {
  }

  public NativeClosedAreaDxfReader() : this(DxfNativeMethods.new_NativeClosedAreaDxfReader__SWIG_1(), true) {
  }

  public uint ReadDXF(string fileName, NativeDxfFile dxfFile) {
    return DxfNativeMethods.NativeClosedAreaDxfReader_ReadDXF(swigCPtr, fileName, NativeDxfFile.getCPtr(dxfFile));
  }

  public void IgnoreAttributes() {
    DxfNativeMethods.NativeClosedAreaDxfReader_IgnoreAttributes(swigCPtr);
  }

}

}
