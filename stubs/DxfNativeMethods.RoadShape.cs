// DxfNativeMethods, road part: stand-in for the road-template calls that the maker's native DXF library
// (SCS900DxfUnmanaged native DLL) exports for the road engine: NativeRoadShape_* (template shapes: nodes with
// offset and elevation, slopes, insertion into a road's template) and SaveProToFile (of SCS900DxfUnmanagedLib).
// They are not DXF work: they hand on to the road engine stand-in (P3EngVcAPI): SaveProToFile to TMO_SaveProToFile; the shapes
// to the road's templates and their shapes (told in P3EngVcAPI.Templates.cs).
//
// A NativeRoadShape (in the handle table of DxfNativeMethods.cs) is a shape being edited for a side (0 left, 1 right)
// of the road's templates, with its use (0 plain, 1 cut, 2 fill, 3 conditional): its nodes from the hinge (x = offset
// away from the alignment, y = elevation, TM units; a node back at (0, 0) starts another branch) and its slope (rise
// over run, -9999 none), and the template it belongs to (an index in station order, -1 none). It edits a copy:
//  - CreateNewSCS900Shape(t) starts an empty shape for template t and gives the index it takes when inserted at the
//    end of its side (-1 when t is not the road's); GetShapeFromTemplate(t) copies the side's first shape of its use
//    from template t (false for none); TemplateIndex(t) sets the template; CopyPolySeg(s) takes s's nodes and slope;
//    CopyForExport(s, t) takes a new copy of s (nodes, slope, use) for template t.
//  - InsertNodeIntoShape(i, ...) puts the node before node i (-1 or the node count: after the last; false past it);
//    DeleteSegment(i) takes node i out (false for none); GetNodeIndex(x, y) is the index of the node there (-1).
//  - InsertIntoTemplate(road, t, side, i) puts the shape at index i of the template's side (-1 or past the last: at
//    its end), where it takes the place of its own copy when the side holds one; false when there is no template t.
//    GetShapeIndexFromTemplate is its index on its side of its template (-1 when it is not there); DeleteMe takes it
//    out of the template. RollBack goes back to the shape as it was last got, created or inserted.
// Deleting the object (delete_NativeRoadShape) leaves the templates as they are.

using System;
using System.Collections.Generic;
using Brimeto.SCS900.Data.ProData;

internal static partial class DxfNativeMethods
{
    sealed class RoadShape : Native
    {
        internal int Road, Side, Template = -1;
        internal P3EngVcAPI.Shape Shape, Saved;

        // the template's side, when the road has the template
        internal List<P3EngVcAPI.Shape> Shapes => P3EngVcAPI.TemplateOf(Road, Template)?.Shapes[Side];

        internal void Keep() => Saved = Shape.Copy();
    }

    internal static bool SaveProToFile(string projectPath, string designName, string proFileName, string roadName)
        => P3EngVcAPI.TMO_SaveProToFile(projectPath, designName, proFileName, roadName) == 0;

    internal static IntPtr new_NativeRoadShape(int roadIndex, int sideOfTemplate, int use)
    {
        var shape = new P3EngVcAPI.Shape { Use = use };
        return New(new RoadShape { Road = roadIndex, Side = sideOfTemplate == 0 ? 0 : 1, Shape = shape, Saved = shape.Copy() });
    }

    internal static void delete_NativeRoadShape(IntPtr self) => Delete<RoadShape>(self);

    internal static void NativeRoadShape_CopyPolySeg(IntPtr self, IntPtr fromShape)
        => Do<RoadShape, RoadShape>(self, fromShape, (s, f) => { var copy = f.Shape.Copy(); s.Shape.Points = copy.Points; s.Shape.Slope = copy.Slope; });

    internal static void NativeRoadShape_RollBack(IntPtr self) => Do<RoadShape>(self, s => s.Shape = s.Saved.Copy());

    internal static void NativeRoadShape_DeleteMe(IntPtr self) => Do<RoadShape>(self, s => s.Shapes?.RemoveAll(x => x.Id == s.Shape.Id));

