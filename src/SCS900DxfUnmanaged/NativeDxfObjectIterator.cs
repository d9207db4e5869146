/*
 * Walks the entities of a native DXF file through a native iterator created from that file and a
 * visible-only flag. StartIterate and Iterate forward to native calls. Iterate turns a zero
 * pointer into null, which gives a caller's loop its stopping value. Each returned entity wrapper
 * does not own its native entity, so disposing it never deletes the entity. The iterator itself
 * follows the same flag-guarded delete-then-clear Dispose as the other wrappers.
 */
using System;

namespace SCS900DxfUnmanaged {
public class NativeDxfObjectIterator : IDisposable {
	private IntPtr swigCPtr;
	protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return swigCPtr == IntPtr.Zero;
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeDxfObjectIterator CreateNullPointer() {
    return new NativeDxfObjectIterator(IntPtr.Zero, false);
  }

	public NativeDxfObjectIterator(IntPtr cPtr, bool cMemoryOwn) {
		swigCMemOwn = cMemoryOwn;
		swigCPtr = cPtr;
	}

	public static IntPtr getCPtr(NativeDxfObjectIterator obj) {
		return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
	}

  /// <summary>
  /// Lets subclasses start from an empty, non-owning wrapper, so Dispose does nothing until a
  /// pointer is set.
  /// </summary>
  protected NativeDxfObjectIterator() : this (IntPtr.Zero, false) {}

	~NativeDxfObjectIterator() {
		Dispose();
	}

	public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfObjectIterator(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Passing a null file sends a zero pointer to native code, because getCPtr maps null to
	/// IntPtr.Zero.
	/// </summary>
	public NativeDxfObjectIterator(NativeDxfFile dxfFile, bool visibleOnly) : this(DxfNativeMethods.new_NativeDxfObjectIterator(NativeDxfFile.getCPtr(dxfFile), visibleOnly), true) {
	}

	public void StartIterate() {
		DxfNativeMethods.NativeDxfObjectIterator_StartIterate(swigCPtr);
	}

	public NativeDxfEntity Iterate() {
	IntPtr cPtr = DxfNativeMethods.NativeDxfObjectIterator_Iterate(swigCPtr);
    // The base entity type is used here, so no subtype-specific access is available without
    // further conversion.
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfEntity(cPtr, false);
	}

}

}
