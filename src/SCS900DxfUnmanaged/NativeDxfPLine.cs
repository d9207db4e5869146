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

  public NativeDxfPLine(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.zr(cPtr), cMemoryOwn) {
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
      DxfNativeMethods.sl(swigCPtr);
    }
    swigCPtr  = IntPtr.Zero;
    GC.SuppressFinalize(this);
    base.Dispose();
  }

  public NativeDxfPLine() : this(DxfNativeMethods.sk(), true) {
  }

  public NativeDxfLocation GetVertexWcsLoc( int i ) {
    return new NativeDxfLocation(DxfNativeMethods.sm(swigCPtr , i), true);
  }

  public void GetBulge( out double dBulge, int i ) {
    DxfNativeMethods.sn(swigCPtr , out dBulge, i);
  }

  public string GetName() {
    return Marshal.PtrToStringUni( DxfNativeMethods.so(swigCPtr ) );
  }

  public bool HasBulge( int i ) {
    return DxfNativeMethods.sp(swigCPtr , i);
  }

  public bool GetBulgeAsOcsArc( int iVertex, NativeDxfArc arc ) {
    return DxfNativeMethods.sq(swigCPtr , iVertex, NativeDxfArc.getCPtr(arc));
  }

  public int GetVertexCount() {
    return DxfNativeMethods.sr(swigCPtr );
  }

  public void SetOcsVertices( NativeDxf3dVertexBuffer buffer ) {
    DxfNativeMethods.ss(swigCPtr , NativeDxf3dVertexBuffer.getCPtr(buffer));
  }

  public void SetClosed( bool bClosed ) {
    DxfNativeMethods.st(swigCPtr , bClosed);
  }

  public bool IsClosed() {
    return DxfNativeMethods.su(swigCPtr );
  }
}
}
