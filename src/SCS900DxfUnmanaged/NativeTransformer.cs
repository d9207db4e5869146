/*
 * Wraps one native transformer object behind a pointer and converts coordinates between device
 * (integer window pixels), view and world space, tests visibility and clips lines, and changes the
 * view through zoom, pan, mirror and reset calls. Each method passes swigCPtr, plus the pointers
 * of any wrapper arguments taken through their getCPtr, to the matching DxfNativeMethods entry
 * point, so all view state lives on the native side. The ownership flag decides whether Dispose or
 * the finalizer deletes that native object or only drops the handle.
 */
using System;

namespace SCS900DxfUnmanaged {
public class NativeTransformer : IDisposable {
  /// <summary>
  /// Native object handle; zero marks a null wrapper, including after Dispose, and no method here
  /// checks it before passing it on.
  /// </summary>
  private global::System.IntPtr swigCPtr;
  /// <summary>
  /// When true this wrapper deletes the native object on Dispose; when false the handle is only
  /// forgotten.
  /// </summary>
  protected bool swigCMemOwn;

  public bool IsNullPointer()
  {
    return this.swigCPtr == System.IntPtr.Zero;
  }

  public bool IsPointerOwner()
  {
    return this.swigCMemOwn;
  }

  /// <summary>
  /// After this call Dispose and the finalizer clear the handle without deleting the native object.
  /// </summary>
  public void GiveUpPointerOwnership()
  {
    swigCMemOwn = false;
  }

  /// <summary>
  /// The result holds a zero handle and no ownership, so disposing it does nothing.
  /// </summary>
  public static NativeTransformer CreateNullPointer()
  {
    return new NativeTransformer(IntPtr.Zero, false);
  }

  public NativeTransformer(global::System.IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  /// <summary>
  /// A null wrapper maps to IntPtr.Zero, letting callers pass null arguments straight into native
  /// calls.
  /// </summary>
  public static global::System.IntPtr getCPtr(NativeTransformer obj) {
    return (obj == null) ? global::System.IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, since Dispose suppresses finalization.
  /// </summary>
  ~NativeTransformer() {
    Dispose();
  }

  /// <summary>
  /// Ownership is cleared before the native delete and the handle is zeroed afterwards, so a second
  /// call, or the finalizer after an explicit call, skips the delete and cannot free the object
  /// twice.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr != System.IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        global::DxfNativeMethods.delete_NativeTransformer(swigCPtr);
      }
      swigCPtr = System.IntPtr.Zero;
    }
    System.GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Allocates a fresh native transformer and takes ownership, so disposing this wrapper deletes
  /// it.
  /// </summary>
  public NativeTransformer() : this(global::DxfNativeMethods.new_NativeTransformer(), true) {
  }

  /// <summary>
  /// Sets the view from a device rectangle and a minimum and maximum on each axis; the conversion
  /// and visibility methods below work from that stored view state.
  /// </summary>
  public void ResetView(NativeWindowRect deviceRect, double dMinX, double dMaxX, double dMinY, double dMaxY) {
    global::DxfNativeMethods.NativeTransformer_ResetView(swigCPtr, NativeWindowRect.getCPtr(deviceRect), dMinX, dMaxX, dMinY, dMaxY);
  }

  public void MirrorX(bool bMirror) {
    global::DxfNativeMethods.NativeTransformer_MirrorX(swigCPtr, bMirror);
  }

  public void MirrorY(bool bMirror) {
    global::DxfNativeMethods.NativeTransformer_MirrorY(swigCPtr, bMirror);
  }

  /// <summary>
  /// Returns nothing; deviceRect is handed over by its native pointer, which is how any change
  /// reaches the caller.
  /// </summary>
  public void GetAdjustedDeviceRect(NativeWindowRect deviceRect) {
    global::DxfNativeMethods.NativeTransformer_GetAdjustedDeviceRect(swigCPtr, NativeWindowRect.getCPtr(deviceRect));
  }

  /// <summary>
  /// A second overload below tests a whole extents box instead of one location with a cushion
  /// ratio.
  /// </summary>
  public bool IsInView(NativeDxfLocation loc, double dCushionRatio) {
    return global::DxfNativeMethods.NativeTransformer_IsInView(swigCPtr, NativeDxfLocation.getCPtr(loc), dCushionRatio);
  }

  public bool IsInView(NativeDxfExtents box) {
    return global::DxfNativeMethods.NativeTransformer_IsInView__SWIG_0(swigCPtr, NativeDxfExtents.getCPtr(box));
  }

