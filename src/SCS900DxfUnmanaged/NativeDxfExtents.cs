/*
 * Wraps a native rectangular extents object through a raw pointer and forwards every query and
 * edit to native entry points. It can be built empty, from top, bottom, left and right values, or
 * as a copy of another wrapper's native object. Each of these creates an owned native object that
 * Dispose deletes. The corner getters return new NativeDxfLocation wrappers built with ownership
 * true, so each returned corner is a separate native object that its own wrapper deletes.
 */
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

  /// <summary>
  /// Returns IntPtr.Zero for a null wrapper, which is how the copy constructor and UnionExtents
  /// pass a missing NativeDxfExtents to native code.
  /// </summary>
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
        DxfNativeMethods.delete_NativeDxfExtents(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeDxfExtents() : this(DxfNativeMethods.new_NativeDxfExtents__SWIG_0(), true) {
  }

  public NativeDxfExtents(double top, double bottom, double left, double right) : this(DxfNativeMethods.new_NativeDxfExtents__SWIG_1(top, bottom, left, right), true) {
  }

  public NativeDxfExtents(NativeDxfExtents arg0) : this(DxfNativeMethods.new_NativeDxfExtents__SWIG_2(NativeDxfExtents.getCPtr(arg0)), true) {
  }

  public NativeDxfLocation GetTopLeft() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfExtents_GetTopLeft(swigCPtr), true);
  }

  public NativeDxfLocation GetTopRight() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfExtents_GetTopRight(swigCPtr), true);
  }

  public NativeDxfLocation GetBottomLeft() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfExtents_GetBottomLeft(swigCPtr), true);
  }

  public NativeDxfLocation GetBottomRight() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfExtents_GetBottomRight(swigCPtr), true);
  }

  /// <summary>
  /// Takes top, bottom, left, right, the same order as the four-value constructor.
  /// </summary>
  public void SetExtents(double top, double bottom, double left, double right) {
    DxfNativeMethods.NativeDxfExtents_SetExtents(swigCPtr, top, bottom, left, right);
  }

  public void UnionExtents(NativeDxfExtents newExtents) {
    DxfNativeMethods.NativeDxfExtents_UnionExtents(swigCPtr, NativeDxfExtents.getCPtr(newExtents));
  }

  /// <summary>
  /// The two AddPoint overloads reach separate native entry points: one takes a NativeDxfLocation's
  /// pointer, the other raw x, y, z values.
  /// </summary>
  public void AddPoint(NativeDxfLocation loc) {
    DxfNativeMethods.NativeDxfExtents_AddPoint__SWIG_0(swigCPtr, NativeDxfLocation.getCPtr(loc));
  }

  public void AddPoint(double x, double y, double z) {
    DxfNativeMethods.NativeDxfExtents_AddPoint__SWIG_1(swigCPtr, x, y, z);
  }

  public void AdjustBorder(double dValue) {
    DxfNativeMethods.NativeDxfExtents_AdjustBorder(swigCPtr, dValue);
  }

  public void AdjustMins(double dX, double dY) {
    DxfNativeMethods.NativeDxfExtents_AdjustMins(swigCPtr, dX, dY);
  }

  public void InflateExtents(double dX, double dY) {
    DxfNativeMethods.NativeDxfExtents_InflateExtents(swigCPtr, dX, dY);
  }

  public void DeflateExtents(double dX, double dY) {
    DxfNativeMethods.NativeDxfExtents_DeflateExtents(swigCPtr, dX, dY);
  }

  /// <summary>
  /// The out values come back in left, top, right, bottom order, unlike the top, bottom, left,
  /// right order taken by SetExtents and the constructor. Matching arguments by position across
  /// these calls swaps the edges.
  /// </summary>
  public void GetExtent(out double dLeft, out double dTop, out double dRight, out double dBottom) {
    DxfNativeMethods.NativeDxfExtents_GetExtent(swigCPtr, out dLeft, out dTop, out dRight, out dBottom);
  }

  /// <summary>
  /// The four IsPointWithinExtents overloads map to four distinct native entry points. The extra
  /// double, or pair of doubles, is passed through unchanged, and the native side decides how it
  /// changes the test.
  /// </summary>
  public bool IsPointWithinExtents(double dx, double dy) {
    return DxfNativeMethods.NativeDxfExtents_IsPointWithinExtents__SWIG_0(swigCPtr, dx, dy);
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc) {
    return DxfNativeMethods.NativeDxfExtents_IsPointWithinExtents__SWIG_1(swigCPtr, NativeDxfLocation.getCPtr(loc));
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc, double dFudgeFactor) {
    return DxfNativeMethods.NativeDxfExtents_IsPointWithinExtents__SWIG_2(swigCPtr, NativeDxfLocation.getCPtr(loc), dFudgeFactor);
  }

  public bool IsPointWithinExtents(NativeDxfLocation loc, double x, double y) {
    return DxfNativeMethods.NativeDxfExtents_IsPointWithinExtents__SWIG_3(swigCPtr, NativeDxfLocation.getCPtr(loc), x, y);
  }

  public bool IsEmpty() {
    return DxfNativeMethods.NativeDxfExtents_IsEmpty(swigCPtr);
  }
}

}
