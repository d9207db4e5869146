using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.SCS900.Data.DxfData;
using Brimeto.SCS900.Framework.Data;
using SCS900DxfUnmanaged;
using Xunit;

namespace ProData.Tests
{
    public class DxfLibraryTests
    {
        private static NativeDxfLocation Loc(double x, double y, double z = 0) => new NativeDxfLocation(x, y, z);

        private static (double, double, double) Pos(NativeDxfLocation location)
        {
            location.GetPosition(out double x, out double y, out double z);
            return (x, y, z);
        }

        private static (int, int) Device(NativeTransformer view, double x, double y)
        {
            view.WorldToDevice(Loc(x, y), out int ix, out int iy);
            return (ix, iy);
        }

        private static NativeWindowRect Rect(int left, int top, int right, int bottom) =>
            new NativeWindowRect { left = left, top = top, right = right, bottom = bottom };

        private static string Temp(string extension = ".dxf") => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        private static List<NativeDxfEntity> All(NativeDxfFile file, bool visibleOnly = false)
        {
            NativeDxfObjectIterator iterator = new NativeDxfObjectIterator(file, visibleOnly);
            List<NativeDxfEntity> all = new List<NativeDxfEntity>();
            iterator.StartIterate();
            for (NativeDxfEntity entity = iterator.Iterate(); entity != null; entity = iterator.Iterate())
            {
                all.Add(entity);
            }
            return all;
        }

        private static T As<T>(NativeDxfEntity entity) => (T)System.Activator.CreateInstance(typeof(T), NativeDxfEntity.getCPtr(entity), false);

