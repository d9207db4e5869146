/*
 * Static entry points for the native DXF library: heap setup and teardown, saving a profile file,
 * and converting native polylines, arcs and circles into managed shapes. The conversions share an
 * optional cache keyed by native pointer. While caching is on, repeated calls for one entity
 * return the same shape object.
 */
namespace SCS900DxfUnmanaged {
using System;

public class SCS900DxfUnmanagedLib {
  public static void InitializeDxfHeaps() {
    DxfNativeMethods.InitializeDxfHeaps();
  }

  public static void DestroyDxfHeaps() {
    DxfNativeMethods.DestroyDxfHeaps();
  }

  public static bool SaveProToFile(string projectPath, string designName, string proFileName, string roadName) {
    return DxfNativeMethods.SaveProToFile(projectPath, designName, proFileName, roadName);
  }

  public static void EnableCache(bool bCacheEnabled)
  {
     cacheEnabled = bCacheEnabled;
     // Every toggle empties the cache, so shapes built before the switch are never returned
     // afterwards.
     lineCache.Clear();
  }

 public static Brimeto.SCS900.Framework.Data.SCS900Polyline ConvertLine(NativeDxfPLine nativePline, double dDxfUnitToMeterRatio)
 {
   // A polyline with no vertices returns null before the cache is read or filled.
   if (nativePline.GetVertexCount() < 1)
     return null;

   IntPtr  cPtr = NativeDxfPLine.getCPtr(nativePline);
   if (cacheEnabled)
   {
     // The key is only the pointer, so a shape cached with one unit ratio is returned even when a
     // different ratio is passed.
     if (lineCache.ContainsKey(cPtr))
       return lineCache[cPtr];
   }

   DxfGeometryBase polyline = new PolylineShape(nativePline, dDxfUnitToMeterRatio);

   // GetColorIndex already replaces the ByLayer code with the layer's colour.
   polyline.SetColorIndex(nativePline.GetColorIndex());

   if (cacheEnabled)
     lineCache[cPtr] = polyline;

   return polyline;
 }

 public static Brimeto.SCS900.Framework.Data.SCS900Polyline ConvertLine(NativeDxfArc nativeArc, double dDxfUnitToMeterRatio)
 {
   IntPtr  cPtr = NativeDxfArc.getCPtr(nativeArc);
   if (cacheEnabled)
   {
     if (lineCache.ContainsKey(cPtr))
       return lineCache[cPtr];
   }

   DxfGeometryBase arc = new ArcShape(nativeArc, dDxfUnitToMeterRatio);


   arc.SetColorIndex(nativeArc.GetColorIndex());

   if (cacheEnabled)
     lineCache[cPtr] = arc;

   return arc;
 }

 public static Brimeto.SCS900.Framework.Data.SCS900Polyline ConvertLine(NativeDxfCircle nativeCircle, double dDxfUnitToMeterRatio)
 {
   IntPtr  cPtr = NativeDxfCircle.getCPtr(nativeCircle);
   if (cacheEnabled)
   {
     if (lineCache.ContainsKey(cPtr))
       return lineCache[cPtr];
   }

   DxfGeometryBase circle = new CircleShape(nativeCircle, dDxfUnitToMeterRatio);

   circle.SetColorIndex(nativeCircle.GetColorIndex());

   if (cacheEnabled)
     lineCache[cPtr] = circle;

   return circle;
 }

 private static bool cacheEnabled = false;

 private static System.Collections.Generic.Dictionary<IntPtr, DxfGeometryBase> lineCache = new System.Collections.Generic.Dictionary<IntPtr, DxfGeometryBase>();
}
}
