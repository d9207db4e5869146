namespace SCS900DxfUnmanaged {
using System;
using System.Runtime.InteropServices;


public class NativeDxfText : NativeDxfEntity {
  private IntPtr swigCPtr;

  public bool IsNullPointer() {
    return (swigCPtr == IntPtr.Zero); 
  }

  public static NativeDxfText CreateNullPointer() {
    return new NativeDxfText(IntPtr.Zero, false);
  }

  public NativeDxfText(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.zt(cPtr), cMemoryOwn) {
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfText obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeDxfText() {
    Dispose();
  }

  public override void Dispose() {
    if(swigCPtr != IntPtr.Zero)
    if(swigCMemOwn)
    { swigCMemOwn = false;
      DxfNativeMethods.ta(swigCPtr);
    }
    swigCPtr  = IntPtr.Zero;
    GC.SuppressFinalize(this);
    base.Dispose();
  }

  public NativeDxfText() : this(DxfNativeMethods.sz(), true) {
  }

  public NativeDxfLocation GetInsertionLoc() {
    return new NativeDxfLocation(DxfNativeMethods.tb(swigCPtr ), true);
  }

  public void SetInsertionLoc( NativeDxfLocation loc ) {
    DxfNativeMethods.tc(swigCPtr , NativeDxfLocation.getCPtr(loc));
  }

  public NativeDxfLocation GetAlignmentLoc() {
    return new NativeDxfLocation(DxfNativeMethods.td(swigCPtr ), true);
  }

  public void SetAlignmentLoc( NativeDxfLocation loc ) {
    DxfNativeMethods.te(swigCPtr , NativeDxfLocation.getCPtr(loc));
  }

  public void SetHeight( double dHeight ) {
    DxfNativeMethods.tf(swigCPtr , dHeight);
  }

  public void SetAngle( double dAngle ) {
    DxfNativeMethods.tg(swigCPtr , dAngle);
  }

  public void SetXScale( double dXScale ) {
    DxfNativeMethods.th(swigCPtr , dXScale);
  }

  public void SetObliqueAngle( double dAngle ) {
    DxfNativeMethods.ti(swigCPtr , dAngle);
  }

  public bool IsBackward() {
    return DxfNativeMethods.tj(swigCPtr );
  }

  public void SetIsBackward( bool bIsBackward ) {
    DxfNativeMethods.tk(swigCPtr , bIsBackward);
  }

  public bool IsUpsideDown() {
    return DxfNativeMethods.tl(swigCPtr );
  }

  public void SetIsUpsideDown( bool bIsUpsideDown ) {
    DxfNativeMethods.tm(swigCPtr , bIsUpsideDown);
  }

  public string GetText() {
    return Marshal.PtrToStringUni( DxfNativeMethods.tn(swigCPtr ) );
  }

  public void SetText( string text ) {
    DxfNativeMethods.to(swigCPtr , text);
  }

  public int  GetVerticalAlignment() {
    return DxfNativeMethods.tp(swigCPtr );
  }

  public void SetVerticalAlignment( int eVertAlign ) {
    DxfNativeMethods.tq(swigCPtr , eVertAlign);
  }

  public int  GetHorizontalAlignment() {
    return DxfNativeMethods.tr(swigCPtr );
  }

  public void SetHorizontalAlignment( int eHorzAlign ) {
    DxfNativeMethods.ts(swigCPtr , eHorzAlign);
  }

  public void GetObliqueAngle( out double dObliqueAngle ) {
    DxfNativeMethods.tt(swigCPtr , out dObliqueAngle);
  }

  public void GetXScale( out double dXScale ) {
    DxfNativeMethods.tu(swigCPtr , out dXScale);
  }

  public void GetHeight( out double dHeight ) {
    DxfNativeMethods.tv(swigCPtr , out dHeight);
  }

  public void GetAngle( out double dAngle ) {
    DxfNativeMethods.tw(swigCPtr , out dAngle);
  }
}
}
