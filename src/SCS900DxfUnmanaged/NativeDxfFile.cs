/*
 * Wraps a native DXF file object behind an IntPtr handle and passes each operation to
 * DxfNativeMethods with that handle. The wrapper records whether it owns the native memory.
 * Dispose, whether called directly or by the finalizer, deletes the native object only when it is
 * owned, then clears the handle so later calls do nothing. Returned layers are non-owning
 * wrappers, and AddEntity hands the entity's ownership to the file before passing it on.
 */
using System;
using System.Text;

namespace SCS900DxfUnmanaged {
  public class NativeDxfFile : IDisposable {
    private IntPtr swigCPtr;
    protected bool swigCMemOwn;

        #region Ignored code for ImportManager
        public bool IsNullPointer()
        {
            return swigCPtr == IntPtr.Zero;
        }

        public bool IsPointerOwner()
        {
            return swigCMemOwn;
        }

        /// <summary>
        /// Once this flag is cleared, Dispose drops the handle without deleting the native object,
        /// leaving deletion to whichever side now owns it.
        /// </summary>
        public void GiveUpPointerOwnership()
        {
            swigCMemOwn = false;
        }

        /// <summary>
        /// The resulting wrapper has a zero handle and no ownership, so IsNullPointer returns true
        /// and Dispose does nothing.
        /// </summary>
        public static NativeDxfFile CreateNullPointer()
        {
            return new NativeDxfFile(IntPtr.Zero, false);
        }
        #endregion
        public NativeDxfFile(IntPtr cPtr, bool cMemoryOwn) {
            swigCMemOwn = cMemoryOwn;
            swigCPtr = cPtr;
        }

    /// <summary>
    /// Returns a zero handle for a null wrapper, so callers can pass null straight through to
    /// native calls.
    /// </summary>
    public static IntPtr getCPtr(NativeDxfFile obj) {
      return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
    }

    ~NativeDxfFile() {
      Dispose();
    }

    public virtual void Dispose() {
      if(swigCPtr != IntPtr.Zero) {
        if(swigCMemOwn) {
          // The flag is cleared before the delete call so the native object is deleted at most
          // once.
          swigCMemOwn = false;
          DxfNativeMethods.delete_NativeDxfFile(swigCPtr);
        }
        swigCPtr = IntPtr.Zero;
      }
      // After disposal there is nothing left for the finalizer to do, so it is skipped.
      GC.SuppressFinalize(this);
    }

    public NativeDxfFile() : this(DxfNativeMethods.new_NativeDxfFile(), true) {
    }

    public NativeDxfExtents GetExtents(bool bVisibleOnly) {
      // The extents wrapper is created as owner, so disposing it frees the native extents.
      return new NativeDxfExtents(DxfNativeMethods.NativeDxfFile_GetExtents(swigCPtr, bVisibleOnly), true);
    }

    public void SetEmptyExtents() {
      DxfNativeMethods.NativeDxfFile_SetEmptyExtents(swigCPtr);
    }

    public void StripStakeoutPoints() {
      DxfNativeMethods.NativeDxfFile_StripStakeoutPoints(swigCPtr);
    }

    public NativeDxfLayer AddLayer(string layerName) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_AddLayer(swigCPtr, layerName);
      // The layer is wrapped without ownership, so disposing the wrapper leaves the native layer
      // in place; a zero handle becomes null.
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public NativeDxfLayer GetLayer(string layerName) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_GetLayer(swigCPtr, layerName);
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public bool GetDxfPointBlock(NativeDxfEntity dxfEntity, StringBuilder name, StringBuilder desc, NativeDxfLocation location) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfPointBlock(swigCPtr, NativeDxfEntity.getCPtr(dxfEntity), name, desc, NativeDxfLocation.getCPtr(location));
      return ret;
    }

    public bool GetDxfArcBlock(NativeDxfEntity dxfEntity, StringBuilder name) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfArcBlock(swigCPtr, NativeDxfEntity.getCPtr(dxfEntity), name);
      return ret;
    }

    public bool GetDxfCircleBlock(NativeDxfEntity dxfEntity, StringBuilder name) {
      bool ret = DxfNativeMethods.NativeDxfFile_GetDxfCircleBlock(swigCPtr, NativeDxfEntity.getCPtr(dxfEntity), name);
      return ret;
    }

    public bool ConvertSurfaceDxfToTTM(string ttmFileName) {
      return DxfNativeMethods.NativeDxfFile_ConvertSurfaceDxfToTTM(swigCPtr, ttmFileName);
    }

    public void SetDocUnit(int iDocUnit) {
      DxfNativeMethods.NativeDxfFile_SetDocUnit(swigCPtr, iDocUnit);
    }

    public int GetLayerCount() {
      return DxfNativeMethods.NativeDxfFile_GetLayerCount(swigCPtr);
    }

    public NativeDxfLayer GetLayer(int iIndex) {
      IntPtr cPtr = DxfNativeMethods.NativeDxfFile_GetLayer__SWIG_0(swigCPtr, iIndex);
      return (cPtr == IntPtr.Zero) ? null : new NativeDxfLayer(cPtr, false);
    }

    public void AddEntity(NativeDxfEntity GIVEUPPOINTER) {
      // Ownership is given up first so that disposing the entity wrapper does not delete an object
      // the file now holds.
      GIVEUPPOINTER.GiveUpPointerOwnership();
      DxfNativeMethods.NativeDxfFile_AddEntity(swigCPtr, NativeDxfEntity.getCPtr(GIVEUPPOINTER));
    }

  }

}
