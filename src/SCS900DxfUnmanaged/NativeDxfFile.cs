using System;
using System.Text;

namespace SCS900DxfUnmanaged {
  public class NativeDxfFile : IDisposable {
    private IntPtr ih;
    protected bool swigCMemOwn;

        #region Ignored code for ImportManager
        public bool IsNullPointer()
        {
            return ih == IntPtr.Zero;
        }

        public bool IsPointerOwner()
        {
            return swigCMemOwn;
        }

        public void GiveUpPointerOwnership()
        {
            swigCMemOwn = false;
        }

        public static NativeDxfFile CreateNullPointer()
        {
            return new NativeDxfFile(IntPtr.Zero, false);
        }
        #endregion
        public NativeDxfFile(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            ih = cPtr;
        }

    public static IntPtr getCPtr(NativeDxfFile obj) {
      return (obj == null) ? IntPtr.Zero : obj.ih;
    }

    ~NativeDxfFile() {
      Dispose();
    }

    public virtual void Dispose() {
      if(ih != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          DxfNativeMethods.delete_NativeDxfFile(ih);
        }
        ih = IntPtr.Zero;
      }
      GC.SuppressFinalize(this);
    }

    public NativeDxfFile() : this(DxfNativeMethods.new_NativeDxfFile(), true) {
    }

    public NativeDxfExtents GetExtents(bool bVisibleOnly) {
      return new NativeDxfExtents(DxfNativeMethods.NativeDxfFile_GetExtents(ih, bVisibleOnly), true);
    }

    public void SetEmptyExtents() {
      DxfNativeMethods.NativeDxfFile_SetEmptyExtents(ih);
    }

    public void StripStakeoutPoints() {
      DxfNativeMethods.NativeDxfFile_StripStakeoutPoints(ih);
    }

    public NativeDxfLayer AddLayer(string layerName) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_AddLayer(ih, layerName);
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public NativeDxfLayer GetLayer(string layerName) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_GetLayer(ih, layerName);
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public bool GetDxfPointBlock(NativeDxfEntity dxfEntity, StringBuilder name, StringBuilder desc, NativeDxfLocation location) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfPointBlock(ih, NativeDxfEntity.getCPtr(dxfEntity), name, desc, NativeDxfLocation.getCPtr(location));
      return ret;
    }

    public bool GetDxfArcBlock(NativeDxfEntity dxfEntity, StringBuilder name) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfArcBlock(ih, NativeDxfEntity.getCPtr(dxfEntity), name);
      return ret;
    }

    public bool GetDxfCircleBlock(NativeDxfEntity dxfEntity, StringBuilder name) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfCircleBlock(ih, NativeDxfEntity.getCPtr(dxfEntity), name);
      return ret;
    }

    public bool ConvertSurfaceDxfToTTM(string ttmFileName) {
      return DxfNativeMethods.NativeDxfFile_ConvertSurfaceDxfToTTM(ih, ttmFileName);
    }

    public void SetDocUnit(int iDocUnit) {
      DxfNativeMethods.NativeDxfFile_SetDocUnit(ih, iDocUnit);
    }

    public int GetLayerCount() {
      return DxfNativeMethods.NativeDxfFile_GetLayerCount(ih);
    }

    public NativeDxfLayer GetLayer(int iIndex) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_GetLayer__SWIG_0(ih, iIndex);
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public void AddEntity(NativeDxfEntity GIVEUPPOINTER) {
      GIVEUPPOINTER.GiveUpPointerOwnership();
      DxfNativeMethods.NativeDxfFile_AddEntity(ih, NativeDxfEntity.getCPtr(GIVEUPPOINTER));
    }

  }

}
