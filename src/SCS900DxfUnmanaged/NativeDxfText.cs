/*
 * Wraps a native DXF text entity and forwards its insertion and alignment points, height, angle, X
 * scale, oblique angle, mirroring flags, alignment codes and string to DxfNativeMethods. Like the
 * polyline wrapper, it holds its own text pointer and gives the base the upcast entity pointer. It
 * frees the native text on Dispose or finalization only when it owns it. Numeric getters return
 * their values through out parameters, while the flags, alignment codes and text are returned
 * directly.
 */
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

  /// <summary>
  /// IsNullPointer on this class checks the typed pointer kept here rather than the upcast pointer
  /// held by the base.
  /// </summary>
  public NativeDxfText(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.NativeDxfText_SWIGUpcast(cPtr), cMemoryOwn) {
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
      // Ownership is cleared before deletion, so base.Dispose only zeroes its pointer and a second
      // Dispose frees nothing.
      DxfNativeMethods.delete_NativeDxfText(swigCPtr);
    }
    swigCPtr  = IntPtr.Zero;
    GC.SuppressFinalize(this);
    base.Dispose();
  }

  public NativeDxfText() : this(DxfNativeMethods.new_NativeDxfText(), true) {
  }

  public NativeDxfLocation GetInsertionLoc() {
    // Each call creates a new location wrapper that owns its native location.
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfText_GetInsertionLoc(swigCPtr ), true);
  }

  public void SetInsertionLoc( NativeDxfLocation loc ) {
    // Passing null sends IntPtr.Zero, because getCPtr maps a null wrapper to a zero pointer.
    DxfNativeMethods.NativeDxfText_SetInsertionLoc(swigCPtr , NativeDxfLocation.getCPtr(loc));
  }

  public NativeDxfLocation GetAlignmentLoc() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfText_GetAlignmentLoc(swigCPtr ), true);
  }

  public void SetAlignmentLoc( NativeDxfLocation loc ) {
    DxfNativeMethods.NativeDxfText_SetAlignmentLoc(swigCPtr , NativeDxfLocation.getCPtr(loc));
  }

  public void SetHeight( double dHeight ) {
    DxfNativeMethods.NativeDxfText_SetHeight(swigCPtr , dHeight);
  }

  public void SetAngle( double dAngle ) {
    DxfNativeMethods.NativeDxfText_SetAngle(swigCPtr , dAngle);
  }

  public void SetXScale( double dXScale ) {
    DxfNativeMethods.NativeDxfText_SetXScale(swigCPtr , dXScale);
  }

  public void SetObliqueAngle( double dAngle ) {
    DxfNativeMethods.NativeDxfText_SetObliqueAngle(swigCPtr , dAngle);
  }

  public bool IsBackward() {
    return DxfNativeMethods.NativeDxfText_IsBackward(swigCPtr );
  }

  public void SetIsBackward( bool bIsBackward ) {
    DxfNativeMethods.NativeDxfText_SetIsBackward(swigCPtr , bIsBackward);
  }

  public bool IsUpsideDown() {
    return DxfNativeMethods.NativeDxfText_IsUpsideDown(swigCPtr );
  }

  public void SetIsUpsideDown( bool bIsUpsideDown ) {
    DxfNativeMethods.NativeDxfText_SetIsUpsideDown(swigCPtr , bIsUpsideDown);
  }

  public string GetText() {
    // The native call returns a pointer to UTF-16 text, which is copied into a managed string; a
    // zero pointer gives null.
    return Marshal.PtrToStringUni( DxfNativeMethods.NativeDxfText_GetText(swigCPtr ) );
  }

  public void SetText( string text ) {
    DxfNativeMethods.NativeDxfText_SetText(swigCPtr , text);
  }

  /// <summary>
  /// The alignment is a plain int code that this wrapper passes straight through without any range
  /// check.
  /// </summary>
  public int  GetVerticalAlignment() {
    return DxfNativeMethods.NativeDxfText_GetVerticalAlignment(swigCPtr );
  }

  public void SetVerticalAlignment( int eVertAlign ) {
    DxfNativeMethods.NativeDxfText_SetVerticalAlignment(swigCPtr , eVertAlign);
  }

  public int  GetHorizontalAlignment() {
    return DxfNativeMethods.NativeDxfText_GetHorizontalAlignment(swigCPtr );
  }

  public void SetHorizontalAlignment( int eHorzAlign ) {
    DxfNativeMethods.NativeDxfText_SetHorizontalAlignment(swigCPtr , eHorzAlign);
  }

  public void GetObliqueAngle( out double dObliqueAngle ) {
    DxfNativeMethods.NativeDxfText_GetObliqueAngle(swigCPtr , out dObliqueAngle);
  }

  public void GetXScale( out double dXScale ) {
    DxfNativeMethods.NativeDxfText_GetXScale(swigCPtr , out dXScale);
  }

  public void GetHeight( out double dHeight ) {
    DxfNativeMethods.NativeDxfText_GetHeight(swigCPtr , out dHeight);
  }

  public void GetAngle( out double dAngle ) {
    DxfNativeMethods.NativeDxfText_GetAngle(swigCPtr , out dAngle);
  }
}
}
