/*
 * Drives the native DXF wrapper classes directly, without DxfDocument. Drawing builds a file
 * through NativeWorkToDXFWriter and through entity setters. One test writes it, reads it back and
 * prints every entity with Describe, then loads it with DxfDocument. The other tests check
 * NativeTransformer's mapping, zoom, pan and clipping; NativeDxfExtents arithmetic and drawing
 * extents; the closed-area reader, layer lookup, the visible-only iterator and conversion to a TTM
 * surface. Each worked number in the asserts follows from the inputs shown.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.SCS900.Data.DxfData;
using Brimeto.SCS900.Framework.Data;
using ProData.Example;
using SCS900DxfUnmanaged;
using Xunit;

namespace ProData.Tests;

public class DxfLibraryTests
{
    private static NativeDxfLocation Loc(double x, double y, double z = 0) => new NativeDxfLocation(x, y, z);

    private static (double, double, double) Pos(NativeDxfLocation location)
    {
        location.GetPosition(out double x, out double y, out double z);
        return (x, y, z);
    }

    /// <summary>
    /// Extents come back in the order left, top, right, bottom.
    /// </summary>
    private static (double, double, double, double) Box(NativeDxfExtents extents)
    {
        extents.GetExtent(out double left, out double top, out double right, out double bottom);
        return (left, top, right, bottom);
    }

    private static (int, int) Device(NativeTransformer view, double x, double y)
    {
        view.WorldToDevice(Loc(x, y), out int ix, out int iy);
        return (ix, iy);
    }

    private static string Temp(string extension = ".dxf") => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

    /// <summary>
    /// Wraps the same native handle as another wrapper type, without owning it (false).
    /// </summary>
    private static T As<T>(NativeDxfEntity entity) => (T)System.Activator.CreateInstance(typeof(T), NativeDxfEntity.getCPtr(entity), false);

    private static List<NativeDxfEntity> All(NativeDxfFile file, bool visibleOnly = false)
    {
        NativeDxfObjectIterator iterator = new NativeDxfObjectIterator(file, visibleOnly);
        iterator.StartIterate();
        List<NativeDxfEntity> all = new List<NativeDxfEntity>();
        for (NativeDxfEntity entity = iterator.Iterate(); entity != null; entity = iterator.Iterate()) all.Add(entity);
        return all;
    }

    /// <summary>
    /// Get turns an out-parameter getter into a return value so the results fit into Describe's
    /// object arrays.
    /// </summary>
    private delegate void Getter(out double value);

    private static double Get(Getter getter)
    {
        getter(out double value);
        return value;
    }

    // An entity as text: its type, layer, colour and what its getters give (an INSERT: its point block).
    private static string Describe(NativeDxfFile file, NativeDxfEntity entity)
    {
        StringBuilder name = new StringBuilder(), desc = new StringBuilder();
        NativeDxfLocation at = new NativeDxfLocation();
        NativeDxfPLine p = As<NativeDxfPLine>(entity); // wrappers of each type over the handle (upcasts are identity)
        NativeDxfArc a = As<NativeDxfArc>(entity);
        NativeDxfCircle c = As<NativeDxfCircle>(entity);
        NativeDxfText t = As<NativeDxfText>(entity);
        NativeDxf3dFace f = As<NativeDxf3dFace>(entity);
        // Record types 1 point, 2 polyline, 3 arc, 4 circle, 5 text and 6 3D face each give their
        // own fields. Any other type, which is 7 for the point block here, goes through
        // GetDxfPointBlock, and the part then shows whether that call succeeded.
        object[] parts = entity.GetRecType() switch
        {
            1 => new object[] { As<NativeDxfPoint>(entity).GetLocation() },
            2 => Enumerable.Range(0, p.GetVertexCount()).SelectMany(i => new object[] { p.GetVertexWcsLoc(i), Get((out double b) => p.GetBulge(out b, i)) })
                .Prepend(p.IsClosed()).ToArray(),
            3 => new object[] { a.GetName(), a.GetWcsStartLocation(), a.GetWcsEndLocation(), Get(a.GetRadius) },
            4 => new object[] { c.GetName(), c.GetWcsCenter(), Get(c.GetRadius) },
            5 => new object[] { t.GetText(), t.GetInsertionLoc(), t.GetAlignmentLoc(), Get(t.GetHeight), Get(t.GetAngle), Get(t.GetXScale),
                Get(t.GetObliqueAngle), t.IsBackward(), t.IsUpsideDown(), t.GetHorizontalAlignment(), t.GetVerticalAlignment() },
            6 => new object[] { f.Corner1, f.Corner2, f.Corner3 },
            _ => new object[] { file.GetDxfPointBlock(entity, name, desc, at), name, desc, at },
        };
        // The output starts with type, layer name and colour. Each location prints as "x,y,z" and
        // every other part prints with the invariant culture, so the expected strings do not
        // depend on the machine's locale.
        return string.Join(" ", parts.Prepend(entity.GetColorIndex()).Prepend(entity.GetLayer().LayerName()).Prepend(entity.GetRecType())
            .Select(part => part is NativeDxfLocation location && Pos(location) is var (x, y, z)
                ? System.FormattableString.Invariant($"{x},{y},{z}") : System.Convert.ToString(part, CultureInfo.InvariantCulture)));
    }

    // A drawing written through NativeWorkToDXFWriter and entities made by their constructors and setters.
    private static NativeDxfFile Drawing()
    {
        NativeDxfFile file = new NativeDxfFile();
        NativeWorkToDXFWriter work = new NativeWorkToDXFWriter();
        // Writing a point before StartConversion fails.
        Assert.False(work.WritePointRecordToDxf("P0", "", 0, 0, 0, "ROAD"));
        Assert.True(work.StartConversion(6, 4, file) && work.AddLayerToDxf("ROAD") != null && work.SetLayerColor(3, "ROAD"));
        Assert.True(work.WritePointRecordToDxf("P9", "Peg", 1, 2, 3, "ROAD") && work.WritePointBlockToDxf("P1", "Manhole", 100.25, 200.5, 10, "ROAD"));
        Assert.True(work.StartWritePolylineRecordToDxf("EDGE") && work.WritePolylineVertex(0, 0, 1) && work.WritePolylineVertex(10, 0, 2));
        // A second End with no polyline open returns false.
        Assert.True(work.EndWritePolylineRecordToDxf() && !work.EndWritePolylineRecordToDxf());
        Assert.True(work.WriteArcToDxf("A1", 55, 50, 0, 50, 55, 0, 50, 50, 0, true, "ROAD"));
        // A2 is given with start and end swapped and false; it reads back with the same start and
        // end as A1.
        Assert.True(work.WriteArcToDxf("A2", 50, 55, 0, 55, 50, 0, 50, 50, 0, false, "ROAD") && work.WriteCircleToDxf("C1", 70, 20, 0, 3, "ROAD"));
        NativeDxfLayer layer = file.AddLayer("TEXT");
        layer.SetLayerColor(5);
        // The TEXT layer is frozen, so its text drops out of visible-only iteration and visible
        // extents.
        layer.m_bFrozen = true;
        NativeDxfText text = new NativeDxfText();
        text.SetInsertionLoc(Loc(5, 6)); text.SetAlignmentLoc(Loc(7, 6)); text.SetText("H\u00f6he"); text.SetLayer(layer);
        text.SetHeight(2.5); text.SetAngle(30); text.SetXScale(0.8); text.SetObliqueAngle(15);
        text.SetIsBackward(true); text.SetIsUpsideDown(true); text.SetHorizontalAlignment(2); text.SetVerticalAlignment(1);
        file.AddEntity(text);
        // The face and the closed polyline get no layer, and they read back on layer 0.
        NativeDxf3dFace face = new NativeDxf3dFace { Corner1 = Loc(0, 0, 1), Corner2 = Loc(0, 10, 2), Corner3 = Loc(10, 0, 3) };
        face.SetColor(1);
        file.AddEntity(face);
        NativeDxf3dVertexBuffer buffer = new NativeDxf3dVertexBuffer();
        // The fourth value is the bulge, so only the first span is an arc.
        buffer.AddVertex(0, 0, 4, 1); buffer.AddVertex(10, 0, 4, 0); buffer.AddVertex(10, 10, 4, 0);
        NativeDxfPLine closed = new NativeDxfPLine();
        closed.SetOcsVertices(buffer);
        closed.SetClosed(true);
        file.AddEntity(closed);
        file.SetDocUnit(6);
        return file;
    }

    [Fact]
    public void WritesDrawingThatReadsBack()
    {
        NativeDxfFile file = Drawing();
        string path = Temp();
        // The first call with true returns 4, a path in a missing folder returns 1, and the plain
        // write returns 0.
        Assert.Equal(4, new NativeDxfWriter(file, path, true, false).WriteToFile());
        Assert.Equal(1, new NativeDxfWriter(file, Path.Combine(path, "missing", "a.dxf"), false, false).WriteToFile());
        Assert.Equal(0, new NativeDxfWriter(file, path, false, false).WriteToFile());
        NativeDxfFile back = new NativeDxfFile();
        Assert.Equal(0u, new NativeDxfReader(false).ReadDXF(path, back));
        // P9's name and description are not kept on the plain point record. The EDGE polyline
        // reads back on its own layer with colour 7, and "Höhe" comes back unchanged.
        Assert.Equal(new[] { "1 ROAD 3 1,2,3", "7 ROAD 3 True P1 Manhole 100.25,200.5,10", "2 EDGE 7 False 0,0,1 0 10,0,2 0",
            "3 ROAD 3 A1 55,50,0 50,55,0 5", "3 ROAD 3 A2 55,50,0 50,55,0 5", "4 ROAD 3 C1 70,20,0 3",
            "5 TEXT 5 H\u00f6he 5,6,0 7,6,0 2.5 30 0.8 15 True True 2 1", "6 0 1 0,0,1 0,10,2 10,0,3",
            "2 0 7 True 0,0,4 1 10,0,4 0 10,10,4 0" }, All(back).Select(e => Describe(back, e)));

        ShapeStore store = new ShapeStore();
        DxfDocument document = new DxfDocument { ShouldLoadArc = true, ShouldLoadCircle = true };
        Assert.True(document.OpenDocument(path, true) && document.LoadShapeObjects(store, null));
        // Only the block P1 becomes a stakeout point; the plain point record P9 does not.
        Assert.Equal(("P1", "Manhole"), (store.StakeoutPoints.Single().Name, store.StakeoutPoints[0][PointAttributes.Description]));
        Assert.Equal(new[] { "A1", "A2", "C1" }, document.GetArcNames().Concat(document.GetCircleNames()));
    }

    [Fact]
    public void TransformerMapsBothWaysZoomsPansAndClips()
    {
        NativeWindowRect rect = new NativeWindowRect { left = 0, top = 0, right = 200, bottom = 100 }, adjusted = new NativeWindowRect();
        NativeTransformer view = new NativeTransformer();
        // A 100 × 100 world fitted into 200 × 100 pixels gives 1 pixel per unit, centred, so x
        // spans pixels 50–150. Device y runs downward, so world (0,0) maps to (50,100).
        view.ResetView(rect, 0, 100, 0, 100);
        view.GetAdjustedDeviceRect(adjusted);
        Assert.Equal((true, 50, 0, 150, 100), (view.IsInitialized(), adjusted.left, adjusted.top, adjusted.right, adjusted.bottom));
        Assert.Equal(((50, 100), (150, 0)), (Device(view, 0, 0), Device(view, 100, 100)));

        view.MirrorX(true);
        NativeDxfLocation inView = new NativeDxfLocation();
        view.WorldToView(Loc(12.3, 45.6, 7), inView);
        // MirrorX negates view x: world 0 moves to pixel 150, and ViewToWorld returns z as 0.
        Assert.Equal(((150, 100), (-12.3, 45.6, 7.0), (12.3, 45.6, 0.0)), (Device(view, 0, 0), Pos(inView), Pos(view.ViewToWorld(-12.3, 45.6))));
        NativeWindowPoint pixel = view.WorldToDevice(view.DeviceToWorld(37, 81));
        view.DeviceToView(pixel, out double vx, out double vy);
        Assert.Equal((37, 81, 37, 81), (pixel.x, pixel.y, view.ViewToDevice(vx, vy).x, view.ViewToDevice(vx, vy).y));
        view.MirrorX(false);

        view.ZoomIn(rect, 2);
        view.GetViewExtent(out double minX, out double maxX, out double minY, out double maxY);
        // Zoom 2 gives 2 pixels per unit: 20 units become 40 pixels, and the 200 × 100 window
        // shows x 0–100 and y 25–75 around the centre (50, 50).
        Assert.Equal((40, 0.0, 100.0, 25.0, 75.0), (Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1, minX, maxX, minY, maxY));
        view.ZoomOut(rect, 4);
        // Zooming out by 4 leaves 0.5 pixel per unit, so 20 units become 10 pixels.
        Assert.Equal(10, Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1);
        view.Pan(rect, 10, 5);
        // Before the pan, (40, 50) sat at (95, 50), because centre (50, 50) is at pixel (100, 50);
        // Pan(10, 5) moves it 10 pixels left and 5 down.
        Assert.Equal((85, 55), Device(view, 40, 50));
        view.ZoomRect(rect, new NativeDxfExtents(30, 10, 0, 20));
        view.GetViewExtent(out minX, out maxX, out minY, out maxY);
        // The box x 0–20 by y 10–30 fits by its height at 5 pixels per unit, so 200 pixels show 40
        // units about x = 10.
        Assert.Equal((-10.0, 30.0, 10.0, 30.0), (minX, maxX, minY, maxY));

        view.ResetView(rect, 0, 100, 0, 100);
        view.GetClipExtent(out minX, out maxX, out minY, out maxY);
        // The view is x −50..150 and y 0..100, and the clip extent reaches one more on each side.
        Assert.Equal((-51.0, 151.0, -1.0, 101.0), (minX, maxX, minY, maxY));
        Assert.Equal((true, false, true, true, false, true), (view.IsInView(Loc(149, 99), 0), view.IsInView(Loc(160, 50), 0),
            view.IsInView(Loc(160, 50), 0.1), view.IsInViewClipRect(Loc(150.5, 50), 0), view.WorldIsInView(Loc(50, 120)),
            view.IsInView(new NativeDxfExtents(200, 90, 140, 300))));
        NativeDxfCircle far = new NativeDxfCircle(), near = new NativeDxfCircle();
        far.SetOcsCenter(Loc(200, 50)); far.SetRadius(10); near.SetOcsCenter(Loc(170, 50)); near.SetRadius(25);
        // Far spans x 190–210 and misses the view; near spans 145–195 and overlaps it. The call
        // also accepts a null transform.
        Assert.Equal((false, true), (far.IsInView(view, new NativeDxfTransform()), near.IsInView(view, null)));
        Assert.True(view.ClipViewLine(-100, 50, 300, 50, out double x1, out double y1, out double x2, out double y2));
        Assert.Equal((-51.0, 50.0, 151.0, 50.0), (x1, y1, x2, y2));
        Assert.False(view.ClipWorldLine(-100, 200, 300, 200, out x1, out y1, out x2, out y2));
        Assert.True(view.WorldToDeviceLineX(Loc(-100, 50), Loc(300, 50), out int ix1, out int iy1, out int ix2, out int iy2, true));
        // The clipped ends at world x −51 and 151 map to pixels −1 and 201.
        Assert.Equal((-1, 50, 201, 50), (ix1, iy1, ix2, iy2));
        view.UnInitialize();
        Assert.False(view.IsInitialized());
    }

    [Fact]
    public void ExtentsOfBoxesEntitiesAndDrawings()
    {
        NativeDxfExtents box = new NativeDxfExtents(10, 0, 2, 5);
        // The constructor takes top, bottom, left, right: (10, 0, 2, 5) becomes left 2, top 10,
        // right 5, bottom 0.
        Assert.Equal(((2.0, 10.0, 5.0, 0.0), (5.0, 0.0, 0.0)), (Box(box), Pos(box.GetBottomRight())));
        box.AddPoint(8, -1, 0);
        box.AddPoint(Loc(0, 1));
        box.UnionExtents(new NativeDxfExtents(20, 12, 1, 3));
        NativeDxfExtents copy = new NativeDxfExtents(box);
        copy.InflateExtents(1, 2);
        // The added points push right to 8, bottom to −1 and left to 0, and the union raises top
        // to 20; Inflate(1, 2) then widens x by 1 and y by 2 on each side.
        Assert.Equal(((0.0, 20.0, 8.0, -1.0), (-1.0, 22.0, 9.0, -3.0)), (Box(box), Box(copy)));
        copy.DeflateExtents(1, 2);
        copy.AdjustBorder(0.5);
        copy.AdjustMins(20, 4);
        // AdjustBorder(0.5) grows each side by 0.5 to x −0.5..8.5. AdjustMins(20, 4) then widens
        // the 9-unit width to 20 about centre 4, giving −6..14, and the 22-unit height stays.
        Assert.Equal((-6.0, 20.5, 14.0, -1.5), Box(copy));
        Assert.Equal((true, false, true, true), (box.IsPointWithinExtents(8, 20), box.IsPointWithinExtents(Loc(8.5, 0)),
            box.IsPointWithinExtents(Loc(8.5, 0), 0.5), box.IsPointWithinExtents(Loc(8.5, 21), 0.5, 1)));

        NativeDxfFile file = new NativeDxfFile();
        Assert.True(file.GetExtents(false).IsEmpty());
        NativeDxfCircle circle = new NativeDxfCircle();
        circle.SetOcsCenter(Loc(10, 10)); circle.SetRadius(2);
        NativeDxfArc arc = new NativeDxfArc();
        arc.SetOcsCenter(Loc(0, 0)); arc.SetRadius(5); arc.SetStartAngle(0); arc.SetEndAngle(180);
        arc.SetLayer(file.AddLayer("OLD"));
        file.GetLayer("OLD").m_bFrozen = true;
        NativeDxfExtents own = new NativeDxfExtents();
        // The upper half of the radius 5 arc spans x −5..5 and y 0..5; a polyline with no vertices
        // has no extents.
        Assert.True(arc.GetExtents(own, new NativeDxfTransform()) && !new NativeDxfPLine().GetExtents(own, null));
        Assert.Equal((-5.0, 5.0, 5.0, 0.0), Box(own));
        file.AddEntity(circle);
        file.AddEntity(arc);
        file.SetEmptyExtents();
        // The arc sits on frozen layer OLD, so GetExtents(true) holds only the circle, 8..12, and
        // GetExtents(false) adds the arc.
        Assert.Equal(((8.0, 12.0, 12.0, 8.0), (-5.0, 12.0, 12.0, 0.0)), (Box(file.GetExtents(true)), Box(file.GetExtents(false))));
    }

    [Fact]
    public void ClosedAreaReaderLayersIteratorAndSurface()
    {
        // Heap setup is paired with DestroyDxfHeaps at the end.
        SCS900DxfUnmanagedLib.InitializeDxfHeaps();
        string path = Temp();
        NativeDxfFile drawing = Drawing();
        Assert.Equal(0, new NativeDxfWriter(drawing, path, false, false).WriteToFile());
        NativeClosedAreaDxfReader closedAreas = new NativeClosedAreaDxfReader();
        NativeDxfFile areas = new NativeDxfFile();
        Assert.Equal((1u, 0u), (closedAreas.ReadDXF(path + ".missing", areas), closedAreas.ReadDXF(path, areas)));
        // From the drawing, the closed-area reader keeps only the circle and the closed polyline.
        Assert.Equal(new[] { 4, 2 }, All(areas).Select(e => e.GetRecType()));

        NativeDxfFile back = new NativeDxfFile();
        NativeDxfReader reader = new NativeDxfReader(false);
        reader.IgnoreAttributes();
        reader.ReadDXF(path, back);
        // With attributes ignored, the INSERT no longer yields a point block.
        Assert.False(back.GetDxfPointBlock(All(back)[1], new StringBuilder(), new StringBuilder(), null));
        Assert.Equal(new[] { "ROAD", "0", "EDGE", "TEXT" }, Enumerable.Range(0, back.GetLayerCount()).Select(i => back.GetLayer(i).LayerName()));
        // The lowercase name still finds ROAD. Its 5 entities are P9, P1, A1, A2 and C1.
        NativeDxfLayer road = back.GetLayer("road");
        Assert.Equal((false, 3, 5), (road.m_bFrozen, road.GetLayerColor(), road.GetEntityCount()));
        Assert.Null(back.GetLayer("NONE"));
        // The visible-only list lacks the type 5 text of frozen layer TEXT.
        Assert.Equal(new[] { 1, 7, 2, 3, 3, 4, 6, 2 }, All(back, true).Select(e => e.GetRecType()));

        string ttm = Temp(".ttm");
        Assert.True(back.ConvertSurfaceDxfToTTM(ttm));
        // The drawing read back, which holds the 3D face, converts; the closed-area drawing, which
        // holds only a circle and a polyline, does not.
        Assert.False(areas.ConvertSurfaceDxfToTTM(ttm));
        SCS900DxfUnmanagedLib.DestroyDxfHeaps();
    }
}
