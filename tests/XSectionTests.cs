/*
 * Checks the cross-sections of Road1 built from two imported templates and from shapes. Road makes
 * a new project, imports Crown at 150 and Ditch at 250, and adds a four-node conditional shape on
 * Ditch's left and a fill through an extra node on its right. It then saves Road1 over itself and
 * opens it with cross-sections, and every test starts from it. Points and Slopes turn a section
 * into one string, so a single assertion can compare a whole section. Elevations follow the VAL,
 * 100 + 0.01·(station − 100), plus the template's offsets.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.ProData;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Settings;
using SCS900DxfUnmanaged;
using Xunit;
using Side = SCS900DxfUnmanaged.NativeRoadShape.eSideOfTemplate;

namespace ProData.Tests
{
    public class XSectionTests
    {
                // Crown (at 150): left EP 3.5 m at -0.07, SH 4.5 m at -0.12; right EP 3.5 m at -0.07; cut 0.5, fill -0.25 both sides.
        // Ditch (at 250): the same nodes, no tie slopes on the left, the right ones.
        private const string Crown = "P3ENG-STANDIN-ROD 1\nname\tCrown\nleft\t3.5\t-0.07\tEP\nleft\t4.5\t-0.12\tSH\n"
            + "right\t3.5\t-0.07\tEP\ncut\t0.5\t0.5\nfill\t-0.25\t-0.25\n";

        /// <summary>
        /// Road1 of the template editor's tests (HAL from station 100 at E1000 N5000: 100 m east, 100 m north-east;
        /// VAL 100 at 100 to 102 at 300) with the templates Crown at 150 and Ditch at 250 made through the template
        /// editor (Ditch: on the left a conditional shape of two branches, on the right a fill slope through a node),
        /// saved and opened as the active alignment with its cross-sections.
        /// </summary>
        private static IGCAlignment Road(out ProDocument document, out ProRoadwayPolyline roadway)
        {
            // Without overwrite SaveRoad starts a new project folder, so each Road call begins
            // with no templates.
            TemplateEditorTests.SaveRoad();
            File.WriteAllText(Path.Combine(AllSiteSettings.ProjectPath, "Crown.rod"), Crown);
            // Ditch is Crown renamed, with the value after cut and the value after fill replaced.
            // Only those first values match, because each second value is followed by a newline,
            // and the node lines hold no "0.5" or "-0.25" before a tab.
            File.WriteAllText(Path.Combine(AllSiteSettings.ProjectPath, "Ditch.rod"), Crown.Replace("Crown", "Ditch").Replace("0.5\t", "-9999\t").Replace("-0.25\t", "-9999\t"));
            foreach ((double station, string name) in new[] { (150.0, "Crown"), (250.0, "Ditch") })
            {
                KeyInProTemplateEditor editor = new KeyInProTemplateEditor();
                // The import replaces the freshly activated template at each station with the
                // file's nodes and ties.
                Assert.True(editor.Activate(0, 0, station) && editor.ImportTemplate(name));
                editor.Deactivate();
            }
            // The four nodes are appended in order, with the unnamed origin between Up and the
            // Down/Flat pair. At 260 this reads back as two branches: one at 0.50 and one through
            // three locations.
            NativeRoadShape conditional = new NativeRoadShape(0, Side.left_side_of_template, 3);
            Assert.Equal(0, conditional.CreateNewSCS900Shape(1));
            Assert.True(conditional.InsertNodeIntoShape(-1, 2.0, 1.0, "Up") && conditional.InsertNodeIntoShape(-1, 0.0, 0.0, "")
                && conditional.InsertNodeIntoShape(-1, 1.0, -0.5, "Down") && conditional.InsertNodeIntoShape(-1, 2.0, -0.5, "Flat"));
            Assert.True(conditional.InsertIntoTemplate(0, 1, 0, -1));
            NativeRoadShape fill = new NativeRoadShape(0, Side.right_side_of_template, 2);
            // Template 1's right-side shape is read, given an extra Ditch node and a -0.5 slope,
            // and written back. At 260 it appears as the right fill, -0.50 via 3.
            Assert.True(fill.GetShapeFromTemplate(1) && fill.InsertNodeIntoShape(-1, 1.0, -0.5, "Ditch"));
            fill.EditSlope(-0.5);
            Assert.True(fill.InsertIntoTemplate(0, 1, 1, -1));
            // Saving Road1 over itself keeps the templates and shapes just stored.
            TemplateEditorTests.SaveRoad(true);
            return TemplateEditorTests.Open(out document, out roadway, true);
        }

        /// <summary>The section's points: offset, elevation and name.</summary>
        private static string Points(IGCXSection xs, double elevation = 0.0) => string.Join(" ", xs.GetPolylines().SelectMany(p => Enumerable.Range(0, p.PointCount)
            .Select(i => xs.XSectionPlane.MapPointOntoXSection(p.GetPoint(i).Location, out NLLocation at) ? $"{at.x:F2}/{at.y - elevation:F2}/{((ProPoint)p.GetPoint(i)).Name}" : "")));

        private static string Slope(IXSectionSlope slope) => slope switch
        {
            CutFillXSectionSlope cf => $"{cf.Name}:[{Slope(cf.FillSlope)}|{Slope(cf.CutSlope)}]",
            ConditionalXSectionSlope c => $"{c.Name}:({string.Join(",", c.Slopes.Select(Slope))})",
            MultiNodeXSectionSlope m => $"{m.Name}:{m.Slope:F2} via {m.Locations.Count}",
            SingleNodeXSectionSlope s => $"{s.Name}:{s.Slope:F2}",
            _ => "",
        } + $"@{slope.HingePoint.Location.x:F2}/{slope.HingePoint.Location.y:F2}";

        /// <summary>
        /// Reads ProXSection's own slope list, which at 260 also holds the left conditional shape
        /// that GetSlopes does not return.
        /// </summary>
        private static string Slopes(IGCXSection xs) => string.Join("; ", ((ProXSection)xs).GetProXSectionSlope().Select(s => Slope(s.XSectionSlope)));

        /// <summary>
        /// Prints plan x and y and the elevation, the elevation to three decimals.
        /// </summary>
        private static string At(NLLocation l) => $"{l.x:F2} {l.y:F2} {l.z:F3}";

        /// <summary>
        /// {0} and {1} take the left SH and right EP elevations, which are the hinges at -4.50 and
        /// 3.50. At 180 these are 100.8 − 0.12 = 100.68 and 100.8 − 0.07 = 100.73.
        /// </summary>
        private const string CrownSlopes = "Roadway 0 Left ties:[Roadway 0 Left Fill:-0.25@-4.50/{0}|Roadway 0 Left Cut:0.50@-4.50/{0}]@-4.50/{0}; "
            + "Roadway 0 Right ties:[Roadway 0 Right Fill:-0.25@3.50/{1}|Roadway 0 Right Cut:0.50@3.50/{1}]@3.50/{1}";

        [Fact]
        public void SectionsOfTheTemplateInEffectWithTheirSlopes()
        {
            IGCAlignment alignment = Road(out ProDocument document, out _);
            // At 180 the VAL is 100 + 0.01·80 = 100.8 and Crown applies, so SH is 100.68 and each
            // EP is 100.73.
            IGCXSection xs = alignment.GetXSection(new StationPoint(null, 180.0));
            Assert.Equal("-4.50/100.68/SH -3.50/100.73/EP 0.00/100.80/CL 3.50/100.73/EP", Points(xs));
            // SH lies 4.5 m left of the eastbound line, which is north of it at N5004.5, and 80 m
            // east of E1000.
            Assert.Equal("1080.00 5004.50 100.680", At(xs.GetPolylines().First().GetPoint(0).Location));
            // Without the slopes flag the section has no slopes and is built anew on each call.
            // With the flag, the same instance comes back.
            Assert.Empty(xs.GetSlopes(QueryModeFlags.All));
            Assert.NotSame(xs, alignment.GetXSection(new StationPoint(null, 180.0)));

            IGCXSection withSlopes = alignment.GetXSection(new StationPoint(null, 180.0), true);
            Assert.Same(withSlopes, alignment.GetXSection(new StationPoint(null, 180.0), true));
            Assert.Equal(string.Format(CrownSlopes, "100.68", "100.73"), Slopes(withSlopes));
            Assert.Equal(2, withSlopes.GetSlopes(QueryModeFlags.All).Count());

            // Ditch: the conditional shape alone on the left, its branches from the hinge; a fill through a node on the right
            IGCXSection ditch = alignment.GetXSection(new StationPoint(null, 260.0), true);
            // The base of 101.6 is the VAL at 260, so the printed values are the template's own
            // offsets and heights.
            Assert.Equal("-4.50/-0.12/SH -3.50/-0.07/EP 0.00/0.00/CL 3.50/-0.07/EP", Points(ditch, 101.6));
            Assert.Equal("Roadway 0 Left:(Roadway 0 Left 0:0.50@-4.50/101.48,Roadway 0 Left 1:0.00 via 3@-4.50/101.48)@-4.50/101.48; "
                + "Roadway 0 Right ties:[Roadway 0 Right Fill:-0.50 via 3@3.50/101.53|Roadway 0 Right Cut:0.50@3.50/101.53]@3.50/101.53", Slopes(ditch));
            // GetSlopes returns only the right cut-fill ties; the left conditional shows up only
            // through Slopes.
            Assert.Equal(SlopeType.CutFill, ditch.GetSlopes(QueryModeFlags.All).Single().SlopeType);

            // before the first template: no lines, no slopes, the centre point on the VAL
            IGCXSection before = alignment.GetXSection(new StationPoint(null, 120.0), true);
            // Station 120 lies before the first template, so there are no nodes or slopes.
            // GetOffsetLoc still gives the centre at E1020 on the VAL, 100.2.
            Assert.Equal(("", ""), (Points(before), Slopes(before)));
            Assert.Equal("1020.00 5000.00 100.200", At(before.GetOffsetLoc(0.0)));

            // the x-lines at the HAL points 100, 200, 300 and the templates; the one at 100 has no line
            ProRoadingAlignment road = (ProRoadingAlignment)alignment;
            // XSectionLinesNum reports five while GetXSectionLines lists four, and each listed
            // line has three horizontal segments.
            Assert.Equal((5L, 4), (road.XSectionLinesNum, road.GetXSectionLines().Count));
            Assert.All(road.GetXSectionLines(), l => Assert.Equal(3, l.GetHSegmentCount()));
            document.CloseDocument();
        }

        [Fact]
        public void SectionQueries()
        {
            IGCAlignment alignment = Road(out ProDocument document, out _);
            ProXSection xs = (ProXSection)alignment.GetXSection(new StationPoint(null, 180.0), true);
            ProXSection other = (ProXSection)alignment.GetXSection(new StationPoint(null, 160.0), true);
            // -4.0 is halfway from SH (-4.5, 100.68) to EP (-3.5, 100.73), which gives 100.705.
            // 2.0 right is 2/3.5 of the way from CL 100.8 to EP 100.73, which gives 100.76. 9.0 is
            // past the right EP and yields -9.99E+27.
            Assert.Equal("1080.00 5004.00 100.705|1080.00 4998.00 100.760|1080.00 5000.00 100.800|-9.99E+27",
                $"{At(xs.GetOffsetLoc(-4.0))}|{At(xs.GetOffsetLoc(2.0))}|{At(xs.GetCenterLineLocation())}|{xs.GetOffsetLoc(9.0).z}");
            // The segment holding -4.0 comes back as its end locations, with the offset on x and
            // the elevation on y. Offset 9.0 has no segment.
            Assert.True(xs.GetXSectionSegmentLoc(-4.0, out NLLocation a, out NLLocation b));
            Assert.Equal((-4.5, 100.68, -3.5, 100.73), (a.x, Math.Round(a.y, 6), b.x, Math.Round(b.y, 6)));
            Assert.False(xs.GetXSectionSegmentLoc(9.0, out _, out _));

            // slopes away from the centre line: of the left lane, and from SH left to EP right across the centre line
            IGCPolyline line = xs.GetPolylines(QueryModeFlags.All).Single();
            IGCSegment lane = line.GetSegment(1);
            // The lane runs from the left EP to CL, a 0.07 rise over 3.5 m, so its slope is 0.02
            // in magnitude.
            Assert.Equal(-0.02, xs.GetSegmentSlope(lane, 0.0, out double split), 9);
            // From SH at 100.68 to the right EP at 100.73 is 0.05 over 8 m, or 0.00625. The result
            // is negative, and the split holds the positive value.
            Assert.Equal(-0.00625, xs.GetSegmentSlope(line.GetPoint(0).Location, line.GetPoint(3).Location, 0.0, out split), 9);
            Assert.Equal(0.00625, split, 9);
            // Moving 2 m outward with a 0.1 drop gives -0.05.
            Assert.Equal(-0.05, xs.GetSegmentSlope(new NLLocation(1080.0, 4998.0, -1.0), new NLLocation(1080.0, 4996.0, -1.1), 0.0, out _), 9);
            // Both locations sit at offset -4.5, so with no horizontal run the result is -9.99e27.
            Assert.Equal(-9.99e27, xs.GetSegmentSlope(line.GetPoint(0).Location, new NLLocation(1080.0, 5004.5, 99.0), 0.0, out _));

            // a segment offset up and square to itself
            IGCSegment up = xs.OffsetXSectionSegment(lane, 0.5, ShapeOffsetType.Vertical), normal = xs.OffsetXSectionSegment(lane, 0.5, ShapeOffsetType.NormalOffset);
            // A vertical offset lifts both lane ends by 0.5: 100.73 to 101.23, and 100.8 to 101.3.
            Assert.Equal("1080.00 5003.50 101.230 1080.00 5000.00 101.300", $"{At(up.Point1.Location)} {At(up.Point2.Location)}");
            // The normal offset puts 0.5 along the lane's unit normal: most of it goes up, and
            // 0.02 of it moves the left EP outward to the north.
            double along = 0.5 / Math.Sqrt(1.0 + 0.02 * 0.02);
            Assert.Equal(5003.5 + 0.02 * along, normal.Point1.Location.y, 9);
            Assert.Equal(100.73 + along, normal.Point1.Location.z, 9);
            Assert.Null(xs.OffsetXSectionSegment(null, 0.5, ShapeOffsetType.Vertical));

            // the same point, segment and slope in the section at 160 (same template, VAL 0.2 lower)
            IGCPoint similar = other.GetSimilarPoint(line.GetPoint(1), xs);
            Assert.Equal(("EP", "1060.00 5003.50 100.530"), (((ProPoint)similar).Name, At(similar.Location)));
            Assert.Equal(similar, other.GetSimilarSegment(lane, xs).Point1);
            // Every Crown slope at 180 has a counterpart at 160, with hinges 0.2 lower.
            Assert.Equal(string.Format(CrownSlopes, "100.48", "100.53"), string.Join("; ", xs.GetSlopes(QueryModeFlags.All).Select(s => Slope(other.GetSimilarSlope(s, xs)))));
            IGCXSection ditch = alignment.GetXSection(new StationPoint(null, 260.0), true);
            // Ditch's cut-fill at 260 has no counterpart in the Crown section at 160, so the
            // result is null, as it is for a null point.
            Assert.Null(other.GetSimilarSlope(ditch.GetSlopes(QueryModeFlags.All).Single(), xs));
            Assert.Null(other.GetSimilarPoint(null, xs));

            NLExtents extents = xs.GetXSectionExtent();
            // Offsets run from the SH at -4.5 to the right EP at 3.5, and heights from the SH's
            // 100.68 to CL 100.8.
            Assert.Equal((-4.5, 3.5, 100.68, 100.8), (extents.Left, extents.Right, Math.Round(extents.Bottom, 6), Math.Round(extents.Top, 6)));
            // In plan the right EP, 3.5 m right, lies at N4996.5, and the left SH at N5004.5.
            Assert.Equal("1080.00 4996.50 100.680 1080.00 5004.50 100.800", $"{At(xs.Boundary.MinLoc)} {At(xs.Boundary.MaxLoc)}");

            // sections 0.3 m below: straight down, and square to the segments through the engine's polyseg offset
            foreach (ShapeOffsetType type in new[] { ShapeOffsetType.Vertical, ShapeOffsetType.NormalOffset })
            {
                // Vertical moves each node straight down by 0.3. NormalOffset moves the nodes
                // square to the segments, so SH and each EP end up about 0.01 m further in.
                IGCXSection below = xs.CreateGradeOffsetXSection(-0.3, type);
                Assert.IsType<ProSubXSection>(below);
                Assert.Equal(type == ShapeOffsetType.Vertical ? "-4.50/100.38/SH -3.50/100.43/EP 0.00/100.50/CL 3.50/100.43/EP" : "-4.49/100.38/SH -3.49/100.43/EP 0.00/100.50/CL 3.49/100.43/EP", Points(below));
                // At -4.0 the SH–EP segment has slope 0.05, so a 0.3 normal offset lowers it there
                // by 0.3·√(1+0.05²).
                Assert.Equal(100.705 - 0.3 * (type == ShapeOffsetType.Vertical ? 1.0 : Math.Sqrt(1.0 + 0.05 * 0.05)), below.GetOffsetLoc(-4.0).z, 9);
                // The offset section keeps the original polyline as its base and reports the same
                // slopes.
                Assert.Equal((line, Slopes(xs)), (below.GetBasePolylines(QueryModeFlags.All).Single(), Slopes(below)));
            }
            // A zero offset reproduces the original points.
            Assert.Equal(Points(xs), Points(xs.CreateGradeOffsetXSection(0.0, ShapeOffsetType.Vertical)));
            document.CloseDocument();
        }

        [Fact]
        public void DesignGradeBesideTheAlignment()
        {
            IGCAlignment alignment = Road(out ProDocument document, out _);
            // at station 150 (VAL 100.5): 4 m left on the shoulder, 2 m right on the lane
            Assert.True(document.GetGradeFromSurface(new NLLocation(1050.0, 5004.0), 0.0, ShapeOffsetType.Vertical, out double grade));
            Assert.Equal(100.405, grade, 9);
            Assert.True(document.GetGradeFromSurface(new NLLocation(1050.0, 5004.0), -0.3, ShapeOffsetType.Vertical, out grade));
            Assert.Equal(100.105, grade, 9);
            // N4998 is 2 m right on the lane: 100.5 − 0.04 = 100.46. A normal offset there drops
            // it by 0.3·√(1+0.02²).
            Assert.True(document.GetGradeFromSurface(new NLLocation(1050.0, 4998.0), -0.3, ShapeOffsetType.NormalOffset, out grade));
            Assert.Equal(100.46 - 0.3 * Math.Sqrt(1.0 + 0.02 * 0.02), grade, 9);
            // past the template's edge, before the alignment's start; no active alignment
            Assert.True(document.GetGradeFromSurface(new NLLocation(1050.0, 4990.0), 0.0, ShapeOffsetType.Vertical, out grade));
            Assert.Equal(-9.99e27, grade);
            Assert.True(document.GetGradeFromSurface(new NLLocation(990.0, 5000.0), 0.0, ShapeOffsetType.Vertical, out grade));
            Assert.Equal(-9.99e27, grade);
            document.CloseActiveRoadAlignment();
            // With no active alignment the call returns false.
            Assert.False(document.GetGradeFromSurface(new NLLocation(1050.0, 5004.0), 0.0, ShapeOffsetType.Vertical, out _));
            document.CloseDocument();
        }

        [Fact]
        public void TemplateFromASection()
        {
            IGCAlignment alignment = Road(out ProDocument document, out ProRoadwayPolyline roadway);
            // The section at 180 carries Crown, while the one at 120 lies before any template and
            // is empty.
            IGCXSection crown = alignment.GetXSection(new StationPoint(null, 180.0), true), before = alignment.GetXSection(new StationPoint(null, 120.0), true);
            foreach ((double station, IGCXSection xs) in new[] { (280.0, crown), (290.0, before) })
            {
                KeyInProTemplateEditor editor = new KeyInProTemplateEditor();
                // AddXSection stores the given section's nodes and slopes in the template
                // activated at each station.
                Assert.True(editor.Activate(0, 0, station) && editor.AddXSection(xs));
                editor.Deactivate();
            }
            document.CloseActiveRoadAlignment();
            alignment = document.SetActiveRoadAlignment(roadway, true);

            // read back at 280 (VAL 101.8): Crown's nodes and slopes in place of Ditch's; at 290 nothing
            IGCXSection back = alignment.GetXSection(new StationPoint(null, 280.0), true);
            // Measured against their own VAL heights, 100.8 at 180 and 101.8 at 280, the two
            // sections have the same offsets, heights and names.
            Assert.Equal(Points(crown, 100.8), Points(back, 101.8));
            Assert.Equal(string.Format(CrownSlopes, "101.68", "101.73"), Slopes(back));
            IGCXSection none = alignment.GetXSection(new StationPoint(null, 290.0), true);
            Assert.Equal(("", ""), (Points(none), Slopes(none)));
            document.CloseDocument();
        }
    }
}
