/*
 * Wraps a native DXF reader through a raw pointer. ReadDXF passes a file name and the
 * NativeDxfFile's pointer to the native reader and returns its unsigned result unchanged. The bool
 * constructor creates and owns the native reader.
 */
using System;

namespace SCS900DxfUnmanaged {

public class NativeDxfReader : IDisposable {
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

  public static NativeDxfReader CreateNullPointer() {
    return new NativeDxfReader(IntPtr.Zero, false);
  }

  public NativeDxfReader(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfReader obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// Protected and non-owning over a zero pointer, so a derived class starts with no native object
  /// and Dispose deletes nothing.
  /// </summary>
  protected NativeDxfReader() : this(IntPtr.Zero, false) {
  }

  ~NativeDxfReader() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfReader(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeDxfReader(bool bIsXNorthing) : this(DxfNativeMethods.new_NativeDxfReader(bIsXNorthing), true) {
  }

  /// <summary>
  /// A null dxfFile is passed as IntPtr.Zero.
  /// </summary>
  public uint ReadDXF(string fileName, NativeDxfFile dxfFile) {
    return DxfNativeMethods.NativeDxfReader_ReadDXF(swigCPtr, fileName, NativeDxfFile.getCPtr(dxfFile));
  }

  public void IgnoreAttributes() {
    DxfNativeMethods.NativeDxfReader_IgnoreAttributes(swigCPtr);
  }

}

}
