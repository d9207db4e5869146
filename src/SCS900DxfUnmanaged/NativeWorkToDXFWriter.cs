/*
 * Wraps a native DXF writer held as an IntPtr handle, and each method passes that handle and its
 * arguments straight to the matching DxfNativeMethods call. The swigCMemOwn flag decides whether
 * Dispose deletes the native object or only forgets the handle. The finalizer runs Dispose too, so
 * an owned writer is freed even if no one disposes it. No managed-side checks guard the order of
 * calls or a zero handle.
 */
using System;

namespace SCS900DxfUnmanaged {
public class NativeWorkToDXFWriter : IDisposable {
  private IntPtr swigCPtr;
  /// <summary>
  /// When true, Dispose deletes the native object; wrappers made with false, such as layers from
  /// AddLayerToDxf, only borrow their pointer.
  /// </summary>
  protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return (swigCPtr == IntPtr.Zero);
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  /// <summary>
  /// After this, Dispose only clears the handle and leaves the native object alive, so whoever took
  /// ownership must delete it.
  /// </summary>
  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeWorkToDXFWriter CreateNullPointer() {
    return new NativeWorkToDXFWriter(IntPtr.Zero, false);
  }

  public NativeWorkToDXFWriter(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  /// <summary>
  /// A null wrapper yields IntPtr.Zero, so native calls receive a null pointer instead of throwing
  /// here.
  /// </summary>
  public static IntPtr getCPtr(NativeWorkToDXFWriter obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeWorkToDXFWriter() {
    Dispose();
  }

  /// <summary>
  /// The flag is cleared before the delete and the handle is zeroed afterwards, so a second Dispose
  /// or the finalizer never deletes twice.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeWorkToDXFWriter(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Allocates a new native writer and owns it, so Dispose frees it.
  /// </summary>
  public NativeWorkToDXFWriter() : this(DxfNativeMethods.new_NativeWorkToDXFWriter(), true) {
  }

  public bool StartConversion(int dxfUnit, int outputDXFPrecision, NativeDxfFile ptDxfFile) {
    // A null ptDxfFile is passed to native code as IntPtr.Zero through getCPtr.
    return DxfNativeMethods.NativeWorkToDXFWriter_StartConversion(swigCPtr, dxfUnit, outputDXFPrecision, NativeDxfFile.getCPtr(ptDxfFile));
  }

  public bool WritePointRecordToDxf(string strName, string strDescription, double x, double y, double z, string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_WritePointRecordToDxf(swigCPtr, strName, strDescription, x, y, z, lpszLayerName);
  }

  public bool WritePointBlockToDxf(string strName, string strDescription, double x, double y, double z, string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_WritePointBlockToDxf(swigCPtr, strName, strDescription, x, y, z, lpszLayerName);
  }

  public bool StartWritePolylineRecordToDxf(string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_StartWritePolylineRecordToDxf(swigCPtr, lpszLayerName);
  }

  public bool WritePolylineVertex(double x, double y, double z) {
    return DxfNativeMethods.NativeWorkToDXFWriter_WritePolylineVertex(swigCPtr, x, y, z);
  }

  public bool EndWritePolylineRecordToDxf() {
    return DxfNativeMethods.NativeWorkToDXFWriter_EndWritePolylineRecordToDxf(swigCPtr);
  }

  public bool WriteArcToDxf(string sArcName, double startLocX, double startLocY, double startLocZ, double endLocX, double endLocY, double endLocZ, double rdxLocX, double rdxLocY, double rdxLocZ, bool bLeft, string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_WriteArcToDxf(swigCPtr, sArcName, startLocX, startLocY, startLocZ, endLocX, endLocY, endLocZ, rdxLocX, rdxLocY, rdxLocZ, bLeft, lpszLayerName);
  }

  public bool WriteCircleToDxf(string sCircleName, double cenLocX, double cenLocY, double cenLocZ, double radius, string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_WriteCircleToDxf(swigCPtr, sCircleName, cenLocX, cenLocY, cenLocZ, radius, lpszLayerName);
  }

  public bool SetLayerColor(int color, string lpszLayerName) {
    return DxfNativeMethods.NativeWorkToDXFWriter_SetLayerColor(swigCPtr, color, lpszLayerName);
  }

  public NativeDxfLayer AddLayerToDxf(string lpszLayerName) {
    IntPtr cPtr = DxfNativeMethods.NativeWorkToDXFWriter_AddLayerToDxf(swigCPtr, lpszLayerName);
    // The layer wrapper does not own its pointer, so disposing it leaves the native layer in
    // place; a zero result becomes null.
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
  }

}

}