  public bool IsInViewClipRect(NativeDxfLocation loc, double dCushionRatio) {
    return global::DxfNativeMethods.NativeTransformer_IsInViewClipRect(swigCPtr, NativeDxfLocation.getCPtr(loc), dCushionRatio);
  }

  public bool WorldIsInView(NativeDxfLocation loc) {
    return global::DxfNativeMethods.NativeTransformer_WorldIsInView(swigCPtr, NativeDxfLocation.getCPtr(loc));
  }

  public void DeviceToView(int iX, int iY, out double dX, out double dY) {
    global::DxfNativeMethods.NativeTransformer_DeviceToView__SWIG_0(swigCPtr, iX, iY, out dX, out dY);
  }

  public void DeviceToView(NativeWindowPoint point, out double dX, out double dY) {
    global::DxfNativeMethods.NativeTransformer_DeviceToView__SWIG_1(swigCPtr, NativeWindowPoint.getCPtr(point), out dX, out dY);
  }

  public void DeviceToView(NativeDxfLocation point, out double dX, out double dY) {
    global::DxfNativeMethods.NativeTransformer_DeviceToView__SWIG_2(swigCPtr, NativeDxfLocation.getCPtr(point), out dX, out dY);
  }

  public void ViewToDevice(NativeDxfLocation point, out int iX, out int iY) {
    global::DxfNativeMethods.NativeTransformer_ViewToDevice__SWIG_0(swigCPtr, NativeDxfLocation.getCPtr(point), out iX, out iY);
  }

  /// <summary>
  /// The returned wrapper owns its new native point, so disposing it or letting it finalize deletes
  /// that point.
  /// </summary>
  public NativeWindowPoint ViewToDevice(NativeDxfLocation point) {
    return new NativeWindowPoint(global::DxfNativeMethods.NativeTransformer_ViewToDevice__SWIG_1(swigCPtr, NativeDxfLocation.getCPtr(point)), true);
  }

  public void ViewToDevice(double dX, double dY, out int iX, out int iY) {
    global::DxfNativeMethods.NativeTransformer_ViewToDevice__SWIG_2(swigCPtr, dX, dY, out iX, out iY);
  }

  public NativeWindowPoint ViewToDevice(double dX, double dY) {
    return new NativeWindowPoint(global::DxfNativeMethods.NativeTransformer_ViewToDevice__SWIG_3(swigCPtr, dX, dY), true);
  }

  /// <summary>
  /// Converts whole extents into a device rectangle that the returned wrapper owns.
  /// </summary>
  public NativeWindowRect ViewToDevice(NativeDxfExtents extents) {
    return new NativeWindowRect(global::DxfNativeMethods.NativeTransformer_ViewToDevice__SWIG_4(swigCPtr, NativeDxfExtents.getCPtr(extents)), true);
  }

  public int ViewToDeviceHeight(double dHeight) {
    return global::DxfNativeMethods.NativeTransformer_ViewToDeviceHeight(swigCPtr, dHeight);
  }

  public int ViewToDeviceWidth(double dWidth) {
    return global::DxfNativeMethods.NativeTransformer_ViewToDeviceWidth(swigCPtr, dWidth);
  }

  /// <summary>
  /// Each DeviceToWorld overload returns a new location that its wrapper owns.
  /// </summary>
  public NativeDxfLocation DeviceToWorld(int iX, int iY) {
    return new NativeDxfLocation(global::DxfNativeMethods.NativeTransformer_DeviceToWorld__SWIG_0(swigCPtr, iX, iY), true);
  }

  public NativeDxfLocation DeviceToWorld(NativeWindowPoint point) {
    return new NativeDxfLocation(global::DxfNativeMethods.NativeTransformer_DeviceToWorld__SWIG_1(swigCPtr, NativeWindowPoint.getCPtr(point)), true);
  }

  public NativeDxfLocation DeviceToWorld(NativeDxfLocation point) {
    return new NativeDxfLocation(global::DxfNativeMethods.NativeTransformer_DeviceToWorld__SWIG_2(swigCPtr, NativeDxfLocation.getCPtr(point)), true);
  }

  public void WorldToDevice(NativeDxfLocation point, out int iX, out int iY) {
    global::DxfNativeMethods.NativeTransformer_WorldToDevice__SWIG_0(swigCPtr, NativeDxfLocation.getCPtr(point), out iX, out iY);
  }

