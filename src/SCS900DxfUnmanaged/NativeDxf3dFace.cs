/*
 * Wraps a native 3D face entity through a raw pointer, alongside the converted pointer that the
 * base entity keeps. A new face is either allocated natively and owned by this wrapper, or an
 * existing pointer is wrapped with a given ownership flag. The three corner properties read and
 * write native location members. Getters return non-owning wrappers, so disposing a returned
 * corner never deletes it. Dispose deletes the native face only while the inherited ownership flag
 * is set, then clears the pointer and lets the base release its part.
 */
using System;

namespace SCS900DxfUnmanaged {
public class NativeDxf3dFace : NativeDxfEntity {
	private IntPtr swigCPtr;

  public bool IsNullPointer() {
    return swigCPtr == IntPtr.Zero;
  }

  public static NativeDxf3dFace CreateNullPointer() {
    return new NativeDxf3dFace(IntPtr.Zero, false);
  }

	/// <summary>
	/// The base receives the pointer after NativeDxf3dFace_SWIGUpcast, while this class keeps the
	/// unconverted one for face-specific calls.
	/// </summary>
	public NativeDxf3dFace(IntPtr cPtr, bool cMemoryOwn) : base(DxfNativeMethods.NativeDxf3dFace_SWIGUpcast(cPtr), cMemoryOwn) {
		swigCPtr = cPtr;
	}

	public static IntPtr getCPtr(NativeDxf3dFace obj) {
		return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
	}

	~NativeDxf3dFace() {
		Dispose();
	}

  /// <summary>
  /// Repeat calls are harmless because the pointer is zeroed after the first call, and the flag is
  /// cleared before the delete. A later finalizer run therefore cannot delete the face twice.
  /// </summary>
  public override void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxf3dFace(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
    base.Dispose();
  }

	/// <summary>
	/// The wrapper owns the new native face, so Dispose or the finalizer deletes it.
	/// </summary>
	public NativeDxf3dFace() : this(DxfNativeMethods.new_NativeDxf3dFace(), true) {
	}

	public NativeDxfLocation Corner1 {
		set {
			// Assigning null sends a zero pointer, since getCPtr maps null to IntPtr.Zero.
			DxfNativeMethods.NativeDxf3dFace_m_loc1_set(swigCPtr, NativeDxfLocation.getCPtr(value));
		} 
    get {
      IntPtr cPtr = DxfNativeMethods.NativeDxf3dFace_m_loc1_get(swigCPtr);
    // A zero pointer from native code becomes null rather than a wrapper around nothing.
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfLocation(cPtr, false);
		} 
	}

	public NativeDxfLocation Corner2 {
		set {
			DxfNativeMethods.NativeDxf3dFace_m_loc2_set(swigCPtr, NativeDxfLocation.getCPtr(value));
		} 
    get {
      IntPtr cPtr = DxfNativeMethods.NativeDxf3dFace_m_loc2_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfLocation(cPtr, false);
		} 
	}

	public NativeDxfLocation Corner3 {
		set {
			DxfNativeMethods.NativeDxf3dFace_m_loc3_set(swigCPtr, NativeDxfLocation.getCPtr(value));
		} 
    get {
      IntPtr cPtr = DxfNativeMethods.NativeDxf3dFace_m_loc3_get(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfLocation(cPtr, false);
		} 
	}

}

}