        [Fact]
        public void WritesDrawingThatReadsBack()
        {
            NativeDxfFile file = new NativeDxfFile();
            NativeWorkToDXFWriter work = new NativeWorkToDXFWriter();
            Assert.False(work.WritePointRecordToDxf("P0", "", 0, 0, 0, "ROAD"));
            Assert.True(work.StartConversion(6, 4, file) && work.AddLayerToDxf("ROAD") != null && work.SetLayerColor(3, "ROAD"));
            Assert.True(work.WritePointRecordToDxf("P9", "Peg", 1, 2, 3, "ROAD") && work.WritePointBlockToDxf("P1", "Manhole", 100.25, 200.5, 10, "ROAD"));
            Assert.True(work.StartWritePolylineRecordToDxf("EDGE") && work.WritePolylineVertex(0, 0, 1) && work.WritePolylineVertex(10, 0, 2));
            Assert.True(work.EndWritePolylineRecordToDxf() && !work.EndWritePolylineRecordToDxf());
            Assert.True(work.WriteArcToDxf("A1", 55, 50, 0, 50, 55, 0, 50, 50, 0, true, "ROAD"));
            Assert.True(work.WriteArcToDxf("A2", 50, 55, 0, 55, 50, 0, 50, 50, 0, false, "ROAD") && work.WriteCircleToDxf("C1", 70, 20, 0, 3, "ROAD"));

            NativeDxfLayer layer = file.AddLayer("TEXT");
            layer.SetLayerColor(5);
            layer.m_bFrozen = true;
            NativeDxfText text = new NativeDxfText();
            text.SetInsertionLoc(Loc(5, 6)); text.SetAlignmentLoc(Loc(7, 6)); text.SetText("H\u00f6he"); text.SetLayer(layer); text.SetColor(1);
            text.SetHeight(2.5); text.SetAngle(30); text.SetXScale(0.8); text.SetObliqueAngle(15);
            text.SetIsBackward(true); text.SetIsUpsideDown(true); text.SetHorizontalAlignment(2); text.SetVerticalAlignment(1);
            file.AddEntity(text);
            file.AddEntity(new NativeDxf3dFace { Corner1 = Loc(0, 0, 1), Corner2 = Loc(10, 0, 2), Corner3 = Loc(0, 10, 3) });
            NativeDxf3dVertexBuffer buffer = new NativeDxf3dVertexBuffer();
            buffer.AddVertex(0, 0, 4, 1); buffer.AddVertex(10, 0, 4, 0); buffer.AddVertex(10, 10, 4, 0);
            NativeDxfPLine closed = new NativeDxfPLine();
            closed.SetOcsVertices(buffer);
            closed.SetClosed(true);
            file.AddEntity(closed);
            NativeDxfArc arc = new NativeDxfArc();
            arc.SetOcsCenter(Loc(20, 20, 1)); arc.SetRadius(2); arc.SetStartAngle(180); arc.SetEndAngle(270);
            file.AddEntity(arc);
            file.SetDocUnit(6);

            string path = Temp();
            Assert.Equal(4, new NativeDxfWriter(file, path, true, false).WriteToFile());
            Assert.Equal(1, new NativeDxfWriter(file, Path.Combine(path, "missing", "a.dxf"), false, false).WriteToFile());
            Assert.Equal(0, new NativeDxfWriter(file, path, false, false).WriteToFile());
            NativeDxfFile back = new NativeDxfFile();
            Assert.Equal(0u, new NativeDxfReader(false).ReadDXF(path, back));
            List<NativeDxfEntity> all = All(back);
            Assert.Equal(new[] { 1, 7, 2, 3, 3, 4, 5, 6, 2, 3 }, all.Select(e => e.GetRecType()));
            Assert.Equal((1.0, 2.0, 3.0), Pos(As<NativeDxfPoint>(all[0]).GetLocation()));
            StringBuilder name = new StringBuilder(), desc = new StringBuilder();
            NativeDxfLocation at = new NativeDxfLocation();
            Assert.True(back.GetDxfPointBlock(all[1], name, desc, at));
            Assert.Equal(("P1", "Manhole", (100.25, 200.5, 10.0)), (name.ToString(), desc.ToString(), Pos(at)));
            NativeDxfPLine edge = As<NativeDxfPLine>(all[2]);
            Assert.Equal((2, false, (10.0, 0.0, 2.0)), (edge.GetVertexCount(), edge.IsClosed(), Pos(edge.GetVertexWcsLoc(1))));
            foreach (int i in new[] { 3, 4 })
            {
                NativeDxfArc a = As<NativeDxfArc>(all[i]);
                Assert.True(back.GetDxfArcBlock(all[i], name));
                Assert.Equal(("A" + (i - 2), "A" + (i - 2)), (name.ToString(), a.GetName()));
                Assert.Equal(((55.0, 50.0, 0.0), (50.0, 55.0, 0.0)), (Pos(a.GetWcsStartLocation()), Pos(a.GetWcsEndLocation())));
            }
            Assert.True(back.GetDxfCircleBlock(all[5], name));
            As<NativeDxfCircle>(all[5]).GetRadius(out double radius);
            Assert.Equal(("C1", 3.0, 3), (name.ToString(), radius, all[5].GetColorIndex()));
            NativeDxfText t = As<NativeDxfText>(all[6]);
            t.GetHeight(out double height); t.GetAngle(out double angle); t.GetXScale(out double xScale); t.GetObliqueAngle(out double oblique);
            Assert.Equal(("H\u00f6he", 2.5, 30.0, 0.8, 15.0, true, true, 2, 1, 1), (t.GetText(), height, angle, xScale, oblique,
                t.IsBackward(), t.IsUpsideDown(), t.GetHorizontalAlignment(), t.GetVerticalAlignment(), t.GetColorIndex()));
            Assert.Equal(((5.0, 6.0, 0.0), (7.0, 6.0, 0.0), "TEXT"), (Pos(t.GetInsertionLoc()), Pos(t.GetAlignmentLoc()), t.GetLayer().LayerName()));
            Assert.Equal((0.0, 10.0, 3.0), Pos(As<NativeDxf3dFace>(all[7]).Corner3));
            NativeDxfPLine pline = As<NativeDxfPLine>(all[8]);
            pline.GetBulge(out double bulge, 0);
            Assert.Equal((true, 1.0, (10.0, 10.0, 4.0)), (pline.IsClosed(), bulge, Pos(pline.GetVertexWcsLoc(2))));
            As<NativeDxfArc>(all[9]).GetEndAngle(out double end);
            Assert.Equal((270.0, (18.0, 20.0, 1.0)), (end, Pos(As<NativeDxfArc>(all[9]).GetWcsStartLocation())));
            Assert.Equal((3, 5, true), (back.GetLayer("road").GetLayerColor(), back.GetLayer("TEXT").GetLayerColor(), back.GetLayer("TEXT").m_bFrozen));

            Assert.Equal(0, new NativeDxfWriter(file, path + "x", false, true).WriteToFile());
            NativeDxfFile northing = new NativeDxfFile();
            new NativeDxfReader(true).ReadDXF(path + "x", northing);
            Assert.Equal((1.0, 2.0, 3.0), Pos(As<NativeDxfPoint>(All(northing)[0]).GetLocation()));
            DxfDocumentTests.Store store = new DxfDocumentTests.Store();
            DxfDocument document = new DxfDocument { ShouldLoadArc = true, ShouldLoadCircle = true };
            Assert.True(document.OpenDocument(path, true) && document.LoadShapeObjects(store, null));
            Assert.Equal(("P1", "Manhole"), (store.StakeoutPoints.Single().Name, store.StakeoutPoints[0][PointAttributes.Description]));
            Assert.Equal(new[] { "A1", "A2", "C1" }, document.GetArcNames().Concat(document.GetCircleNames()));
        }