  public NativeWindowPoint WorldToDevice(NativeDxfLocation point) {
    return new NativeWindowPoint(global::DxfNativeMethods.NativeTransformer_WorldToDevice__SWIG_1(swigCPtr, NativeDxfLocation.getCPtr(point)), true);
  }

  /// <summary>
  /// Nothing is returned; viewCoord is passed by its native pointer rather than returned as a new
  /// object.
  /// </summary>
  public void WorldToView(NativeDxfLocation worldCoord, NativeDxfLocation viewCoord) {
    global::DxfNativeMethods.NativeTransformer_WorldToView(swigCPtr, NativeDxfLocation.getCPtr(worldCoord), NativeDxfLocation.getCPtr(viewCoord));
  }

  public NativeDxfLocation ViewToWorld(double dX, double dY) {
    return new NativeDxfLocation(global::DxfNativeMethods.NativeTransformer_ViewToWorld(swigCPtr, dX, dY), true);
  }

  /// <summary>
  /// Zoom and pan calls take the current device rectangle alongside their scale or offset and
  /// change the native view state.
  /// </summary>
  public void ZoomIn(NativeWindowRect deviceRect, double scale) {
    global::DxfNativeMethods.NativeTransformer_ZoomIn(swigCPtr, NativeWindowRect.getCPtr(deviceRect), scale);
  }

  public void ZoomOut(NativeWindowRect deviceRect, double scale) {
    global::DxfNativeMethods.NativeTransformer_ZoomOut(swigCPtr, NativeWindowRect.getCPtr(deviceRect), scale);
  }

  public void ZoomRect(NativeWindowRect deviceRect, NativeDxfExtents extents) {
    global::DxfNativeMethods.NativeTransformer_ZoomRect(swigCPtr, NativeWindowRect.getCPtr(deviceRect), NativeDxfExtents.getCPtr(extents));
  }

  public void Pan(NativeWindowRect deviceRect, double right, double up) {
    global::DxfNativeMethods.NativeTransformer_Pan(swigCPtr, NativeWindowRect.getCPtr(deviceRect), right, up);
  }

  /// <summary>
  /// Reports the view bounds through out parameters in the same minimum/maximum order that
  /// ResetView takes.
  /// </summary>
  public void GetViewExtent(out double dMinViewX, out double dMaxViewX, out double dMinViewY, out double dMaxViewY) {
    global::DxfNativeMethods.NativeTransformer_GetViewExtent(swigCPtr, out dMinViewX, out dMaxViewX, out dMinViewY, out dMaxViewY);
  }

  public void GetClipExtent(out double dMinViewX, out double dMaxViewX, out double dMinViewY, out double dMaxViewY) {
    global::DxfNativeMethods.NativeTransformer_GetClipExtent(swigCPtr, out dMinViewX, out dMaxViewX, out dMinViewY, out dMaxViewY);
  }

  /// <summary>
  /// Gives the device coordinates of both line ends through out parameters; the boolean result
  /// comes straight from the native call.
  /// </summary>
  public bool WorldToDeviceLineX(NativeDxfLocation loc1, NativeDxfLocation loc2, out int iX1, out int iY1, out int iX2, out int iY2, bool bClip) {
    return global::DxfNativeMethods.NativeTransformer_WorldToDeviceLineX(swigCPtr, NativeDxfLocation.getCPtr(loc1), NativeDxfLocation.getCPtr(loc2), out iX1, out iY1, out iX2, out iY2, bClip);
  }

  /// <summary>
  /// Takes the two end points as plain doubles and reports the results through the out parameters
  /// along with a boolean.
  /// </summary>
  public bool ClipWorldLine(double dInputX1, double dInputY1, double dInputX2, double dInputY2, out double dX1, out double dY1, out double dX2, out double dY2) {
    return global::DxfNativeMethods.NativeTransformer_ClipWorldLine(swigCPtr, dInputX1, dInputY1, dInputX2, dInputY2, out dX1, out dY1, out dX2, out dY2);
  }

  public bool ClipViewLine(double dInputX1, double dInputY1, double dInputX2, double dInputY2, out double dX1, out double dY1, out double dX2, out double dY2) {
    return global::DxfNativeMethods.NativeTransformer_ClipViewLine(swigCPtr, dInputX1, dInputY1, dInputX2, dInputY2, out dX1, out dY1, out dX2, out dY2);
  }

  public bool IsInitialized() {
    return global::DxfNativeMethods.NativeTransformer_IsInitialized(swigCPtr);
  }

  public void UnInitialize() {
    global::DxfNativeMethods.NativeTransformer_UnInitialize(swigCPtr);
  }
}
}
