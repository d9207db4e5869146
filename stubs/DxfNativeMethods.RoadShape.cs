// DxfNativeMethods, road part: stand-in for the road-template calls that the maker's native DXF library
// (SCS900DxfUnmanaged native DLL) exports for the road engine: NativeRoadShape_* (template shapes: nodes with
// offset and elevation, slopes, insertion into a road's template) and zq (SCS900DxfUnmanagedLib.SaveProToFile).
// They are not DXF work: they hand on to the road engine stand-in (P3EngVcAPI): zq to TMO_SaveProToFile; the shapes
// to the TE_* template calls in a later issue, until then they throw NotImplementedException (the delete is harmless).

using System;

internal static partial class DxfNativeMethods
{
    static Exception RoadLater(string what) => new NotImplementedException(what + ": hands on to the road engine stand-in (P3EngVcAPI), later issue");

    internal static bool zq(string projectPath, string designName, string proFileName, string roadName)
        => Brimeto.SCS900.Data.ProData.P3EngVcAPI.TMO_SaveProToFile(projectPath, designName, proFileName, roadName) == 0;

    internal static IntPtr new_NativeRoadShape(int roadIndex, int sideOfTemplate, int use) => throw RoadLater("NativeRoadShape");
    internal static void delete_NativeRoadShape(IntPtr self) { }
    internal static void NativeRoadShape_CopyPolySeg(IntPtr self, IntPtr fromShape) => throw RoadLater("NativeRoadShape.CopyPolySeg");
    internal static void NativeRoadShape_RollBack(IntPtr self) => throw RoadLater("NativeRoadShape.RollBack");
    internal static void NativeRoadShape_DeleteMe(IntPtr self) => throw RoadLater("NativeRoadShape.DeleteMe");
    internal static int NativeRoadShape_CreateNewSCS900Shape(IntPtr self, int templateIndex) => throw RoadLater("NativeRoadShape.CreateNewSCS900Shape");
    internal static bool NativeRoadShape_GetShapeFromTemplate(IntPtr self, int templateNdx) => throw RoadLater("NativeRoadShape.GetShapeFromTemplate");
    internal static void NativeRoadShape_TemplateIndex(IntPtr self, int index) => throw RoadLater("NativeRoadShape.TemplateIndex");
    internal static void NativeRoadShape_EditSlope(IntPtr self, double slope) => throw RoadLater("NativeRoadShape.EditSlope");
    internal static double NativeRoadShape_GetSlope(IntPtr self) => throw RoadLater("NativeRoadShape.GetSlope");
    internal static bool NativeRoadShape_InsertNodeIntoShape(IntPtr self, int nIndex, double x, double y, string szName) => throw RoadLater("NativeRoadShape.InsertNodeIntoShape");
    internal static bool NativeRoadShape_DeleteSegment(IntPtr self, int nIndex) => throw RoadLater("NativeRoadShape.DeleteSegment");
    internal static void NativeRoadShape_CopyForExport(IntPtr self, IntPtr shapeToCopy, int templateIndex) => throw RoadLater("NativeRoadShape.CopyForExport");
    internal static int NativeRoadShape_GetShapeIndexFromTemplate(IntPtr self) => throw RoadLater("NativeRoadShape.GetShapeIndexFromTemplate");
    internal static bool NativeRoadShape_InsertIntoTemplate(IntPtr self, int roadIndex, int templateIndex, int side, int shapeIndex) => throw RoadLater("NativeRoadShape.InsertIntoTemplate");
    internal static int NativeRoadShape_GetNodeIndex(IntPtr self, double x, double y) => throw RoadLater("NativeRoadShape.GetNodeIndex");
    internal static int NativeRoadShape_GetNodeCount(IntPtr self) => throw RoadLater("NativeRoadShape.GetNodeCount");
}
