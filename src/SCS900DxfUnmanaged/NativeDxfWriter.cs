/*
 * Wraps a native DXF writer through a raw pointer. The public constructor passes the
 * NativeDxfFile's pointer, the target file name, and the binary and X-northing flags to native
 * creation. WriteToFile then returns the native int result. The writer owns its own native object,
 * and the NativeDxfFile wrapper's ownership flag is left unchanged.
 */
using System;

namespace SCS900DxfUnmanaged {

public class NativeDxfWriter : IDisposable {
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

  public static NativeDxfWriter CreateNullPointer() {
    return new NativeDxfWriter(IntPtr.Zero, false);
  }

  public NativeDxfWriter(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfWriter obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// Zero pointer, not owned, for derived classes; Dispose on it calls no native delete.
  /// </summary>
  protected NativeDxfWriter() : this(IntPtr.Zero, false) {
  }

  ~NativeDxfWriter() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfWriter(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeDxfWriter(NativeDxfFile dxfFile, string fileName, bool bBinary, bool bIsXNorthing) : this(DxfNativeMethods.new_NativeDxfWriter(NativeDxfFile.getCPtr(dxfFile), fileName, bBinary, bIsXNorthing), true) {
  }

  public int WriteToFile() {
    return DxfNativeMethods.NativeDxfWriter_WriteToFile(swigCPtr);
  }

}

}