        private static (double, double, double, double) Box(NativeDxfExtents extents)
        {
            extents.GetExtent(out double left, out double top, out double right, out double bottom);
            return (left, top, right, bottom);
        }

        [Fact]
        public void ExtentsOfBoxesEntitiesAndDrawings()
        {
            NativeDxfExtents box = new NativeDxfExtents(10, 0, 2, 5);
            Assert.Equal(((2.0, 10.0, 5.0, 0.0), (2.0, 10.0, 0.0), (5.0, 0.0, 0.0)), (Box(box), Pos(box.GetTopLeft()), Pos(box.GetBottomRight())));
            box.AddPoint(8, -1, 0);
            box.AddPoint(Loc(0, 1));
            box.UnionExtents(new NativeDxfExtents(20, 12, 1, 3));
            box.UnionExtents(new NativeDxfExtents());
            NativeDxfExtents copy = new NativeDxfExtents(box);
            copy.InflateExtents(1, 2);
            Assert.Equal(((0.0, 20.0, 8.0, -1.0), (-1.0, 22.0, 9.0, -3.0)), (Box(box), Box(copy)));
            copy.DeflateExtents(1, 2);
            copy.AdjustBorder(0.5);
            copy.AdjustMins(20, 4);
            Assert.Equal((-6.0, 20.5, 14.0, -1.5), Box(copy));
            Assert.Equal((true, false, true, true), (box.IsPointWithinExtents(8, 20), box.IsPointWithinExtents(Loc(8.5, 0)),
                box.IsPointWithinExtents(Loc(8.5, 0), 0.5), box.IsPointWithinExtents(Loc(8.5, 21), 0.5, 1)));
            box.SetExtents(4, 3, 2, 1);
            Assert.Equal((1.0, 4.0, 2.0, 3.0), Box(box));

            NativeDxfFile file = new NativeDxfFile();
            Assert.True(file.GetExtents(false).IsEmpty() && new NativeDxfExtents().IsEmpty());
            NativeDxfCircle circle = new NativeDxfCircle();
            circle.SetOcsCenter(Loc(10, 10)); circle.SetRadius(2);
            NativeDxfArc arc = new NativeDxfArc();
            arc.SetOcsCenter(Loc(0, 0)); arc.SetRadius(5); arc.SetStartAngle(0); arc.SetEndAngle(180);
            arc.SetLayer(file.AddLayer("OLD"));
            file.GetLayer("OLD").m_bFrozen = true;
            NativeDxfTransform identity = new NativeDxfTransform();
            identity.GetScaleX(out double scale);
            identity.GetOffsetY(out double offset);
            Assert.Equal((1.0, 0.0, false, null), (scale, offset, identity.HasParentTransform(), identity.GetParentTransform()));
            NativeDxfExtents own = new NativeDxfExtents();
            Assert.True(arc.GetExtents(own, identity));
            Assert.False(new NativeDxfPLine().GetExtents(own, null));
            Assert.Equal((-5.0, 5.0, 5.0, 0.0), Box(own));
            file.AddEntity(circle);
            file.AddEntity(arc);
            file.SetEmptyExtents();
            Assert.Equal(((8.0, 12.0, 12.0, 8.0), (-5.0, 12.0, 12.0, 0.0)), (Box(file.GetExtents(true)), Box(file.GetExtents(false))));
        }

