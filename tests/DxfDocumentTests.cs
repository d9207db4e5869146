/*
 * Runs DxfDocument end to end on a small DXF file written to the temp folder, then hands the
 * file's lines to SCS900DxfUnmanagedLib.ConvertLine. WriteDrawing builds the text from Group and
 * PointBlock and returns its path. Each test opens it, loads shapes into a ShapeStore and checks
 * the points, the arc and circle names and the converted lines. OpenWOWorkflowArgs.SurveyUnit is
 * static state that the first test changes and then restores, so tests in this assembly run one at
 * a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Notelib.Units;
using Brimeto.SCS900.Data.DxfData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.WorkflowArgs;
using ProData.Example;
using SCS900DxfUnmanaged;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProData.Tests
{
    public class DxfDocumentTests
    {
        /// <summary>
        /// Takes codes and values in alternating pairs and writes each on its own line, which is
        /// the DXF group layout. It expects an even count, because an odd count makes the last
        /// codesAndValues[i + 1] run past the array.
        /// </summary>
        private static string Group(params object[] codesAndValues)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < codesAndValues.Length; i += 2)
            {
                text.Append(codesAndValues[i]).Append('\n').Append(codesAndValues[i + 1]).Append('\n');
            }
            return text.ToString();
        }

        /// <summary>
        /// Builds an INSERT of block PT whose 66 = 1 means attributes follow, then two ATTRIBs
        /// tagged NAME and DESC, then SEQEND; this is the form the loader reads as a named point.
        /// </summary>
        private static string PointBlock(string name, string desc, double x, double y, double z)
        {
            return Group(0, "INSERT", 8, "ROAD", 2, "PT", 66, 1, 10, x, 20, y, 30, z,
                0, "ATTRIB", 8, "ROAD", 10, x, 20, y, 40, 1, 1, name, 2, "NAME", 70, 0,
                0, "ATTRIB", 8, "ROAD", 10, x, 20, y, 40, 1, 1, desc, 2, "DESC", 70, 0, 0, "SEQEND");
        }

        /// <summary>Two point blocks, a polyline with a bulge, an arc, a circle, and an unnamed arc and polyline mirrored
        /// (extrusion -z), on layer ROAD of colour 3.</summary>
        internal static string WriteDrawing()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".dxf");
            // The LAYER table gives ROAD colour 3. The 1001 SCS900 / 1000 pairs give entities
            // their names, and the arc's own 62 = 1 overrides the layer colour.
            File.WriteAllText(fileName,
                Group(0, "SECTION", 2, "TABLES", 0, "TABLE", 2, "LAYER", 0, "LAYER", 2, "ROAD", 70, 0, 62, 3, 0, "ENDTAB", 0, "ENDSEC",
                    0, "SECTION", 2, "ENTITIES")
                + PointBlock("P1", "Manhole", 100, 200, 10) + PointBlock("P2", "Kerb", 110, 205, 11.5)
                + Group(0, "LWPOLYLINE", 8, "ROAD", 90, 3, 70, 0, 10, 0, 20, 0, 42, 1, 10, 10, 20, 0, 10, 10, 20, 10, 1001, "SCS900", 1000, "Edge",
                    0, "ARC", 8, "ROAD", 62, 1, 10, 50, 20, 50, 30, 0, 40, 5, 50, 0, 51, 90, 1001, "SCS900", 1000, "A1",
                    0, "CIRCLE", 8, "ROAD", 10, 70, 20, 20, 30, 0, 40, 3, 1001, "SCS900", 1000, "C1",
                    0, "ARC", 8, "ROAD", 10, -1300, 20, 2000, 30, 0, 40, 10, 50, 0, 51, 90, 210, 0, 220, 0, 230, -1,
                    0, "LWPOLYLINE", 8, "ROAD", 90, 2, 70, 0, 10, 0, 20, 0, 42, 1, 10, -10, 20, 0, 210, 0, 220, 0, 230, -1,
                    0, "ENDSEC", 0, "EOF"));
            return fileName;
        }

        /// <summary>
        /// StartIterate must come before the first Iterate; the loop stops at the first null.
        /// </summary>
        private static List<NativeDxfEntity> Lines(NativeDxfLineIterator iterator)
        {
            List<NativeDxfEntity> lines = new List<NativeDxfEntity>();
            iterator.StartIterate();
            for (NativeDxfEntity entity = iterator.Iterate(); entity != null; entity = iterator.Iterate())
            {
                lines.Add(entity);
            }
            return lines;
        }

        [Fact]
        public void OpensDrawingLoadsPointsAndConvertsLines()
        {
            // Feet makes the loader read drawing units as feet, so the value must be set before
            // OpenDocument and put back to Meters after loading, or later tests would see feet.
            OpenWOWorkflowArgs.SurveyUnit.IntValue = (int)SurveyUnits.Feet;
            DxfDocument document = new DxfDocument { ShouldLoadArc = true, ShouldLoadCircle = true };
            string fileName = WriteDrawing();
            Assert.True(document.OpenDocument(fileName, true));
            ShapeStore store = new ShapeStore();
            Assert.True(document.LoadShapeObjects(store, null));
            OpenWOWorkflowArgs.SurveyUnit.IntValue = (int)SurveyUnits.Meters;

            // With the default settings both point blocks go to StakeoutPoints, so Points stays
            // empty.
            Assert.Empty(store.Points);
            Assert.Equal(new[] { "P1", "P2" }, store.StakeoutPoints.Select(p => p.Name));
            Assert.IsType<DxfStakeoutShapePoint>(store.StakeoutPoints[0]);
            Assert.Equal("Kerb", store.StakeoutPoints[1][PointAttributes.Description]);
            // 100 ft × 0.3048 = 30.48 m, and P2's 11.5 ft × 0.3048 = 3.5052 m.
            Assert.Equal(30.48, store.StakeoutPoints[0].Location.x, 9);
            Assert.Equal(3.5052, store.StakeoutPoints[1].Location.z, 9);
            Assert.Equal(new[] { "A1" }, document.GetArcNames());
            Assert.Equal(new[] { "C1" }, document.GetCircleNames());

            List<NativeDxfEntity> lines = Lines(document.GetDxfLineIterator());
            // The lines are the two LWPOLYLINEs, the two ARCs and the CIRCLE, in file order; the
            // point blocks are not among them.
            Assert.Equal(5, lines.Count);
            NativeDxfPLine pline = new NativeDxfPLine(NativeDxfEntity.getCPtr(lines[0]), false);
            // With the cache on, a second conversion of the same entity and scale gives back the
            // same object; the cache is turned off again after.
            SCS900DxfUnmanagedLib.EnableCache(true);
            SCS900Polyline polyline = SCS900DxfUnmanagedLib.ConvertLine(pline, 0.5);
            Assert.Same(polyline, SCS900DxfUnmanagedLib.ConvertLine(pline, 0.5));
            SCS900DxfUnmanagedLib.EnableCache(false);
            Assert.Equal("Edge", polyline.Name);
            // The polyline has no colour of its own, so it takes colour 3 from layer ROAD.
            Assert.Equal(3, polyline.ColorIndex);
            Assert.Equal(2, polyline.GetHSegmentCount());
            // Bulge 1 over the 10-unit chord is a half circle of radius 5 (5π), and the second
            // span is 10 long; ConvertLine's 0.5 halves the sum.
            Assert.Equal((5 * System.Math.PI + 10) / 2, polyline.Length, 9);
            // That half circle bulges down to y = −5, which the 0.5 scale turns into −2.5.
            Assert.Equal(-2.5, polyline.Boundary.MinLoc.y, 9);

            SCS900Polyline arc = SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfArc(NativeDxfEntity.getCPtr(lines[1]), false), 1.0);
            Assert.Equal(("A1", 1, 1), (arc.Name, arc.ColorIndex, arc.GetHSegmentCount()));
            // A quarter turn of radius 5 (0° to 90°) is 2.5π long.
            Assert.Equal(2.5 * System.Math.PI, arc.Length, 9);
            SCS900Polyline circle = SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfCircle(NativeDxfEntity.getCPtr(lines[2]), false), 1.0);
            Assert.Equal(("C1", 3, 1), (circle.Name, circle.ColorIndex, circle.GetHSegmentCount()));
            Assert.Equal(6 * System.Math.PI, circle.Length, 9);
            // Radius 3 about (70, 20) gives 6π, a left edge of 67 and a top of 23.
            Assert.Equal((67.0, 23.0), (circle.Boundary.MinLoc.x, circle.Boundary.MaxLoc.y));
            // Extrusion −z mirrors x, so the arc's OCS span from −1290 to −1300 lands on +1290 to
            // +1300 in world x.
            SCS900Polyline mirrored = SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfArc(NativeDxfEntity.getCPtr(lines[3]), false), 1.0);
            Assert.Equal(5 * System.Math.PI, mirrored.Length, 9);
            Assert.Equal((1290.0, 2000.0), (mirrored.Boundary.MinLoc.x, mirrored.Boundary.MinLoc.y));
            SCS900Polyline mirroredPline =
                SCS900DxfUnmanagedLib.ConvertLine(new NativeDxfPLine(NativeDxfEntity.getCPtr(lines[4]), false), 1.0);
            // The mirrored half circle from (0,0) to (−10,0) rises to y = 5; the mirror in x
            // leaves y unchanged.
            Assert.Equal((0.0, 5.0), (mirroredPline.Boundary.MinLoc.y, mirroredPline.Boundary.MaxLoc.y));

            // Only the circle is expected: its top point (70, 23) lies 1 unit from (70, 24),
            // within 1.5.
            List<NativeDxfEntity> near = Lines(document.GetDxfLineIterator(70, 24, 1.5, true));
            Assert.Equal(new[] { NativeDxfEntity.getCPtr(lines[2]) }, near.Select(NativeDxfEntity.getCPtr));
            Assert.True(document.CloseDocument());
            // After a close and reopen, C1 is listed once, so the names do not build up across
            // openings.
            Assert.True(document.OpenDocument(fileName, true) && document.LoadShapeObjects(new ShapeStore(), null));
            Assert.Equal(new[] { "C1" }, document.GetCircleNames());
            document.CloseDocument();
        }

        [Fact]
        public void LoadsPlainPointsWhenNotStakeout()
        {
            DxfDocument document = new DxfDocument { ShouldLoadStakeoutPoints = false };
            document.OpenDocument(WriteDrawing(), true);
            ShapeStore store = new ShapeStore();
            document.LoadShapeObjects(store, null);
            Assert.Empty(store.StakeoutPoints);
            Assert.All(store.Points, p => Assert.IsType<DxfPoint>(p));
            // SurveyUnit is back to Meters here, so x keeps the drawing's values 100 and 110.
            Assert.Equal(new[] { 100.0, 110.0 }, store.Points.Select(p => p.Location.x));
            Assert.Empty(document.GetArcNames());
            document.CloseDocument();
        }

        [Fact]
        public void NonDxfFileDoesNotOpen()
        {
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not a drawing\n");
            // A text file that is not DXF makes OpenDocument return false.
            Assert.False(new DxfDocument().OpenDocument(text, true));
        }
    }
}
