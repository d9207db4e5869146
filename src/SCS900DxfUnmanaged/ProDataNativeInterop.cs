/*
 * Wraps native objects behind managed classes that each hold a raw handle and a flag saying
 * whether the wrapper owns that native object. Every member forwards the handle to a matching
 * DxfNativeMethods call, and Dispose deletes the native object only when the wrapper owns it.
 * Native objects handed back by other calls, such as a parent transform or an iterated entity, are
 * wrapped without ownership, so disposing those wrappers frees nothing native. A disposed or null
 * wrapper keeps working as an object, but from then on it passes IntPtr.Zero to every native call.
 */
using System;

namespace SCS900DxfUnmanaged
{
using System;

public class NativeDxfTransform : IDisposable {
  /// <summary>
  /// Native handle; IntPtr.Zero marks a null wrapper or one that has been disposed.
  /// </summary>
  private IntPtr swigCPtr;
  /// <summary>
  /// When true, Dispose must delete the native object; protected so derived classes can read or
  /// clear it.
  /// </summary>
  protected bool swigCMemOwn;

  public bool IsNullPointer() {
    return swigCPtr == IntPtr.Zero;
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  /// <summary>
  /// After this call, Dispose only clears the handle and does not delete; use it when native code
  /// takes over the object, otherwise it would be deleted twice.
  /// </summary>
  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  /// <summary>
  /// Gives a zero handle with no ownership, so IsNullPointer returns true and Dispose makes no
  /// native call.
  /// </summary>
  public static NativeDxfTransform CreateNullPointer() {
    return new NativeDxfTransform(IntPtr.Zero, false);
  }

  public NativeDxfTransform(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  /// <summary>
  /// A null wrapper maps to IntPtr.Zero, which lets callers pass null into methods that take
  /// another wrapper.
  /// </summary>
  public static IntPtr getCPtr(NativeDxfTransform obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// The finalizer runs Dispose if the caller never did; the ownership check keeps it from deleting
  /// borrowed objects.
  /// </summary>
  ~NativeDxfTransform() {
    Dispose();
  }

  /// <summary>
  /// The flag is cleared before the delete and the handle is zeroed after it, so a second Dispose
  /// makes no native call; SuppressFinalize runs even when the handle was already zero.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfTransform(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Creates a fresh native object and takes ownership of it.
  /// </summary>
  public NativeDxfTransform() : this(DxfNativeMethods.new_NativeDxfTransform(), true) {
  }

  /// <summary>
  /// Each getter writes its result through an out parameter and returns nothing.
  /// </summary>
  public void GetScaleX(out double dScaleX) {
    DxfNativeMethods.NativeDxfTransform_GetScaleX(swigCPtr, out dScaleX);
  }

  public void GetScaleY(out double dScaleY) {
    DxfNativeMethods.NativeDxfTransform_GetScaleY(swigCPtr, out dScaleY);
  }

  public void GetScaleZ(out double dScaleZ) {
    DxfNativeMethods.NativeDxfTransform_GetScaleZ(swigCPtr, out dScaleZ);
  }

  public void GetOffsetX(out double dOffsetX) {
    DxfNativeMethods.NativeDxfTransform_GetOffsetX(swigCPtr, out dOffsetX);
  }

  public void GetOffsetY(out double dOffsetY) {
    DxfNativeMethods.NativeDxfTransform_GetOffsetY(swigCPtr, out dOffsetY);
  }

  public void GetOffsetZ(out double dOffsetZ) {
    DxfNativeMethods.NativeDxfTransform_GetOffsetZ(swigCPtr, out dOffsetZ);
  }

  public void GetAngle(out double dAngle) {
    DxfNativeMethods.NativeDxfTransform_GetAngle(swigCPtr, out dAngle);
  }

  /// <summary>
  /// A zero handle from native code becomes null; any other handle is wrapped without ownership, so
  /// disposing the result leaves the parent native object alive.
  /// </summary>
  public NativeDxfTransform GetParentTransform() {
    IntPtr cPtr = DxfNativeMethods.NativeDxfTransform_GetParentTransform(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfTransform(cPtr, false);
  }

  public bool HasParentTransform() {
    return DxfNativeMethods.NativeDxfTransform_HasParentTransform(swigCPtr);
  }

}

}
namespace SCS900DxfUnmanaged
{

using System;

/// <summary>
/// Same handle and ownership scheme as the transform wrapper, for a native point with two integer
/// coordinates.
/// </summary>
public class NativeWindowPoint : IDisposable {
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

  public static NativeWindowPoint CreateNullPointer() {
    return new NativeWindowPoint(IntPtr.Zero, false);
  }

  public NativeWindowPoint(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeWindowPoint obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  ~NativeWindowPoint() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeWindowPoint(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  public NativeWindowPoint() : this(DxfNativeMethods.new_NativeWindowPoint(), true) {
  }

  /// <summary>
  /// No value is cached: every get and set crosses into native code with the current handle.
  /// </summary>
  public int x {
    set {
      DxfNativeMethods.NativeWindowPoint_x_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowPoint_x_get(swigCPtr);
    } 
  }

  public int y {
    set {
      DxfNativeMethods.NativeWindowPoint_y_set(swigCPtr, value);
    } 
    get {
      return DxfNativeMethods.NativeWindowPoint_y_get(swigCPtr);
    } 
  }

}

}
namespace SCS900DxfUnmanaged
{

using System;

public class NativeRoadShape : IDisposable {
  private IntPtr swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// Passed to native code as an int, so left_side_of_template is sent as 0 and
  /// right_side_of_template as 1.
  /// </summary>
  public enum eSideOfTemplate {
    left_side_of_template,
    right_side_of_template
  };

  public bool IsNullPointer() {
    return swigCPtr == IntPtr.Zero;
  }

  public bool IsPointerOwner() {
    return swigCMemOwn;
  }

  public void GiveUpPointerOwnership() {
    swigCMemOwn = false;
  }

  public static NativeRoadShape CreateNullPointer() {
    return new NativeRoadShape(IntPtr.Zero, false);
  }

  public NativeRoadShape(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeRoadShape obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  /// <summary>
  /// Produces a null, non-owning wrapper for derived classes to start from.
  /// </summary>
  protected NativeRoadShape() : this(IntPtr.Zero, false) {
  }

  ~NativeRoadShape() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeRoadShape(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// The enum is cast to int here, while InsertIntoTemplate takes the side as a plain int.
  /// </summary>
  public NativeRoadShape(int roadIndex, NativeRoadShape.eSideOfTemplate sideOftemplate, int use) : this(DxfNativeMethods.new_NativeRoadShape(roadIndex, (int)sideOftemplate, use), true) {
  }

  /// <summary>
  /// A null fromShape is sent to native code as IntPtr.Zero through getCPtr.
  /// </summary>
  public void CopyPolySeg(NativeRoadShape fromShape) {
    DxfNativeMethods.NativeRoadShape_CopyPolySeg(swigCPtr, NativeRoadShape.getCPtr(fromShape));
  }

  public void RollBack() {
    DxfNativeMethods.NativeRoadShape_RollBack(swigCPtr);
  }

  /// <summary>
  /// The handle and ownership flag are left unchanged, so a later Dispose on an owning wrapper
  /// still calls the native delete.
  /// </summary>
  public void DeleteMe() {
    DxfNativeMethods.NativeRoadShape_DeleteMe(swigCPtr);
  }

  public int CreateNewSCS900Shape(int templateIndex) {
    return DxfNativeMethods.NativeRoadShape_CreateNewSCS900Shape(swigCPtr, templateIndex);
  }

  public bool GetShapeFromTemplate(int templateNdx) {
    return DxfNativeMethods.NativeRoadShape_GetShapeFromTemplate(swigCPtr, templateNdx);
  }

  public void TemplateIndex(int index) {
    DxfNativeMethods.NativeRoadShape_TemplateIndex(swigCPtr, index);
  }

  public void EditSlope(double slope) {
    DxfNativeMethods.NativeRoadShape_EditSlope(swigCPtr, slope);
  }

  public double GetSlope() {
    return DxfNativeMethods.NativeRoadShape_GetSlope(swigCPtr);
  }

  public bool InsertNodeIntoShape(int nIndex, double x, double y, string szName) {
    return DxfNativeMethods.NativeRoadShape_InsertNodeIntoShape(swigCPtr, nIndex, x, y, szName);
  }

  public bool DeleteSegment(int nIndex) {
    return DxfNativeMethods.NativeRoadShape_DeleteSegment(swigCPtr, nIndex);
  }

  public void CopyForExport(NativeRoadShape shapeToCopy, int templateIndex) {
    DxfNativeMethods.NativeRoadShape_CopyForExport(swigCPtr, NativeRoadShape.getCPtr(shapeToCopy), templateIndex);
  }

  public int GetShapeIndexFromTemplate() {
    return DxfNativeMethods.NativeRoadShape_GetShapeIndexFromTemplate(swigCPtr);
  }

  /// <summary>
  /// The side is a raw int here; the values line up with eSideOfTemplate only if callers pass 0 or
  /// 1.
  /// </summary>
  public bool InsertIntoTemplate(int roadIndex, int templateIndex, int side, int shapeIndex) {
    return DxfNativeMethods.NativeRoadShape_InsertIntoTemplate(swigCPtr, roadIndex, templateIndex, side, shapeIndex);
  }

  public int GetNodeIndex(double x, double y) {
    return DxfNativeMethods.NativeRoadShape_GetNodeIndex(swigCPtr, x, y);
  }

  public int GetNodeCount() {
    return DxfNativeMethods.NativeRoadShape_GetNodeCount(swigCPtr);
  }

}

}
namespace SCS900DxfUnmanaged
{

using System;

/// <summary>
/// Walks line entities of a native DXF file and hands each one back as a borrowed entity wrapper.
/// </summary>
public class NativeDxfLineIterator : IDisposable {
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

  public static NativeDxfLineIterator CreateNullPointer() {
    return new NativeDxfLineIterator(IntPtr.Zero, false);
  }

  public NativeDxfLineIterator(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = cPtr;
  }

  public static IntPtr getCPtr(NativeDxfLineIterator obj) {
    return (obj == null) ? IntPtr.Zero : obj.swigCPtr;
  }

  protected NativeDxfLineIterator() : this(IntPtr.Zero, false) {
  }

  ~NativeDxfLineIterator() {
    Dispose();
  }

  public virtual void Dispose() {
    if(swigCPtr != IntPtr.Zero) {
      if(swigCMemOwn) {
        swigCMemOwn = false;
        DxfNativeMethods.delete_NativeDxfLineIterator(swigCPtr);
      }
      swigCPtr = IntPtr.Zero;
    }
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// This form limits the walk to a search radius around x, y; a null file is passed as
  /// IntPtr.Zero.
  /// </summary>
  public NativeDxfLineIterator(NativeDxfFile ptDxfFile, double x, double y, double dSearchRadius, bool visibleOnly) : this(DxfNativeMethods.new_NativeDxfLineIterator__SWIG_0(NativeDxfFile.getCPtr(ptDxfFile), x, y, dSearchRadius, visibleOnly), true) {
  }

  /// <summary>
  /// This form takes no position or radius; the visibleOnly flag is still forwarded.
  /// </summary>
  public NativeDxfLineIterator(NativeDxfFile ptDxfFile, bool visibleOnly) : this(DxfNativeMethods.new_NativeDxfLineIterator__SWIG_1(NativeDxfFile.getCPtr(ptDxfFile), visibleOnly), true) {
  }

  public void StartIterate() {
    DxfNativeMethods.NativeDxfLineIterator_StartIterate(swigCPtr);
  }

  /// <summary>
  /// A zero handle from native code comes back as null, the only end signal this wrapper gives;
  /// other entities are wrapped without ownership, so disposing them frees nothing native.
  /// </summary>
  public NativeDxfEntity Iterate() {
    IntPtr cPtr = DxfNativeMethods.NativeDxfLineIterator_Iterate(swigCPtr);
    return (cPtr == IntPtr.Zero) ? null : new NativeDxfEntity(cPtr, false);
  }

}

}
