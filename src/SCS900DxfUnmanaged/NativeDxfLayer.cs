/*
 * Wraps a native layer object that stands alone, outside the entity hierarchy, so it manages its
 * own pointer and ownership flag. Name, entity count, colour and the frozen flag pass straight
 * through to native calls on the stored pointer. GiveUpPointerOwnership clears the flag, so
 * Dispose then only forgets the pointer and no longer deletes it. This suits a layer whose native
 * memory is freed elsewhere.
 */
using System;
using System.Runtime.InteropServices;

namespace SCS900DxfUnmanaged {

public class NativeDxfLayer : IDisposable {
	private IntPtr swigCPtr;
	/// <summary>
	/// Protected so subclasses can read or change ownership when they dispose.
	/// </summary>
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

  public static NativeDxfLayer CreateNullPointer() {
    return new NativeDxfLayer(IntPtr.Zero, false);
  }

	public NativeDxfLayer(IntPtr cPtr, bool cMemoryOwn) {
		swigCMemOwn = cMemoryOwn;
		swigCPtr = cPtr;
	}

	public static IntPtr getCPtr(NativeDxfLayer obj) {
		return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
	}

	~NativeDxfLayer() {
		Dispose();
	}

	/// <summary>
	/// Virtual so a subclass can extend cleanup. The pointer is zeroed even when the wrapper is not
	/// the owner, which makes later calls see IsNullPointer as true.
	/// </summary>
	public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfLayer(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Allocates a native layer that this wrapper owns.
	/// </summary>
	public NativeDxfLayer() : this(DxfNativeMethods.new_NativeDxfLayer(), true) {
	}

	public string LayerName() {
		return Marshal.PtrToStringUni(DxfNativeMethods.NativeDxfLayer_LayerName(swigCPtr));
	}

	public int GetEntityCount() {
		return DxfNativeMethods.NativeDxfLayer_GetEntityCount(swigCPtr);
	}

	public int GetLayerColor() {
		return DxfNativeMethods.NativeDxfLayer_GetLayerColor(swigCPtr);
	}

	public void SetLayerColor(int iColor) {
		DxfNativeMethods.NativeDxfLayer_SetLayerColor(swigCPtr, iColor);
	}

	public bool m_bFrozen {
		set {
			DxfNativeMethods.NativeDxfLayer_m_bFrozen_set(swigCPtr, value);
		} 
		get {
			return DxfNativeMethods.NativeDxfLayer_m_bFrozen_get(swigCPtr);
		} 
	}

}

}
