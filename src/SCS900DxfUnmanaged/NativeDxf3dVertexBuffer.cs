/*
 * Wraps a native 3D vertex buffer through a raw pointer. Vertices are appended one at a time with
 * x, y, z and a bulge value, cleared with RemoveAll, and the native side is asked whether the
 * buffer is closed. The parameterless constructor creates and owns the native buffer, and Dispose
 * deletes it only while it is owned.
 */
using System;

namespace SCS900DxfUnmanaged {

public class NativeDxf3dVertexBuffer : IDisposable {
  private IntPtr swigCPtr;
  protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return ( swigCPtr == IntPtr.Zero );
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  /// <summary>
  /// After this call, Dispose and the finalizer leave the native buffer in place, so deleting it is
  /// left to other code.
  /// </summary>
  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeDxf3dVertexBuffer CreateNullPointer() {
    return new NativeDxf3dVertexBuffer(IntPtr.Zero, false);
  }

  public NativeDxf3dVertexBuffer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxf3dVertexBuffer obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeDxf3dVertexBuffer() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxf3dVertexBuffer(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeDxf3dVertexBuffer() : this(DxfNativeMethods.new_NativeDxf3dVertexBuffer(), true) {
  }

  public void AddVertex(double x, double y, double z, double dBulge) {
    DxfNativeMethods.NativeDxf3dVertexBuffer_AddVertex(swigCPtr, x, y, z, dBulge);
  }

  public void RemoveAll() {
    DxfNativeMethods.NativeDxf3dVertexBuffer_RemoveAll(swigCPtr);
  }

  public bool IsClosed() {
    return DxfNativeMethods.NativeDxf3dVertexBuffer_IsClosed(swigCPtr);
  }

}

}
