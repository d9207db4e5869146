using System;

namespace SCS900DxfUnmanaged {

public class NativeDxfExtents : IDisposable {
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

  public static NativeDxfExtents CreateNullPointer() {
    return new NativeDxfExtents(IntPtr.Zero, false);
  }

  public NativeDxfExtents(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfExtents obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeDxfExtents() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.ql(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeDxfExtents() : this(DxfNativeMethods.pp(), true) {
  }

  public NativeDxfExtents(double top, double bottom, double left, double right) : this(DxfNativeMethods.pq(top, bottom, left, right), true) {
  }

  public NativeDxfExtents(NativeDxfExtents arg0) : this(DxfNativeMethods.pr(NativeDxfExtents.getCPtr(arg0)), true) {
  }

  public NativeDxfLocation GetTopLeft() {
    return new NativeDxfLocation(DxfNativeMethods.ps(swigCPtr), true);
  }

  public NativeDxfLocation GetTopRight() {
    return new NativeDxfLocation(DxfNativeMethods.pu(swigCPtr), true);
  }

  public NativeDxfLocation GetBottomLeft() {
    return new NativeDxfLocation(DxfNativeMethods.pv(swigCPtr), true);
  }

  public NativeDxfLocation GetBottomRight() {
    return new NativeDxfLocation(DxfNativeMethods.pw(swigCPtr), true);
  }

  public void SetExtents(double top, double bottom, double left, double right) {
    DxfNativeMethods.px(swigCPtr, top, bottom, left, right);
  }

  public void UnionExtents(NativeDxfExtents newExtents) {
    DxfNativeMethods.py(swigCPtr, NativeDxfExtents.getCPtr(newExtents));
  }

  public void AddPoint(NativeDxfLocation loc) {
    DxfNativeMethods.pz(swigCPtr, NativeDxfLocation.getCPtr(loc));
  }

  public void AddPoint(double x, double y, double z) {
    DxfNativeMethods.qa(swigCPtr, x, y, z);
  }

  public void AdjustBorder(double dValue) {
    DxfNativeMethods.qb(swigCPtr, dValue);
  }

  public void AdjustMins(double dX, double dY) {
    DxfNativeMethods.qc(swigCPtr, dX, dY);
  }

  public void InflateExtents(double dX, double dY) {
    DxfNativeMethods.qd(swigCPtr, dX, dY);
  }

  public void DeflateExtents(double dX, double dY) {
    DxfNativeMethods.qe(swigCPtr, dX, dY);
  }

  public void GetExtent(out double dLeft, out double dTop, out double dRight, out double dBottom) {
    DxfNativeMethods.qf(swigCPtr, out dLeft, out dTop, out dRight, out dBottom);
  }

  public bool IsPointWithinExtents(double dx, double dy) {
    return DxfNativeMethods.qg(swigCPtr, dx, dy);
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc) {
    return DxfNativeMethods.qh(swigCPtr, NativeDxfLocation.getCPtr(loc));
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc, double dFudgeFactor) {
    return DxfNativeMethods.qi(swigCPtr, NativeDxfLocation.getCPtr(loc), dFudgeFactor);
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc, double x, double y) {
    return DxfNativeMethods.qj(swigCPtr, NativeDxfLocation.getCPtr(loc), x, y);
  }

  public bool IsEmpty() {
    return DxfNativeMethods.qk(swigCPtr);
  }
}

}
