/*
 * Wraps a native DXF polyline and exposes its vertices, bulges, name and closed state through
 * DxfNativeMethods. The instance keeps its own polyline pointer, while the base receives the
 * upcast entity pointer. The finalizer and Dispose free the native polyline only when this wrapper
 * owns it.
 */
namespace SCS900DxfUnmanaged {
using System;
using System.Runtime.InteropServices;


public class NativeDxfPLine : NativeDxfEntity {
  private IntPtr swigCPtr;

  public bool IsNullPointer() {
    return (swigCPtr == IntPtr.Zero); 
  }

  public static NativeDxfPLine CreateNullPointer() {
    return new NativeDxfPLine(IntPtr.Zero, false);
  }

  /// <summary>
  /// The base needs the entity view of the same native object, so the pointer is upcast before the
  /// typed pointer is stored here.
  /// </summary>
  public NativeDxfPLine(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.NativeDxfPLine_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfPLine obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeDxfPLine() {
    Dispose();
  }

  public override void Dispose() {
    if(swigCPtr != IntPtr.Zero)
    if(swigCMemOwn)
    { swigCMemOwn = false;
      // Ownership is cleared before deletion and before base.Dispose runs, so the base does not
      // throw and a repeated Dispose call does nothing.
      DxfNativeMethods.delete_NativeDxfPLine(swigCPtr);
    }
    swigCPtr  = IntPtr.Zero;
    GC.SuppressFinalize(this);
    base.Dispose();
  }

  public NativeDxfPLine() : this(DxfNativeMethods.new_NativeDxfPLine(), true) {
  }

  public NativeDxfLocation GetVertexWcsLoc( int i ) {
    // The returned location is marked as owned, so the caller's wrapper frees it when disposed or
    // finalized.
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfPLine_GetVertexWcsLoc(swigCPtr , i), true);
  }

  public void GetBulge( out double dBulge, int i ) {
    DxfNativeMethods.NativeDxfPLine_GetBulge(swigCPtr , out dBulge, i);
  }

  public string GetName() {
    return Marshal.PtrToStringUni( DxfNativeMethods.NativeDxfPLine_GetName(swigCPtr ) );
  }

  public bool HasBulge( int i ) {
    return DxfNativeMethods.NativeDxfPLine_HasBulge(swigCPtr , i);
  }

  public bool GetBulgeAsOcsArc( int iVertex, NativeDxfArc arc ) {
    return DxfNativeMethods.NativeDxfPLine_GetBulgeAsOcsArc(swigCPtr , iVertex, NativeDxfArc.getCPtr(arc));
  }

  public int GetVertexCount() {
    return DxfNativeMethods.NativeDxfPLine_GetVertexCount(swigCPtr );
  }

  public void SetOcsVertices( NativeDxf3dVertexBuffer buffer ) {
    DxfNativeMethods.NativeDxfPLine_SetOcsVertices(swigCPtr , NativeDxf3dVertexBuffer.getCPtr(buffer));
  }

  public void SetClosed( bool bClosed ) {
    DxfNativeMethods.NativeDxfPLine_SetClosed(swigCPtr , bClosed);
  }

  public bool IsClosed() {
    return DxfNativeMethods.NativeDxfPLine_IsClosed(swigCPtr );
  }
}
}
