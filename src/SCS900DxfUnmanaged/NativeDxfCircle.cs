/*
 * Wraps a native circle entity. It keeps its own pointer beside the upcast one held by the base,
 * and it frees the native object on Dispose only while it owns it. The centre is set in OCS terms
 * but read back in WCS terms. The radius is read through an out parameter, and the name is
 * marshalled as a UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;

namespace SCS900DxfUnmanaged {

public class NativeDxfCircle : NativeDxfEntity {
	private IntPtr swigCPtr;

  public bool IsNullPointer() {
    return swigCPtr == IntPtr.Zero;
  }

  public static NativeDxfCircle CreateNullPointer() {
    return new NativeDxfCircle(IntPtr.Zero, false);
  }

	/// <summary>
	/// The unconverted pointer stays here for circle calls, and the upcast pointer goes to the
	/// base.
	/// </summary>
	public NativeDxfCircle(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.NativeDxfCircle_SWIGUpcast(cPtr), cMemoryOwn) {
		swigCPtr = cPtr;
	}

	public static IntPtr getCPtr(NativeDxfCircle obj) {
		return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
	}

	~NativeDxfCircle() {
		Dispose();
	}

  public override void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfCircle(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
    base.Dispose();
  }

	public NativeDxfCircle() : this(DxfNativeMethods.new_NativeDxfCircle(), true) {
	}

	public NativeDxfLocation GetWcsCenter() {
		// Unlike the face corners, the returned location is owned by its wrapper, so disposing or
		// finalizing that wrapper deletes the native location.
		return new NativeDxfLocation(DxfNativeMethods.NativeDxfCircle_GetWcsCenter(swigCPtr), true);
	}

	public void SetOcsCenter(NativeDxfLocation center) {
		DxfNativeMethods.NativeDxfCircle_SetOcsCenter(swigCPtr, NativeDxfLocation.getCPtr(center));
	}

	public void SetRadius(double dRadius) {
		DxfNativeMethods.NativeDxfCircle_SetRadius(swigCPtr, dRadius);
	}

	public string GetName() {
		// Marshal.PtrToStringUni yields null if the native call returns a zero pointer.
		return Marshal.PtrToStringUni(DxfNativeMethods.NativeDxfCircle_GetName(swigCPtr));
	}

	public void GetRadius(out double dRadius) {
		DxfNativeMethods.NativeDxfCircle_GetRadius(swigCPtr, out dRadius);
	}

}

}
