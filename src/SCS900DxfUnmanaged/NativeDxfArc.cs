/*
 * Wraps a native DXF arc object behind a handle and forwards each getter and setter to
 * DxfNativeMethods with that handle. The base entity receives an upcast form of the same handle,
 * so both layers refer to one native object. Dispose frees the native arc only when the ownership
 * flag given at construction is set, and then zeroes the handle.
 */
using System;

namespace SCS900DxfUnmanaged {
  public class NativeDxfArc : NativeDxfEntity {
	private IntPtr swigCPtr;

	public bool IsNullPointer() {
		return swigCPtr == IntPtr.Zero;
	}

	public static NativeDxfArc CreateNullPointer() {
		return new NativeDxfArc(IntPtr.Zero, false);
	}

	/// <summary>
	/// The base gets the upcast pointer, while this class keeps the raw pointer for the
	/// arc-specific calls.
	/// </summary>
	public NativeDxfArc(IntPtr cPtr, bool cMemoryOwn)
: base(DxfNativeMethods.NativeDxfArc_SWIGUpcast(cPtr), cMemoryOwn) {
		swigCPtr = cPtr;
	}

	public static IntPtr getCPtr(NativeDxfArc obj) {
		return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
	}

  ~NativeDxfArc() {
    Dispose();
  }

  /// <summary>
  /// Clearing the ownership flag before deleting, and zeroing the handle afterwards, make a repeat
  /// call, such as from the finalizer, skip the delete.
  /// </summary>
  public override void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if (swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfArc(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    System.GC.SuppressFinalize(this);
    base.Dispose();
  }

  public NativeDxfArc() : this(DxfNativeMethods.new_NativeDxfArc(), true) {
  }

  /// <summary>
  /// Each getter passes true, so every returned location owns its native memory.
  /// </summary>
  public NativeDxfLocation GetWcsCenter() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfArc_GetWcsCenter(swigCPtr), true);
  }

  public NativeDxfLocation GetWcsStartLocation() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfArc_GetWcsStartLocation(swigCPtr), true);
  }

  public NativeDxfLocation GetWcsEndLocation() {
    return new NativeDxfLocation(DxfNativeMethods.NativeDxfArc_GetWcsEndLocation(swigCPtr), true);
  }

  public void SetOcsCenter(NativeDxfLocation center) {
    DxfNativeMethods.NativeDxfArc_SetOcsCenter(swigCPtr, NativeDxfLocation.getCPtr(center));
  }

  public void SetRadius(double dRadius) {
    DxfNativeMethods.NativeDxfArc_SetRadius(swigCPtr, dRadius);
  }

  public void SetStartAngle(double dAngle) {
    DxfNativeMethods.NativeDxfArc_SetStartAngle(swigCPtr, dAngle);
  }

  public void SetEndAngle(double dAngle) {
    DxfNativeMethods.NativeDxfArc_SetEndAngle(swigCPtr, dAngle);
  }

  public string GetName() {
    // The returned native pointer is read as a UTF-16 string.
    string sName = System.Runtime.InteropServices.Marshal.PtrToStringUni(DxfNativeMethods.NativeDxfArc_GetName(swigCPtr));
    return sName;
  }

  /// <summary>
  /// The value comes back through the out parameter that the native call fills.
  /// </summary>
  public void GetStartAngle(out double dStartAngle) {
    DxfNativeMethods.NativeDxfArc_GetStartAngle(swigCPtr, out dStartAngle);
  }

  public void GetRadius(out double dRadius) {
    DxfNativeMethods.NativeDxfArc_GetRadius(swigCPtr, out dRadius);
  }

  public void GetEndAngle(out double dEndAngle) {
    DxfNativeMethods.NativeDxfArc_GetEndAngle(swigCPtr, out dEndAngle);
  }

}
}
