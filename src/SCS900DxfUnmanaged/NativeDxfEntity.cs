/*
 * Wraps a native DXF entity held by a raw pointer and forwards extents, view, layer and colour
 * calls to DxfNativeMethods. Each wrapper records whether it owns the native object. Derived
 * wrappers pass an upcast pointer to this base and keep their own typed pointer. This base cannot
 * free native memory itself, so derived classes release it and clear ownership before they call
 * base.Dispose.
 */
namespace SCS900DxfUnmanaged {
using System;


public class NativeDxfEntity : IDisposable {
  private IntPtr swigCPtr;
  protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return (swigCPtr == IntPtr.Zero); 
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }


  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeDxfEntity CreateNullPointer() {
    return new NativeDxfEntity(IntPtr.Zero, false);
  }

  public NativeDxfEntity(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn; 
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfEntity obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  protected NativeDxfEntity() : this(IntPtr.Zero, false) { }

 /// <summary>
 /// If this base instance owns a live pointer, Dispose drops ownership and then throws. Derived
 /// Dispose methods clear ownership first, so for them this method only zeroes the pointer.
 /// </summary>
 public virtual void Dispose() {
  if(swigCPtr != IntPtr.Zero)
  if(swigCMemOwn)
  { swigCMemOwn = false;
     throw new System.MethodAccessException("C++ destructor does not have public access");
  }
  swigCPtr  = IntPtr.Zero;
  GC.SuppressFinalize( this );
}

  public bool GetExtents( NativeDxfExtents extents, NativeDxfTransform dxfTransform ) {
    return DxfNativeMethods.NativeDxfEntity_GetExtents(swigCPtr , NativeDxfExtents.getCPtr(extents), NativeDxfTransform.getCPtr(dxfTransform));
  }

  public bool IsInView( NativeTransformer transformer, NativeDxfTransform dxfTransform ) {
    return DxfNativeMethods.NativeDxfEntity_IsInView(swigCPtr , NativeTransformer.getCPtr(transformer), NativeDxfTransform.getCPtr(dxfTransform));
  }

  public void SetLayer( NativeDxfLayer pLayer ) {
    DxfNativeMethods.NativeDxfEntity_SetLayer(swigCPtr , NativeDxfLayer.getCPtr(pLayer));
  }

  public NativeDxfLayer GetLayer() {
    IntPtr cPtr = DxfNativeMethods.NativeDxfEntity_GetLayer(swigCPtr );
    // The returned layer wrapper does not own the native layer, so disposing it leaves the layer
    // intact.
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
  }

  public int  GetRecType() {
    return DxfNativeMethods.NativeDxfEntity_GetRecType(swigCPtr );
  }

  public int GetColorIndex() {
    int l_nColorIndex = DxfNativeMethods.NativeDxfEntity_GetColorIndex(swigCPtr );
    // 256 is the DXF ByLayer colour, so in that case the colour is read from the entity's layer
    // instead.
    return l_nColorIndex != 256 ? l_nColorIndex : GetLayer().GetLayerColor();  
  }

  public void SetColor(int color) {
    DxfNativeMethods.NativeDxfEntity_SetColor(swigCPtr , color);
  }
}
}