        [Fact]
        public void TransformerMapsBothWaysZoomsPansAndClips()
        {
            NativeWindowRect rect = Rect(0, 0, 200, 100);
            NativeTransformer view = new NativeTransformer();
            Assert.False(view.IsInitialized());
            view.ResetView(rect, 0, 100, 0, 100);
            Assert.True(view.IsInitialized());
            Assert.Equal(((50, 100), (150, 0)), (Device(view, 0, 0), Device(view, 100, 100)));
            NativeWindowRect adjusted = new NativeWindowRect();
            view.GetAdjustedDeviceRect(adjusted);
            Assert.Equal((50, 0, 150, 100), (adjusted.left, adjusted.top, adjusted.right, adjusted.bottom));

            // Round trips: world -> view -> world, world -> device -> world (to a pixel), device -> view -> device.
            view.MirrorX(true);
            Assert.Equal((150, 100), Device(view, 0, 0));
            NativeDxfLocation inView = new NativeDxfLocation();
            view.WorldToView(Loc(12.3, 45.6, 7), inView);
            Assert.Equal((-12.3, 45.6, 7.0), Pos(inView));
            Assert.Equal((12.3, 45.6, 0.0), Pos(view.ViewToWorld(-12.3, 45.6)));
            (double x, double y, _) = Pos(view.DeviceToWorld(view.WorldToDevice(Loc(12.3, 45.6))));
            Assert.True(System.Math.Abs(x - 12.3) <= 0.5 && System.Math.Abs(y - 45.6) <= 0.5);
            view.DeviceToView(37, 81, out double vx, out double vy);
            Assert.Equal((37, 81), (view.ViewToDevice(vx, vy).x, view.ViewToDevice(vx, vy).y));
            view.MirrorX(false);

            // Zooming by a factor scales device distances by it; Pan moves by device pixels.
            view.ZoomIn(rect, 2);
            Assert.Equal(40, Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1);
            view.GetViewExtent(out double minX, out double maxX, out double minY, out double maxY);
            Assert.Equal((0.0, 100.0, 25.0, 75.0), (minX, maxX, minY, maxY));
            view.ZoomOut(rect, 4);
            Assert.Equal(10, Device(view, 60, 50).Item1 - Device(view, 40, 50).Item1);
            (int px, int py) = Device(view, 40, 50);
            view.Pan(rect, 10, 5);
            Assert.Equal((px - 10, py + 5), Device(view, 40, 50));
            view.ZoomRect(rect, new NativeDxfExtents(30, 10, 0, 20));
            view.GetViewExtent(out minX, out maxX, out minY, out maxY);
            Assert.Equal((-10.0, 30.0, 10.0, 30.0), (minX, maxX, minY, maxY));
            Assert.Equal(50, view.ViewToDeviceWidth(10));

            // In-view tests and clipping (clip extent = view extent and one pixel) after a fresh fit.
            view.ResetView(rect, 0, 100, 0, 100);
            view.GetClipExtent(out minX, out maxX, out minY, out maxY);
            Assert.Equal((-51.0, 151.0, -1.0, 101.0), (minX, maxX, minY, maxY));
            Assert.True(view.IsInView(Loc(149, 99), 0));
            Assert.False(view.IsInView(Loc(160, 50), 0));
            Assert.True(view.IsInView(Loc(160, 50), 0.1));
            Assert.True(view.IsInViewClipRect(Loc(150.5, 50), 0));
            Assert.False(view.WorldIsInView(Loc(50, 120)));
            Assert.True(view.IsInView(new NativeDxfExtents(200, 90, 140, 300)));
            NativeWindowRect box = view.ViewToDevice(new NativeDxfExtents(100, 0, 0, 100));
            Assert.Equal((50, 0, 150, 100), (box.left, box.top, box.right, box.bottom));
            NativeDxfCircle far = new NativeDxfCircle(), near = new NativeDxfCircle();
            far.SetOcsCenter(Loc(200, 50)); far.SetRadius(10); near.SetOcsCenter(Loc(170, 50)); near.SetRadius(25);
            Assert.Equal((false, true), (far.IsInView(view, new NativeDxfTransform()), near.IsInView(view, null)));

            Assert.True(view.ClipViewLine(-100, 50, 300, 50, out double x1, out double y1, out double x2, out double y2));
            Assert.Equal((-51.0, 50.0, 151.0, 50.0), (x1, y1, x2, y2));
            Assert.False(view.ClipWorldLine(-100, 200, 300, 200, out x1, out y1, out x2, out y2));
            Assert.True(view.WorldToDeviceLineX(Loc(-100, 50), Loc(300, 50), out int ix1, out int iy1, out int ix2, out int iy2, true));
            Assert.Equal((-1, 50, 201, 50), (ix1, iy1, ix2, iy2));
            view.WorldToDeviceLineX(Loc(-100, 50), Loc(300, 50), out ix1, out iy1, out ix2, out iy2, false);
            Assert.Equal((-50, 350), (ix1, ix2));
            view.UnInitialize();
            Assert.False(view.IsInitialized());
        }
    }
}