    internal static int NativeRoadShape_CreateNewSCS900Shape(IntPtr self, int templateIndex) => With<RoadShape, int>(self, s =>
    {
        s.Shape = new P3EngVcAPI.Shape { Use = s.Shape.Use };
        s.Template = templateIndex;
        s.Keep();
        return s.Shapes?.Count ?? -1;
    }, -1);

    internal static bool NativeRoadShape_GetShapeFromTemplate(IntPtr self, int templateNdx) => With<RoadShape, bool>(self, s =>
    {
        var found = P3EngVcAPI.TemplateOf(s.Road, templateNdx)?.Shapes[s.Side].Find(x => x.Use == s.Shape.Use);
        if (found == null) return false;
        s.Template = templateNdx;
        s.Shape = found.Copy();
        s.Keep();
        return true;
    });

    internal static void NativeRoadShape_TemplateIndex(IntPtr self, int index) => Do<RoadShape>(self, s => s.Template = index);

    internal static void NativeRoadShape_EditSlope(IntPtr self, double slope) => Do<RoadShape>(self, s => s.Shape.Slope = slope);

    internal static double NativeRoadShape_GetSlope(IntPtr self) => With<RoadShape, double>(self, s => s.Shape.Slope, P3EngVcAPI.NoSlope);

    internal static bool NativeRoadShape_InsertNodeIntoShape(IntPtr self, int nIndex, double x, double y, string szName) => With<RoadShape, bool>(self, s =>
    {
        var points = s.Shape.Points;
        if (nIndex < -1 || nIndex > points.Count) return false;
        points.Insert(nIndex < 0 ? points.Count : nIndex, new P3EngVcAPI.TemplateNode { Offset = x, Elevation = y, Name = szName ?? "" });
        return true;
    });

    internal static bool NativeRoadShape_DeleteSegment(IntPtr self, int nIndex) => With<RoadShape, bool>(self, s =>
    {
        if (nIndex < 0 || nIndex >= s.Shape.Points.Count) return false;
        s.Shape.Points.RemoveAt(nIndex);
        return true;
    });

    internal static void NativeRoadShape_CopyForExport(IntPtr self, IntPtr shapeToCopy, int templateIndex) => Do<RoadShape, RoadShape>(self, shapeToCopy, (s, f) =>
    {
        var copy = f.Shape.Copy();
        s.Shape = new P3EngVcAPI.Shape { Use = copy.Use, Name = copy.Name, Points = copy.Points, Slope = copy.Slope };
        s.Template = templateIndex;
    });

    internal static int NativeRoadShape_GetShapeIndexFromTemplate(IntPtr self) => With<RoadShape, int>(self, s => s.Shapes?.FindIndex(x => x.Id == s.Shape.Id) ?? -1, -1);

    internal static bool NativeRoadShape_InsertIntoTemplate(IntPtr self, int roadIndex, int templateIndex, int side, int shapeIndex) => With<RoadShape, bool>(self, s =>
    {
        var shapes = side == 0 || side == 1 ? P3EngVcAPI.TemplateOf(roadIndex, templateIndex)?.Shapes[side] : null;
        if (shapes == null) return false;
        if (shapes.RemoveAll(x => x.Id == s.Shape.Id) == 0) s.Shape.Id = new P3EngVcAPI.Shape().Id;
        shapes.Insert(shapeIndex < 0 || shapeIndex > shapes.Count ? shapes.Count : shapeIndex, s.Shape.Copy());
        (s.Road, s.Template, s.Side) = (roadIndex, templateIndex, side);
        s.Keep();
        return true;
    });

    internal static int NativeRoadShape_GetNodeIndex(IntPtr self, double x, double y)
        => With<RoadShape, int>(self, s => s.Shape.Points.FindIndex(p => Math.Abs(p.Offset - x) < 1e-6 && Math.Abs(p.Elevation - y) < 1e-6), -1);

    internal static int NativeRoadShape_GetNodeCount(IntPtr self) => With<RoadShape, int>(self, s => s.Shape.Points.Count);
}
